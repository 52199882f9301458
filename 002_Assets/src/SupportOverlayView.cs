/*
 * Support request form with name, email, confirm email, order number, two dropdowns and a
 * description. ViewWillAppear fills both dropdowns with a localized "please select" entry at index
 * 0, followed by the localized items from SupportFormsData. It also wires selection, value-change
 * and end-edit listeners that hide error hints, update keyboard navigation and animate the form
 * back into place. Sending validates the fields and creates a GUID report id. That id is used both
 * in the request passed to SettingsController and in a Unity user report sent right after. Closing
 * a non-empty form asks for confirmation. On disappearance, listeners are removed and the fields
 * are cleared.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json.Linq;
using Meldaren;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Models.Ads;
using Meldaren.UI;
using Meldaren.UI.Events;
using Meldaren.Utilities;
using RotaryHeart.Lib.SerializableDictionary;
using TMPro;
using Unity.Services.UserReporting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Meldaren.Api;
using UIToolkit.UI;



namespace Meldaren.UI
{
	public class SupportOverlayView : UIView
	{
		public AudioController AudioController;
		public GameRegistrationModel GameRegistrationModel;
		public SettingsModel SettingsModel;
		public GameRegistrationController GameRegistrationController;
		public TMP_InputField FirstNameInput;
		public TMP_InputField LastNameInput;
		public TMP_InputField EmailInput;
		public TMP_InputField ConfirmEmailInput;
		public TMP_InputField OrderNumberInput;
		public TMP_Dropdown PurchaseFromDropdown;
		public TMP_Dropdown SelectCategoryDropdown;
		public TMP_InputField DescriptionInput;
		public RectTransform ButtonRect;
		public SupportFormsData SupportFormsData;
		public Canvas Canvas;
		public RectTransform ParentObject;
		public ScrollRect ScrollRect;
		public SettingsController SettingsController;
		public LinkOpener LinkOpener;

		[SerializeField] private SupportViewErrorHints supportViewErrorHints;
		[SerializeField] private GameModel gameModel;

		[SerializeField] private UISegue segueClose;

		public ViewNavigation ViewNavigation;

		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);
			
			LinkOpener.onLinkTapped += OnLinkTapped;
			
			// The dropdown options are rebuilt on every appearance, so a language change since the
			// last visit shows up in the entries.
			PopulatePlaceOfPurchase();
			PopulateCategory();

			PurchaseFromDropdown.onValueChanged.AddListener(delegate(int a)
			{
			});

			SelectCategoryDropdown.onValueChanged.AddListener(delegate(int a)
			{
			});
			
			
			// When a field is selected, its error hint is hidden and the field is recorded as the
			// last selection in ViewNavigation.
			FirstNameInput.onSelect.AddListener(delegate(string a)
			{
				supportViewErrorHints.HintFirstNameInput.SetActive(false);
				UpdateScreenHeight(FirstNameInput);
				SetLastSelectableObject(FirstNameInput.gameObject);
			});

			LastNameInput.onSelect.AddListener(delegate(string a)
			{
				supportViewErrorHints.HintLastNameInput.SetActive(false);
				UpdateScreenHeight(LastNameInput);
				SetLastSelectableObject(LastNameInput.gameObject);
			});
            
			EmailInput.onSelect.AddListener(delegate(string a)
			{
				supportViewErrorHints.HintEmailInput.SetActive(false);
				UpdateScreenHeight(EmailInput);
				SetLastSelectableObject(EmailInput.gameObject);
			});
            
			ConfirmEmailInput.onSelect.AddListener(delegate(string a)
			{
				supportViewErrorHints.HintConfirmEmailInput.SetActive(false);
				UpdateScreenHeight(ConfirmEmailInput);
				SetLastSelectableObject(ConfirmEmailInput.gameObject);
			});
            
			OrderNumberInput.onSelect.AddListener(delegate(string a)
			{
				supportViewErrorHints.HintOrderNumberInput.SetActive(false);
				UpdateScreenHeight(OrderNumberInput);
				SetLastSelectableObject(OrderNumberInput.gameObject);
			});

			DescriptionInput.onSelect.AddListener(delegate(string a)
			{
				// A normalized position of 0 scrolls to the bottom, where the description field is
				// shown.
				ScrollRect.verticalNormalizedPosition = 0;
				UpdateScreenHeight(DescriptionInput);
				SetLastSelectableObject(DescriptionInput.gameObject);
			});
			
			PurchaseFromDropdown.onValueChanged.AddListener(delegate(int arg0) { supportViewErrorHints.HintPurchaseFromDropdown.SetActive(false); });
			SelectCategoryDropdown.onValueChanged.AddListener(delegate(int arg0) { supportViewErrorHints.HintSelectCategoryDropdown.SetActive(false); });

			FirstNameInput.onEndEdit.AddListener(delegate(string a)
			{
				// When editing ends, the form slides back to its anchored origin over 0.3 seconds.
				// Navigation then moves to the next selectable only if the field is still enabled.
				ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.Linear);
				if(FirstNameInput.enabled)
					SetNextSelectableObject();
			});

			LastNameInput.onEndEdit.AddListener(delegate(string a)
			{
				ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.Linear);
				if(LastNameInput.enabled)
					SetNextSelectableObject();
			});
			
			EmailInput.onEndEdit.AddListener(delegate(string a)
			{
				ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.Linear);
				if(EmailInput.enabled)
					SetNextSelectableObject();
			});
			
			ConfirmEmailInput.onEndEdit.AddListener(delegate(string a)
			{
				ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.Linear);
				if(ConfirmEmailInput.enabled)
					SetNextSelectableObject();
			});
			
			OrderNumberInput.onEndEdit.AddListener(delegate(string a)
			{
				ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.Linear);
				if(OrderNumberInput.enabled)
					SetNextSelectableObject();
			});

			DescriptionInput.onEndEdit.AddListener(delegate(string a)
			{
				ParentObject.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.Linear);
				if(DescriptionInput.enabled)
					SetNextSelectableObject();
			});
			
			// Takes navigation focus and scrolls to the top (normalized position 1). Hints are
			// reset so errors from an earlier visit do not show.
			ViewNavigation.OnFocus();
            
			ScrollRect.verticalNormalizedPosition = 1;
			supportViewErrorHints.ResetHints();
		}

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            LinkOpener.onLinkTapped -= OnLinkTapped;
            
            FirstNameInput.onEndEdit.RemoveAllListeners();
            LastNameInput.onEndEdit.RemoveAllListeners();
            EmailInput.onEndEdit.RemoveAllListeners();
            ConfirmEmailInput.onEndEdit.RemoveAllListeners();
            EmailInput.onSelect.RemoveAllListeners();
            ConfirmEmailInput.onSelect.RemoveAllListeners();
            OrderNumberInput.onEndEdit.RemoveAllListeners();
            DescriptionInput.onEndEdit.RemoveAllListeners();
            PurchaseFromDropdown.onValueChanged.RemoveAllListeners();
            SelectCategoryDropdown.onValueChanged.RemoveAllListeners();
            
            // Clears the fields when the view closes, so a later visit starts with an empty form.
            Reset();
            
            ViewNavigation.OnLostFocus(false);
        }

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
        /// The form is empty only if every text field is an empty string and both dropdowns are
        /// still on the placeholder at index 0. Whitespace alone counts as content.
        /// </summary>
        private bool isFormEmpty => FirstNameInput.text == string.Empty &&
                 LastNameInput.text == string.Empty &&
                 EmailInput.text == string.Empty &&
                 ConfirmEmailInput.text == string.Empty &&
                 OrderNumberInput.text == string.Empty &&
                 PurchaseFromDropdown.value == 0 &&
                 SelectCategoryDropdown.value == 0 &&
                 DescriptionInput.text == string.Empty;

        private void OnLinkTapped(string obj)
        {
	        AudioController.PlaySound("Button Tap");
	        
	        Application.OpenURL(SettingsModel.GetHelpUrl());
        }
        
        public void ButtonCloseTapped()
        {
			AudioController.PlaySound("Button Tap");
            
            // An untouched form closes straight away. Any content leads to a discard alert, and
            // only the OK term closes the form.
            if(isFormEmpty)
            {
                segueClose.Perform();
                return;
            }

            AlertData data = new AlertData()
            {
	            TitleTerm =  Constants.TERM_DISCARD_SUPPORT_TITLE,
	            MessageTerm = Constants.TERM_DISCARD_SUPPPORT_DESCRIPTION,
	            ButtonTerms = new List<string>() {Constants.TERM_OK, Constants.TERM_CANCEL}
            };
            
            ModalView.Instance.ShowAlert(data, true, delegate(string term)
            {
                if (term == Constants.TERM_OK)
                {
                    segueClose.Perform();
                }
			});
        }

        public void ButtonSendRequestTapped()
        {
            AudioController.PlaySound("Button Tap");
            
            supportViewErrorHints.ResetHints();

            // Requires first name, last name and order number to be filled, a valid email that
            // matches the confirmation, and a real choice in both dropdowns (index 0 is the
            // placeholder). The description may be empty. Any failure shakes the button, plays the
            // back sound, shows the hints and stops here.
            if (FirstNameInput.text == string.Empty ||
                LastNameInput.text == string.Empty ||
                OrderNumberInput.text == string.Empty ||
                EmailInput.text.IsValidEmail() == false ||
                PurchaseFromDropdown.value == 0 ||
                SelectCategoryDropdown.value == 0 ||
                EmailInput.text != ConfirmEmailInput.text)
            {
                supportViewErrorHints.ShakeButton();
	            AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
                supportViewErrorHints.ShowHints();
                return;
            }

            LoadingView.Instance.Show();
            
            // The same id goes into the request description and the user report metadata, so the
            // two can be matched.
            string reportId = Guid.NewGuid().ToString();
            
            SupportUserData data = GetDataFromFields(reportId);
            
            // On success, the loading view is hidden and an alert is shown. Pressing OK clears
            // only the description and category before closing; the rest is cleared when the view
            // disappears. On error, the error alert is shown.
            SettingsController.SendSupportRequest(data, message =>
            {
	            LoadingView.Instance.Hide();

	            AlertData alertData = new AlertData()
	            {
		            TitleTerm = "Success",
		            MessageTerm = "Issue added",
		            ButtonTerms = new List<string>() {Constants.TERM_OK}
	            };
	            
	            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
	            {
		            if (buttonTerm == Constants.TERM_OK)
		            {
			            ResetDescriptionAndCategory();
			            segueClose.Perform();
		            }
	            });
            }, error =>
            {
	            LoadingView.Instance.Hide();
	            ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.SetSupportData), false, null);
            });
            
            // Runs right after the request is started, without waiting for the SettingsController
            // callback, so the user report is sent whether the request succeeds or fails.
            SendUnityUserReport(reportId);
        }

        private void ResetDescriptionAndCategory()
        {
	        DescriptionInput.text = string.Empty;
	        SelectCategoryDropdown.value = 0;
        }

        private void SendUnityUserReport(string reportId)
        {
	        IUserReporting userReporting = UserReportingService.Instance;

	        // The saved game is attached only when one exists. An empty or null file is replaced
	        // with "{}" so the attachment is always a JSON object.
	        if (gameModel.SavedGameExists())
	        {
		        string gameObject = Models.Persistence.LoadFile("SavedGameData.json");
		        if (string.IsNullOrEmpty(gameObject))
		        {
			        gameObject = "{}";
		        }
		        userReporting.AddAttachmentToReport("Last Game Data", "gameData.json", System.Text.Encoding.UTF8.GetBytes(gameObject), "application/json");
	        }

	        userReporting.AddMetadata("licenseKey", GameRegistrationModel.LicenseKey); //licenseKey
	        userReporting.AddMetadata("user_id", GameRegistrationModel.UserId.ToString()); //userId,
	        userReporting.AddMetadata("emailNo", EmailInput.text); //emailNo,
	        userReporting.AddMetadata("firstName", FirstNameInput.text); //firstName,
	        userReporting.AddMetadata("lastName", LastNameInput.text); //lastName,
	        userReporting.AddMetadata("orderNo", OrderNumberInput.text); //orderNo,
	        userReporting.AddMetadata("reportId", reportId);
	        userReporting.AddMetadata("category", GetIssueCategory());
	        userReporting.AddMetadata("placeOfPurchase", GetPurchasePlace());
	        
	        // Metadata is added before CreateNewUserReport, while the summary, dimensions and
	        // description are set after it; change this order only with care.
	        userReporting.CreateNewUserReport(null);
	        userReporting.SetReportSummary(GameRegistrationModel.LicenseKey);
	        
	        userReporting.AddDimensionValue("Category", GetIssueCategory());
	        userReporting.AddDimensionValue("PlaceOfPurchase", GetPurchasePlace());
	        userReporting.AddDimensionValue("Platform", Application.platform.ToString());
	        
	        userReporting.SetReportDescription(DescriptionInput.text);
            
	        UserReportingService.Instance.SendUserReport(delegate(float uploadProgress)
	        {
	        }, delegate(bool success)
	        {
		        // A failed upload is only logged; the player is not told.
		        if (success == false)
		        {
			        Debug.LogError("Error sending Unity-User-Report");
		        }
	        });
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
	        // Report id and license key are appended after the player's text, so the support
	        // request carries the same identifiers as the user report.
	        data.Description = DescriptionInput.text + "\n\nReportId: " + reportId + "\nLicenseKey:" + GameRegistrationModel.LicenseKey;

	        return data;
        }

        private string GetPurchasePlace()
        {
	        // Returns the displayed option text at the current index, which is the localized
	        // string and not the raw SupportFormsData key. Index 0 gives the placeholder text.
	        return PurchaseFromDropdown.options[PurchaseFromDropdown.value].text;
        }

        private string GetIssueCategory()
        {
	        return SelectCategoryDropdown.options[SelectCategoryDropdown.value].text;
		}

        private void PopulatePlaceOfPurchase()
        {
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

            //value 0 
            options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.PLEASE_SELECT)));

            foreach (string item in SupportFormsData.PlaceOfPurchase)
            {
	            options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(item)));
            }
            
            PurchaseFromDropdown.options = options;
            // Raises the value-changed event with the current index after the options are swapped.
            // This runs before ViewWillAppear adds its own listeners, so it reaches only listeners
            // already registered.
            PurchaseFromDropdown.onValueChanged.Invoke(PurchaseFromDropdown.value);
        }
        
        private void PopulateCategory()
        {
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

            //value 0 
            options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.PLEASE_SELECT)));

            foreach (string item in SupportFormsData.Category)
            {
                options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(item)));
            }
            
            SelectCategoryDropdown.options = options;
            SelectCategoryDropdown.onValueChanged.Invoke(SelectCategoryDropdown.value);
        }

        /// <summary>
        /// Public pass-throughs to ViewNavigation, used by the end-edit and select listeners for
        /// focus order.
        /// </summary>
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
