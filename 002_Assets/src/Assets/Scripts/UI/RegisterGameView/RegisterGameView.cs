/*
 * Drives the game registration form: when the view appears it subscribes to registration, login,
 * device and advertisement events, fills the region, place-of-purchase and where-did-you-find-us
 * dropdowns, and wires each field so its value is pushed into GameRegistrationController as it
 * changes. The complete button validates locally and either shows per-field hints or starts
 * registration behind a loading overlay. A successful registration saves the agreement version and
 * logs in, login loads advertisements, and their arrival plays a sound and navigates back.
 * Device-limit results loop back into registration through confirmation alerts. On disappearing it
 * unsubscribes its handlers, removes the value-change and end-edit listeners, and resets the
 * fields.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UIToolkit.UI;
using Meldaren.Models;
using static Meldaren.Models.ApiModel;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class RegisterGameView : UIView
    {
        public GameRegistrationModel GameRegistrationModel;
        public SettingsModel SettingsModel;
        public SettingsController SettingsController;
        public GameRegistrationController GameRegistrationController;
        public AudioController AudioController;
        public RegistrationFormsData RegistrationFormsData;
        public PushNotificationController PushNotificationController;
        public AdvertisementModel AdvertisementModel;
        public AdvertisementController AdvertisementController;

        [SerializeField] private ScreenHeightController screenHeightController;

        public TMP_Text LicenseKeyText;
        public TMP_Dropdown RegionDropdown;
        public TMP_InputField FirstNameInput;
        public TMP_InputField LastNameInput;
        public TMP_InputField EmailInput;
        public TMP_InputField ConfirmEmailInput;
        public TMP_InputField PhoneInput;
        public TMP_InputField PostcodeInput;
        public Toggle AllowMarketingToggleEmail;
        public Toggle AllowMarketingToggleSms;
        public Toggle AcceptUserAgreementToggle;
        public TMP_Dropdown PlaceOfPurchaseDropdown;
        public TMP_Dropdown WhereDidYouFindUsDropdown;
        public UIButton ButtonComplete;

        public ViewNavigation ViewNavigation;

        public UISegue SegueBack;
        public UISegue SegueToUserAgreement;

        [SerializeField] private RectTransform scrollContent;
        [SerializeField] private GameObject firstNameHint;
        [SerializeField] private GameObject lastNameHint;
        [SerializeField] private GameObject emailHint;
        [SerializeField] private GameObject confirmEmailHint;
        [SerializeField] private GameObject acceptUserAgreementHint;
        [SerializeField] private GameObject placeOfPurchaseHint;
        [SerializeField] private LinkOpener linkOpener;
        [SerializeField] private UIWrongShakeAnimation completeButtonWrongShake;

        /// <summary>
        /// True only when every text field is empty and both dropdowns still sit at index 0, the
        /// "please select" placeholder added by the Populate methods; toggles, region and license
        /// key are not checked, so a form where only marketing toggles changed still counts as
        /// empty and closes without confirmation.
        /// </summary>
        private bool isRegisterFormEmpty => FirstNameInput.text == string.Empty && EmailInput.text == string.Empty &&
                                            PostcodeInput.text == string.Empty &&
                                            PlaceOfPurchaseDropdown.value == 0 && LastNameInput.text == string.Empty &&
                                            ConfirmEmailInput.text == string.Empty && PhoneInput.text == string.Empty &&
                                            WhereDidYouFindUsDropdown.value == 0;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            // Each subscription here is paired with a removal in ViewWillDissappear; without that
            // pairing, every later appearance would add another copy and handlers would run
            // several times per event.
            GameRegistrationModel.OnUserRegistered += OnUserRegistered;
            GameRegistrationModel.OnRegistrationFailed += OnRegistrationFailed;
            GameRegistrationModel.OnSuccessLogin += OnLoginSuccess;
            GameRegistrationModel.OnLoginFailed += OnLogonFailed;
            GameRegistrationModel.OnDeviceLimitReached += OnDeviceLimitReached;
            GameRegistrationModel.OnAllDevicesRemoved += OnAllDevicesRemoved;
            GameRegistrationModel.OnDeleteDevicesFailed += OnDeleteDevicesFailed;
            linkOpener.onLinkTapped += OnUserAgreementLinkTapped;
            linkOpener.onTextWhitoutAnyLinkTapped += OnUserAgreementTextWithoutAnyLinkTapped;
            AdvertisementModel.OnAdvertisementsLoaded += OnRegisteredAdvertisementsLoaded;

            LicenseKeyText.text = GameRegistrationModel.LicenseKey;
            // These listeners forward each edit to the controller, so the registration payload
            // follows the form continuously; ConfirmEmailInput has no such listener because it is
            // only compared locally on completion.
            FirstNameInput.onValueChanged.AddListener(a => { SetUserFirstName(); });
            LastNameInput.onValueChanged.AddListener(a => { SetUserLastName(); });
            EmailInput.onValueChanged.AddListener(a => { SetUserEmail(); });
            PhoneInput.onValueChanged.AddListener(a => { SetPhoneNumber(); });
            // SetPostcode upper-cases the field in place before forwarding it, e.g. "ab1 2cd" is
            // stored and shown as "AB1 2CD".
            PostcodeInput.onValueChanged.AddListener(a => { SetPostcode(a); });
            AllowMarketingToggleEmail.onValueChanged.AddListener(a => { SetAllowMarketing(); });
            AllowMarketingToggleSms.onValueChanged.AddListener(a => { SetAllowMarketingSms(); });
            AcceptUserAgreementToggle.onValueChanged.AddListener(a => { SetAcceptUserAgreement(); });
            // Seeds the controller with the same defaults Reset puts on the toggles (email on, SMS
            // off), because the toggle listeners only report later changes.
            GameRegistrationController.SetAllowMarketing(true);
            GameRegistrationController.SetAllowMarketingSms(false);
            // Region options must exist before RegionDropdown.value is assigned below, so the
            // index points at a real option.
            PopulateRegions();

            screenHeightController.Init();
            // Assigned before the region listener is added, so this initial selection does not
            // call SetRegion and does not change the app language; the controller gets the region
            // explicitly further down instead.
            RegionDropdown.value = SettingsModel.Regions.FindIndex(i => i.Language == SettingsModel.SelectedLanguage);
            RegionDropdown.onValueChanged.AddListener(a => { SetRegion(); });
            PlaceOfPurchaseDropdown.onValueChanged.AddListener(a =>
            {
                SetPlaceOfPurchase();
                placeOfPurchaseHint.SetActive(false);
            });
            WhereDidYouFindUsDropdown.onValueChanged.AddListener(a => { SetWhereDidYouFindUs(); });
            // Focusing a field hides its error hint, so a hint shown by a failed completion clears
            // as soon as the user starts correcting it.
            FirstNameInput.onSelect.AddListener(a => { firstNameHint.SetActive(false); });
            LastNameInput.onSelect.AddListener(a => { lastNameHint.SetActive(false); });
            EmailInput.onSelect.AddListener(a => { emailHint.SetActive(false); });
            ConfirmEmailInput.onSelect.AddListener(a => { confirmEmailHint.SetActive(false); });
            // Finishing an edit moves focus to the next selectable control through ViewNavigation,
            // skipped when the input itself is disabled.
            FirstNameInput.onEndEdit.AddListener(a =>
            {
                if (FirstNameInput.enabled)
                    SetNextSelectableObject();
            });
            LastNameInput.onEndEdit.AddListener(a =>
            {
                if (LastNameInput.enabled)
                    SetNextSelectableObject();
            });
            EmailInput.onEndEdit.AddListener(a =>
            {
                if (EmailInput.enabled)
                    SetNextSelectableObject();
            });
            ConfirmEmailInput.onEndEdit.AddListener(a =>
            {
                if (ConfirmEmailInput.enabled)
                    SetNextSelectableObject();
            });
            PhoneInput.onEndEdit.AddListener(a =>
            {
                if (PhoneInput.enabled)
                    SetNextSelectableObject();
            });
            PostcodeInput.onEndEdit.AddListener(a =>
            {
                if (PostcodeInput.enabled)
                    SetNextSelectableObject();
            });
            SetFirebaseToken();

            // Needed because the dropdown value was set before its listener existed, so the
            // controller would otherwise hold no region until the user changed it.
            GameRegistrationController.SetRegion(SettingsModel.Regions[RegionDropdown.value]);
            // Fills the two localized dropdowns; each Populate call re-invokes its onValueChanged,
            // so with the listeners already attached the controller receives the current option
            // text, initially the translated placeholder, until a real choice is made.
            UpdateLanguageCode(SettingsModel.SelectedLanguage);
            // Subscribed after the direct call so later language changes re-translate the
            // dropdowns and re-sync the region selection.
            SettingsModel.OnLanguageUpdated += UpdateLanguageCode;
            ResetErrorsHint();
            // Scrolls the form back to the top on every appearance, keeping the x offset.
            scrollContent.anchoredPosition = new Vector2(scrollContent.anchoredPosition.x, 0);
            ViewNavigation.OnFocus();
        }

        private void OnUserAgreementLinkTapped(string link)
        {
            AudioController.PlaySound("Button Tap");
            SegueToUserAgreement.Perform();
        }

        private void OnUserAgreementTextWithoutAnyLinkTapped()
        {
            AudioController.PlaySound("Button Tap");
            // Flipping isOn raises the toggle's onValueChanged, which runs SetAcceptUserAgreement
            // and hides the agreement hint.
            AcceptUserAgreementToggle.isOn = !AcceptUserAgreementToggle.isOn;
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            GameRegistrationModel.OnUserRegistered -= OnUserRegistered;
            GameRegistrationModel.OnRegistrationFailed -= OnRegistrationFailed;
            GameRegistrationModel.OnSuccessLogin -= OnLoginSuccess;
            GameRegistrationModel.OnLoginFailed -= OnLogonFailed;
            GameRegistrationModel.OnDeviceLimitReached -= OnDeviceLimitReached;
            GameRegistrationModel.OnAllDevicesRemoved -= OnAllDevicesRemoved;
            GameRegistrationModel.OnDeleteDevicesFailed -= OnDeleteDevicesFailed;
            SettingsModel.OnLanguageUpdated -= UpdateLanguageCode;
            EmailInput.onEndEdit.RemoveAllListeners();
            FirstNameInput.onEndEdit.RemoveAllListeners();
            LastNameInput.onEndEdit.RemoveAllListeners();
            ConfirmEmailInput.onEndEdit.RemoveAllListeners();
            PhoneInput.onEndEdit.RemoveAllListeners();
            PostcodeInput.onEndEdit.RemoveAllListeners();
            AllowMarketingToggleEmail.onValueChanged.RemoveAllListeners();
            AllowMarketingToggleSms.onValueChanged.RemoveAllListeners();
            AcceptUserAgreementToggle.onValueChanged.RemoveAllListeners();
            RegionDropdown.onValueChanged.RemoveAllListeners();
            PlaceOfPurchaseDropdown.onValueChanged.RemoveAllListeners();
            WhereDidYouFindUsDropdown.onValueChanged.RemoveAllListeners();
            AdvertisementModel.OnAdvertisementsLoaded -= OnRegisteredAdvertisementsLoaded;
            linkOpener.onLinkTapped -= OnUserAgreementLinkTapped;
            linkOpener.onTextWhitoutAnyLinkTapped -= OnUserAgreementTextWithoutAnyLinkTapped;
            FirstNameInput.onValueChanged.RemoveAllListeners();
            LastNameInput.onValueChanged.RemoveAllListeners();
            EmailInput.onValueChanged.RemoveAllListeners();
            PhoneInput.onValueChanged.RemoveAllListeners();
            PostcodeInput.onValueChanged.RemoveAllListeners();
            // Runs after the listeners are removed, so clearing fields and resetting toggles and
            // dropdowns does not push empty values into the controller or play toggle sounds.
            Reset();
            ViewNavigation.OnLostFocus(false);
            screenHeightController.UnSubscribe();
        }

        /// <summary>
        /// Options follow the order of SettingsModel.Regions, which is what lets SetRegion and the
        /// appearance code use the dropdown index directly as a Regions index.
        /// </summary>
        private void PopulateRegions()
        {
            var OptionData = new List<TMP_Dropdown.OptionData>();
            foreach (var config in SettingsModel.Regions)
            {
                OptionData.Add(new TMP_Dropdown.OptionData(config.Name));
            }

            RegionDropdown.options = OptionData;
        }

        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            
            // An untouched form leaves at once; anything entered triggers a discard confirmation
            // first.
            if (isRegisterFormEmpty)
            {
                SegueBack.Perform();
                return;
            }
            
            var alert = new AlertData
            {
                TitleTerm = Constants.TERM_DISCARD_REGISTRATION_TITLE,
                MessageTerm = Constants.TERM_DISCARD_REGISTRATION_DESCRIPTION,
                ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL }
            };
            // Only OK navigates back; any other button just closes the alert and keeps the entered
            // data.
            ModalView.Instance.ShowAlert(alert, true, (term) =>
            {
                if (term == Constants.TERM_OK)
                {
                    SegueBack.Perform();
                    return;
                }
            });
        }

        public void ButtonCompleteRegistrationTapped()
        {
            ResetErrorsHint();
            if (FirstNameInput.text != string.Empty &&
                Meldaren.Utilities.Utilities.IsValidEmail(EmailInput.text) &&
                LastNameInput.text != string.Empty &&
                EmailInput.text == ConfirmEmailInput.text &&
                AcceptUserAgreementToggle.isOn &&
                PlaceOfPurchaseDropdown.value != 0)
            {
                AudioController.PlaySound("Button Tap");
                // In this view the overlay is hidden again only by the failure, device-limit and
                // device-removal handlers.
                GameRegistrationController.RegisterUser();
                LoadingView.Instance.Show();
            }
            else
            {
                completeButtonWrongShake.Play();
                AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
                // Hints were all cleared at the start of this method, so only the currently
                // failing fields end up shown.
                ShowErrorsHint();
            }
        }

        private void ShowErrorsHint()
        {
            firstNameHint.SetActive(FirstNameInput.text == string.Empty);
            lastNameHint.SetActive(LastNameInput.text == string.Empty);
            // Both email hints share one flag: an invalid format or a mismatch with the
            // confirmation lights both.
            var isValidEmailConfirm = Meldaren.Utilities.Utilities.IsValidEmail(EmailInput.text) &&
                                      EmailInput.text == ConfirmEmailInput.text;
            emailHint.SetActive(!isValidEmailConfirm);
            confirmEmailHint.SetActive(!isValidEmailConfirm);
            acceptUserAgreementHint.SetActive(!AcceptUserAgreementToggle.isOn);
            placeOfPurchaseHint.SetActive(PlaceOfPurchaseDropdown.value == 0);
        }

        private void ResetErrorsHint()
        {
            firstNameHint.SetActive(false);
            lastNameHint.SetActive(false);
            emailHint.SetActive(false);
            confirmEmailHint.SetActive(false);
            acceptUserAgreementHint.SetActive(false);
            placeOfPurchaseHint.SetActive(false);
        }

        /// <summary>
        /// Last step of the success chain RegisterUser, OnUserRegistered, LoginUser,
        /// OnLoginSuccess, LoadAdvertisements, then here.
        /// </summary>
        private void OnRegisteredAdvertisementsLoaded(AdvertisementsData data)
        {
            AudioController.PlaySound("Registration success");
            SegueBack.Perform();
        }

        private void OnUserRegistered(RegisterUserResponse response)
        {
            // The agreement version is stored only after the server accepts the registration, and
            // before login starts.
            SaveAcceptedUserAgreementVersion();
            GameRegistrationController.LoginUser();
        }

        private void SaveAcceptedUserAgreementVersion()
        {
            var version = GlobalConfigModel.GlobalConfig.RegistrationConfig.AgreementVersion;
            // Stored under a fixed PlayerPrefs key; any code that checks the accepted version must
            // read the same key.
            PlayerPrefs.SetString("acceptedUserAgreementVersion", version);
        }

        private void OnRegistrationFailed(AlertData alert)
        {
            ModalView.Instance.ShowAlert(alert, false, null);
            LoadingView.Instance.Hide();
        }

        private void OnDeviceLimitReached(AlertData alertData)
        {
            LoadingView.Instance.Hide();
            // Only the confirm button deletes all devices and shows the overlay again; any other
            // choice leaves registration stopped with the overlay already hidden.
            ModalView.Instance.ShowAlert(alertData, true, (term) =>
            {
                if (term == Constants.TERM_CONFIRM)
                {
                    GameRegistrationController.DeleteAllDevices();
                    LoadingView.Instance.Show();
                }
            });
        }

        private void OnAllDevicesRemoved(AlertData alertData)
        {
            LoadingView.Instance.Hide();
            // After the devices are removed, OK repeats RegisterUser from the start, which can
            // again end in success, failure or another device-limit alert.
            ModalView.Instance.ShowAlert(alertData, true, (term) =>
            {
                if (term == Constants.TERM_OK)
                {
                    GameRegistrationController.RegisterUser();
                    LoadingView.Instance.Show();
                }
            });
        }

        private void OnDeleteDevicesFailed(string error)
        {
            LoadingView.Instance.Hide();
            // The error text is wrapped with an error code so this failure is distinguishable from
            // the login failure below.
            ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.DeleteAllDevice), false, null);
        }

        private void OnLoginSuccess()
        {
            AdvertisementController.LoadAdvertisements();
        }

        private void OnLogonFailed(string error)
        {
            LoadingView.Instance.Hide();
            ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.CheckLogin), false, null);
        }

        public void SetUserFirstName()
        {
            GameRegistrationController.SetUserFirstName(FirstNameInput.text);
        }

        public void SetUserLastName()
        {
            GameRegistrationController.SetUserLastName(LastNameInput.text);
        }

        public void SetUserEmail()
        {
            GameRegistrationController.SetUserEmail(EmailInput.text);
        }

        public void SetRegion()
        {
            // The dropdown index doubles as the Regions index (see PopulateRegions); choosing a
            // region also switches the app language to that region's language.
            GameRegistrationController.SetRegion(SettingsModel.Regions[RegionDropdown.value]);
            SettingsController.SetAppLanguage(SettingsModel.Regions[RegionDropdown.value].Language);
        }

        public void SetPlaceOfPurchase()
        {
            // Sends the displayed, translated option text rather than the localization term; at
            // index 0 that is the placeholder text.
            GameRegistrationController.SetPlaceOfPurchase(
                PlaceOfPurchaseDropdown.options[PlaceOfPurchaseDropdown.value].text);
        }

        public void SetWhereDidYouFindUs()
        {
            GameRegistrationController.SetWhereDidYouFindUs(
                WhereDidYouFindUsDropdown.options[WhereDidYouFindUsDropdown.value].text);
        }

        public void SetPostcode(string input)
        {
            // Writes the upper-cased text back into the field, then forwards the field's text so
            // the controller and the display match.
            PostcodeInput.text = input.ToUpper();
            GameRegistrationController.SetPostcode(PostcodeInput.text);
        }

        public void SetPhoneNumber()
        {
            GameRegistrationController.SetPhoneNumber(PhoneInput.text);
        }

        public void SetAllowMarketing()
        {
            AudioController.PlaySound("Button Tap");
            GameRegistrationController.SetAllowMarketing(AllowMarketingToggleEmail.isOn);
        }

        public void SetAllowMarketingSms()
        {
            AudioController.PlaySound("Button Tap");
            GameRegistrationController.SetAllowMarketingSms(AllowMarketingToggleSms.isOn);
        }

        private void SetAcceptUserAgreement()
        {
            AudioController.PlaySound("Button Tap");
            acceptUserAgreementHint.SetActive(false);
        }

        public void SetFirebaseToken()
        {
            // Read from PushNotificationController once per appearance; a token that arrives later
            // is not picked up until the view appears again.
            GameRegistrationController.SetFirebaseToken(PushNotificationController.FirebaseToken);
        }

        /// <summary>
        /// On an invalid email it shows an error alert, drops navigation focus after a 0.1 second
        /// delay, and restores focus when any alert button is tapped; a valid email just advances
        /// focus.
        /// </summary>
        private void ValidateEmail()
        {
            if (!Meldaren.Utilities.Utilities.IsValidEmail(EmailInput.text))
            {
                var alert = new AlertData
                {
                    TitleTerm = LocalizationManager.GetTranslation(Constants.TERM_ERROR),
                    MessageTerm = LocalizationManager.GetTranslation(Constants.TERM_EMAIL_FORMAT),
                    ButtonTerms = new List<string> { Constants.TERM_OK }
                };
                DOTween.Sequence().AppendInterval(0.1f).OnComplete(() =>
                {
                    ViewNavigation.OnLostFocus(true);
                });
                ModalView.Instance.ShowAlert(alert, false, buttonTermTapped => { ViewNavigation.OnFocus(); });
                return;
            }

            SetNextSelectableObject();
        }

        private void UpdateLanguageCode(string countryCode)
        {
            // Re-selects the region matching the current language, then rebuilds both localized
            // dropdowns in that language.
            RegionDropdown.value = SettingsModel.Regions.FindIndex(i => i.Language == SettingsModel.SelectedLanguage);

            PopulateWhereDidYouFindUs();
            PopulatePlaceOfPurchase();
        }

        /// <summary>
        /// Restores the defaults that ViewWillAppear seeds into the controller; the license key
        /// text is refilled on the next appearance.
        /// </summary>
        private void Reset()
        {
            LicenseKeyText.text = "";
            FirstNameInput.text = "";
            LastNameInput.text = "";
            EmailInput.text = "";
            ConfirmEmailInput.text = "";
            PhoneInput.text = "";
            PostcodeInput.text = "";
            AllowMarketingToggleEmail.isOn = true;
            AllowMarketingToggleSms.isOn = false;
            PlaceOfPurchaseDropdown.value = 0;
            WhereDidYouFindUsDropdown.value = 0;
        }

        /// <summary>
        /// Index 0 is always the translated placeholder and the terms follow from index 1, e.g.
        /// three terms give four options with valid choices 1 to 3, matching the value != 0 check
        /// on completion.
        /// </summary>
        private void PopulatePlaceOfPurchase()
        {
            var optionDataList = new List<TMP_Dropdown.OptionData>();
            optionDataList.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.PLEASE_SELECT)));
            foreach (var term in RegistrationFormsData.PlaceOfPurchase)
            {
                optionDataList.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(term)));
            }

            PlaceOfPurchaseDropdown.options = optionDataList;
            // Re-sends the current selection so the controller holds its text in the new language.
            PlaceOfPurchaseDropdown.onValueChanged.Invoke(PlaceOfPurchaseDropdown.value);
        }

        private void PopulateWhereDidYouFindUs()
        {
            var optionDataList = new List<TMP_Dropdown.OptionData>();
            optionDataList.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.PLEASE_SELECT)));
            foreach (var term in RegistrationFormsData.WhereDidYouFindUs)
            {
                optionDataList.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(term)));
            }

            WhereDidYouFindUsDropdown.options = optionDataList;
            WhereDidYouFindUsDropdown.onValueChanged.Invoke(WhereDidYouFindUsDropdown.value);
        }

        public void SetNextSelectableObject()
        {
            ViewNavigation.SetNextSelectableObject();
        }
    }
}
