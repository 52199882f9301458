/*
 * Home screen for a signed-in user. Each time it appears it attaches handlers to the Photon, game,
 * config, advertisement and instruction models, resets music and sounds, fills the header and
 * content buttons, and runs one of two startup checks: the forced-update gate on the first
 * appearance, or the saved-game check after that. It also loads the user's players to queue
 * default inbox messages, and reads device volume and free storage. Resuming a saved game is a
 * chain of calls: CheckSavedGame, AutoReconnectToGame, LoadGameFromSavedFile, the OnGameLoaded
 * event, JoinRoom, then the join success or failure handler. The roomName, hostId and autoJoin
 * fields carry state between these asynchronous steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using static Meldaren.Models.ApiModel;
using TMPro;
using UDVP;
using UIToolkit.UI;
using UnityEngine;
using Utilities;

namespace Meldaren.UI
{
    public class HomeRegisteredView : HomeBaseView
    {
        #region StatesDisabledOverride

        /// <summary>
        /// Runs on every appearance, including the manual call from GoToHome, so every subscription
        /// made here is matched by a removal in ViewDisappeared. GoToHome is the exception:
        /// ViewDisappeared leaves it attached, so it can still reach this view while the view is
        /// hidden.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            // Release video textures from gameplay videos
            VideoModel.ReleaseGameplayVideos();
            
            // GoToHome is removed before it is added, so repeated appearances still leave exactly
            // one GoToHome subscription.
            PhotonModel.OnGoToHome -= GoToHome;
            PhotonModel.OnJoinedRoomSuccessEvent += OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent += OnJoinedRoomFailedEvent;
            PhotonModel.OnGoToHome += GoToHome;
            PhotonModel.OnCreateRoomFailedEvent += OnCreateRoomFailedEvent;

            // These three handlers drive the saved-game flow: OnGameLoaded continues into
            // JoinRoom, and OnGameSaveDeleted hides the auto-save button.
            GameModel.OnGameLoaded += OnGameLoaded;
            GameModel.OnGameLoadedFailed += OnGameLoadedFailed;
            GameModel.OnGameSaveDeleted += OnGameSaveDeleted;

            InstructionsModel.OnShowRulesView += OnShowRulesView;
            GlobalConfigModel.OnGlobalConfigUpdated += OnGlobalConfigUpdated;
            AdvertisementModel.OnAdvertisementsLoaded += OnAllAdvertisementsLoaded;
            HomeModel.OnShowInstructions += OnShowInstructions;
            GameSetupModel.OnJustPlay+=OnJustPlaySelected;
            // Any other music is stopped before the start-screen track plays.
            AudioController.StopOtherMusic("StartScreenMusic");
            AudioController.PlayMusic("StartScreenMusic");
            HomeController.SetInitState();
            
            // Uses whatever advertisement data is already cached. OnAllAdvertisementsLoaded calls
            // Init again when fresh data arrives.
            homeContent.Init(AdvertisementModel.AdvertisementsData, AudioController);
            
            // The banner and all three content buttons report to the same OnSelected handler, and
            // ViewDisappeared detaches all four.
            homeContent.Banner.OnSelected += OnSelected;
            homeContent.ButtonLeft.OnSelected += OnSelected;
            homeContent.ButtonMiddle.OnSelected += OnSelected;
            homeContent.ButtonRight.OnSelected += OnSelected;

            homeHeader.Init();
            
            // Application.version is shown at once and is replaced by the BuildString result when
            // its Load callback fires.
            version.text = Application.version;
            // Shows the auto-save button only when a saved game exists. A reconnection error
            // further down can hide it again.
            autoSaveButton.SetActive(GameModel.IsGameSaved());

            GetComponentInChildren<BuildString>().Load(delegate(string s)
            {
                version.text = s;
            });

            // FORCEUPDATE_POPUP is accessed through the type, so it persists across appearances.
            // The first appearance runs ForceUpdate, which calls CheckSavedGame itself when no
            // update is required. Later appearances go straight to CheckSavedGame.
            if (!Constants.FORCEUPDATE_POPUP) {
                ForceUpdate();

                Constants.FORCEUPDATE_POPUP = true;
            }
            else {
                CheckSavedGame();
            }

            // The default inbox message depends on play history. If any player has stats with
            // GamePlayed > 0, the previously-registered message is used; otherwise the
            // newly-registered one is. For example, a single player with GamePlayed 0, or players
            // with null stats, gives the newly-registered message.
            PlayersModel.GetPlayersDataAndStats(GameRegistrationModel.UserId,
                Constants.PLAYER, list =>
                {

                    if (list.FirstOrDefault(p => p.PlayerStatsData != null && p.PlayerStatsData.GamePlayed > 0) !=
                        null)
                    {
                        MessagesController.AddDefaultPreviouslyRegisteredMessage();
                    }
                    else
                    {
                        MessagesController.AddDefaultNewlyRegisteredMessage();
                    }
                    
                    // The all-registered message is added in both cases, before pending messages
                    // are fetched, so the pending check below sees all of them.
                    MessagesController.AddDefaultAllRegisteredMessage();
                    MessagesController.FetchPendingMessages();
            
                    // The inbox opens automatically only when three things hold: a message is
                    // pending, no game is saved, and the view that led here is named "SplashView".
                    // Arriving from any other view never opens the inbox, and a null sourceView
                    // never does either.
                    if (MessagesController.IsPendingMessage() &&
                        !GameModel.IsGameSaved() && sourceView != null && sourceView.name == "SplashView")
                    {
                        segueToInboxView.Perform();
                        AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogAppOpenedFromNotification(MessagesModel.PendingMessage);
                    }
                    MessagesController.CheckUpdatedInbox();
                    SetUserProperties(list);
                }, error => { OnGetDataError(error); });

            
            // Stops timer-ending sounds that may still be playing from a game that has just ended.
            AudioController.StopSound("Main Timer Ending (Louder)");
            AudioController.StopSound("Main Timer Ending (Lower)");
            AudioController.StopSound("Ring Timer Ending (Louder)");
            AudioController.StopSound("Final Question Timer Ending (Louder)");

            // After a reconnection error the flag is consumed, so this runs only once per error.
            // It hides the auto-save button shown above and dismisses the loading overlay.
            if (PhotonModel.IsReconnectionError)
            {
                PhotonModel.IsReconnectionError = false;
                autoSaveButton.gameObject.SetActive(false);
                LoadingView.Instance.Hide();
            }

            AudioController.DestroyAllVoiceObjects();
            
            // Load game setup video for preloading
            StartCoroutine(VideoModel.LoadGameSetupVideo(
                "gameSetupConfig.video",
                GlobalConfigModel.GlobalConfig.GameSetupConfig.Video));

            // Any exception from the native wrapper is logged, and the remaining checks are
            // skipped. For example, a failure in GetVolumeLevel means the storage check never
            // runs.
            try
            {
                // The wrapper is added as a temporary component just to take two readings, then
                // destroyed.
                var wrapper = gameObject.AddComponent<NativeUtilsWrapper>();
                wrapper.Setup();

                // Check if volume too low
                float volume = wrapper.GetVolumeLevel();
                // The low-volume toast appears at most once per component instance, because
                // lowVolumeWarningShown is never reset. A reading of 0.1 shows it; a reading of
                // 0.2 does not.
                if (volume < 0.2f && !lowVolumeWarningShown)
                {
                    lowVolumeWarningShown = true;
                    ToastNotificationView.Instance.ShowSoundOn();
                }

                // Check storage only (decoupled from volume)
                long freeMB = wrapper.GetFreeSpaceMB();

                Destroy(wrapper);

                Debug.Log($"Free storage is {freeMB}MB");

                // A negative reading skips the alert. For example, 250 shows the
                // storage-almost-full alert, while 300 and -1 do not.
                if (freeMB >= 0 && freeMB < 300)
                {
                    ModalView.Instance.ShowStorageAlmostFullAlert();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        /// <summary>
        /// Replaces the content built from cached data and hides the loading overlay that
        /// OnGlobalConfigUpdated shows.
        /// </summary>
        private void OnAllAdvertisementsLoaded(AdvertisementsData data)
        {
            homeContent.Init(data, AudioController);
            LoadingView.Instance.Hide();
        }

        private void OnGlobalConfigUpdated()
        {
            LoadingView.Instance.Show();
        }

        /// <summary>
        /// Undoes the subscriptions made in ViewWillAppear except GoToHome. Clearing roomName makes
        /// a later OnServerConnected callback skip its JoinRoom call.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            
            PhotonModel.OnJoinedRoomSuccessEvent -= OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent -= OnJoinedRoomFailedEvent;
            PhotonModel.OnCreateRoomFailedEvent -= OnCreateRoomFailedEvent;

            GameModel.OnGameLoaded -= OnGameLoaded;
            GameModel.OnGameLoadedFailed -= OnGameLoadedFailed;
            GameModel.OnGameSaveDeleted -= OnGameSaveDeleted;

            InstructionsModel.OnShowRulesView -= OnShowRulesView;
            GlobalConfigModel.OnGlobalConfigUpdated -= OnGlobalConfigUpdated;
            AdvertisementModel.OnAdvertisementsLoaded -= OnAllAdvertisementsLoaded;
            HomeModel.OnShowInstructions -= OnShowInstructions;
            GameSetupModel.OnJustPlay-=OnJustPlaySelected;
            roomName = string.Empty;
            
            homeContent.Banner.OnSelected -= OnSelected;
            homeContent.ButtonLeft.OnSelected -= OnSelected;
            homeContent.ButtonMiddle.OnSelected -= OnSelected;
            homeContent.ButtonRight.OnSelected -= OnSelected;
            HomeController.ResetAnimatedBackgroundPosition();
        }

        /// <summary>
        /// "JoinGame" opens the join overlay and "NewGame" starts a new game after a 0.2 s Invoke
        /// delay. Any other action string is ignored.
        /// </summary>
        private void OnJustPlaySelected(string action)
        {
            if (action == "JoinGame")
            {
                segueToJoinGameOverlay.Perform();
            } else if (action == "NewGame")
            {
                Invoke(nameof(PlayNewGame), 0.2f);
            }
        }

        private void OnShowInstructions()
        {
            InstructionsController.ViewInstructions(0);
        }

        private void OnShowRulesView()
        {
            segueToRulesView.Perform();
        }

        private void OnGameSaveDeleted()
        {
            autoSaveButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Attached by JoinRoom through direct assignment. It rejoins the stored room once Photon
        /// connects, unless roomName has been cleared in the meantime.
        /// </summary>
        private void OnServerConnected() {
            if (!string.IsNullOrEmpty(roomName)) {
                JoinRoom(roomName);
            }
        }

        /// <summary>
        /// The roomName parameter hides the field, so the PlayerPrefs key and the analytics event
        /// both use the room actually joined. If hostId matches the local player, game data and
        /// reconnect data are synced before the reconnect view opens. An exiting remote player goes
        /// straight to the reconnect view. Everyone else goes to the join-game view.
        /// </summary>
        private void OnJoinedRoomSuccessEvent(string roomName)
        {
            Debug.Log("OnJoinedSuccess");
            // A join that succeeds ends the automatic attempt, so later failures show alerts
            // again.
            autoJoin = false;
            PlayerPrefs.DeleteKey(roomName);

            // Reconnect data is saved from the room only when none is stored yet, so existing data
            // is not overwritten.
            if (!ReconnectController.Instance.HasReconnectData) {
                ReconnectController.Instance.SaveReconnectDataFromRoom();
            }

            if (ReconnectController.Instance.IsExitingRemotePlayer || (!string.IsNullOrEmpty(hostId) && PhotonController.IsMyPlayer(hostId))) {
                if (!string.IsNullOrEmpty(hostId) && PhotonController.IsMyPlayer(hostId)) {
                    PhotonController.SyncGameData();

                    // After the reconnect data sync completes, a 1 second DOTween interval runs
                    // before the setup video is released and the reconnect view opens.
                    ReconnectController.Instance.SyncReconnectData(delegate {
                        DOTween.Sequence().AppendInterval(1f).OnComplete(delegate {
                            VideoModel.GameSetupVideoPlayer.Release();
                            segueToReconnectView.Perform();
                            LoadingView.Instance.Hide();
                        });
                    });
                }
                else {
                    PhotonController.MessagePassing();
                    VideoModel.GameSetupVideoPlayer.Release();
                    segueToReconnectView.Perform();
                    LoadingView.Instance.Hide();
                }
            
            }
            else {
                segueToJoinGameView.Perform();
                LoadingView.Instance.Hide();
            }
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogJoinRoomSucceeded(roomName, GameModel.gameData);
        }
        
        /// <summary>
        /// Return code -1 only hides the loader, with no analytics and no alert. GameDoesNotExist
        /// makes the local host restore the game. Non-host players fail silently if the attempt was
        /// automatic; otherwise they get an alert. The alert offers Leave Game and Try Again when a
        /// save exists, or OK when none does. Any other code shows the server message with only an
        /// OK button, again unless autoJoin makes it silent.
        /// </summary>
        private void OnJoinedRoomFailedEvent(int returnCode, string message)
        {
            Debug.Log("Joined Room Failed " + returnCode);
            if (returnCode == -1) {
                LoadingView.Instance.Hide();
                return;
            }
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogJoinRoomFailed(roomName,returnCode, message);
            if (returnCode == Photon.Realtime.ErrorCode.GameDoesNotExist) {
                if (!string.IsNullOrEmpty(hostId) && PhotonController.IsMyPlayer(hostId)) {
                    Debug.Log("RestoreGame");
                    // roomName is cleared first, so a later server connection does not try to
                    // rejoin the missing room while the game is being restored.
                    roomName = String.Empty;
                    ReconnectController.Instance.RestoreGame(OnGameRestore, OnGameRestoreFailed);
                }
                else {
                    LoadingView.Instance.Hide();
                    if (autoJoin)
                    {
                        autoJoin = false;
                    }
                    else {
                        var buttons = new List<string>() {Constants.TERM_OK};
                        if (returnCode == Photon.Realtime.ErrorCode.GameDoesNotExist) {
                            message = Constants.TERM_PLEASE_MAKE_SURE_THE_GAME_HOST_HAS_OPENED_THE_GAME_BEFORE_CONNECTING;
                            buttons = new List<string>();
                            if (GameModel.IsGameSaved()) {
                                buttons.Insert(0, Constants.TERM_LEAVE_GAME);
                                buttons.Add(Constants.TERM_TRY_AGAIN);
                            }
                            else{
                               buttons.Insert(0,Constants.TERM_OK); 
                            }

                        }

                        var data = new AlertData()
                        {
                            TitleTerm = Constants.TERM_UNABLE_TO_JOIN_GAME,
                            MessageTerm = message,
                            ButtonTerms = buttons
                        };
                        ModalView.Instance.ShowAlert(data, returnCode == Photon.Realtime.ErrorCode.GameDoesNotExist, (string term) => {
                            if (term == Constants.TERM_LEAVE_GAME) {
                                // Leave Game opens the confirmation popup after a 0.2 s delay, and
                                // Try Again repeats the saved-game check from the start.
                                DOTween.Sequence().AppendInterval(0.2f).OnComplete(() => LeaveGamePopUp());
                            }
                            else if (term == Constants.TERM_TRY_AGAIN) {
                                CheckSavedGame();
                            }
                        });
                    }
                }
            }
            else {
                LoadingView.Instance.Hide();
                if (autoJoin) {
                    autoJoin = false;
                    return;
                }
                var buttons = new List<string>() {Constants.TERM_OK};
                if (returnCode == Photon.Realtime.ErrorCode.GameDoesNotExist) {
                    message = Constants.TERM_PLEASE_MAKE_SURE_THE_GAME_HOST_HAS_OPENED_THE_GAME_BEFORE_CONNECTING;
                    buttons = new List<string>();
                    if (GameModel.IsGameSaved()) {
                        buttons.Insert(0, Constants.TERM_LEAVE_GAME);
                        buttons.Add(Constants.TERM_TRY_AGAIN);
                    }
                    else{
                        buttons.Insert(0,Constants.TERM_OK); 
                    }

                }

                var data = new AlertData()
                {
                    TitleTerm = Constants.TERM_UNABLE_TO_JOIN_GAME,
                    MessageTerm = message,
                    ButtonTerms = buttons
                };
                ModalView.Instance.ShowAlert(data, returnCode == Photon.Realtime.ErrorCode.GameDoesNotExist, (string term) => {
                    if (term == Constants.TERM_LEAVE_GAME) {
                        DOTween.Sequence().AppendInterval(0.2f).OnComplete(() => LeaveGamePopUp());
                    }
                    else if (term == Constants.TERM_TRY_AGAIN) {
                        CheckSavedGame();
                    }
                });
                
            }
        }

        /// <summary>
        /// When the room name already exists, the game is restored through ReconnectController, the
        /// same as a host joining a missing room. Other codes are only logged.
        /// </summary>
        private void OnCreateRoomFailedEvent(int returnCode, string message) {
            Debug.Log("OnCreateRoomFailedEvent " + returnCode + "\t" + message);
            if (returnCode == Photon.Realtime.ErrorCode.GameIdAlreadyExists) {
                ReconnectController.Instance.RestoreGame(OnGameRestore, OnGameRestoreFailed);
            }
        }

        /// <summary>
        /// OK deletes the local save. Cancel re-runs CheckSavedGame, which starts another automatic
        /// reconnection to the saved game.
        /// </summary>
        private void LeaveGamePopUp() {
            var data = new AlertData()
            {
                TitleTerm = Constants.TERM_LEAVE_GAME,
                MessageTerm = Constants.TERM_WANT_TO_LEAVE_THE_GAME,
                ButtonTerms = new List<string>() {Constants.TERM_OK, Constants.TERM_CANCEL},
            };
            ModalView.Instance.ShowAlert(data, true, (string term) => {
                if (term == Constants.TERM_OK) {
                    GameController.DeleteGameSave();
                }
                else if (term == Constants.TERM_CANCEL) {
                    CheckSavedGame();
                }
            });
        }

        /// <summary>
        /// Only when the request comes from the background and the view is hidden does this replay
        /// the full appearance sequence by hand. In every case the loading overlay is hidden.
        /// </summary>
        private void GoToHome(bool isInBackground) {
            LoadingView.Instance.Hide();
            if (isInBackground && !IsVisible) {
                ViewWillAppear();
                SetVisible(true);
                ViewAppeared();
            }
        }

        /// <summary>
        /// Loads done for saving are ignored. An automatic attempt stops quietly when there is no
        /// "PlayedRoomId" preference. Otherwise it joins the room that LoadReconnectData stored in
        /// roomName.
        /// </summary>
        private void OnGameLoaded(bool isLoadForSaveGame) {
            
            if (isLoadForSaveGame) {
                return;
            }
            
            if (autoJoin && !PlayerPrefs.HasKey("PlayedRoomId"))
            {
                LoadingView.Instance.Hide();
                autoJoin = false;
            }
            else
            {
                JoinRoom(roomName);
            }
        }

        /// <summary>
        /// Reports a save file that failed to load as a warning with a single OK button, after
        /// hiding the loader.
        /// </summary>
        private void OnGameLoadedFailed() {
            LoadingView.Instance.Hide();
            var data = new AlertData()
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_LOCALLY_SAVED_DATA_IS_NOT_PROPER,
                ButtonTerms = new List<string>() {Constants.TERM_OK},
            };
            ModalView.Instance.ShowAlert(data, true);
        }

        /// <summary>
        /// Passes the restored reconnect data and current turn player to Photon, which reconnects
        /// the saved game.
        /// </summary>
        private void OnGameRestore(ReconnectData reconnectData, string turnPlayer) {
            PhotonController.ConnectAutoSaveGame(reconnectData, turnPlayer);
        }

        /// <summary>
        /// Falls back to the same load path as AutoReconnectToGame. Unlike that path, a failure
        /// here only hides the loader and logs the error; it does not delete the save.
        /// </summary>
        private void OnGameRestoreFailed() {
            LoadingView.Instance.Show();
            ReconnectController.Instance.LoadReconnectData((roomName, hostPlayerId) => {
                this.roomName = roomName;
                hostId = hostPlayerId;
                GameController.LoadGameFromSavedFile();
            }, error => {
                LoadingView.Instance.Hide();
                Debug.Log("LoadReconnectData " + error);
            });
        }

        /// <summary>
        /// When connected, the game is saved to the server first, and setup begins only in the
        /// success callback. When not connected, a 5 second timer and a connection handler are
        /// started, and whichever fires first disables the other. For example, a connection after 2
        /// s cancels the timer and calls PlayNewGame again, this time connected.
        /// </summary>
        private void PlayNewGame() {
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogHomeViewPlayNewGame();
            if (PhotonController.IsConnected) {
                LoadingView.Instance.Show();
                GameController.SaveGameToServer(() => {
                    GameSetupController.BeginGameSetup();
                    LoadingView.Instance.Hide();
                    segueToNewGameSetupView.Perform();
                }, data => {
                    LoadingView.Instance.Hide();
                    ModalView.Instance.ShowAlert(data, false, (string buttonTerm) => { });
                    // The failure alert's message term is also sent to analytics as the error
                    // reason.
                    AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogHomeViewPlayNewGameError(data.MessageTerm);
                 });
            }
            else {
                Invoke(nameof(WaitForPhotonConnection), 5f);
                LoadingView.Instance.Show();
                PhotonModel.OnServerConnected += OnPhotonConnected;
            }
        }

        private void OnPhotonConnected() {
            PhotonModel.OnServerConnected -= OnPhotonConnected;
            LoadingView.Instance.Hide();
            CancelInvoke(nameof(WaitForPhotonConnection));
            PlayNewGame();
        }

        /// <summary>
        /// Runs after 5 s without the connection event. If Photon is still offline, it shows a
        /// no-internet alert whose OK button only reconnects and does not retry the new game. If
        /// Photon is connected by then, it retries PlayNewGame directly.
        /// </summary>
        private void WaitForPhotonConnection() {
            LoadingView.Instance.Hide();
            PhotonModel.OnServerConnected -= OnPhotonConnected;
            if (!PhotonController.IsConnected) {
                var data = new AlertData()
                {
                    TitleTerm = Constants.TERM_ERROR,
                    MessageTerm = Constants.TERM_NO_INTERNET_CONNECTION,
                    ButtonTerms = new List<string>() {Constants.TERM_OK},
                };
                ModalView.Instance.ShowAlert(data, true, (string buttonTerm) => {
                    if (buttonTerm == Constants.TERM_OK) {
                        PhotonController.Connect();
                    }
                });
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogHomeViewPlayNewGameError("NoInternet");
            }
            else {
                PlayNewGame();
            }
        }

        /// <summary>
        /// The room name is stored before connecting so OnServerConnected can join it later. The
        /// assignment with = replaces every delegate already on OnServerConnected instead of adding
        /// one.
        /// </summary>
        private void JoinRoom(string roomName) {
            LoadingView.Instance.Show();
            this.roomName = roomName;
            if (PhotonController.IsConnected) {
                PhotonController.JoinRoom(roomName);
            }
            else {
                PhotonModel.OnServerConnected = OnServerConnected;
                PhotonController.Connect();
            }
                     
        }

        /// <summary>
        /// Polls every 1 second through DOTween until Photon allows joining, then loads the
        /// reconnect data. On success, roomName and hostId are stored and the save file is loaded,
        /// which leads to OnGameLoaded and JoinRoom. On error the save is deleted. autoJoin is true
        /// when CheckSavedGame starts the attempt and false when the player taps the button.
        /// </summary>
        private void AutoReconnectToGame(bool autoJoin) {
            if (PhotonController.IsAllowedToJoin) {
                
                    this.autoJoin = autoJoin;
                    LoadingView.Instance.Show();
                    ReconnectController.Instance.LoadReconnectData((roomName, hostPlayerId) => {
                        this.roomName = roomName;
                        hostId = hostPlayerId;
                        GameController.LoadGameFromSavedFile();
                    }, error => {
                        LoadingView.Instance.Hide();
                        GameController.DeleteGameSave();
                        Debug.Log("LoadReconnectData " + error);
                    });
                
            }
            else {
                DOTween.Sequence().AppendInterval(1f).OnComplete(() => AutoReconnectToGame(autoJoin));
            }
        }

        /// <summary>
        /// Does nothing when no game is saved. Otherwise it starts a silent, automatic
        /// reconnection.
        /// </summary>
        private void CheckSavedGame() {
            if (GameModel.IsGameSaved()) {
                LoadingView.Instance.Show();
                AutoReconnectToGame(true);
            }
        }

        #endregion

        #region VariablesDeclaration

        /// <summary>
        /// Public references to the models and controllers this view calls. As fields of a Unity
        /// component they are serialized, and so can be set in the editor.
        /// </summary>
        public SettingsController SettingsController;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public GameModel GameModel;
        public GameController GameController;
        public GameSetupModel GameSetupModel;
        public GameSetupController GameSetupController;
        public AdvertisementModel AdvertisementModel;
        public GlobalConfigModel GlobalConfigModel;
        public MessagesController MessagesController;
        public PlayersModel PlayersModel;

        [SerializeField] private UIHomeHeader homeHeader;
        [SerializeField] private TMP_Text version = null;
        [SerializeField] private GameObject autoSaveButton = null;
        [SerializeField] private UIHomeContent homeContent;
        [SerializeField] private UISegue segueToNewGameSetupView;
        [SerializeField] private UISegue segueToJoinGameView;
        [SerializeField] private UISegue segueToReconnectView;
        [SerializeField] private UISegue segueToJoinGameOverlay;
        [SerializeField] private UISegue segueToFirstGameInfoPopupView;
        [SerializeField] private UISegue segueToHomeUnregisteredView;
        [SerializeField] private UISegue segueToPlayGameView;

        /// <summary>
        /// Set by the reconnect-data callbacks and by JoinRoom. The joined-room and failure
        /// handlers pass hostId to IsMyPlayer to decide whether the local player is the host.
        /// </summary>
        private string roomName, hostId;
        /// <summary>
        /// True while an attempt started by CheckSavedGame is running, so its join failures stay
        /// silent. It is cleared on success, on failure, or when OnGameLoaded stops the attempt.
        /// </summary>
        private bool autoJoin;
        /// <summary>
        /// Both warning flags are per-instance fields and are never reset, so each warning is shown
        /// at most once for the life of this component.
        /// </summary>
        private bool memoryWarningShown;
        private bool lowVolumeWarningShown;

        #endregion

        #region ButtonActions

        /// <summary>
        /// While an update is required, the alert's only button opens the store link and re-runs
        /// ForceUpdate 1 s later. The alert therefore returns, and CheckSavedGame never runs, until
        /// NeedForcedUpdate returns null. Only then does the memory warning appear once and the
        /// saved-game check run.
        /// </summary>
        private void ForceUpdate() {
            VersionGate message = SettingsModel.NeedForcedUpdate();
            if (message != null) {
                var data = new AlertData()
                {
                    TitleTerm = message.Message,
                    MessageTerm = message.Heading,
                    ButtonTerms = new List<string>() {Constants.TERM_UPDATE}
                };

                ModalView.Instance.ShowAlert(data, false, (string button) => {
                    Debug.Log("Open store: " + message.UpdateLink);
                    Application.OpenURL(message.UpdateLink);
                    Invoke(nameof(ForceUpdate), 1f);
                });
            }
            else {
                // Show memory warning once per app session
                if (!memoryWarningShown)
                {
                    memoryWarningShown = true;
                    ShowMemoryWarningIfBelow();
                }
                CheckSavedGame();
            }
        }

        public void ValidateJoinInput(string input) {
            HomeController.ValidateJoinInput(input);
        }

        /// <summary>
        /// A first game opens the info popup and records that it was announced. With a save
        /// present, the player must confirm with OK before PlayNewGame runs, and Cancel does
        /// nothing. Otherwise a new game starts directly.
        /// </summary>
        public void ButtonNewGameTapped() {
            AudioController.PlaySound(Constants.SFX_PLAY_NEW_GAME_BUTTON_TAPPED);
            if (GameSetupModel.IsFirstGame()) {
                GameSetupController.NewGameSelected();
                segueToFirstGameInfoPopupView.Perform();
                GameSetupController.StoreFirstGameAnnouncement();
            }
            else if (GameModel.IsGameSaved()) {
                var data = new AlertData()
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_NEW_GAME_WARNING,
                    ButtonTerms = new List<string>() { Constants.TERM_CANCEL, Constants.TERM_OK}
                };
                ModalView.Instance.ShowAlert(data, true, (string buttonTerm) => {
                    if (buttonTerm == Constants.TERM_OK) {
                        PlayNewGame();
                    }
                });
            }
            else {
                PlayNewGame();
            }
        }

        public void ButtonPlayAutoSavedGameTapped() {
            AudioController.PlaySound("Button Tap");
            // Passes false, so a failure in this manual attempt shows alerts instead of staying
            // silent.
            AutoReconnectToGame(false);
        }

        public void ButtonHowToPlayTapped() {
            AudioController.PlaySound("Button Tap");
            segueToRulesView.Perform();
        }

        public void ButtonSupportTapped() {
            AudioController.PlaySound("Button Tap");
            segueToSupportView.Perform();
        }

        /// <summary>
        /// A first game opens the info popup after recording the join choice. Otherwise the join
        /// overlay opens directly.
        /// </summary>
        public void ButtonJoinGameTapped() {
            AudioController.PlaySound("Button Tap");
            if (GameSetupModel.IsFirstGame()) {
                GameSetupController.JoinGameSelected();
                segueToFirstGameInfoPopupView.Perform();
                GameSetupController.StoreFirstGameAnnouncement();
            }
            else {
                segueToJoinGameOverlay.Perform();
            }
        }

        #endregion

        /// <summary>
        /// The low-memory alert is built with no ButtonTerms and an empty callback.
        /// </summary>
        private void ShowMemoryWarningIfBelow() {
            if (MemoryInfo.IsBelowMinimum()) {
                AlertData data = new AlertData()
                {
                    TitleTerm = Constants.TERM_LOW_MEMORY_TITLE,
                    MessageTerm = Constants.TERM_LOW_MEMORY_MESSAGE
                };
                ModalView.Instance.ShowAlert(data, true, (_) => { });
            }
        }

        /// <summary>
        /// An alert appears only when the response exists and carries a non-null Message. Errors
        /// are logged and nothing is shown.
        /// </summary>
        private void ShowWelcomeMessage() {
            SettingsController.ShowMessage(response => {
                if (response != null && response.ResponseData.Message != null) {
                    var data = new AlertData()
                    {
                        TitleTerm = response.ResponseData.Heading,
                        MessageTerm = response.ResponseData.Message,
                        ButtonTerms = new List<string>() {Constants.TERM_OK}
                    };
                    ModalView.Instance.ShowAlert(data, false, term => { });
                }
            }, error => { Debug.LogError("Can't show message " + error); });
        }
        
        // Analytics

        private void SetUserProperties(List<PlayerData> players) {
            // Tags analytics with the build type, the "registered" status and the player list
            // passed in from the stats request in ViewWillAppear.
            AnalyticsModel analyticModel = AnalyticsController.Instance.AnalyticModel;
            analyticModel.SetDevelopmentProperty(Debug.isDebugBuild);
            analyticModel.SetRegistrationProperty("registered");
            analyticModel.SetPlayersProperties(players);
        }

        /// <summary>
        /// Shows the error alert from the players-and-stats request made in ViewWillAppear.
        /// </summary>
        private void OnGetDataError(AlertData alert) {
            ModalView.Instance.ShowAlert(alert, false);
        }
    }
}
