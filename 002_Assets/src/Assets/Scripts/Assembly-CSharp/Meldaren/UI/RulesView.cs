/*
 * A home-screen view for the rules section, with a PDF rules document, a how-to-play video entry,
 * version and license details, and an animated character. On appearing, it subscribes to PDF
 * viewer and language events. It keeps its content invisible until the character's asynchronous
 * spawn completes, and it opens the document at once if instructions are forced. startingPage is
 * set by an instructions-selection event that stays subscribed for the object's whole lifetime.
 * That page is passed to every PDF load and goes back to 0 when the viewer closes or the view
 * disappears. OnSelected sends each link, by prefix or exact match, to URL opening, a shop
 * purchase, a video, a config URL, an overlay or a segue.
 */
using System;
using System.Collections.Generic;
using Meldaren.Controllers;
using Meldaren.Data;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UIToolkit.UI;
using TMPro;
using UDVP;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
  public class RulesView : HomeBaseView
  {
    public GameRegistrationController GameRegistrationController;
    public GeniusesCatalogue GeniusCatalogue;

    [SerializeField] private PDFViewer PDFViewer;
    [SerializeField] private UIHomeHeader homeHeader;
    [SerializeField] private GameObject mainOverlay;
    [SerializeField] private Animator quickStartGuideAnimator;
    [SerializeField] private Animator howToPlayAnimator;
    [SerializeField] private TMP_Text version;
    [SerializeField] private BuildString buildString;
    [SerializeField] private GameObject licenseKeyGameObject;
    [SerializeField] private TMP_Text licenseKey;


    private GameObject genius;
    [SerializeField] private RectTransform geniusRect;
    [SerializeField] private float geniusRootBaseScale;
    [SerializeField] private UIGeniusRenderTexture uIGeniusRenderTexture;

    [SerializeField] CanvasGroup contentCanvasGroup;
    

    [SerializeField] GameObject AppVersion;
    [SerializeField] GameObject AppLicense;
    [SerializeField] UISegue segueToHomeRegisteredView;

    /// <summary>
    /// Page index passed to LoadDocumentFromWeb. It is reset to 0 by ClosePDFViewer and
    /// ViewWillDissappear, so a later opening starts at the first page unless
    /// OnViewInstructionsSelected sets it again.
    /// </summary>
    int startingPage = 0;
    
    public override void Awake()
    {
      base.Awake();
      // This subscription is made in Awake rather than ViewWillAppear, so a page chosen while the
      // view is hidden is still recorded. It is removed only in OnDestroy.
      InstructionsModel.OnViewInstructionsSelected += OnViewInstructionsSelected;
    }

    private void OnDestroy()
    {
      InstructionsModel.OnViewInstructionsSelected -= OnViewInstructionsSelected;

    }
    public override void ViewWillAppear(UIView sourceView = null)
    {
      base.ViewWillAppear(sourceView);

      // The content stays transparent until the SpawnGenius completion callback sets alpha to 1,
      // so the screen appears together with the character.
      contentCanvasGroup.alpha = 0;
      // These four subscriptions must stay paired with the removals in ViewWillDissappear, or
      // handlers would add up across appearances.
      PDFViewer.OnDocumentLoaded += OnLoaded;
      PDFViewer.OnDocumentLoadFailed += OnLoadedFailed;
      PDFViewer.OnCurrentPageChanged += OnInstructionsDocumentCurrentPageChanged;
      
      SettingsModel.OnLanguageUpdated += UpdateLanguageCode;
      homeHeader.Init();  
      mainOverlay.SetActive(true);     
      PDFViewer.gameObject.SetActive(false);
      quickStartGuideAnimator.enabled = true;
      howToPlayAnimator.enabled = true;
      // The license row is shown only when the access token differs from String.Empty.
      licenseKeyGameObject.SetActive(GameRegistrationModel.AccessToken != String.Empty);
      licenseKey.text = GameRegistrationModel.LicenseKey;
      SetBottomInfoActive(true);

      buildString.Load((s) =>
                        {
                          version.text = s;
                        }
                      );
      
      // The render texture is set up before the character spawns, and Cleanup in
      // ViewWillDissappear undoes it.
      uIGeniusRenderTexture.Init();
      SpawnGenius(() =>
      {
        contentCanvasGroup.alpha = 1;
      });

      // Forced instructions open the PDF straight away at startingPage. ViewWillDissappear calls
      // DisableForceInstructions, so the forcing applies to one appearance.
      if (InstructionsModel.HasForceInstructions())
      {
        ButtonQuickStartGuideTapped();
      }
    }

    public override void ViewWillDissappear()
    {
      base.ViewWillDissappear();
      PDFViewer.OnDocumentLoaded -= OnLoaded;
      PDFViewer.OnDocumentLoadFailed -= OnLoadedFailed;
      PDFViewer.OnCurrentPageChanged -= OnInstructionsDocumentCurrentPageChanged;
      SettingsModel.OnLanguageUpdated -= UpdateLanguageCode;
      quickStartGuideAnimator.enabled = false;
      howToPlayAnimator.enabled = false;
      uIGeniusRenderTexture.Cleanup();
      DestroyGenius();

      InstructionsController.DisableForceInstructions();
      this.startingPage = 0;
    }

    void OnViewInstructionsSelected(int page)
    {
      this.startingPage = page;
    }

    protected override void OnSelected(string link)
    {
      Debug.Log("Will launch link " + link);
      // Only the final switch assigns segue. Every other branch leaves it null, so nothing is
      // performed after that branch's own action.
      UISegue segue = null;
      // The "http" check comes first, so "https" links also open externally.
      if (link.StartsWith("http"))
      {
        // The link is trimmed and then escaped, so an inner space becomes %20.
        Application.OpenURL(Uri.EscapeUriString(link.Trim()));
      }
      else if (link.StartsWith("app://shopCategory?id="))
      {
        string idString = link.Substring("app://shopCategory?id=".Length);
        int id;
        if (int.TryParse(idString, out id))
        {
          CategoriesController.SelectCategoryToPurchase(id);
        }
      }
      else if (link.StartsWith("app://video?id="))
      {
        string videoId = link.Substring("app://video?id=".Length);
        ShowInstructionVideo(videoId);
      }
      else if (link.StartsWith("config"))
      {
        if (!link.StartsWith("config://")) return;

        string globalConfigType = link.Substring("config://".Length);
        if (globalConfigType == "whatsNewConfig")
        {
          if (!string.IsNullOrEmpty(Models.GlobalConfigModel.GlobalConfig.WhatsNewConfig.Url))
          {
            Application.OpenURL(Models.GlobalConfigModel.GlobalConfig.WhatsNewConfig.Url);
          }
          else
          {
            Debug.LogError("Empty global config link : whatsNewConfig");
          }
        }
        else
        {
          Debug.Log("Target global config " + link + " not implemented");
        }
      }
      else
      {
        switch (link)
        {
          case "app://shopView": segue = segueToShopView; break;
          case "app://rulesView": segue = segueToRulesView; break;
          case "app://storyVideoView": segue = segueToIntroView; break;
          // These two cases act directly and leave segue null.
          case "app://videosView": InstructionsController.ShowHowToPlayOverlay(); break;
          case "app://instructionsView": ButtonQuickStartGuideTapped(); break;
          default: Debug.Log("Target " + link + " not implemented"); break;
        }
      }

      if (segue != null)
      {
        segue.Perform();
      }
    }

    private void OnInstructionsDocumentCurrentPageChanged(PDFViewer sender, int oldpageindex, int newpageindex)
    {
      AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogRulesViewInstructionsDocumentPageChanged(oldpageindex, newpageindex);
    }

    private void UpdateLanguageCode(string countryCode)
    {
      // A language change reloads the document only while the PDF viewer is visible. It reloads
      // from GetFilePath at the current startingPage, and OnLoaded or OnLoadedFailed hides the
      // loading view again.
      if (PDFViewer.gameObject.activeSelf)
      {
        LoadingView.Instance.Show();
        PDFViewer.LoadDocumentFromWeb(GetFilePath(), this.startingPage);
      }
    }
    
    private void OnLoaded(PDFViewer sender, PDFDocument document)
    {
      Debug.Log("Loaded = " + sender.FilePath);
      LoadingView.Instance.Hide();

      AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogRulesViewInstructionsDocumentOpened();
    }

    public void OnLoadedFailed(PDFViewer sender)
    {
      Debug.Log("Load failed = " + sender.FilePath);
      LoadingView.Instance.Hide();
      // On a failed load the user sees an error alert. ClosePDFViewer then restores the main
      // overlay and resets startingPage.
      AlertData alertData = new AlertData()
      {
        TitleTerm = Constants.TERM_ERROR,
        MessageTerm = Constants.ERROR_UNABLE_TO_LOAD_INSTRUCTIONS,
        ButtonTerms = new List<string> {Constants.TERM_OK}
      };
      
      ModalView.Instance.ShowAlert(alertData);
      
      ClosePDFViewer();
    }

    string GetFilePath()
    {
      // The full URL is the storage base URL followed by the configured instruction path.
      return Constants.STORAGE_HOST_BASE_URL + Models.GlobalConfigModel.GlobalConfig.InstructionConfig.Url;
    }

    public void ButtonHomeTapped()
    {
      AudioController.PlaySound("Button Tap");
      segueToHomeRegisteredView.Perform();
    }

    public void ButtonSettingsTapped()
    {
      AudioController.PlaySound("Button Tap");
      segueToSoundSettingsView.Perform();
    }

    public void ButtonQuickStartGuideTapped()
    {
      AudioController.PlaySound("Button Tap");
      // The main overlay and bottom info are hidden while the PDF is shown. ClosePDFViewer
      // reverses each of these steps.
      mainOverlay.SetActive(false);
      LoadingView.Instance.ShowStatic();
      PDFViewer.gameObject.SetActive(true);
      // Pages are scaled to fit the viewer's width.
      PDFViewer.PageFitting = PDFViewer.PageFittingType.ViewerWidth;
      this.PDFViewer.LoadDocumentFromWeb(GetFilePath(), this.startingPage);
      SetBottomInfoActive(false);
      
    }

    public void ButtonHowToPlayVideoTapped()
    {
      AudioController.PlaySound("Button Tap");

      int howToPlayCount = Models.GlobalConfigModel.GlobalConfig.HowToPlayConfig.Count;
      // With more than one configured video the overlay list opens, with exactly one that video
      // plays directly, and with none an error alert is shown.
      if (howToPlayCount > 1)
      {
        segueToHowToPlayOverlay.Perform();
      }
      else if (howToPlayCount == 1)
      {
        VideoPlayerView.Instance.ShowVideo("howToPlayConfig.video", Models.GlobalConfigModel.GlobalConfig.HowToPlayConfig[0].Video);
      }
      else
      {
        AlertData alertData = new AlertData()
        {
          TitleTerm = Constants.TERM_ERROR,
          MessageTerm = Constants.TERM_VIDEO_UNAVAILABLE,
          ButtonTerms = new List<string> {Constants.TERM_OK}
        };
        
        ModalView.Instance.ShowAlert(alertData);
      }
    }

    /// <summary>
    /// Any previous character is released first, so only one instance exists. InstantiateAsync
    /// parents it under geniusRect in local space and tracks the handle, which lets DestroyGenius
    /// release it through ReleaseInstance. On completion the character is centred and scaled
    /// uniformly: a geniusRootBaseScale of 0.8 gives a localScale of (0.8, 0.8, 0.8). Its
    /// instructions-view animation then starts before onComplete runs.
    /// </summary>
    void SpawnGenius(Action onComplete)
    {
      DestroyGenius();
      
      Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(CharacterData.CharacterName.CatBoy), geniusRect, false, true).Completed += (handle) =>
      {
        genius = handle.Result;
        genius.transform.SetParent(this.geniusRect);
        genius.transform.localPosition = Vector3.zero;
        genius.transform.localScale = Vector3.one * geniusRootBaseScale;
        genius.GetComponent<UIGenius>().AnimationInInstructionsView();
        onComplete?.Invoke();
        
      };
    }

    void DestroyGenius()
    {
      if (genius != null)
      {
        // ReleaseInstance destroys the instance and releases its addressable reference, and the
        // field is then cleared so a repeat call does nothing.
        Addressables.ReleaseInstance(genius.gameObject);
        genius = null;
      }
    }
    /// <summary>
    /// Toggles the version and license objects together. They are hidden while the PDF is open and
    /// shown otherwise.
    /// </summary>
    private void SetBottomInfoActive(bool isActive)
    {
      AppVersion.gameObject.SetActive(isActive);
      AppLicense.gameObject.SetActive(isActive);
    }
    private void ClosePDFViewer()
    {
      PDFViewer.gameObject.SetActive(false);
      SetBottomInfoActive(true);
      mainOverlay.SetActive(true);
      this.startingPage = 0;
    }
    public void ButtonCloseTapped()
    {
      AudioController.PlaySound("Button Tap");
      ClosePDFViewer();
    }
  }
}
