/*
 * Drives an animated quizbucks label through DOTween. AddQuizbucks counts the value to a target,
 * pulses the scale and blinks the fade, and the blink sequence's updates push all three to
 * OnUpdate listeners. SetQuizbucksAmount sets the value directly, but only when no blink is
 * running.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.Models
{
    public class QuizbucksLabelModel : MonoBehaviour, IModel
    {
        public Action OnQuizbucksAdded;
        public Action<int, float, float> OnUpdate;
        private int value = 0;
        private float scale = 0f;
        private float fade = 0f;
        private Sequence sequence = null;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// The argument is the target total, not an increment: with value 100, AddQuizbucks(150)
        /// counts from 100 to 150 over one second. Scale goes from 1 to 1.2 and back in two 0.5
        /// second yoyo loops.
        /// </summary>
        public void AddQuizbucks(int quizbucks)
        {
            scale = 1f;
            DOTween.To(() => scale, x => scale = x, 1.2f, 0.5f).SetLoops(2, LoopType.Yoyo);
            DOTween.To(() => value, x => value = x, quizbucks, 1f)
                .OnComplete(() => 
                {
                    OnQuizbucksAdded?.Invoke();
                }//OnComplete
                );
            // Killing the old sequence first lets a new call restart the blink instead of running
            // two at once. The value and scale tweens started above are not killed.
            KillAnimation();
            sequence = DOTween.Sequence();
            // Six half-second cycles make a three second blink, which outlasts the one second
            // count, so OnUpdate reports the final value before the sequence kills itself.
            for (int i = 0; i < 6; i++)
            {
                sequence.AppendInterval(0.25f);
                sequence.AppendCallback(() => { fade = 0.50f; });
                sequence.AppendInterval(0.25f);
                sequence.AppendCallback(() => { fade = 1f; });
            }
            sequence.AppendCallback(() => { KillAnimation(); });
            sequence.OnUpdate(() => 
            {
                OnUpdate?.Invoke(value, scale, fade);
            }//sequenceOnUpdate
            );
        }//AddQuizbucks()

        private void KillAnimation()
        {
            if (sequence != null)
            {
                sequence.Kill();
                sequence = null;
            }
        }
        private bool isAnimationRunning => sequence != null;
        /// <summary>
        /// Ignored while the blink runs, so a plain refresh cannot interrupt the count animation.
        /// </summary>
        public void SetQuizbucksAmount(int amount)
        {
            if(!isAnimationRunning)
            {
                value = amount;
                OnUpdate?.Invoke(value, 1f, 1f);
                OnQuizbucksAdded?.Invoke();
            }
        }
    }
}
