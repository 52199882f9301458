/*
 * Runs a sound settings popup that slides up from below the view over a fading tint, with three
 * sliders that send music, effects and voice chat volume to AudioController. Awake records the
 * hidden offset and runs the disappear path, so the popup starts hidden with no slider listeners.
 * When the view appears, Init loads the slider values from AudioModel before the listeners are
 * attached, and then Show animates the popup in. Hide animates it out, then performs the close
 * segue and invokes OnHide. Show and Hide share one tween sequence, and each kills the previous
 * one before starting its own.
 */
using DG.Tweening;
using Meldaren.Controllers;
using SoftMasking;
using System.Collections.Generic;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class SoundSettingsOverlayView : UIView
    {
        /// <summary>
        /// Set in Awake, so it refers to the most recently awakened instance.
        /// </summary>
        public static SoundSettingsOverlayView Instance;
        public AudioModel AudioModel;
        public AudioController AudioController;
        public System.Action OnHide;

        [SerializeField]
        private Slider musicSlider;

        [SerializeField]
        private Slider sfxSlider;

        [SerializeField]
        private Slider chatSlider;

        [SerializeField]
        private CanvasGroup tint;

        [SerializeField]
        private RectTransform popup;

        [SerializeField]
        private List<SoftMask> masks;

        [SerializeField]
        private UISegue segueClose;

        private Sequence sequence;
        /// <summary>
        /// Negative content height, such as -800 for content 800 units tall, so an anchored Y at
        /// this value puts the popup fully below its resting position at Y 0.
        /// </summary>
        private float hidePos;

        public override void Awake()
        {
            base.Awake();
            Instance = this;
            // Read once here, so later changes to the content's height do not move the hidden
            // position.
            hidePos = -viewContent.rect.height;
            // Clears listeners and disables masks before the first appearance.
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            foreach (SoftMask t in masks)
            {
                t.enabled = true;
            }
            Init();
            Show();
            // Listeners are attached after Init because assigning Slider.value raises
            // onValueChanged, so attaching them earlier would push the stored volumes back into
            // AudioController on every open.
            musicSlider.onValueChanged.AddListener(SetMusicVolume);
            sfxSlider.onValueChanged.AddListener(SetSFXVolume);
            chatSlider.onValueChanged.AddListener(SetVoiceChatVolume);
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            // Removes the runtime-added handlers, so repeated appearances do not stack duplicate
            // volume callbacks.
            musicSlider.onValueChanged.RemoveAllListeners();
            sfxSlider.onValueChanged.RemoveAllListeners();
            chatSlider.onValueChanged.RemoveAllListeners();
            foreach (SoftMask t in masks)
            {
                t.enabled = false;
            }
        }

        public void Init()
        {
            musicSlider.value    = AudioModel.MusicVolume;
            sfxSlider.value      = AudioModel.SFXVolume;
            chatSlider.value     = AudioModel.VoiceChatVolume;
            // Snaps the popup to the hidden offset and clears the tint so Show always animates
            // from the same starting state.
            popup.anchoredPosition = new Vector2(popup.anchoredPosition.x, hidePos);
            tint.alpha             = 0.0f;
        }

        public void SetMusicVolume(float volume)
        {
            AudioController.SetMusicVolume(volume);
        }

        public void SetSFXVolume(float volume)
        {
            AudioController.SetSFXVolume(volume);
        }

        public void SetVoiceChatVolume(float volume)
        {
            AudioController.SetVoiceChatVolume(volume);
        }

        public void ButtonCloseTapped()
        {
            Hide();
        }

        public void Show()
        {
            AudioController.PlaySound("Slide menu in");
            // Killing the running sequence stops an unfinished Hide from completing later and
            // firing the close segue after the popup has reopened.
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(1.0f, 0.25f));
            // Join runs this alongside the tint fade: the fade takes 0.25s and the slide takes
            // 0.35s with an overshooting ease.
            sequence.Join(popup.DOAnchorPosY(0, 0.35f).SetEase(Ease.OutBack));
        }

        public void Hide()
        {
            // The slide-out sound plays only while the view is visible, but the tween and the
            // close callback run either way.
            if (IsVisible) AudioController.PlaySound("Slide menu out");
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(0.0f, 0.2f));
            sequence.Join(popup.DOAnchorPosY(hidePos, 0.2f));
            // Runs after both 0.2s tweens finish, so the segue and OnHide fire only once the popup
            // is fully off-screen.
            sequence.AppendCallback(() =>
            {
                segueClose.Perform();
                OnHide?.Invoke();
            });
        }
    }
}
