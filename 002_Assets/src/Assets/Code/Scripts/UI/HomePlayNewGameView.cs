/*
 * Runs the home screen, which starts a new game, resumes an autosaved game, joins a networked room
 * by code, and opens the shop, rules, support and league table screens. ViewWillAppear subscribes
 * to Photon, game and settings model events and ViewWillDissappear removes them, except the
 * left-room handler, which stays subscribed so that leaving a room replays this screen's appear
 * sequence. Every join goes through JoinRoom, which stores roomName and either joins at once or
 * connects first and joins from OnServerConnected. Resuming a save loads the game file, and
 * OnGameLoaded then joins the stored room. The autoJoin flag marks attempts started automatically
 * so that their failures stay silent.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Febucci.UI;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using static Meldaren.Models.ApiModel;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Meldaren.UI
{
    public class HomePlayNewGameView : UIToolkit.UI.UIView
    {
        public SettingsModel SettingsModel;
        public SettingsController SettingsController;

        public GameModel GameModel;
        public GameSetupController GameSetupController;

        public AudioController AudioController;
        public GameController GameController;

        public PhotonModel PhotonModel;
        public PhotonController PhotonController;

        public Animator EinsteinAnimator;
        public Animator JoinIconAnimator;

        public UIButtonPlayNewGame PlayNewGameButton;
        public UnityEngine.UI.Button AutoSaveButton;

        public TMP_InputField JoinInputField;

        public UIToolkit.UI.UISegue SegueToPlayAutosavedGameView;
        public UIToolkit.UI.UISegue SegueToNewGameSetupView;
        public UIToolkit.UI.UISegue SegueToJoinGameView;
        public UIToolkit.UI.UISegue SegueToShopView;
        public UIToolkit.UI.UISegue SegueToRules;
        public UIToolkit.UI.UISegue SegueToReconnectView;
        public UIToolkit.UI.UISegue SegueToSupportView;
        public UIHomeHeader HomeHeader;
        public TMP_Text LanguangeCode;
        public UIToolkit.UI.UISegue SegueToLeagueTableView;
        public TMP_Text Version;

        /// <summary>
        /// Room currently being joined. OnGameLoaded joins whatever this holds and checks a
        /// PlayerPrefs key of the same name. It is cleared when a join fails and when the view
        /// disappears.
        /// </summary>
        private string roomName;
        /// <summary>
        /// Compared with the local player when a join fails with return code 32758, and cleared
        /// once that case is taken.
        /// </summary>
        private string hostId;
        /// <summary>
        /// True while a join started by AutoReconnectToGame is pending. It hides the failure alert
        /// and makes OnGameLoaded require a PlayerPrefs key for roomName.
        /// </summary>
        private bool autoJoin;
        
        public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            // OnLeftRoomSuccessEvent is not removed in ViewWillDissappear and itself calls this
            // method, so removing it before adding keeps exactly one subscription instead of
            // stacking one per appearance.
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;

            PhotonModel.OnJoinedRoomSuccessEvent += OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent += OnJoinedRoomFailedEvent;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            

            GameModel.OnGameSaveDeleted += OnGameSaveDeleted;
            GameModel.OnGameLoaded += OnGameLoaded;
            GameModel.OnGameLoadedFailed += OnGameLoadedFailed;
            GameModel.OnGameRestore += OnGameRestore;
            GameModel.OnGameRestoreFailed += OnGameRestoreFailed;
            
            SettingsModel.OnLanguageUpdated += UpdateLanguageCode;
            
            AudioController.PlayMusic("StartScreenMusic");

            // The resume button is shown only while a saved game exists.
            AutoSaveButton.gameObject.SetActive(GameModel.IsGameSaved());

            // The static flag lets the version check run once; once it is set, later appearances
            // go straight to the saved game check.
            if (!Constants.FORCEUPDATE_POPUP)
            {
                ForceUpdate();
                Constants.FORCEUPDATE_POPUP = true;
            }
            else
            {
                CheckSavedGame();
            }
            
            UpdateLanguageCode(SettingsModel.SelectedLanguage);

            HomeHeader.Init();
            PlayNewGameButton.Init();
            Version.text = Application.version;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            
            EinsteinAnimator.enabled = true;
            JoinIconAnimator.enabled = true;

            PlayNewGameButton.Animate();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            PhotonModel.OnJoinedRoomSuccessEvent -= OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent -= OnJoinedRoomFailedEvent;
            
            GameModel.OnGameSaveDeleted -= OnGameSaveDeleted;
            GameModel.OnGameLoaded -= OnGameLoaded;
            GameModel.OnGameLoadedFailed -= OnGameLoadedFailed;
            GameModel.OnGameRestore -= OnGameRestore;
            GameModel.OnGameRestoreFailed -= OnGameRestoreFailed;
            
            SettingsModel.OnLanguageUpdated -= UpdateLanguageCode;
            
            // Clearing the stored room name means a later OnGameLoaded cannot rejoin a code typed
            // during an earlier visit.
            JoinInputField.text = "";
            roomName = "";
            
            EinsteinAnimator.enabled = false;
            JoinIconAnimator.enabled = false;
            
        }

        private void OnServerConnected()
        {
            // One-shot handler: it unsubscribes itself so later reconnections don't trigger
            // another join.
            PhotonModel.OnServerConnected -= OnServerConnected;

            if (!string.IsNullOrEmpty(roomName))
            {
                JoinRoom(roomName);
            }
        }

        private void OnJoinedRoomSuccessEvent(string roomName)
        {
            Debug.Log("OnJoinedSuccess");
            autoJoin = false;
            // The parameter shadows the field. Deleting the PlayerPrefs key named by the joined
            // room makes OnGameLoaded's auto-join check fail for that room from now on.
            PlayerPrefs.DeleteKey(roomName);
            LoadingView.Instance.Hide();
            
            // Reconnect data is saved from the room only when none is held yet, so existing data
            // is not overwritten by a later join.
            if (!ReconnectController.Instance.HasReconnectData)
            {
                ReconnectController.Instance.SaveReconnectDataFromRoom();
            }

            // The reconnect path turns off Photon message passing before switching views.
            // Otherwise the join game view opens.
            if (ReconnectController.Instance.IsExitingRemotePlayer)
            {
                PhotonController.MessagePassing(false);
                SegueToReconnectView.Perform();
            }
            else
            {
                SegueToJoinGameView.Perform();
            }
        }

        private void OnJoinedRoomFailedEvent(int returnCode, string message)
        {
            LoadingView.Instance.Hide();
            
            roomName = "";
            Debug.Log("Joined Room Failed " + returnCode.ToString());
            
            // On return code 32758, if the stored host id is the local player, it only logs and
            // clears hostId; no alert is shown.
            if (returnCode == 32758 && !string.IsNullOrEmpty(hostId) &&
                PhotonController.IsMyPlayer(hostId))
            {
                Debug.Log("RestoreGame");
                hostId = "";
            }
            else
            {
                // A failed automatic join is dropped silently by resetting the flag; only manual
                // joins reach the alert.
                if (autoJoin)
                {
                    autoJoin = false;
                }
                else
                {
                    // For return code 32758 the server's message is swapped for a hint to load the
                    // game on the host device first; any other code keeps the message it came
                    // with.
                    message = returnCode == 32758
                        ? "Please make sure game host load the game first on the host device"
                        : message;
                    var alertData = new AlertData
                    {
                        TitleTerm = "Unable to join game",
                        MessageTerm = message,
                        ButtonTerms = new List<string>{Constants.TERM_OK}
                    };
                    ModalView.Instance.ShowAlert(alertData, false, (buttonTerm) =>
                    {
                       // After the alert closes, the resume button is re-evaluated, because
                       // ButtonPlayAutosavedGameTapped hid it before the join attempt.
                       AutoSaveButton.gameObject.SetActive(GameModel.IsGameSaved()); 
                    });
                }
            }
        }

        /// <summary>
        /// Leaving a room replays the full appear sequence (subscriptions, music, button state,
        /// animations) as if the view had just been shown.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();
        }

        private void OnGameSaveDeleted()
        {
            AutoSaveButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Loads made for saving (flag true) never join. An automatic load whose room has no
        /// PlayerPrefs key cancels auto-join. Every other load joins roomName.
        /// </summary>
        private void OnGameLoaded(bool isLoadForSaveGame)
        {
            if (isLoadForSaveGame)
            {
                return;
            }
            if(autoJoin && !PlayerPrefs.HasKey(roomName))
            {
                autoJoin = false;
                return;
            }
            JoinRoom(roomName);
        }

        private void OnGameLoadedFailed()
        {
            var buttonTerms = new List<string>()
            {
                Constants.TERM_OK
            };
            var alertData = new AlertData()
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_LOCALLY_SAVED_DATA_IS_NOT_PROPER,
                ButtonTerms = buttonTerms
            };
            ModalView.Instance.ShowAlert(alertData, true, null);
        }

        private void OnGameRestore(string roomName, string hostId, int turnId, Dictionary<int, string> remotePlayer, string turnPlayer)
        {
        }

        /// <summary>
        /// When a restore fails, the game falls back to the local saved file, which again ends in
        /// OnGameLoaded.
        /// </summary>
        void OnGameRestoreFailed()
        {
            GameController.LoadGameFromSavedFile();
        }

        //Button Handling

        public void ButtonPlayNewGameTapped()
        {
            // Starting a new game while a save exists first asks for confirmation, because it
            // would replace that save.
            if (GameModel.IsGameSaved())
            {
                var buttonTerms = new List<string>()
                {
                    Constants.TERM_CANCEL,
                    Constants.TERM_OK
                };
                var alertData = new AlertData()
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_NEW_GAME_WARNING,
                    ButtonTerms = buttonTerms
                };
                ModalView.Instance.ShowAlert(alertData, true, AlertButtonTerm);

            }
            else
            {
                PlayNewGame();
            }
        }

        /// <summary>
        /// Only OK continues; Cancel or any other term leaves the screen as it is.
        /// </summary>
        private void AlertButtonTerm(string buttonTerm)
        {
            if (buttonTerm == Constants.TERM_OK)
            {
                PlayNewGame();
            }
        }

        /// <summary>
        /// The current game is sent to the server before setup begins. The loading overlay shown
        /// here is hidden by whichever callback fires.
        /// </summary>
        private void PlayNewGame()
        {
            AudioController.PlaySound("Button Tap");
            LoadingView.Instance.Show();
            
            GameController.SaveGameToServer(SaveToServerSuccess, SaveToServerFailed);
        }
        
        private void SaveToServerSuccess(){
            LoadingView.Instance.Hide();
            GameSetupController.BeginGameSetup();
            SegueToNewGameSetupView.Perform();
        }
        
        /// <summary>
        /// The failure alert comes from the save call itself, and dismissing it does nothing
        /// further.
        /// </summary>
        private void SaveToServerFailed(AlertData alert){
            LoadingView.Instance.Hide();
            ModalView.Instance.ShowAlert(alert, false, (buttonTerm) => { });
        }

        /// <summary>
        /// A manual resume clears autoJoin, so OnGameLoaded joins without the PlayerPrefs check.
        /// The button stays hidden until a failed join re-evaluates it.
        /// </summary>
        public void ButtonPlayAutosavedGameTapped()
        {
            autoJoin = false;
            AutoSaveButton.gameObject.SetActive(false);
            
            AudioController.PlaySound("Button Tap");
            GameController.LoadGameFromSavedFile();
        }

        public void ButtonJoinTapped()
        {
            AudioController.PlaySound("Button Tap");

            // An empty join code shows a warning and never touches the network.
            if (string.IsNullOrEmpty(JoinInputField.text))
            {
                var buttonTerms = new List<string>()
                {
                    Constants.TERM_OK
                };
                var alertData = new AlertData()
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.PLEASE_ENTER_JOIN_CODE,
                    ButtonTerms = buttonTerms
                };
                ModalView.Instance.ShowAlert(alertData, true, null);
                return;
            }
            
            JoinRoom(JoinInputField.text);
        }

        private void JoinRoom(string roomName)
        {
            LoadingView.Instance.Show();
            // The name is stored before connecting, because OnServerConnected reads it once the
            // connection is up.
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

        /// <summary>
        /// Polls about once a second through a DOTween interval until joining is allowed, then
        /// flags the attempt as automatic and loads the saved file. For example, if joining becomes
        /// allowed after three seconds, three delayed retries run before the load.
        /// </summary>
        void AutoReconnectToGame()
        {
            if (PhotonController.IsAllowedToJoin)
            {
                autoJoin = true;
                GameController.LoadGameFromSavedFile();
            }
            else
            {
                DOTween.Sequence().AppendInterval(1).OnComplete(() =>{AutoReconnectToGame();});
            }
        }

        /// <summary>
        /// Auto-reconnect is attempted only when a saved game exists.
        /// </summary>
        void CheckSavedGame()
        {
            if (GameModel.IsGameSaved())
            {
                AutoReconnectToGame();
            }
        }

        /// <summary>
        /// A null result means no forced update, so the server's message, if any, is shown with an
        /// Update button, and the saved game check follows its dismissal. If the request fails, the
        /// error is only logged and the saved game check does not run. A forced update shows a
        /// blocking alert instead.
        /// </summary>
        void ForceUpdate()
        {
            VersionGate forcedUpdateMessage = SettingsModel.NeedForcedUpdate();
            if (forcedUpdateMessage == null)
            {
                SettingsController.ShowMessage(response =>
                {
                    if (response != null && response.ResponseData.Message != null)
                    {
                        var data = new AlertData
                        {
                            TitleTerm = response.ResponseData.Heading,
                            MessageTerm = response.ResponseData.Message,
                            ButtonTerms = new List<string>{Constants.TERM_UPDATE}
                        };

                        ModalView.Instance.ShowAlert(data, false, (term) =>
                        {
                            CheckSavedGame();
                        });
                    }
                    else
                    {
                        CheckSavedGame();
                    }
                }, error =>
                {
                    Debug.LogError("Can't show message " + error);
                });
            }
            else
            {
                var data = new AlertData
                {
                    TitleTerm = forcedUpdateMessage.Heading,
                    MessageTerm = forcedUpdateMessage.Message,
                    ButtonTerms = new List<string>{LocalizationManager.GetTranslation(Constants.TERM_UPDATE)}
                };
                
                ModalView.Instance.ShowAlert(data, false, (button) =>
                {
                    Debug.Log(  "Open store: " + forcedUpdateMessage.UpdateLink);
                    Application.OpenURL(forcedUpdateMessage.UpdateLink);
                    // Invoke calls the method by its string name one second after the store opens,
                    // so the alert comes back while the update is still required; renaming
                    // ForceUpdate would break this call. The saved game check is never reached in
                    // this branch.
                    Invoke("ForceUpdate", 1.0f);
                });
            }
        }
        
        public void ButtonShopTapped()
        {
            AudioController.PlaySound("Button Tap");
            SegueToShopView.Perform();
        }

        /// <summary>
        /// Shows the given code string as it is, both on appear and on every language change.
        /// </summary>
        void UpdateLanguageCode(string countryCode)
        {
            LanguangeCode.text = countryCode;
        }


        /// <summary>
        /// Plays the tap sound and opens the league table view.
        /// </summary>
        public void ButtonLeaderboardTapped()
        {
            AudioController.PlaySound("Button Tap");
            SegueToLeagueTableView.Perform();
        }

        /// <summary>
        /// Plays the tap sound and opens the support view.
        /// </summary>
        public void ButtonQuestionMarkTapped()
        {
            AudioController.PlaySound("Button Tap");
            SegueToSupportView.Perform();
        }
        /// <summary>
        /// Logs the tap, plays the tap sound and opens the rules view.
        /// </summary>
        public void ButtonBookTapped()
        {
            Debug.Log("Book button tapped");
            AudioController.PlaySound("Button Tap");
            SegueToRules.Perform();
        }
    }
}
