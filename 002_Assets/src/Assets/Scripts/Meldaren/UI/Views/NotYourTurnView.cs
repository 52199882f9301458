using DG.Tweening;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren
{
    // The short "not your turn" notice, shown when a player taps while another player has the turn:
    // it fades in, stays a moment and fades out. Showing it again while it is up starts it over.
    public class NotYourTurnView : UIView
    {
        public static NotYourTurnView Instance;

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float visibleDuration = 1.5f;

        private Sequence sequence;

        public override void Awake()
        {
            base.Awake();
            Instance = this;

            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public void Show()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }

            if (!IsVisible)
            {
                canvasGroup.alpha = 0f;
                ViewWillAppear(null);
                SetVisible(true);
                ViewAppeared();
            }

            sequence = DOTween.Sequence();
            sequence.Append(canvasGroup.DOFade(1f, 0.25f));
            sequence.AppendInterval(visibleDuration);
            sequence.Append(canvasGroup.DOFade(0f, 0.25f));
            sequence.AppendCallback(() =>
            {
                ViewWillDissappear();
                SetVisible(false);
                ViewDisappeared();
            });
        }

        private void OnDestroy()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }
        }
    }
}
