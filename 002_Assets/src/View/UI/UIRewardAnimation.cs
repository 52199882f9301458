/*
 * Plays a short reward effect. Init and Reset hide the result text and the particles. Animate
 * turns the particles on, pops and fades in the text, holds it, fades it out, then restores the
 * hidden state through Init before calling the caller's callback.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using System;

namespace Meldaren.UI
{
    public class UIRewardAnimation : MonoBehaviour
    {
        public ParticleSystem Particle;
        public TMP_Text ResultText;

        private Sequence animation;

        public void Init()
        {
            ResultText.alpha = 0;
            ResultText.transform.localScale = Vector3.zero;
            Particle.gameObject.SetActive(false);
            // playOnAwake makes the particles start each time Animate reactivates their
            // GameObject.
            Particle.playOnAwake = true;
        }

        public void Animate(Action onComplete)
        {
            if(animation != null)
            {
                animation.Kill();
            }

            animation = DOTween.Sequence();
            animation.AppendCallback(()=> Particle.gameObject.SetActive(true));
            // Join runs the scale and the fade alongside the callback step, so all three start
            // together. The whole sequence lasts about 0.2 + 2 + 0.4 = 2.6 seconds.
            animation.Join(ResultText.DOScale(1.0f, 0.2f));
            animation.Join(ResultText.DOFade(1, 0.15f));

            animation.AppendInterval(2f);

            animation.Append(ResultText.DOFade(0, 0.4f))
                .OnComplete(() =>
            {
                Init();
                onComplete?.Invoke();
            });
        }

        public void Reset()
        {
            // Killing the sequence here means Animate's onComplete never runs for an interrupted
            // animation.
            if (animation != null)
                animation.Kill();
            Particle.gameObject.SetActive(false);
            ResultText.alpha = 0;
            ResultText.transform.localScale = Vector3.zero;
        }

    }
}
