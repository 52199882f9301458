/*
 * Presents a help screen with two localized button labels and a support action. The labels are set
 * when the view appears and again whenever SettingsModel reports a language change, followed by a
 * delayed layout rebuild. A support tap shows the loading overlay and sends a user report through
 * Unity User Reporting with saved-game and account details. Once sending completes, it opens the
 * help URL whether or not sending succeeded.
 */
using System.Collections;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using Unity.Services.UserReporting;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
    public class NeedHelpView : HomeBaseView
    {

        public GameModel GameModel;

        [SerializeField] private RectTransform contentRect;

        [SerializeField] private TMP_Text supportCenterButtonLabel;
        [SerializeField] private TMP_Text viewInstructionsButtonLabel;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
            
            LocalisedButtons();
        }
        
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
        }

        private void OnLanguageUpdated(string region)
        {
            LocalisedButtons();
            StartCoroutine(UpdateLayout());
        }
        
        /// <summary>
        /// PreventOrphans receives the label component as well as the text. Italian skips it for
        /// the support label only, while the instructions label always goes through it.
        /// </summary>
        private void LocalisedButtons()
        {
            // Updates the button text from the translation files, applying a fix if the lang has a problem with orphans
            
            if (LocalizationManager.CurrentLanguage != "IT")
            {
                supportCenterButtonLabel.text =
                    LocalizationManager.GetTranslation(Constants.TERM_HELP_CENTRE).PreventOrphans(supportCenterButtonLabel);
            }
            else
            {
                supportCenterButtonLabel.text =
                    LocalizationManager.GetTranslation(Constants.TERM_HELP_CENTRE);
            }
            viewInstructionsButtonLabel.text =
                LocalizationManager.GetTranslation(Constants.TERM_VIEW_INSTRUCTIONS).PreventOrphans(viewInstructionsButtonLabel);
        }

        /// <summary>
        /// Waits three frame ends so the new label text has been laid out before the content rect
        /// is rebuilt around it.
        /// </summary>
        private IEnumerator UpdateLayout()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
        }

        /// <summary>
        /// The loading overlay stays up until the report's completion callback. The help URL opens
        /// in that same callback, not here.
        /// </summary>
        public void ButtonSupportTapped()
        {
            AudioController.PlaySound("Button Tap");

            LoadingView.Instance.Show();
            
            SendUnityUserReport(() =>
            {
                Application.OpenURL(SettingsModel.GetHelpUrl());
            });
        }

        public void ButtonInstructionsTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToRulesView.Perform();
        }

        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToHomeView.Perform();
        }

        
        /// <summary>
        /// The saved-game file is attached only when GameModel reports one exists. Missing or empty
        /// file content is sent as the JSON text {} so the attachment is still valid JSON.
        /// </summary>
        private void SendUnityUserReport(System.Action onComplete)
        {

            IUserReporting deviceDetails = UserReportingService.Instance;
            
            if (GameModel.SavedGameExists())
            {
                string json = Models.Persistence.LoadFile("SavedGameData.json");
                if (string.IsNullOrEmpty(json))
                {
                    json = "{}";
                }
                deviceDetails.AddAttachmentToReport(
                    name: "Last Game Data",
                    filename: "gameData.json",
                    content: System.Text.Encoding.UTF8.GetBytes(json),
                    contentType: "application/json");
            }

            // Account identifiers and names go in as metadata, and the licence key is also used as
            // the report summary.
            deviceDetails.AddMetadata("licenseKey", GameRegistrationModel.LicenseKey);
            deviceDetails.AddMetadata("user_id", GameRegistrationModel.UserId.ToString());
            deviceDetails.AddMetadata("emailNo", GameRegistrationModel.User.Email);
            deviceDetails.AddMetadata("firstName", GameRegistrationModel.User.FirstName);
            deviceDetails.AddMetadata("lastName", GameRegistrationModel.User.LastName);

            deviceDetails.CreateNewUserReport(null);
            deviceDetails.SetReportSummary(GameRegistrationModel.LicenseKey);

            // Records the running platform, for example Android or IPhonePlayer, as a dimension of
            // the report.
            deviceDetails.AddDimensionValue("Platform", Application.platform.ToString());

            // Upload progress is ignored. The completion callback opens the help URL and hides the
            // loading view on both success and failure, and a failure is only logged.
            UserReportingService.Instance.SendUserReport(
                (uploadProgress) => { },

                (success) =>
                {
                    onComplete?.Invoke();
                    LoadingView.Instance.Hide();
                    
                    if (!success)
                    {
                        Debug.LogError("Error sending Unity-User-Report");
                    }
                }
            );
        }

    }
}
