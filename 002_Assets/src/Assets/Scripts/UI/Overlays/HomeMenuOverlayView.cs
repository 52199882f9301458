/*
 * Slide-in menu overlay: `Awake` records the off-screen offset and runs the hide lifecycle so the
 * overlay starts hidden. Each appearance resets the popup off-screen with a transparent tint, then
 * tweens both in. `Hide` tweens them back out and performs the close segue when done. Some buttons
 * close through that animation; others perform the close segue directly.
 */
using System;
using Meldaren.Controllers;
using Meldaren.Models;
using UIToolkit.UI;
using UIToolkit.UI.Events;
using UnityEngine;
using DG.Tweening;

namespace Meldaren.UI
{

    public class HomeMenuOverlayView : UIView
    {
        public AudioController AudioController;
        public SettingsController SettingsController;
        public MessagesModel MessagesModel;
        public MessagesController MessagesController;
        public GameRegistrationController GameRegistrationController;
        [SerializeField] private CanvasGroup tint;
        [SerializeField] private RectTransform popup;
        [SerializeField] private UISegue segueClose;
        [SerializeField] private GameObject unreadIcon;

        private float hidePos;
        private Sequence sequence;

        public override void Awake()
        {
            base.Awake();
            // The hidden y offset equals the content height; e.g. 800 puts the popup at anchored y
            // 800, off-screen, while 0 is fully shown.
            hidePos = viewContent.rect.height;
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            Init();
            Show();
            unreadIcon.SetActive(MessagesModel.HasUnreadMessage);
        }

        public void Init()
        {
            // Must run before `Show` so the slide always starts from the hidden offset with the
            // tint at zero.
            popup.anchoredPosition = new Vector2(popup.anchoredPosition.x, hidePos);
            tint.alpha = 0;
        }

        public void ButtonCloseTapped()
        {
            Hide(null);
        }

        public void Show()
        {
            AudioController.PlaySound("Slide menu in");
            // Show and Hide share one sequence; killing the previous one stops an in-flight tween
            // from fighting the new one.
            if (sequence != null)
            {
                sequence.Kill();
            }
            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(1, 0.25f));
            // `Join` runs concurrently with the fade: the tint takes 0.25 s and the popup slide
            // 0.35 s with an overshoot ease.
            sequence.Join(popup.DOAnchorPosY(0, 0.35f).SetEase(Ease.OutBack));
        }

        public void Hide(Action onHide)
        {
            // Plays the slide-out sound only when currently visible.
            if (IsVisible)
            {
                AudioController.PlaySound("Slide menu out");
            }
            if (sequence != null)
            {
                sequence.Kill();
            }
            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(0, 0.2f));
            sequence.Join(popup.DOAnchorPosY(hidePos, 0.2f));
            // After the 0.2 s fade and slide, runs the optional callback first and then the close
            // segue.
            sequence.AppendCallback(() =>
            {
                if (onHide != null)
                {
                    onHide();
                }
                segueClose.Perform();
            });
        }

        public void ButtonTheStoryTapped()
        {
            AudioController.PlaySound("Button Tap");
        }

        public void ButtonSoundSettingsTapped()
        {
            // Sound settings close through the animated `Hide`. The inbox and profile buttons
            // below perform the close segue immediately, without the slide-out.
            SettingsController.ShowSoundSettings();
            Hide(null);
        }

        public void ButtonMessageInboxTapped()
        {
            AudioController.PlaySound("Button Tap");
            MessagesController.ShowInbox();
            segueClose.Perform();
        }

        public void ButtonProfileSettingsTapped()
        {
            AudioController.PlaySound("Button Tap");
            GameRegistrationController.ShowMyProfile();
            segueClose.Perform();
        }
    }
}
