/*
 * Runs the home screen shown before the game is registered. ViewWillAppear subscribes to model
 * events, reads device volume and free storage through a temporary native component, and then
 * plays the intro animation or builds the final layout at once. When the intro ends
 * (OnAnimationCompleted) or the SetDefaultState timeline runs, the view shows the force-update
 * prompt once per run through the shared Constants.FORCEUPDATE_POPUP flag, or otherwise checks for
 * a saved game. A saved game starts an automatic reconnect: reconnect data gives the room name,
 * the saved game is loaded, OnGameLoaded calls JoinRoom (connecting to Photon first if needed),
 * and the join result moves to the join or reconnect view or shows an alert. The roomName and
 * autoJoin fields carry state between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    /// <summary>
    /// The public model and controller fields are dereferenced without null checks in
    /// ViewWillAppear and the handlers, so they must be assigned before the view first appears.
    /// </summary>
    public class HomeUnregisteredView : UIView
    {
        public GlobalConfigModel GlobalConfigModel;
        public VideoModel VideoModel;
        public VideoController VideoController;
        public HomeModel HomeModel;
        public HomeController HomeController;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public AudioController AudioController;
        public GameModel GameModel;
        public GameController GameController;
        public GameSetupModel GameSetupModel;
        public GameSetupController GameSetupController;
        public GameRegistrationModel GameRegistrationModel;
        public GameRegistrationController GameRegistrationController;
        public SettingsModel SettingsModel;
        public SettingsController SettingsController;
        public InstructionsModel InstructionsModel;
        public InstructionsController InstructionsController;
        public AdvertisementModel AdvertisementModel;
        public CategoriesModel CategoriesModel;
        
        [SerializeField]
        private GameObject rejoinButton;
        [SerializeField]
        private RectTransform buyButtonRect;
        [SerializeField]
        private RectTransform spotlightRect;
        [SerializeField]
        private TMP_Text languageCode;
        [SerializeField]
        private GameObject buttonClose;
        /// <summary>
        /// Animated buttons that are initialised, reset and stopped together; in SetDefaultState
        /// their animators are switched on one by one, 0.3 seconds apart.
        /// </summary>
        [SerializeField]
        private List<UIHomeAnimatedButton> buttons;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private GameObject lightLayer;
        [SerializeField]
        private GameObject logoNormal;
        [SerializeField]
        private GameObject tint;
        [SerializeField]
        private GameObject lights;
        [SerializeField]
        private GameObject spotlight;
        [SerializeField]
        private CanvasGroup buttonsCanvasGroup;
        [SerializeField]
        private GameObject buyButtonFrame;
        /// <summary>
        /// Each entry gets the BuyGameButton text from the global config, both on appear and
        /// whenever the config is updated.
        /// </summary>
        [SerializeField]
        private List<TMP_Text> buyButtonCopies;
        /// <summary>
        /// Button labels are hidden (alpha 0) on appear and shown again by AdjustFontSize once they
        /// all share the smallest font size.
        /// </summary>
        [SerializeField]
        private List<TMP_Text> buttonsCopy;
        
        [SerializeField]
        private UISegue segueToRegisterGameView;
        [SerializeField]
        private UISegue segueToReconnectView;
        [SerializeField]
        private UISegue segueToJoinGameView;
        [SerializeField]
        private UISegue segueToHomeRegisterView;
        [SerializeField]
        private UISegue segueToRulesView;
        [SerializeField]
        private UISegue segueToJoinGameOverlay;
        [SerializeField]
        private UISegue segueToRegisterGameOverlay;
        [SerializeField]
        private UISegue segueToFirstGameInfoPopupView;
        [SerializeField]
        private UISegue segueToHowToPlayOverlay;
        
        /// <summary>
        /// Room to join. It is set from reconnect data or by JoinRoom, read by OnServerConnected
        /// and OnGameLoaded, and cleared on disappear and after a failed join.
        /// </summary>
        private string roomName;
        /// <summary>
        /// True while a reconnect started by AutoReconnectToGame is pending; it makes OnGameLoaded
        /// and OnJoinedRoomFailedEvent stop quietly instead of joining again or showing alerts.
        /// </summary>
        private bool autoJoin;
        /// <summary>
        /// Timeline built by SetDefaultState; it is killed before each rebuild so only one staged
        /// reveal runs at a time.
        /// </summary>
        private Sequence sequence;
        private Coroutine waitToOpenUrlCoroutine;
        /// <summary>
        /// Set when the buy URL is opened and consumed on the next resume in OnApplicationPause, so
        /// the metric is logged once per opened URL.
        /// </summary>
        private bool wasCommingBackAfterOpenedUrl;
        /// <summary>
        /// Once true, later appearances skip the intro and use SetDefaultState.
        /// </summary>
        private bool hasAnimationPlayed;
        /// <summary>
        /// Both warning flags are per instance, so each warning shows at most once while this view
        /// object exists.
        /// </summary>
        private bool memoryWarningShown;
        private bool lowVolumeWarningShown;
    
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            VideoModel.ReleaseGameplayVideos();
            
            GlobalConfigModel.OnGlobalConfigUpdated += OnGlobalConfigUpdated;
            AdvertisementModel.OnAdvertisementsLoaded += OnRegisteredAdvertisementsLoaded;
            GameRegistrationModel.OnLicenseSet += OnLicenseSet;
            PhotonModel.OnJoinedRoomSuccessEvent += OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent += OnJoinedRoomFailedEvent;
            // Removing before adding keeps a single GoToHome subscription even when this method
            // runs several times; ViewDisappeared leaves it in place, while
            // WaitForCategoriesLoaded removes it.
            PhotonModel.OnGoToHome -= GoToHome;
            PhotonModel.OnGoToHome += GoToHome;
            GameModel.OnGameSaveDeleted += OnGameSaveDeleted;
            SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
            InstructionsModel.OnViewInstructionsSelected += OnViewInstructionsSelected;
            InstructionsModel.OnShowHowToPlayOverlay += OnShowHowToPlayOverlay;
            InstructionsModel.OnShowRulesView += OnShowRulesView;
            InstructionsModel.OnCloseHowToPlayOverlay += OnCloseHowToPlayOverlay;
            GameModel.OnGameLoaded += OnGameLoaded;
            GameModel.OnGameLoadedFailed += OnGameLoadedFailed;
            VideoModel.OnCloseVideoPlayer += OnCloseVideoPlayer;
            HomeModel.OnShowInstructions += OnShowInstructions;
            GameSetupModel.OnJustPlay += OnJustPlaySelected;
            
            foreach (TMP_Text copy in buyButtonCopies)
            {
                copy.text = GlobalConfigModel.GlobalConfig.HomeViewConfig.BuyGameButton;
            }
            
            // The native component is added only for these readings. If any step throws, volume
            // stays 0 and is treated like a muted device below.
            global::Utilities.NativeUtilsWrapper nativeUtilsWrapper = null;
            float volume = 0;
            try
            {
                nativeUtilsWrapper = gameObject.AddComponent<global::Utilities.NativeUtilsWrapper>();
                nativeUtilsWrapper.Setup();
                volume = nativeUtilsWrapper.GetVolumeLevel();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            // On a first appearance with volume 0, the flag is set before the check below, so Init
            // runs and then SetDefaultState replaces the intro. Example: volume 0 gives Init then
            // SetDefaultState; volume 0.5 gives Init, then Animate after one second; any later
            // appearance goes straight to SetDefaultState.
            if (volume == 0 && !hasAnimationPlayed)
            {
                hasAnimationPlayed = true;
                Init();
            }

            if (!hasAnimationPlayed)
            {
                Init();
                // Unity's Invoke calls Animate one second later, and Animate switches on the
                // animator that Init turned off.
                Invoke(nameof(Animate), 1f);
            }
            else
            {
                SetDefaultState();
            }
            
            // Labels stay invisible until AdjustFontSize has equalised their sizes and set alpha
            // back to 1.
            foreach (TMP_Text copy in buttonsCopy)
            {
                copy.alpha = 0;
            }

            SetUserProperties();

            StartCoroutine(nameof(AdjustFontSize));
            // Stops the timer sounds and any other music, so only the unregistered ambience
            // remains.
            AudioController.StopSound("Main Timer Ending (Louder)");
            AudioController.StopSound("Main Timer Ending (Lower)");
            AudioController.StopSound("Ring Timer Ending (Louder)");
            AudioController.StopSound("Final Question Timer Ending (Louder)");
            AudioController.StopOtherMusic("Unregistered ambience");
            AudioController.PlayMusic("Unregistered ambience");
            AudioController.DestroyAllVoiceObjects();

            try
            {
                // The 0.2 threshold also catches the 0 left by a failed native read, so a failure
                // shows the sound-on toast as well, at most once per instance.
                if (volume < 0.2f && !lowVolumeWarningShown)
                {
                   lowVolumeWarningShown = true;
                    ToastNotificationView.Instance.ShowSoundOn();
                }
                
                if (nativeUtilsWrapper != null)
                {
                    // Free space is read only if the component was created, and the component is
                    // removed right after. Negative values skip the alert; 0 to 299 MB shows it.
                    // Example: 250 shows the storage alert, 300 does not.
                    long freeSpace = nativeUtilsWrapper.GetFreeSpaceMB();
                    Destroy(nativeUtilsWrapper);
                
                    Debug.Log($"Free storage is {freeSpace}MB");
                    if (freeSpace >= 0 && freeSpace < 300)
                    {
                        ModalView.Instance.ShowStorageAlmostFullAlert();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The loading overlay shown here for a saved game is hidden later by a join result, a
        /// reconnect error, GoToHome or WaitForCategoriesLoaded.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            
            if (GameModel.IsGameSaved())
            {
                LoadingView.Instance.Show();
            }
        }
        
        /// <summary>
        /// Removes every handler added in ViewWillAppear except GoToHome, and forgets the room name
        /// so a later appearance starts clean.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            
            GlobalConfigModel.OnGlobalConfigUpdated -= OnGlobalConfigUpdated;
            AdvertisementModel.OnAdvertisementsLoaded -= OnRegisteredAdvertisementsLoaded;
            GameRegistrationModel.OnLicenseSet -= OnLicenseSet;
            PhotonModel.OnJoinedRoomSuccessEvent -= OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent -= OnJoinedRoomFailedEvent;
            GameModel.OnGameLoaded -= OnGameLoaded;
            GameModel.OnGameLoadedFailed -= OnGameLoadedFailed;
            GameModel.OnGameSaveDeleted -= OnGameSaveDeleted;
            SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
            InstructionsModel.OnViewInstructionsSelected -= OnViewInstructionsSelected;
            InstructionsModel.OnShowHowToPlayOverlay -= OnShowHowToPlayOverlay;
            InstructionsModel.OnShowRulesView -= OnShowRulesView;
            InstructionsModel.OnCloseHowToPlayOverlay -= OnCloseHowToPlayOverlay;
            VideoModel.OnCloseVideoPlayer -= OnCloseVideoPlayer;
            HomeModel.OnShowInstructions -= OnShowInstructions;
            GameSetupModel.OnJustPlay -= OnJustPlaySelected;
            
            roomName = "";
        }

        /// <summary>
        /// Resets the background, stops the button animations and restores the 68 font cap before
        /// the view leaves.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            HomeController.ResetAnimatedBackgroundPosition();
            
            foreach (var button in buttons)
            {
                button.DisableAnimation();
            }
            
            ResetFontSize();
        }

        /// <summary>
        /// Only the "JoinGame" action is handled; any other action string is ignored.
        /// </summary>
        void OnJustPlaySelected(string action)
        {
            if (action == "JoinGame")
            {
                segueToJoinGameOverlay.Perform();
            }
        }

        /// <summary>
        /// Selects instructions page 0 before opening the rules view.
        /// </summary>
        void OnShowInstructions()
        {
            InstructionsController.ViewInstructions(0);
            segueToRulesView.Perform();
        }
        
        /// <summary>
        /// The how-to-play overlay opens only when the config holds more than one entry; with a
        /// single entry, closing the video does nothing here.
        /// </summary>
        void OnCloseVideoPlayer()
        {
            if (GlobalConfigModel.GlobalConfig.HowToPlayConfig.Count > 1)
            {
                segueToHowToPlayOverlay.Perform();
            }
        }
        
        void OnCloseHowToPlayOverlay()
        {
            segueToRulesView.Perform();
        }
        
        void OnShowHowToPlayOverlay()
        {
            segueToHowToPlayOverlay.Perform();
        }

        void OnShowRulesView()
        {
            segueToRulesView.Perform();
        }
        
        /// <summary>
        /// The advertisement data is not used; it only starts the wait for categories.
        /// </summary>
        private void OnRegisteredAdvertisementsLoaded(AdvertisementsData data)
        {
            StartCoroutine(nameof(WaitForCategoriesLoaded));
        }
        
        /// <summary>
        /// WaitUntil checks every frame until categories exist, then hides loading, drops the
        /// GoToHome subscription, switches music and moves to the registered home view with the
        /// welcome message.
        /// </summary>
        IEnumerator WaitForCategoriesLoaded()
        {
            yield return (new WaitUntil(() => CategoriesModel.Categories != null));
            
            LoadingView.Instance.Hide();
            
            PhotonModel.OnGoToHome -= GoToHome;
            AudioController.PlayMusic("StartScreenMusic");
            
            segueToHomeRegisterView.Perform();
            ShowWelcomeMessage();
        }

        void OnGlobalConfigUpdated()
        {
            foreach (TMP_Text copy in buyButtonCopies)
            {
                copy.text = GlobalConfigModel.GlobalConfig.HomeViewConfig.BuyGameButton;
            }
        }

        void OnGameSaveDeleted()
        {
            if (rejoinButton != null)
            {
                rejoinButton.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// The automatic reconnect starts only when a save exists and the rejoin button is
        /// assigned.
        /// </summary>
        void CheckSavedGame()
        {
            if (GameModel.IsGameSaved())
            {
                if (rejoinButton != null)
                    AutoReconnectToGame();
            }
        }
        
        void OnLicenseSet()
        {
            segueToRegisterGameView.Perform();
        }
        
        /// <summary>
        /// One-shot handler: JoinRoom adds it when not connected, and it removes itself first so
        /// later connections don't trigger another join.
        /// </summary>
        void OnServerConnected()
        {
            PhotonModel.OnServerConnected -= OnServerConnected;
            if (!string.IsNullOrEmpty(roomName))
            {
                JoinRoom(roomName);
            }
        }
        
        /// <summary>
        /// Loads made for the save game itself are ignored. If an automatic join is pending but
        /// PlayerPrefs no longer has "PlayedRoomId", the join is abandoned; otherwise the
        /// remembered room is joined.
        /// </summary>
        void OnGameLoaded(bool isLoadForSaveGame)
        {
            if (isLoadForSaveGame)
            {
                return;
            }
            
            if (autoJoin && !PlayerPrefs.HasKey("PlayedRoomId"))
            {
                // callback to abort auto reset if we already left the gameplay
                autoJoin = false;
                return;
            }
            
            JoinRoom(roomName);
        }

        /// <summary>
        /// Shows a warning with a single OK button when the locally saved game can't be loaded.
        /// </summary>
        void OnGameLoadedFailed()
        {
            var buttonTerms = new List<string>
            {
                Constants.TERM_OK
            };
            var alertData = new AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_LOCALLY_SAVED_DATA_IS_NOT_PROPER,
                ButtonTerms = buttonTerms
            };
            ModalView.Instance.ShowAlert(alertData, true, null);
        }
        
        /// <summary>
        /// Reconnect data is saved from the room only if none exists yet. A remote player who is
        /// exiting has message passing turned off and goes to the reconnect view; everyone else
        /// goes to the join view.
        /// </summary>
        void OnJoinedRoomSuccessEvent(string roomName)
        {
            autoJoin = false;
            LoadingView.Instance.Hide();
            if (!ReconnectController.Instance.HasReconnectData)
            {
                ReconnectController.Instance.SaveReconnectDataFromRoom();
            }

            if (ReconnectController.Instance.IsExitingRemotePlayer)
            {
                PhotonController.MessagePassing(false);
                segueToReconnectView.Perform();
                return;
            }
            
            segueToJoinGameView.Perform();
        }

        /// <summary>
        /// Logs both room names, then clears roomName. Code -1 returns with no alert, and a pending
        /// automatic join is cancelled silently; every other failure shows an alert.
        /// </summary>
        void OnJoinedRoomFailedEvent(int returnCode, string message)
        {
            LoadingView.Instance.Hide();
            Debug.Log("Store Room Name : " + PlayerPrefs.GetString("PlayedRoomId"));
            Debug.Log("Join Room Name : " + roomName);
            roomName = "";
            
            if (returnCode == -1)
            {
                return;
            }
            
            if (autoJoin)
            {
                // callback to abort auto join
                autoJoin = false;
                return;
            }
            
            var buttonTerms = new List<string>
            {
                Constants.TERM_OK
            };
            
            // For code 32758 the message is replaced, and the second ShowAlert argument below is
            // true only for this code.
            if (returnCode == 32758)
            {
                message = Constants.TERM_PLEASE_MAKE_SURE_THE_GAME_HOST_HAS_OPENED_THE_GAME_BEFORE_CONNECTING;
                
                // The default OK list is replaced. With a save the buttons become [LEAVE_GAME,
                // TRY_AGAIN]; without one, [OK]. Insert at 0 on the empty list acts like Add.
                buttonTerms = new List<string>();

                if (GameModel.IsGameSaved())
                {
                    buttonTerms.Insert(0, Constants.TERM_LEAVE_GAME);
                    buttonTerms.Add(Constants.TERM_TRY_AGAIN);
                }
                else
                {
                    buttonTerms.Insert(0, Constants.TERM_OK);
                }
            }

            AlertData alertData = new AlertData
            {
                TitleTerm = Constants.TERM_UNABLE_TO_JOIN_GAME,
                MessageTerm = message,
                ButtonTerms = buttonTerms
            };
            ModalView.Instance.ShowAlert(alertData, returnCode == 32758, (string term) =>
            {
                // Leave Game opens the confirmation after a 0.2-second DOTween delay; Try Again
                // reruns CheckSavedGame, which restarts the automatic reconnect.
                if (term == Constants.TERM_LEAVE_GAME)
                {
                    DOTween.Sequence().AppendInterval(0.2f).OnComplete(() =>
                    {
                        LeaveGamePopUp();
                    });
                }
                else if (term == Constants.TERM_TRY_AGAIN)
                {
                    CheckSavedGame();
                }
            });
        }

        /// <summary>
        /// OK deletes the save through GameController; Cancel goes back to CheckSavedGame and the
        /// reconnect attempt.
        /// </summary>
        void LeaveGamePopUp()
        {
           
            var alertData = new AlertData
            {
                TitleTerm = Constants.TERM_LEAVE_GAME,
                MessageTerm = Constants.TERM_WANT_TO_LEAVE_THE_GAME,
                ButtonTerms = new List<string>
                {
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                },
            };
            ModalView.Instance.ShowAlert(alertData, true, (string term) =>
            {
                if (term == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                }
                else if (term == Constants.TERM_CANCEL)
                {
                    CheckSavedGame();
                }
            });
        }
        
        /// <summary>
        /// Hides loading in every case; only the background case replays the appearance steps by
        /// hand, in the same order the view lifecycle uses.
        /// </summary>
        void GoToHome(bool isInBackground)
        {
            LoadingView.Instance.Hide();
            
            // Case when photon server error in background and we restarted the game via call
            if (isInBackground)
            {
                ViewWillAppear();
                SetVisible(true);
                ViewAppeared();
            }
        }
        
        #region Auto Reconnect

        /// <summary>
        /// While joining is not allowed, the method schedules itself again every second with no
        /// retry limit. Once allowed, a successful load of reconnect data stores the room and loads
        /// the saved game, which leads to OnGameLoaded and JoinRoom; an error deletes the save.
        /// </summary>
        void AutoReconnectToGame()
        {
            if (PhotonController.IsAllowedToJoin)
            {
                autoJoin = true;
                ReconnectController.Instance.LoadReconnectData((string roomName, string hostPlayerId) =>
                {
                    this.roomName = roomName;
                    GameController.LoadGameFromSavedFile();
                }, error =>
                {
                    LoadingView.Instance.Hide();
                    GameController.DeleteGameSave();
                    Debug.Log("LoadReconnectData " + error);
                });
            }
            else
            {
                DOTween.Sequence().AppendInterval(1).OnComplete(() =>
                {
                    AutoReconnectToGame();
                });
            }
        }
        
        /// <summary>
        /// Joins directly when connected; otherwise it connects first and lets OnServerConnected
        /// join the stored room.
        /// </summary>
        private void JoinRoom(string roomName)
        {
            LoadingView.Instance.Show();
            this.roomName = roomName;
            
            if (PhotonController.IsConnected)
            {
                PhotonController.JoinRoom(roomName);
            }
            else
            {
                PhotonModel.OnServerConnected += OnServerConnected;
                PhotonController.Connect();
            }
        }
        
        #endregion
        
        /// <summary>
        /// A null response means no update is needed: the memory warning shows once and the
        /// saved-game check runs. Otherwise a single-button alert opens the update link and
        /// ForceUpdate runs again one second later, so the alert returns while an update is still
        /// required.
        /// </summary>
        void ForceUpdate()
        {
            var response = SettingsModel.NeedForcedUpdate();
            if (response == null)
            {
                if (!memoryWarningShown)
                {
                    memoryWarningShown = true;
                    ShowMemoryWarningIfBelow();
                }
                CheckSavedGame();
                return;
            }
            
            var alertData = new AlertData
            {
                TitleTerm = response.Message,
                MessageTerm = response.Heading,
                ButtonTerms = new List<string>
                {
                    Constants.TERM_UPDATE
                }
            };
            ModalView.Instance.ShowAlert(alertData, false, (string button) =>
            {
                Debug.Log("Open store: " + response.UpdateLink);
                Application.OpenURL(response.UpdateLink);
                Invoke(nameof(ForceUpdate), 1);
            });
        }

        #region Button events

        /// <summary>
        /// For a first game, the join choice and the announcement are recorded around the info
        /// popup; later games open the join overlay directly.
        /// </summary>
        public void ButtonJoinGameTapped()
        {
            AudioController.PlaySound("Button Tap");

            if (GameSetupModel.IsFirstGame())
            {
                GameSetupController.JoinGameSelected();
                segueToFirstGameInfoPopupView.Perform();
                GameSetupController.StoreFirstGameAnnouncement();
            }
            else
            {
                segueToJoinGameOverlay.Perform();
            }
        }
        
        public void ButtonRegisterGameTapped()
        {
            AudioController.PlaySound("Button Tap");
            
            segueToRegisterGameOverlay.Perform();
        }

        /// <summary>
        /// Clearing autoJoin makes this a user-started join, so a join failure shows alerts. Unlike
        /// the automatic path, an error here keeps the save.
        /// </summary>
        public void ButtonRejoinTapped()
        {
            autoJoin = false;
            AudioController.PlaySound("Button Tap");
            ReconnectController.Instance.LoadReconnectData((roomName, hostPlayerId) =>
            {
                this.roomName = roomName;
                GameController.LoadGameFromSavedFile();
            }, error =>
            {
                LoadingView.Instance.Hide();
                Debug.Log("LoadReconnectData " + error);
            });
        }
        
        /// <summary>
        /// Opens the rules view whatever page value arrives.
        /// </summary>
        void OnViewInstructionsSelected(int page)
        {
            segueToRulesView.Perform();
        }
        
        /// <summary>
        /// A new language can change label widths, so the font sizes are equalised again.
        /// </summary>
        void OnLanguageUpdated(string countryCode)
        {
            languageCode.text = countryCode;
            
            StartCoroutine(nameof(AdjustFontSize));
        }

        public void ButtonRegionTapped()
        {
            AudioController.PlaySound("Button Tap");
            SelectRegionView.Instance.Show();
        }

        public void ButtonHowToPlayTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToRulesView.Perform();
        }

        /// <summary>
        /// Restarting the coroutine means quick repeated taps open the URL once, 0.3 seconds after
        /// the last tap.
        /// </summary>
        public void ButtonBuyGameTapped()
        {
            AudioController.PlaySound("Button Tap");
            if (waitToOpenUrlCoroutine != null)
            {
                StopCoroutine(waitToOpenUrlCoroutine);
            }
            waitToOpenUrlCoroutine = StartCoroutine(WaitAndOpenUrlForButtonFeedback());
        }

        /// <summary>
        /// The short wait lets the tap feedback play. A null URL does nothing and leaves the
        /// analytics flag unset.
        /// </summary>
        private IEnumerator WaitAndOpenUrlForButtonFeedback()
        {
            yield return (new WaitForSeconds(0.3f));
            if (GlobalConfigModel.GlobalConfig.HomeViewConfig.BuyGameUrl != null)
            {
                wasCommingBackAfterOpenedUrl = true;
                Application.OpenURL(GlobalConfigModel.GlobalConfig.HomeViewConfig.BuyGameUrl);
            }
        }

        #endregion

        /// <summary>
        /// Starts the intro by turning on the animator that Init switched off.
        /// </summary>
        void Animate()
        {
            AudioController.PlaySound("Unregistered flicker");
            AudioController.PlayMusic("Unregistered ambience");
            animator.enabled = true;
        }

        /// <summary>
        /// Unity calls this with false when the app resumes, so returning from the buy page logs
        /// the metric once.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == false && wasCommingBackAfterOpenedUrl)
            {
                wasCommingBackAfterOpenedUrl = false;
                AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogBuyGameUrlOpened();
            }
        }

        /// <summary>
        /// Resets the buttons, shows the rejoin button only when a save exists, and marks the intro
        /// as played. The force-update prompt runs only the first time in the run, because the flag
        /// on Constants is shared; after that only the saved-game check runs.
        /// </summary>
        public void OnAnimationCompleted()
        {
            foreach (var button in buttons)
            {
                button.SetDefaultState();
            }

            if (rejoinButton != null)
            {
                rejoinButton.SetActive(GameModel.IsGameSaved());
            }
            
            hasAnimationPlayed = true;
            
            if (Constants.FORCEUPDATE_POPUP == false)
            {
                ForceUpdate();
                Constants.FORCEUPDATE_POPUP = true;
            }
            else
            {
                CheckSavedGame();
            }
        }

        /// <summary>
        /// GetInt returns 0 for a missing key, so region selection appears on the first run and
        /// then stays off once 1 is stored.
        /// </summary>
        public void CheckForForceRegion()
        {
            if (PlayerPrefs.GetInt(Constants.FORCE_REGION_SELECTION) != 1)
            {
                SelectRegionView.Instance.Show();
                PlayerPrefs.SetInt(Constants.FORCE_REGION_SELECTION, 1);
            }
        }
        
        /// <summary>
        /// Prepares the intro: the light layer is hidden and the animator is off until Animate. The
        /// close button shows only on the Windows player, and the spotlight moves to the buy
        /// button's x while keeping its own y.
        /// </summary>
        private void Init()
        {
            foreach (var button in buttons)
            {
                button.Init();
            }
            lightLayer.SetActive(false);
            animator.enabled = false;
            languageCode.text = SettingsModel.SelectedLanguage;
            buttonClose.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
            spotlightRect.anchoredPosition = new Vector2(buyButtonRect.anchoredPosition.x, spotlightRect.anchoredPosition.y);
            HomeController.SetUnregisterInitState();
            
            if (buttonClose != null)
            {
                buttonClose.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
            }
        }

        public void OnCloseAppTapped()
        {
            Debug.Log("Quit application");
            Application.Quit();
        }
        /// <summary>
        /// Builds the final layout without the intro, then reveals the buttons on a timeline.
        /// Example with three buttons: the animators turn on at 0.6, 0.9 and 1.2 seconds, region
        /// selection is checked at 1.7 seconds, and the force-update or saved-game check runs at
        /// 2.7 seconds.
        /// </summary>
        void SetDefaultState()
        {
            AudioController.PlayMusic("Unregistered ambience");
            lightLayer.SetActive(false);
            animator.enabled = false;
            if (buttonClose != null)
            {
                buttonClose.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
            }

            if (rejoinButton != null)
            {
                rejoinButton.SetActive(GameModel.IsGameSaved());
            }
            
            HomeController.SetUnregisterInitState();
            
            foreach (var button in buttons)
            {
                button.Init();
                button.Animator.enabled = false;
                button.AnimatedFrame.SetActive(true);
            }
            
            foreach (var button in buttons)
            {
                button.SetDefaultState();
            }
            
            logoNormal.SetActive(true);
            tint.SetActive(false);
            lights.SetActive(true);
            spotlight.SetActive(true);
            buttonsCanvasGroup.blocksRaycasts = true;
            buyButtonFrame.SetActive(true);
            
            // Killing the previous sequence stops an earlier timeline from running its callbacks
            // alongside the new one.
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.AppendInterval(0.6f);
            
            for (int i=0; i<buttons.Count; i++)
            {
                // The button is declared inside the loop, so each callback captures its own button
                // rather than the last one.
                var button = buttons[i];
                sequence.AppendCallback(() =>
                {
                    button.Animator.enabled = true;
                });
                sequence.AppendInterval(0.3f);
            }
            sequence.AppendInterval(0.2f).AppendCallback(() =>
            {
                CheckForForceRegion();
            });    
            sequence.AppendInterval(1f).AppendCallback(() =>
            {
                if (Constants.FORCEUPDATE_POPUP == false)
                {
                    ForceUpdate();
                    Constants.FORCEUPDATE_POPUP = true;
                }
                else
                {
                    CheckSavedGame();
                }
            });
            
        }

        /// <summary>
        /// Shows an alert with no buttons and an empty callback, and only when memory is below the
        /// minimum.
        /// </summary>
        void ShowMemoryWarningIfBelow()
        {
            if (MemoryInfo.IsBelowMinimum())
            {
                AlertData alertData = new AlertData
                {
                    TitleTerm = Constants.TERM_LOW_MEMORY_TITLE,
                    MessageTerm = Constants.TERM_LOW_MEMORY_MESSAGE,
                };
                ModalView.Instance.ShowAlert(alertData, true, (string term) =>
                {

                });
            }
        }

        /// <summary>
        /// The alert appears only when a response with a non-null message arrives; a failed request
        /// only logs a warning.
        /// </summary>
        void ShowWelcomeMessage()
        {
            SettingsController.ShowMessage((Models.ApiModel.GetMessageResponse response) =>
            {
                if (response != null && response.ResponseData.Message != null)
                {
                AlertData alertData = new AlertData
                {
                  TitleTerm = response.ResponseData.Heading,
                  MessageTerm = response.ResponseData.Message,
                  ButtonTerms = new List<string>
                      {
                          Constants.TERM_OK
                      },
                };
                ModalView.Instance.ShowAlert(alertData, false, (string term) =>
                {
                    // everything works fine the message was just shown
                });
                }
            }, response =>
            {
                Debug.LogWarning("Can't show message: " + response);
            });
        }

        /// <summary>
        /// Marks analytics as unregistered, flags debug builds as development, and clears player
        /// properties.
        /// </summary>
        void SetUserProperties()
        {
            AnalyticsModel analyticsModel = AnalyticsController.Instance.AnalyticModel;
            analyticsModel.SetDevelopmentProperty(Debug.isDebugBuild == true);
            analyticsModel.SetRegistrationProperty("unregistered");
            analyticsModel.ResetPlayersProperties();
        }
        
        /// <summary>
        /// Waits one frame, resets the cap to 68, then waits three more frames so the labels lay
        /// out against that cap. It then takes the smallest size among active labels, starting from
        /// 68, as the cap for every label and reveals them all. Example: active sizes 68, 54 and 60
        /// give every label a maximum of 54; inactive labels are not measured but are still capped
        /// and shown.
        /// </summary>
        IEnumerator AdjustFontSize()
        {
            float lowestFontSize = 68f;
            yield return new WaitForEndOfFrame();
            ResetFontSize();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            for (var i = 0; i < buttonsCopy.Count; i++)
            {
                float itemSize = buttonsCopy[i].fontSize;
                if (itemSize < lowestFontSize && buttonsCopy[i].IsActive())
                {
                    lowestFontSize = itemSize;
                }
            }
 
            foreach (var text in buttonsCopy)
            {
               text.fontSizeMax = lowestFontSize;
               text.alpha = 1;
            }
        }

        /// <summary>
        /// 68 matches the starting value in AdjustFontSize, so each measurement begins from the
        /// same cap.
        /// </summary>
        void ResetFontSize()
        {
            foreach (var text in buttonsCopy)
            {
               text.fontSizeMax = 68;
            }
        }
    }
}
