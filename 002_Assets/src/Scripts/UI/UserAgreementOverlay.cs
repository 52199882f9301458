/*
 * Shows the user agreement as a PDF loaded from the web into a PDF viewer, with the shared loading
 * view covering the wait. Load events are subscribed on appear and unsubscribed on disappear, and
 * both success and failure hide the loading view. The document path comes from the global
 * registration config and the selected language.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Paroxe.PdfRenderer;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class UserAgreementOverlay : UIView
    {
        public AudioController AudioController;

        public SettingsModel SettingsModel;

        [SerializeField] private PDFViewer pdfViewer;
        [SerializeField] private UISegue segueClose;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            pdfViewer.OnDocumentLoaded += OnLoaded;
            pdfViewer.OnDocumentLoadFailed += OnLoadedFailed;
            // The handlers are attached before the load starts, so no completion can arrive
            // unhandled.
            pdfViewer.LoadDocumentFromWeb(GetFilePath());
            LoadingView.Instance.Show();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            pdfViewer.OnDocumentLoaded -= OnLoaded;
            pdfViewer.OnDocumentLoadFailed -= OnLoadedFailed;
        }

        private void OnLoaded(PDFViewer sender, PDFDocument document)
        {
            Debug.Log("Load completed = " + sender.FilePath);
            LoadingView.Instance.Hide();
        }

        private void OnLoadedFailed(PDFViewer sender)
        {
            Debug.LogError("Load failed = " + sender.FilePath);
            LoadingView.Instance.Hide();
        }

        private string GetFilePath()
        {
            var config = GlobalConfigModel.GlobalConfig.RegistrationConfig;
            var agreementVersion = config.AgreementVersion;
            // AgreementBaseUrl is a format string: {0} takes the selected language and {1} the
            // agreement version, and the result is appended to the storage host base URL.
            var endpoint = string.Format(config.AgreementBaseUrl, SettingsModel.SelectedLanguage, agreementVersion);
            var filePath = Constants.STORAGE_HOST_BASE_URL + endpoint;

            // An empty base URL is only logged, and the path is still returned.
            if (string.IsNullOrEmpty(config.AgreementBaseUrl))
            {
                Debug.LogError("[UserAgreementOverlay] AgreementBaseUrl not set property in global config.");
            }

            return filePath;
        }

        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            // The loading view is also hidden here, in case the user closes the overlay before the
            // load finishes.
            LoadingView.Instance.Hide();
            segueClose.Perform();
        }
    }
}
