/*
 * Animates a popup in and out with DOTween and dismisses it once the hide animation ends.
 * Appearing resets the background, the panel and every button to invisible, then reveals them in a
 * timed sequence. Both buttons play the tap sound and run the same hide sequence, whose final
 * callback performs the dismiss segue. One sequence field is shared by show and hide, so starting
 * either one cancels the other.
 */
using DG.Tweening;
using Meldaren.Controllers;
using System.Collections.Generic;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class NotCompleteGamePopupView : UIView
    {
        public AudioController AudioController;

        [SerializeField] private CanvasGroup background;
        [SerializeField] private RectTransform popupRect;
        [SerializeField] private AnimationCurve popupCurve;
        [SerializeField] private AnimationCurve hideCurve;
        [SerializeField] private AnimationCurve buttonCurve;
        [SerializeField] private List<RectTransform> buttonsRect;

        [SerializeField] private UISegue dismiss;

        /// <summary>
        /// Holds whichever show or hide sequence was built last, so the next animation can kill it
        /// before replacing it.
        /// </summary>
        private Sequence sequence;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            AnimateShow();
        }

        public void ButtonOkTapped()
        {
            AudioController.PlaySound("Button Tap");

            AnimateHide();
        }

        public void ButtonContinueAnywayTapped()
        {
            AudioController.PlaySound("Button Tap");

            AnimateHide();
        }

        private void AnimateShow()
        {
            // Starts from zero scale and zero alpha so the sequence grows everything from nothing,
            // including when the popup appears again.
            popupRect.localScale = Vector3.zero;
            background.alpha = 0;
            foreach (RectTransform rect in buttonsRect)
            {
                rect.localScale = Vector3.zero;
            }

            // Kill(false) stops the old tweens where they are without snapping them to their end
            // values.
            sequence?.Kill(false);

            sequence = DOTween.Sequence();
            // The 0.1 s delay runs before the layout is rebuilt, and the rebuild runs before the
            // panel is scaled, so its size is settled before it becomes visible.
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() =>
           {
               LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
           });

            sequence.Append(background.DOFade(1, 0.2f));
            sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));

            // Buttons pop in one after another. With two buttons the whole show takes 0.1 + 0.2 +
            // 0.25 + 2 × 0.15 = 0.85 s.
            for (int i = 0; i < buttonsRect.Count; i++)
            {
                sequence.Append(buttonsRect[i].DOScale(1, 0.15f).SetEase(buttonCurve));
            }
        }

        private void AnimateHide()
        {
            sequence?.Kill(false);

            sequence = DOTween.Sequence();
            // Join runs the fade at the same time as the shrink, so the dismiss callback fires
            // after 0.2 s, starting from whatever scale and alpha the show had reached.
            sequence.Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve));
            sequence.Join(background.DOFade(0, 0.2f));

            sequence.AppendCallback(() =>
            {
                dismiss.Perform();
            });
        }
    }
}
