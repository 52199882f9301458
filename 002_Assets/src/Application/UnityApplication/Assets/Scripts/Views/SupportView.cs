/*
 * Runs a support request form with six text fields and two dropdowns, checks it on send, and then
 * submits it twice under one report id: once through SettingsController and once as a Unity User
 * Reporting report. ViewWillAppear hooks up the field listeners, the language event and the link
 * handler. ViewWillDissappear unsubscribes those handlers, clears listeners and resets the form,
 * so the two calls must come in pairs. Both dropdowns are rebuilt for each language with a
 * placeholder at index 0, and every check here treats 0 as nothing chosen. Leaving through the tab
 * menu or the home button asks for confirmation only when the form holds some input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
using Meldaren.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class SupportView : HomeBaseView
    {
        /// <summary>
        /// Supplies the localization terms for the purchase-place and category dropdowns; each term
        /// becomes one option after the placeholder.
        /// </summary>
        public SupportFormsData SupportFormsData;
        public SettingsController SettingsController;
        public UIHomeHeader HomeHeader;

        public TMP_InputField FirstNameInput;
        public TMP_InputField LastNameInput;
        public TMP_InputField EmailInput;
        public TMP_InputField ConfirmEmailInput;
        public TMP_InputField OrderNumberInput;

        public TMP_Dropdown PurchaseFromDropdown;
        public TMP_Dropdown SelectCategoryDropdown;
        public TMP_InputField DescriptionInput;

        public RectTransform ButtonRect;
        public Canvas Canvas;
        public RectTransform ParentObject;
        public ScrollRect ScrollRect;

        /// <summary>
        /// Owns the per-field hint objects and the send-button shake. ShowHints reads its own input
        /// references, so they must point at the same fields as this view's.
        /// </summary>
        [SerializeField]
        private SupportViewErrorHints supportViewErrorHints;
        public LinkOpener LinkOpener;

        /// <summary>
        /// Used only to decide whether the saved game is attached to the Unity user report.
        /// </summary>
        [SerializeField]
        private GameModel gameModel;
        /// <summary>
        /// BackToHomeView performs this segue, both from the home button and after a confirmed
        /// successful send.
        /// </summary>
        [SerializeField]
        private UIToolkit.UI.UISegue segueToHomeRegisteredView;
        public ViewNavigation ViewNavigation;

        public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            // Subscribing before the immediate call means later language switches while the view
            // is open also repopulate the dropdowns. ViewWillDissappear unsubscribes it.
            SettingsModel.OnLanguageUpdated += UpdateLanguageCode;
            // Fills both dropdowns now. The hint-hiding dropdown listeners are attached further
            // down, so the onValueChanged invoke inside the populate methods does not reach them
            // on this first pass.
            UpdateLanguageCode(SettingsModel.SelectedLanguage);

            HomeHeader.Init();

            PurchaseFromDropdown.onValueChanged.AddListener((a) => { });

            SelectCategoryDropdown.onValueChanged.AddListener((a) => { });

            LinkOpener.onLinkTapped += OnLinkTapped;

            // Selecting a field hides its error hint and records it as the last selectable, so
            // ViewNavigation continues from that field.
            FirstNameInput.onSelect.AddListener((a) =>
            {
                supportViewErrorHints.HintFirstNameInput.SetActive(false);
                UpdateScreenHeight(FirstNameInput);
                SetLastSelectableObject(FirstNameInput.gameObject);
            });

            LastNameInput.onSelect.AddListener((a) =>
            {
                supportViewErrorHints.HintLastNameInput.SetActive(false);
                UpdateScreenHeight(LastNameInput);
                SetLastSelectableObject(LastNameInput.gameObject);
            });

            EmailInput.onSelect.AddListener((a) =>
            {
                supportViewErrorHints.HintEmailInput.SetActive(false);
                UpdateScreenHeight(EmailInput);
                SetLastSelectableObject(EmailInput.gameObject);
            });

            ConfirmEmailInput.onSelect.AddListener((a) =>
            {
                supportViewErrorHints.HintConfirmEmailInput.SetActive(false);
                UpdateScreenHeight(ConfirmEmailInput);
                SetLastSelectableObject(ConfirmEmailInput.gameObject);
            });

            OrderNumberInput.onSelect.AddListener((a) =>
            {
                supportViewErrorHints.HintOrderNumberInput.SetActive(false);
                UpdateScreenHeight(OrderNumberInput);
                SetLastSelectableObject(OrderNumberInput.gameObject);
            });

            // The description box has no hint. Selecting it scrolls to the bottom, because a
            // vertical normalized position of 0 is the bottom edge of a ScrollRect.
            DescriptionInput.onSelect.AddListener((a) =>
            {
                ScrollRect.verticalNormalizedPosition = 0f;
                UpdateScreenHeight(DescriptionInput);
                SetLastSelectableObject(DescriptionInput.gameObject);
            });

            // Any change of selection hides the dropdown's hint, including the re-invoke after a
            // language repopulation.
            PurchaseFromDropdown.onValueChanged.AddListener((arg0) => { supportViewErrorHints.HintPurchaseFromDropdown.SetActive(false); });

            SelectCategoryDropdown.onValueChanged.AddListener((arg0) => { supportViewErrorHints.HintSelectCategoryDropdown.SetActive(false); });

            // Ending an edit eases the form container back to its anchored origin over 0.3
            // seconds. If the field is still enabled, it then moves navigation on to the next
            // selectable.
            FirstNameInput.onEndEdit.AddListener((a) =>
            {
                ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutQuad);
                if (FirstNameInput.enabled)
                {
                    SetNextSelectableObject();
                }
            });

            LastNameInput.onEndEdit.AddListener((a) =>
            {
                ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutQuad);
                if (LastNameInput.enabled)
                {
                    SetNextSelectableObject();
                }
            });

            EmailInput.onEndEdit.AddListener((a) =>
            {
                ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutQuad);
                if (EmailInput.enabled)
                {
                    SetNextSelectableObject();
                }
            });

            ConfirmEmailInput.onEndEdit.AddListener((a) =>
            {
                ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutQuad);
                if (ConfirmEmailInput.enabled)
                {
                    SetNextSelectableObject();
                }
            });

            OrderNumberInput.onEndEdit.AddListener((a) =>
            {
                ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutQuad);
                if (OrderNumberInput.enabled)
                {
                    SetNextSelectableObject();
                }
            });

            DescriptionInput.onEndEdit.AddListener((a) =>
            {
                ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutQuad);
                if (DescriptionInput.enabled)
                {
                    SetNextSelectableObject();
                }
            });

            // Runs once all listeners are in place. A value of 1 scrolls the form to its top, and
            // any hints left from a previous visit are cleared.
            this.ViewNavigation.OnFocus();
            ScrollRect.verticalNormalizedPosition = 1;
            supportViewErrorHints.ResetHints();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            // The language event is reached through the SettingsModel type itself, so without this
            // unsubscribe it would keep calling into this view after it closes.
            SettingsModel.OnLanguageUpdated -= UpdateLanguageCode;
            LinkOpener.onLinkTapped -= OnLinkTapped;

            FirstNameInput.onEndEdit.RemoveAllListeners();
            LastNameInput.onEndEdit.RemoveAllListeners();
            EmailInput.onEndEdit.RemoveAllListeners();
            ConfirmEmailInput.onEndEdit.RemoveAllListeners();
            EmailInput.onSelect.RemoveAllListeners();
            ConfirmEmailInput.onSelect.RemoveAllListeners();
            OrderNumberInput.onEndEdit.RemoveAllListeners();
            DescriptionInput.onEndEdit.RemoveAllListeners();
            // The dropdown listeners are removed before Reset sets both values to 0, so clearing
            // the form does not run the hint handlers.
            PurchaseFromDropdown.onValueChanged.RemoveAllListeners();
            SelectCategoryDropdown.onValueChanged.RemoveAllListeners();
            Reset();

            this.ViewNavigation.OnLostFocus(false);
        }

        /// <summary>
        /// Returns every text field to empty and both dropdowns to the placeholder, which makes
        /// isFormEmpty true on the next appearance.
        /// </summary>
        private void Reset()
        {
            ParentObject.anchoredPosition = Vector2.zero;
            FirstNameInput.text = string.Empty;
            LastNameInput.text = string.Empty;
            EmailInput.text = string.Empty;
            ConfirmEmailInput.text = string.Empty;
            OrderNumberInput.text = string.Empty;
            PurchaseFromDropdown.value = 0;
            SelectCategoryDropdown.value = 0;
            DescriptionInput.text = string.Empty;
        }

        /// <summary>
        /// True only when no text is typed and both dropdowns sit on the placeholder. A single
        /// space in any field counts as input and triggers the discard prompt.
        /// </summary>
        private bool isFormEmpty
        {
            get
            {
                return FirstNameInput.text == string.Empty
                       && LastNameInput.text == string.Empty
                       && EmailInput.text == string.Empty
                       && ConfirmEmailInput.text == string.Empty
                       && OrderNumberInput.text == string.Empty
                       && PurchaseFromDropdown.value == 0
                       && SelectCategoryDropdown.value == 0
                       && DescriptionInput.text == string.Empty;
            }
        }

        /// <summary>
        /// Plays the tap sound and opens the help URL from SettingsModel, whichever link was
        /// tapped.
        /// </summary>
        private void OnLinkTapped(string obj)
        {
            AudioController.PlaySound("Button Tap");
            Application.OpenURL(SettingsModel.GetHelpUrl());
        }

        /// <summary>
        /// With input present, switching tabs asks for confirmation. Only the OK term proceeds;
        /// Cancel leaves the form and the current tab as they are.
        /// </summary>
        public override void ButtonTapMenuTapped(TabMenu.Tab tab)
        {
            if (isFormEmpty)
            {
                base.ButtonTapMenuTapped(tab);
                return;
            }

            AudioController.PlaySound("Button Tap");

            var alertData = new AlertData()
            {
                TitleTerm = Constants.TERM_DISCARD_SUPPORT_TITLE,
                MessageTerm = Constants.TERM_DISCARD_SUPPPORT_DESCRIPTION,
                ButtonTerms = new List<string>()
                {
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                }
            };

            ModalView.Instance.ShowAlert(alertData, true, (term) =>
            {
                if (term == Constants.TERM_OK)
                {
                    base.ButtonTapMenuTapped(tab);
                }
            });
        }

        public void ButtonSendRequestTapped()
        {
            AudioController.PlaySound("Button Tap");
            supportViewErrorHints.ResetHints();
            if (FirstNameInput.text == string.Empty ||
                LastNameInput.text == string.Empty ||
                OrderNumberInput.text == string.Empty ||
                !EmailInput.text.IsValidEmail() ||
                PurchaseFromDropdown.value == 0 ||
                SelectCategoryDropdown.value == 0 ||
                EmailInput.text != ConfirmEmailInput.text)
            {
                // On failure the send button shakes, the back sound plays and ShowHints marks each
                // failing field.
                supportViewErrorHints.ShakeButton();
                AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
                supportViewErrorHints.ShowHints();
                return;
            }

            // The loader stays up until one of the request callbacks hides it.
            LoadingView.Instance.Show();
            // One new GUID ties the backend request and the Unity report together: it is appended
            // to the description and also sent as report metadata.
            var reportId = System.Guid.NewGuid().ToString();
            SupportUserData supportUserData = GetDataFromFields(reportId);
            // On success, an alert appears and, after OK, the description and category are cleared
            // and the view returns home. On failure, the loader hides and the error is shown under
            // the SetSupportData code.
            SettingsController.SendSupportRequest(supportUserData, (message) =>
            {
                LoadingView.Instance.Hide();
                var alertData = new AlertData()
                {
                    TitleTerm = "Success", MessageTerm = "Issue added", ButtonTerms = new List<string>()
                    {
                        Constants.TERM_OK
                    }
                };
                ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
                {
                    if (buttonTerm == Constants.TERM_OK)
                    {
                        ResetDescriptionAndCategory();
                        BackToHomeView();
                    }
                });
            }, (error) =>
            {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.SetSupportData), false, null);
            });

            // Starts right after the request, without waiting for its result, and reads the form
            // fields directly. They are still filled at this point because the success path clears
            // them only from the alert's OK callback.
            SendUnityUserReport(reportId);
        }

        private void ResetDescriptionAndCategory()
        {
            DescriptionInput.text = string.Empty;
            SelectCategoryDropdown.value = 0;
        }

        /// <summary>
        /// Builds and sends a Unity User Reporting report carrying the contact fields, license key,
        /// user id, report id, translated category and purchase place, the platform and the
        /// description.
        /// </summary>
        private void SendUnityUserReport(string reportId)
        {
            Unity.Services.UserReporting.IUserReporting userReporting = Unity.Services.UserReporting.UserReportingService.Instance;

            if (gameModel.SavedGameExists())
            {
                string gameData = Models.Persistence.LoadFile("SavedGameData.json");

                // An empty or missing saved-game file is sent as "{}" so the attachment is still
                // valid JSON.
                if (string.IsNullOrEmpty(gameData))
                {
                    gameData = "{}";
                }

                userReporting.AddAttachmentToReport("Last Game Data", "gameData.json", System.Text.Encoding.UTF8.GetBytes(gameData), "application/json");
            }

            userReporting.AddMetadata("licenseKey", GameRegistrationModel.LicenseKey);
            userReporting.AddMetadata("user_id", GameRegistrationModel.UserId.ToString());
            userReporting.AddMetadata("emailNo", EmailInput.text);
            userReporting.AddMetadata("firstName", FirstNameInput.text);
            userReporting.AddMetadata("lastName", LastNameInput.text);
            userReporting.AddMetadata("orderNo", OrderNumberInput.text);
            userReporting.AddMetadata("reportId", reportId);

            userReporting.AddMetadata("category", GetIssueCategory());
            userReporting.AddMetadata("placeOfPurchase", GetPurchasePlace());
            userReporting.CreateNewUserReport(null);
            // The license key doubles as the report summary. Category, purchase place and platform
            // are recorded as dimensions as well as metadata.
            userReporting.SetReportSummary(GameRegistrationModel.LicenseKey);
            userReporting.AddDimensionValue("Category", GetIssueCategory());
            userReporting.AddDimensionValue("PlaceOfPurchase", GetPurchasePlace());
            userReporting.AddDimensionValue("Platform", Application.platform.ToString());
            userReporting.SetReportDescription(DescriptionInput.text);
            // Upload progress is ignored, and a failed send only logs an error.
            Unity.Services.UserReporting.UserReportingService.Instance.SendUserReport((uploadProgress) => { }, (success) =>
            {
                if (!success)
                {
                    Debug.LogError("Error sending Unity-User-Report");
                    return;
                }
            });
        }

        /// <summary>
        /// The country code argument is not read. Any language change rebuilds both dropdowns with
        /// fresh translations and then schedules a layout rebuild.
        /// </summary>
        private void UpdateLanguageCode(string countryCode)
        {
            PopulatePlaceOfPurchase();
            PopulateCategory();

            // The coroutine is started by its name, so renaming DelayUpdateLanguage makes this
            // call stop finding it.
            StartCoroutine("DelayUpdateLanguage");
        }

        /// <summary>
        /// Waits a quarter second after the dropdowns are rebuilt, then forces ButtonRect's layout
        /// to recalculate immediately.
        /// </summary>
        private IEnumerator DelayUpdateLanguage()
        {
            yield return new WaitForSeconds(0.25f);
            LayoutRebuilder.ForceRebuildLayoutImmediate(ButtonRect);
        }

        private SupportUserData GetDataFromFields(string reportId)
        {
            SupportUserData data = new SupportUserData();
            data.UserId = GameRegistrationModel.UserId;
            data.Email = EmailInput.text;
            data.FirstName = FirstNameInput.text;
            data.LastName = LastNameInput.text;
            data.OrderNumber = OrderNumberInput.text;
            data.PlaceOfPurchase = GetPurchasePlace();
            data.Category = GetIssueCategory();
            // Example: description Crash with reportId abc and key K yields "Crash\n\nReportId:
            // abc\nLicenseKey:K".
            data.Description = DescriptionInput.text + "\n\nReportId: " + reportId + "\nLicenseKey:" + GameRegistrationModel.LicenseKey;

            return data;
        }

        /// <summary>
        /// Returns the displayed, translated option text, so the value sent depends on the current
        /// language. Value 2 is the translation of SupportFormsData.PlaceOfPurchase[1], since index
        /// 0 is the placeholder.
        /// </summary>
        private string GetPurchasePlace()
        {
            return PurchaseFromDropdown.options[PurchaseFromDropdown.value].text;
        }

        private string GetIssueCategory()
        {
            return SelectCategoryDropdown.options[SelectCategoryDropdown.value].text;
        }

        /// <summary>
        /// Index 0 is always the translated please-select placeholder, which validation treats as
        /// no choice. Replacing the options keeps the current index, and the invoke re-fires the
        /// change listeners for it.
        /// </summary>
        private void PopulatePlaceOfPurchase()
        {
            List<TMP_Dropdown.OptionData> optionDatas = new List<TMP_Dropdown.OptionData>();
            optionDatas.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.PLEASE_SELECT)));
            foreach (var item in SupportFormsData.PlaceOfPurchase)
            {
                optionDatas.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(item)));
            }

            PurchaseFromDropdown.options = optionDatas;
            PurchaseFromDropdown.onValueChanged.Invoke(PurchaseFromDropdown.value);
        }

        /// <summary>
        /// Same layout as the purchase list, built from SupportFormsData.Category.
        /// </summary>
        private void PopulateCategory()
        {
            List<TMP_Dropdown.OptionData> optionDatas = new List<TMP_Dropdown.OptionData>();
            optionDatas.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.PLEASE_SELECT)));
            foreach (var item in SupportFormsData.Category)
            {
                optionDatas.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(item)));
            }

            SelectCategoryDropdown.options = optionDatas;
            SelectCategoryDropdown.onValueChanged.Invoke(SelectCategoryDropdown.value);
        }

        /// <summary>
        /// For an invalid address, shows an error alert and, 0.1 seconds later, takes focus away
        /// from ViewNavigation; the alert's button hands focus back. A valid address moves
        /// navigation on to the next field.
        /// </summary>
        private void ValidateEmail()
        {
            if (!Meldaren.Utilities.Utilities.IsValidEmail(EmailInput.text))
            {
                var alertData = new AlertData()
                {
                    TitleTerm = LocalizationManager.GetTranslation(Constants.TERM_ERROR),
                    MessageTerm = LocalizationManager.GetTranslation(Constants.TERM_EMAIL_FORMAT),
                    ButtonTerms = new List<string> { Constants.TERM_OK }
                };
                DOTween.Sequence().AppendInterval(0.1f).OnComplete(() =>
                {
                    this.ViewNavigation.OnLostFocus(true);
                });
                ModalView.Instance.ShowAlert(alertData, false, buttonTermTapped =>
                {
                    this.ViewNavigation.OnFocus();
                });
            }
            else
            {
                SetNextSelectableObject();
            }
        }

        private void BackToHomeView()
        {
            segueToHomeRegisteredView.Perform();
        }

        /// <summary>
        /// Same discard check as tab switching, except that the tap sound plays first and OK leads
        /// to the registered home view through the segue.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

            if (isFormEmpty)
            {
                BackToHomeView();
                return;
            }

            var alertData = new AlertData()
            {
                TitleTerm = Constants.TERM_DISCARD_SUPPORT_TITLE,
                MessageTerm = Constants.TERM_DISCARD_SUPPPORT_DESCRIPTION,
                ButtonTerms = new List<string>()
                {
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                }
            };
            ModalView.Instance.ShowAlert(alertData, true, (term) =>
            {
                if (term == Constants.TERM_OK)
                {
                    BackToHomeView();
                }
            });
        }

        public void SetNextSelectableObject()
        {
            ViewNavigation.SetNextSelectableObject();
        }

        public void SetLastSelectableObject(GameObject lastSelectable)
        {
            ViewNavigation.SetLastSelectableObject(lastSelectable);
        }

        private void UpdateScreenHeight(TMP_InputField inputField)
        {
        }
    }
}
