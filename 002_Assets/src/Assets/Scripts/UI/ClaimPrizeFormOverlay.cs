/*
 * Collects a prize winner's name, birth date, email, postal address and publicity consent, passes
 * each edit to ClaimPrizeController as the user types, and reacts to the outcome events raised by
 * ClaimPrizeModel. ViewWillAppear clears the form and hints, attaches field listeners and
 * subscribes to model and room events. ViewWillDissappear detaches all of them, so the two must
 * stay paired. A validation failure shows per-field hint objects, a successful send closes the
 * overlay with a confirmation alert, and a failed response shows an error alert while the form
 * stays open. Analytics are logged only on the host, and leaving the room tears the view down
 * directly.
 */
using Meldaren.Controllers;
using Meldaren.Models;
using Meldaren.Utilities;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class ClaimPrizeFormOverlay : UIView
    {
        /// <summary>
        /// These public references are dereferenced without null checks throughout, so each must be
        /// assigned before the view appears.
        /// </summary>
        [Header("Models and Controllers")]
        public ClaimPrizeModel ClaimPrizeModel;
        public ClaimPrizeController ClaimPrizeController;
        public AudioController AudioController;
        public PhotonModel PhotonModel;
        public GameModel GameModel;

        /// <summary>
        /// Each input is tied to one controller setter in SetListeners. The toggle gets only a
        /// value-changed listener, with no select or end-edit handling.
        /// </summary>
        [Header("Form fields")]
        [SerializeField] private TMP_InputField firstNameInput;
        [SerializeField] private TMP_InputField lastNameInput;
        [SerializeField] private TMP_InputField dayInput;
        [SerializeField] private TMP_InputField monthInput;
        [SerializeField] private TMP_InputField yearInput;
        [SerializeField] private TMP_InputField emailInput;
        [SerializeField] private TMP_InputField confirmEmailInput;
        [SerializeField] private TMP_InputField addressInput;
        [SerializeField] private TMP_InputField additionalAddressInput;
        [SerializeField] private TMP_InputField cityInput;
        [SerializeField] private TMP_InputField postcodeInput;
        [SerializeField] private Toggle agreedPublicityToggle;

        /// <summary>
        /// Ten hint objects, shown by OnFormValidationFailed. The additional address field has no
        /// hint of its own and shares addressHint.
        /// </summary>
        [Header("Error hints")]
        [SerializeField] private GameObject firstNameHint;
        [SerializeField] private GameObject lastNameHint;
        [SerializeField] private GameObject dayHint;
        [SerializeField] private GameObject monthHint;
        [SerializeField] private GameObject yearHint;
        [SerializeField] private GameObject emailHint;
        [SerializeField] private GameObject confirmEmailHint;
        [SerializeField] private GameObject addressHint;
        [SerializeField] private GameObject cityHint;
        [SerializeField] private GameObject postcodeHint;

        [Header("Other fields")]
        [SerializeField] private UIWrongShakeAnimation buttonWrongShake;
        [SerializeField] private ViewNavigation viewNavigation;
        [SerializeField] private ScreenHeightController screenHeightController;
        /// <summary>
        /// Performed both after a successful send and when the user confirms the close warning.
        /// </summary>
        [SerializeField] private UISegue segueClose;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            // Clearing runs before SetListeners. Resetting the toggle and the texts here therefore
            // cannot reach the SetX methods or play the toggle's tap sound, and ClearForm resets
            // the controller's copy itself.
            ClearForm();
            ResetErrorsHint();
            // Listeners are added on every appear. They are only removed by RemoveListeners in
            // ViewWillDissappear, so appearing twice without a disappear in between would attach
            // duplicates.
            SetListeners();
            screenHeightController.Init();
            viewNavigation.OnFocus();
            
            // These four subscriptions are undone one for one in ViewWillDissappear. Any added
            // here must be removed there too, or a hidden overlay would keep reacting.
            ClaimPrizeModel.OnFormValidationFailed += OnFormValidationFailed;
            ClaimPrizeModel.OnFormSuccessfullySent += OnFormSuccessfullySent;
            ClaimPrizeModel.OnClaimPrizeResponseFailed += OnClaimPrizeResponseFailed;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            
            // Only the host logs analytics. GetReward()?.Name yields null when there is no reward,
            // but the player, game and question chains are read without null checks.
            if (PhotonModel.IsHost)
            {
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionPrizeFormShown(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, ClaimPrizeModel.GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID, ClaimPrizeModel.GoldenQuestionModel.GetReward()?.Name);
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            // Listeners are detached before the model events are unsubscribed. Nothing can push
            // edits into the controller while the view is going away.
            RemoveListeners();
            viewNavigation.OnLostFocus(false);
            screenHeightController.UnSubscribe();
            
            ClaimPrizeModel.OnFormValidationFailed -= OnFormValidationFailed;
            ClaimPrizeModel.OnFormSuccessfullySent -= OnFormSuccessfullySent;
            ClaimPrizeModel.OnClaimPrizeResponseFailed -= OnClaimPrizeResponseFailed;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
        }

        /// <summary>
        /// Receives the model's form data and derives each hint from it, so hints reflect the
        /// submitted values rather than the current text in the inputs.
        /// </summary>
        private void OnFormValidationFailed(Data.ClaimPrizeData formData)
        {
            ResetErrorsHint();
            AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
            buttonWrongShake.Play();
            firstNameHint.SetActive(string.IsNullOrEmpty(formData.FirstName));
            lastNameHint.SetActive(string.IsNullOrEmpty(formData.LastName));
            dayHint.SetActive(!formData.ValidDay);
            monthHint.SetActive(!formData.ValidMonth);
            yearHint.SetActive(!formData.ValidYear);
            emailHint.SetActive(!Utilities.Utilities.IsValidEmail(formData.Email));
            confirmEmailHint.SetActive(string.IsNullOrEmpty(formData.ConfirmEmail) || formData.Email != formData.ConfirmEmail);
            // Address and AdditionalAddress together count as one requirement. Address "" with
            // AdditionalAddress "Flat 2" hides the hint, and only both empty shows it.
            addressHint.SetActive(string.IsNullOrEmpty(formData.Address) && string.IsNullOrEmpty(formData.AdditionalAddress));
            cityHint.SetActive(string.IsNullOrEmpty(formData.City));
            postcodeHint.SetActive(string.IsNullOrEmpty(formData.Postcode));
        }

        private void OnFormSuccessfullySent()
        {
            // The overlay is closed first, and the confirmation alert is then shown over whatever
            // the segue leads to.
            segueClose.Perform();
            // Hidden here and in the failure handler. Any loading indicator shown elsewhere is
            // dismissed once an outcome arrives.
            LoadingView.Instance.Hide();
            Data.AlertData alertData = new Data.AlertData
            {
                TitleTerm = Constants.CLAIM_PRIZE_POPUP_HEADER,
                MessageTerm = Constants.CLAIM_PRIZE_POPUP_BODY,
                ButtonTerms = new System.Collections.Generic.List<string> { Constants.TERM_OK }
            };
            // The pressed button's term is ignored; the alert only plays a tap sound when
            // dismissed.
            ModalView.Instance.ShowAlert(alertData, true, (string term) =>
            {
                AudioController.PlaySound("Button Tap");
            });
            
            if (PhotonModel.IsHost)
            {
                // The email logged is ClaimPrizeModel.FormData.Email, the model's copy, not the
                // text currently in emailInput.
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionPrizeFormSent(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, ClaimPrizeModel.GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID, ClaimPrizeModel.GoldenQuestionModel.GetReward()?.Name, ClaimPrizeModel.FormData.Email);
            }
        }

        /// <summary>
        /// Unlike success, no segue runs here. The overlay and its entered values stay in place, so
        /// the user can tap claim again.
        /// </summary>
        private void OnClaimPrizeResponseFailed()
        {
            LoadingView.Instance.Hide();
            Data.AlertData alertData = new Data.AlertData
            {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.CLAIM_PRIZE_FAILED,
                ButtonTerms = new System.Collections.Generic.List<string> { Constants.TERM_OK }
            };
            ModalView.Instance.ShowAlert(alertData, true, (string term) =>
            {
                AudioController.PlaySound("Button Tap");
            });
            
            if (PhotonModel.IsHost)
            {
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionPrizeFormSentFailed(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, ClaimPrizeModel.GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID, ClaimPrizeModel.GoldenQuestionModel.GetReward()?.Name, ClaimPrizeModel.FormData.Email);
            }
        }

        private void ClearForm()
        {
            // The controller's stored data is cleared as well as the visible inputs, so a form
            // reopened after closing starts empty in both places.
            ClaimPrizeController.ClearData();
            firstNameInput.text = string.Empty;
            lastNameInput.text = string.Empty;
            dayInput.text = string.Empty;
            monthInput.text = string.Empty;
            yearInput.text = string.Empty;
            emailInput.text = string.Empty;
            confirmEmailInput.text = string.Empty;
            addressInput.text = string.Empty;
            additionalAddressInput.text = string.Empty;
            cityInput.text = string.Empty;
            postcodeInput.text = string.Empty;
            agreedPublicityToggle.isOn = false;
        }

        private void SetListeners()
        {
            // Each lambda discards the passed string and the setter rereads the input's text,
            // which holds the same value at that moment.
            firstNameInput.onValueChanged.AddListener(a => SetFirstName());
            lastNameInput.onValueChanged.AddListener(a => SetLastName());
            dayInput.onValueChanged.AddListener(a => SetDay());
            monthInput.onValueChanged.AddListener(a => SetMonth());
            yearInput.onValueChanged.AddListener(a => SetYear());
            emailInput.onValueChanged.AddListener(a => SetEmail());
            confirmEmailInput.onValueChanged.AddListener(a => SetConfirmEmail());
            addressInput.onValueChanged.AddListener(a => SetAddress());
            additionalAddressInput.onValueChanged.AddListener(a => SetAdditionalAddress());
            cityInput.onValueChanged.AddListener(a => SetCity());
            postcodeInput.onValueChanged.AddListener(a => SetPostcode());
            agreedPublicityToggle.onValueChanged.AddListener(a => SetAgreedPublicity());
            // Selecting a field plays a tap and hides only that field's hint, leaving the other
            // hints visible until a new validation failure resets them all.
            firstNameInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                firstNameHint.SetActive(false);
            });
            lastNameInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                lastNameHint.SetActive(false);
            });
            dayInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                dayHint.SetActive(false);
            });
            monthInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                monthHint.SetActive(false);
            });
            yearInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                yearHint.SetActive(false);
            });
            emailInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                emailHint.SetActive(false);
            });
            confirmEmailInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                confirmEmailHint.SetActive(false);
            });
            addressInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                addressHint.SetActive(false);
            });
            // Selecting the additional address field clears addressHint too, because either
            // address field can satisfy the shared address check.
            additionalAddressInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                addressHint.SetActive(false);
            });
            cityInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                cityHint.SetActive(false);
            });
            postcodeInput.onSelect.AddListener(a =>
            {
                AudioController.PlaySound("Button Tap");
                postcodeHint.SetActive(false);
            });
            
            //Pressing Enter
            firstNameInput.onEndEdit.AddListener(a =>
            {
                // Focus moves on only while the input component is enabled. A disabled field
                // cannot push navigation forward.
                if (firstNameInput.enabled)
                    SetNextSelectableObject();
            });
            lastNameInput.onEndEdit.AddListener(a =>
            {
                if (lastNameInput.enabled)
                    SetNextSelectableObject();
            });
            dayInput.onEndEdit.AddListener(a =>
            {
                if (dayInput.enabled)
                    SetNextSelectableObject();
            });
            monthInput.onEndEdit.AddListener(a =>
            {
                if (monthInput.enabled)
                    SetNextSelectableObject();
            });
            yearInput.onEndEdit.AddListener(a =>
            {
                if (yearInput.enabled)
                    SetNextSelectableObject();
            });
            emailInput.onEndEdit.AddListener(a =>
            {
                if (emailInput.enabled)
                    SetNextSelectableObject();
            });
            confirmEmailInput.onEndEdit.AddListener(a =>
            {
                if (confirmEmailInput.enabled)
                    SetNextSelectableObject();
            });
            addressInput.onEndEdit.AddListener(a =>
            {
                if (addressInput.enabled)
                    SetNextSelectableObject();
            });
            additionalAddressInput.onEndEdit.AddListener(a =>
            {
                if (additionalAddressInput.enabled)
                    SetNextSelectableObject();
            });
            cityInput.onEndEdit.AddListener(a =>
            {
                if (cityInput.enabled)
                    SetNextSelectableObject();
            });
            postcodeInput.onEndEdit.AddListener(a =>
            {
                // Postcode is the last field handled. What the navigation selects after it is
                // decided by viewNavigation.
                if (postcodeInput.enabled)
                    SetNextSelectableObject();
            });
        }
        
        private void RemoveListeners()
        {
            // UnityEvent.RemoveAllListeners drops only listeners added from code. Any persistent
            // listeners set in the inspector remain.
            firstNameInput.onValueChanged.RemoveAllListeners();
            lastNameInput.onValueChanged.RemoveAllListeners();
            dayInput.onValueChanged.RemoveAllListeners();
            monthInput.onValueChanged.RemoveAllListeners();
            yearInput.onValueChanged.RemoveAllListeners();
            emailInput.onValueChanged.RemoveAllListeners();
            confirmEmailInput.onValueChanged.RemoveAllListeners();
            addressInput.onValueChanged.RemoveAllListeners();
            additionalAddressInput.onValueChanged.RemoveAllListeners();
            cityInput.onValueChanged.RemoveAllListeners();
            postcodeInput.onValueChanged.RemoveAllListeners();
            agreedPublicityToggle.onValueChanged.RemoveAllListeners();
            firstNameInput.onSelect.RemoveAllListeners();
            lastNameInput.onSelect.RemoveAllListeners();
            dayInput.onSelect.RemoveAllListeners();
            monthInput.onSelect.RemoveAllListeners();
            yearInput.onSelect.RemoveAllListeners();
            emailInput.onSelect.RemoveAllListeners();
            confirmEmailInput.onSelect.RemoveAllListeners();
            addressInput.onSelect.RemoveAllListeners();
            additionalAddressInput.onSelect.RemoveAllListeners();
            cityInput.onSelect.RemoveAllListeners();
            postcodeInput.onSelect.RemoveAllListeners();
            firstNameInput.onEndEdit.RemoveAllListeners();
            lastNameInput.onEndEdit.RemoveAllListeners();
            dayInput.onEndEdit.RemoveAllListeners();
            monthInput.onEndEdit.RemoveAllListeners();
            yearInput.onEndEdit.RemoveAllListeners();
            emailInput.onEndEdit.RemoveAllListeners();
            confirmEmailInput.onEndEdit.RemoveAllListeners();
            addressInput.onEndEdit.RemoveAllListeners();
            additionalAddressInput.onEndEdit.RemoveAllListeners();
            cityInput.onEndEdit.RemoveAllListeners();
            postcodeInput.onEndEdit.RemoveAllListeners();
        }

        /// <summary>
        /// Used on appear and at the start of each validation failure, so no hint from an earlier
        /// attempt survives.
        /// </summary>
        private void ResetErrorsHint()
        {
            firstNameHint.SetActive(false);
            lastNameHint.SetActive(false);
            dayHint.SetActive(false);
            monthHint.SetActive(false);
            yearHint.SetActive(false);
            emailHint.SetActive(false);
            confirmEmailHint.SetActive(false);
            addressHint.SetActive(false);
            cityHint.SetActive(false);
            postcodeHint.SetActive(false);
        }

        /// <summary>
        /// Each setter forwards raw text unparsed; day, month and year stay strings at this point.
        /// </summary>
        private void SetFirstName()
        {
            ClaimPrizeController.SetFirstName(firstNameInput.text);
        }

        private void SetLastName()
        {
            ClaimPrizeController.SetLastName(lastNameInput.text);
        }

        private void SetDay()
        {
            ClaimPrizeController.SetDay(dayInput.text);
        }

        private void SetMonth()
        {
            ClaimPrizeController.SetMonth(monthInput.text);
        }

        private void SetYear()
        {
            ClaimPrizeController.SetYear(yearInput.text);
        }

        private void SetEmail()
        {
            ClaimPrizeController.SetEmail(emailInput.text);
        }

        private void SetConfirmEmail()
        {
            ClaimPrizeController.SetConfirmEmail(confirmEmailInput.text);
        }

        private void SetAddress()
        {
            ClaimPrizeController.SetAddress(addressInput.text);
        }

        private void SetAdditionalAddress()
        {
            ClaimPrizeController.SetAdditionalAddress(additionalAddressInput.text);
        }

        private void SetCity()
        {
            ClaimPrizeController.SetCity(cityInput.text);
        }

        private void SetPostcode()
        {
            ClaimPrizeController.SetPostcode(postcodeInput.text);
        }

        private void SetAgreedPublicity()
        {
            // This is the only value setter that plays a sound. Because ClearForm runs before
            // listeners are attached, resetting the toggle on appear stays silent.
            AudioController.PlaySound("Button Tap");
            ClaimPrizeController.SetAgreedPublicity(agreedPublicityToggle.isOn);
        }

        /// <summary>
        /// Closing is not immediate. A warning alert offers OK and Cancel, and only OK performs
        /// segueClose.
        /// </summary>
        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            Data.AlertData alertData = new Data.AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.CLAIM_PRIZE_EXIT,
                ButtonTerms = new System.Collections.Generic.List<string> { Constants.TERM_OK, Constants.TERM_CANCEL }
            };
            ModalView.Instance.ShowAlert(alertData, true, buttonTerm =>
            {
                // The callback receives the pressed button's term, so the comparison must use the
                // same constant passed in ButtonTerms.
                if (buttonTerm == Constants.TERM_OK)
                {
                    AudioController.PlaySound("Button Tap");
                    segueClose.Perform();
                }
                else
                {
                    AudioController.PlaySound("Button Tap");
                }
            });
        }

        /// <summary>
        /// Only requests the claim. Failure feedback, success and error alerts come from the
        /// ClaimPrizeModel event handlers subscribed in ViewWillAppear.
        /// </summary>
        public void ButtonClaimPrizeTapped()
        {
            AudioController.PlaySound("Button Tap");
            ClaimPrizeController.ClaimPrize();
        }

        /// <summary>
        /// Shared by every field's end-edit handler, so field order follows viewNavigation rather
        /// than anything in this class.
        /// </summary>
        private void SetNextSelectableObject()
        {
            viewNavigation.SetNextSelectableObject();
        }

        private void OnLeftRoomSuccessEvent()
        {
            // Runs the disappear steps directly instead of a segue. ViewWillDissappear
            // unsubscribes this handler during its own call, which C# delegate invocation
            // tolerates.
            ViewWillDissappear();
            // Hides the view and then signals that it has disappeared, completing the lifecycle
            // that ViewWillDissappear started.
            SetVisible(false);
            ViewDisappeared();
        }
    }
}
