/*
 * A single arrow that can be hidden at zero scale and alpha, shown at once, or flashed in and
 * faded out with DOTween. The sequence field lets each new call cancel the one before it.
 */
using DG.Tweening;
using Meldaren.Controllers;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIArrowAnimation : MonoBehaviour
    {
        [SerializeField] private RectTransform rect;
        [SerializeField] private CanvasGroup canvasGroup;

        private Sequence sequence;

        public void Init()
        {
            rect.localScale = Vector3.zero;
            canvasGroup.alpha = 0;
        }

        public void Show()
        {
            rect.localScale = Vector3.one;
            canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Plays the flash sound if an AudioController is given, then scales the arrow to 1 in 0.1
        /// s while it fades in over 0.5 s.
        /// </summary>
        public void ShowAnimation(AudioController audioController)
        {
            if (sequence != null)
            {
                sequence.Kill(false);
            }
            sequence = DOTween.Sequence();

            sequence.AppendCallback(delegate
            {
                audioController?.PlaySound(Constants.SFX_QUESTION_SELECT_ARROW_FLASH);
            });

            sequence.Append(rect.DOScale(1, 0.1f));
            sequence.Join(canvasGroup.DOFade(1, 0.5f));
        }

        public void HideAnimations()
        {
            if (sequence != null)
            {
                sequence.Kill(false);
            }
            sequence = DOTween.Sequence();

            // Append returns the sequence, so OnComplete is set on the sequence and the scale
            // drops to zero once the 0.1 s fade ends; a killed sequence never reaches it.
            sequence.Append(canvasGroup.DOFade(0, 0.1f)).OnComplete(delegate
            {
                rect.localScale = Vector3.zero;
            });
        }
    }

}
