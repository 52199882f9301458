/*
 * Runs the instructions menu: a main overlay with an animated character, a build version label,
 * and buttons for the quick-start PDF and the how-to-play videos. ViewWillAppear hides the
 * content, subscribes to InstructionsModel and the PDF viewer, and loads the character
 * asynchronously, fading the content in once it is spawned; ViewWillDissappear undoes each step.
 * When instructions are forced, the PDF opens at once, and closing leaves the whole view rather
 * than just the PDF. The PDF viewer and the main overlay are switched in opposition.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Paroxe.PdfRenderer;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class InstructionsOverlayView : UIView
    {
        public SettingsModel SettingsModel;
        public InstructionsModel InstructionsModel;
        public InstructionsController InstructionsController;
        public AudioController AudioController;
        
        [SerializeField] GameObject mainOverlay;
        [SerializeField] PDFViewer PDFViewer;
        [SerializeField] RectTransform geniusRect;
        [SerializeField] float geniusRootBaseScale;
        [SerializeField] UIGeniusRenderTexture uIGeniusRenderTexture;
        [SerializeField] CanvasGroup contentCanvasGroup;
        [SerializeField] TMPro.TMP_Text version;
        [SerializeField] UDVP.BuildString buildString;
        [SerializeField] UISegue segueClose;
        
        [SerializeField] Animator quickStartGuideAnimator;
        [SerializeField] Animator howToPlayAnimator;
        
        private GameObject genius;
        public GeniusesCatalogue GeniusCatalogue;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            // Content stays transparent until the character has been instantiated; the SpawnGenius
            // callback sets alpha back to 1.
            contentCanvasGroup.alpha = 0;
            mainOverlay.SetActive(true);
            PDFViewer.gameObject.SetActive(false);

            InstructionsModel.OnShowHowToPlayOverlay += OnShowHowToPlayOverlay;
            PDFViewer.OnDocumentLoaded += OnLoaded;
            PDFViewer.OnDocumentLoadFailed += OnLoadedFailed;
            
            quickStartGuideAnimator.enabled = true;
            howToPlayAnimator.enabled = true;

            uIGeniusRenderTexture.Init();
            SpawnGenius(() => contentCanvasGroup.alpha = 1);
            
            if (InstructionsModel.HasForceInstructions())
            {
                // With forced instructions the PDF opens immediately, and
                // ButtonQuickStartGuideTapped skips its tap sound in this case.
                ButtonQuickStartGuideTapped();
            }
            
            buildString.Load(s => version.text = s);
        }
        
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            InstructionsModel.OnShowHowToPlayOverlay -= OnShowHowToPlayOverlay;
            PDFViewer.OnDocumentLoaded -= OnLoaded;
            PDFViewer.OnDocumentLoadFailed -= OnLoadedFailed;
            
            quickStartGuideAnimator.enabled = false;
            howToPlayAnimator.enabled = false;

            uIGeniusRenderTexture.Cleanup();
            DestroyGenius();
        }
        
        void OnShowHowToPlayOverlay()
        {
            segueClose.Perform();
        }
        
        void OnLoaded(PDFViewer sender, PDFDocument document)
        {
            Debug.Log("Loaded = " + sender.FilePath);
            // Hides the loading indicator that ButtonQuickStartGuideTapped showed, now that the
            // document is ready.
            LoadingView.Instance.Hide();
        }

        public void OnLoadedFailed(PDFViewer sender)
        {
            Debug.Log("Load failed = " + sender.FilePath);
            LoadingView.Instance.Hide();
            
            AlertData alert = new AlertData
            {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.ERROR_UNABLE_TO_LOAD_INSTRUCTIONS,
                ButtonTerms = new System.Collections.Generic.List<string>{Constants.TERM_OK}
            };
            
            ModalView.Instance.ShowAlert(alert);

            // After the alert, the player is returned to the main overlay.
            ClosePDFViewer();
        }
        
        void SpawnGenius(Action onComplete)
        {
            // Any existing instance is released first, so repeated appearances do not leave a
            // second character under geniusRect.
            DestroyGenius();

            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(CharacterData.CharacterName.CypherX), geniusRect).Completed += (handle) =>
            {
                genius = handle.Result;
                // Placed at the parent's origin and scaled uniformly by geniusRootBaseScale; a
                // value of 0.8 gives a scale of (0.8, 0.8, 0.8).
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                genius.transform.localScale = Vector3.one * geniusRootBaseScale;
                
                UIGenius uIGenius = genius.GetComponent<UIGenius>();
                uIGenius.AnimationInInstructionsView();
                
                onComplete?.Invoke();
            };
        }
        
        void DestroyGenius()
        {
            if (genius != null)
            {
                // Instances created with InstantiateAsync are released through Addressables rather
                // than destroyed directly.
                Addressables.ReleaseInstance(genius.gameObject);
                genius = null;
            }
        }
        
        string GetFilePath()
        {
            // The storage host base is joined directly to the configured relative path, with no
            // separator added.
            return Constants.STORAGE_HOST_BASE_URL + GlobalConfigModel.GlobalConfig.InstructionConfig.Url;
        }
        
        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");

            // Forced instructions always clear the force flag and close the view. Otherwise the
            // first close backs out of an open PDF, and only a second tap leaves the view.
            if (InstructionsModel.HasForceInstructions())
            {
                InstructionsController.DisableForceInstructions();
                segueClose.Perform();
            }
            else
            {
                InstructionsController.DisableForceInstructions();
                
                if (PDFViewer.gameObject.activeSelf)
                {
                    ClosePDFViewer();
                }
                else
                {
                    segueClose.Perform();
                }
            }
        }

        public void ButtonHowToPlayVideoTapped()
        {
            AudioController.PlaySound("Button Tap");
            
            // More than one entry opens the list overlay, exactly one plays its video directly,
            // and none shows an error alert. This count includes entries that HowToPlayOverlayView
            // leaves out as invalid.
            if (GlobalConfigModel.GlobalConfig.HowToPlayConfig.Count > 1)
            {
                InstructionsController.ShowHowToPlayOverlay();
            }
            else if (GlobalConfigModel.GlobalConfig.HowToPlayConfig.Count == 1)
            {
                VideoPlayerView.Instance.ShowVideo("howToPlayConfig.video", GlobalConfigModel.GlobalConfig.HowToPlayConfig[0].Video);
            }
            else
            {
                AlertData alert = new AlertData
                {
                    TitleTerm = Constants.TERM_ERROR,
                    MessageTerm = Constants.TERM_VIDEO_UNAVAILABLE,
                    ButtonTerms = new System.Collections.Generic.List<string>{Constants.TERM_OK}
                };
                ModalView.Instance.ShowAlert(alert);
            }
        }

        public void ButtonQuickStartGuideTapped()
        {
            if(!InstructionsModel.HasForceInstructions()) AudioController.PlaySound("Button Tap");
            
            mainOverlay.SetActive(false);
            // The loading indicator stays up until OnLoaded or OnLoadedFailed hides it.
            LoadingView.Instance.ShowStatic();
            PDFViewer.gameObject.SetActive(true);
            
            PDFViewer.PageFitting = PDFViewer.PageFittingType.ViewerWidth;
            PDFViewer.LoadDocumentFromWeb(GetFilePath());
        }

        void ClosePDFViewer()
        {
            PDFViewer.gameObject.SetActive(false);
            mainOverlay.SetActive(true);
        }
    }
}
