/*
 * Shows an overlay that fades in, holds, then slides its text right, fades out and hides through
 * the UIView appear and disappear calls. Both phases share one DOTween sequence field, and each
 * kills the previous one first.
 */
using DG.Tweening;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class OutOfTimeOverlayView : UIView
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private RectTransform textRect;
        [SerializeField]
        private float visibleDuration = 0.5f;
        /// <summary>
        /// Set in Awake, so the last view to wake is the one reached here.
        /// </summary>
        public static OutOfTimeOverlayView Instance;
        private Sequence sequence;

        public override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void Show()
        {
            canvasGroup.alpha = 0f;
            // Moves the text back to x = 0 after an earlier hide slid it away.
            textRect.anchoredPosition = new Vector2(0f, textRect.anchoredPosition.y);
            ViewWillAppear(null);
            SetVisible(true);
            ViewAppeared();

            // Kills any pending hide, so calling Show again restarts the timing.
            if (sequence != null)
                sequence.Kill();
            sequence = DOTween.Sequence();
            sequence.Join(canvasGroup.DOFade(1f, 0.25f));
            // The hide starts after the 0.25 s fade plus visibleDuration: 0.75 s with the default.
            sequence.AppendInterval(visibleDuration).OnComplete(() => AnimateHide());
        }

        private void AnimateHide()
        {
            if (sequence != null)
                sequence.Kill();
            sequence = DOTween.Sequence();
            sequence.Append(textRect.DOLocalMove(new Vector2(4000f, textRect.anchoredPosition.y), 0.3f));
            sequence.Append(canvasGroup.DOFade(0f, 0.25f));
            // Runs after the 0.3 s slide and the 0.25 s fade, so the view is marked hidden only
            // once it is invisible.
            sequence.AppendCallback(() => {
                ViewWillDissappear();
                SetVisible(false);
                ViewDisappeared();
            });
        }

        private void OnDestroy()
        {
            // Stops tweens from acting on components of a destroyed view.
            if (sequence != null)
                sequence.Kill();
        }
    }
}
