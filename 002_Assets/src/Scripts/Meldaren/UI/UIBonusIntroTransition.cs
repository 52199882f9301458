/*
 * Plays the reveal for a bonus intro. After a short delay it plays a sound and shows a particle
 * object, starts the particle grow effect, and then scales the root up from zero. Init must run
 * first to give the audio source and to start the root at scale zero.
 */
using UnityEngine;
using DG.Tweening;

using Meldaren.Controllers;
using System;

namespace Meldaren.UI
{
    public class UIBonusIntroTransition : MonoBehaviour
    {
        AudioController audioController;

        [SerializeField]
        private RectTransform rootRect;

        [SerializeField]
        private GameObject particle;

        [SerializeField]
        private UIParticleGrow particleGrow;

        private Sequence presentSequence;

        public void Init(AudioController audioController)
        {
            this.audioController = audioController;

            rootRect.localScale = Vector3.zero;

            particleGrow.Init();
            particle.gameObject.SetActive(false);
        }

        /// <summary>
        /// Timeline: wait 0.4s, then play the sound and show the particle; wait 0.2s, then start
        /// the grow effect; wait 0.1s, then scale the root to one over 0.7s with an OutBack
        /// overshoot. onComplete fires at about 1.4s.
        /// </summary>
        public void Animate(System.Action onComplete = null)
        {
            if (presentSequence != null)
                presentSequence.Kill();

            presentSequence = DOTween.Sequence();

            presentSequence.AppendInterval(0.4f);

            presentSequence.AppendCallback(() =>
            {
                // When Init was never given an AudioController, the sound is skipped and the rest
                // still plays.
                audioController?.PlaySound("Bonus popup");

                particle.gameObject.SetActive(true);
            });

            presentSequence.AppendInterval(0.2f);

            presentSequence.AppendCallback(() =>
            {
                particleGrow.Animate();
            });

            presentSequence.AppendInterval(0.1f);

            presentSequence.Append(rootRect.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                onComplete?.Invoke();
            }));
        }

        /// <summary>
        /// Stops the reveal and hides the particle; the root's scale is left as it is until Init
        /// sets it to zero again.
        /// </summary>
        public void Reset()
        {
            if (presentSequence != null)
                presentSequence.Kill();

            particle.gameObject.SetActive(false);
        }
    }
}
