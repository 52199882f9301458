/*
 * Drives a list of UIArrowAnimation arrows as a wave: each arrow is flashed in turn, the arrows
 * are held, then each is hidden in turn, and the pattern can repeat.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIArrowsAnimation : MonoBehaviour
    {
        [SerializeField] private List<UIArrowAnimation> arrows;
        [SerializeField] private float intervalTime = 0.05f;
        [SerializeField] private float loopIntervalTime = 0.1f;

        private Sequence sequence;

        /// <summary>
        /// False when no sequence has been built or the sequence is not playing.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                if (sequence == null)
                {
                    return false;
                }

                return sequence.IsPlaying();
            }
        }

        public void Init()
        {
            foreach (var arrow in arrows)
            {
                arrow.Init();
            }
        }

        public void Show()
        {
            foreach (var arrow in arrows)
            {
                arrow.Show();
            }
        }

        /// <summary>
        /// A loopTimes of -1 makes DOTween repeat without end. With three arrows and the default
        /// times, one loop takes 3 × 0.05 + 0.5 + 3 × 0.05 + 0.1 = 0.9 s. Each foreach iteration
        /// captures its own arrow, so each callback flashes a different arrow.
        /// </summary>
        public void Animate(int loopTimes = -1, AudioController audioController = null)
        {
            if (sequence != null)
            {
                sequence.Kill(false);
            }
            sequence = DOTween.Sequence();

            foreach (var arrow in arrows)
            {
                sequence.AppendCallback(delegate {
                    arrow.ShowAnimation(audioController);
                });
                sequence.AppendInterval(intervalTime);
            }
            sequence.AppendInterval(0.5f);
            foreach (var arrow in arrows)
            {
                sequence.AppendCallback(delegate {
                    arrow.HideAnimations();
                });
                sequence.AppendInterval(intervalTime);
            }
            // AppendInterval returns the sequence, so SetLoops applies to the whole wave.
            sequence.AppendInterval(loopIntervalTime).SetLoops(loopTimes, LoopType.Restart);
        }

        /// <summary>
        /// Kills only the wave sequence: steps not yet reached do not run, while an arrow's own
        /// show or hide tween that has already started keeps going.
        /// </summary>
        public void KillAnimation()
        {
            if (sequence != null)
            {
                sequence.Kill(false);
            }
        }
    }
}
