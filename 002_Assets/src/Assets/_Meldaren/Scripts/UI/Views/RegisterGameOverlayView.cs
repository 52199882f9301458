/*
 * Shows a license key entry panel that slides up over a fading tint. On appear it subscribes to
 * the home and registration model events. It places the content off-screen, fills the field from
 * the key stored in PlayerPrefs and animates in. Each edit is sent to HomeController, whose
 * verdict comes back through HomeModel to enable or disable the register button. A set license,
 * the support overlay or the close button runs Hide, which animates out and then performs the
 * close segue.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class RegisterGameOverlayView : UIView
    {
        public AudioController AudioController;
        public HomeModel HomeModel;
        public HomeController HomeController;
        public GameRegistrationModel GameRegistrationModel;
        public GameRegistrationController GameRegistrationController;

        [SerializeField] private CanvasGroup tint;
        [SerializeField] private RectTransform content;
        [SerializeField] private UIHomeButton buttonRegister;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private UIInputFieldContentToggle inputFieldContentToggle;
        [SerializeField] private UISegue segueClose;
        [SerializeField] private UISegue segueToLicenseKeyPopup;

        /// <summary>
        /// The height of viewContent, read once in Awake, used as the anchored Y of the hidden
        /// position.
        /// </summary>
        private float hidePos;
        /// <summary>
        /// Show and Hide kill this before building a new one, so only one tween is ever driving the
        /// tint and content.
        /// </summary>
        Sequence sequence;

        public override void Awake()
        {
            base.Awake();
            hidePos = viewContent.rect.height;
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            HomeModel.OnValidateRegistrationInput += OnValidateRegistrationInput;
            HomeModel.OnShowSupport += OnShowSupportOverlay;
            GameRegistrationModel.OnLicenseSet += OnLicenseSet;
            GameRegistrationModel.OnLicenseSetError += OnLicenseSetError;
            Init();
            Show();
            // The listener is added after Init, so the prefilled text goes through Init's own
            // button logic rather than through validation.
            inputField.onValueChanged.AddListener(ValidateRegistrationInput);
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            HomeModel.OnValidateRegistrationInput -= OnValidateRegistrationInput;
            HomeModel.OnShowSupport -= OnShowSupportOverlay;
            GameRegistrationModel.OnLicenseSet -= OnLicenseSet;
            GameRegistrationModel.OnLicenseSetError -= OnLicenseSetError;
            inputField.onValueChanged.RemoveListener(ValidateRegistrationInput);
        }

        private void Init()
        {
            inputFieldContentToggle.Init(AudioController);
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, hidePos);
            tint.alpha = 0;
            inputField.text = PlayerPrefs.GetString("LicenseKey", "");

            // Two SetState calls set two separate state enums on the button. A stored key enables
            // it without validation. An empty field is focused and the button is disabled.
            if (!string.IsNullOrEmpty(inputField.text))
            {
                buttonRegister.SetState(UIHomeButton.State.Selected);
                buttonRegister.SetState(UIButton.State.Normal);
            }
            else
            {
                inputField.Select();
                buttonRegister.SetState(UIHomeButton.State.Normal);
                buttonRegister.SetState(UIButton.State.Disable);
            }
        }

        private void OnValidateRegistrationInput(bool isValid)
        {
            // Uses the same state pairs as Init: a valid key gives Selected and Normal, an invalid
            // one gives Normal and Disable.
            buttonRegister.SetState(isValid ? UIHomeButton.State.Selected : UIHomeButton.State.Normal);
            buttonRegister.SetState(isValid ? UIButton.State.Normal : UIButton.State.Disable);
        }

        private void OnLicenseSetError(AlertData alertData)
        {
            ModalView.Instance.ShowAlert(alertData, true);
        }

        private void OnLicenseSet()
        {
            Hide();
        }

        private void Show()
        {
            AudioController.PlaySound("Slide menu in");

            if (sequence != null)
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(1f, 0.25f));
            // Join runs the 0.35 s slide alongside the 0.25 s fade. OutBack overshoots slightly
            // past 0 before settling.
            sequence.Join(content.DOAnchorPosY(0f, 0.35f).SetEase(Ease.OutBack));
        }

        private void Hide()
        {
            // Plays the slide-out sound only while the view is visible.
            if (IsVisible)
            {
                AudioController.PlaySound("Slide menu out");
            }

            if (sequence != null)
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(0f, 0.2f));
            sequence.Join(content.DOAnchorPosY(hidePos, 0.2f));
            // The callback waits for both 0.2 s tweens before performing the close segue.
            sequence.AppendCallback(delegate
            {
                segueClose.Perform();
            });
        }

        private void ValidateRegistrationInput(string input)
        {
            HomeController.ValidateRegistrationInput(input);
        }

        public void ButtonRegisterGameTapped()
        {
            AudioController.PlaySound("Button Tap");

            // Sends the raw field text. A success arrives as OnLicenseSet and hides the panel. A
            // failure arrives as OnLicenseSetError and shows an alert, leaving the panel open.
            GameRegistrationController.SetLicenseKey(inputField.text);
        }

        public void ButtonCloseTapped()
        {
            Hide();
        }

        public void ButtonCantFindLicenseKeyTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToLicenseKeyPopup.Perform();
        }

        private void OnShowSupportOverlay()
        {
            Hide();
        }
    }
}
