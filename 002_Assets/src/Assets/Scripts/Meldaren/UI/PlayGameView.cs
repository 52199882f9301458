/*
 * Runs the lobby screen where players gather on podiums before a networked game starts. It moves
 * from server connection to room creation, game creation and room join, and then fills the
 * podiums. Each appearance subscribes handlers to game, Photon, voice and video model events, and
 * the disappear path removes them. Remote-player messages refresh each podium cell as ready,
 * connecting or blank. Tapping Play shuffles the players and broadcasts the order. The host then
 * loads questions and starts the game, and each round start saves state and plays a start video.
 * The video fades to black before the segue to question selection. Failures, disconnects and the
 * home button all leave the room, and leaving the room dismisses the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Photon.Pun;
using Photon.Realtime;
using Player = Meldaren.Data.Player;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
	/// <summary>
	/// Serves as a reconnectable view: StateName is the key stored with ReconnectController, and
	/// UpdateReconnectData records it together with a game save.
	/// </summary>
	public class PlayGameView : SettingsView, IReconnectableView
	{
		public PhotonModel PhotonModel;
		public GameModel GameModel;
		public PhotonController PhotonController;
		public SharingController SharingController;
		public GameController GameController;
		public AudioController AudioController;
		public GameSetupModel GameSetupModel;
		public GameRegistrationController GameRegistrationController;
		public VoiceModel VoiceModel;
		public VoiceController VoiceController;
		public VideoModel VideoModel;
		public VideoController VideoController;

        /// <summary>
        /// Remote players currently connected, keyed by player id and reloaded from
        /// PhotonController.GetAllRemotePlayers. It can become null when that call returns null.
        /// Its values are matched against OnlinePlayers before Play is allowed.
        /// </summary>
        private Dictionary<int, string> connectedRemotePlayers = new Dictionary<int, string>();
        /// <summary>
        /// Remote players that have been selected, deserialised from JSON and replaced wholesale,
        /// never merged. The refresh loops look it up by cell position, while
        /// connectedRemotePlayers is looked up by the cell's player id.
        /// </summary>
        private Dictionary<int, string> selectedRemotePlayers = new Dictionary<int, string>();

		[SerializeField]
		private UIGeniusRenderTexture uIGeniusRenderTexture;

        [SerializeField]
        private GameObject videoRoot;

        [SerializeField]
        private RawImage videoRawImage;

        [SerializeField]
        private CanvasGroup mainContent;

		public UIMicrophoneButton MicButton;
		public TMP_Text JoinCode;
		public UISegue SegueToSelectQuestionView;

		public UIList Players;
		public List<GameObject> EmptyPodiums;
		public GameObject ButtonShare;
		public GameObject ButtonPlay;

		/// <summary>
		/// Set true only in CreateNewGame's failure callback and reset on each new room. While it
		/// is true, OnJoinedRoomSuccessEvent keeps Play hidden.
		/// </summary>
		private bool hasCreateGameFailed;

		public string StateName
		{
			get
			{
				// This string is the reconnect state recorded after game creation.
				// SendStartNewRoundEvent overwrites it with "SelectQuestionView".
				return "PlayGameView";
			}
		}

		/// <summary>
		/// Called from the CreateNewGame success callback, after game data has been pushed to the
		/// room.
		/// </summary>
		public void UpdateReconnectData()
		{
			ReconnectController.Instance.SetReconnectState(StateName);
            GameController.SaveGameForReconnection();
		}

        /// <summary>
        /// Runs the whole disappear sequence by hand: unsubscribe and clear, hide, then release the
        /// video player. Leaving the room, the go-home event and a repeated ViewWillAppear all use
        /// it.
        /// </summary>
        private void Dismiss ()
        {
			ViewWillDissappear();
			SetVisible(false);
			ViewDisappeared();
        }

		public override void ViewWillAppear(UIView sourceView = null)
		{
			// Dismissing first removes the previous subscriptions before they are added again
			// below. Otherwise every model event would call its handler twice.
			if (IsVisible) {
				Dismiss();
			}
			base.ViewWillAppear(sourceView);

			// Subscribe to Models
			GameModel.OnGameCreated += PopulatePlayers;
			GameModel.OnGameStarted += OnGameStarted;
			GameModel.OnRoundStarted += OnRoundStart;
			PhotonModel.OnServerConnected += OnServerConnected;
			PhotonModel.OnCreatedRoomSuccessEvent += OnCreatedRoomSuccessEvent;
			PhotonModel.StartGameEvent += StartGameEvent;
			PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
			PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected += OnServerDisconnected;
			PhotonModel.OnJoinedRoomFailedEvent += OnJoinedRoomFailedEvent;
			PhotonModel.OnCreateRoomFailedEvent += OnCreateRoomFailedEvent;
			PhotonModel.SetRemotePlayersEvent += SetRemotePlayersEvent;
			PhotonModel.SendRemotePlayerStatusEvent += SendRemotePlayerStatusEvent;
			PhotonModel.OnRemoveRemotePlayer += OnRemoveRemotePlayer;
			PhotonModel.OnShufflePlayers += OnShufflePlayers;
			PhotonModel.OnPlayerEnterRoom += OnPlayerEnterRoom;
            PhotonModel.OnGoToHome += OnGoToHomeHandler;
			VoiceModel.OnReceivingAudio += OnReceivingAudio;
            VideoModel.OnLoadStartGameVideoSuccessfull += OnLoadStartGameVideoSuccessfull;
            VideoModel.OnCompletedStartGameVideo += OnCompletedStartGameVideo;

			// Only the host of a room that already exists sees Play at this point.
			// OnJoinedRoomSuccessEvent and the failure paths can change it later.
			ButtonPlay.SetActive(PhotonController.IsHost && PhotonController.IsRoomCreated);

			AudioController.StopAllMusic();

			// The button starts from the voice controller's current transmit and availability
			// state, and its toggle handler is attached afterwards.
			MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
			MicButton.OnToggleSet += OnMicToggleSet;

			UpdatePlayerStates();

			// Puts the video overlay back to its start state: hidden, with an opaque white tint
			// that undoes the fade to black from OnCompletedStartGameVideo, and with main content
			// fully visible. The clip is loaded now so it is ready when a round starts.
			videoRoot.SetActive(false);
			videoRawImage.color = new Color(1, 1, 1, 1);
			mainContent.alpha = 1;
			VideoController.LoadStartGameVideo("gameConfig.video", GlobalConfigModel.GlobalConfig.GameConfig.Video);
			StartCoroutine(SetPlayersFontSize());

            // When the view opens with game data that already holds players, the podiums, join
            // code and setup data are rebuilt at once, without waiting for OnGameCreated or
            // OnGameJoined.
            if (GameModel.GameData?.Players != null && GameModel.GameData.Players.Count > 0)
            {
                PopulatePlayers();
                UpdateJoinCode(PhotonModel.RoomName);
                RepopulateGameSetupData();
            }
		}

		private void OnServerConnected()
		{
			// Creates the room under the stored setup room name. Success continues in
			// OnCreatedRoomSuccessEvent and failure in OnCreateRoomFailedEvent.
			PhotonController.CreateRoom(GameSetupModel.GameSetupData.RoomName);
		}

		private void OnPlayerEnterRoom (int playerId)
		{
            // VoiceModel.MicModalShown makes the microphone prompt appear only for the first
            // player entry while the flag stays set.
            if (!VoiceModel.MicModalShown)
            {
                VoiceModel.MicModalShown = true;
                this.ShowMicModal();
            }
        }

		/// <summary>
		/// Reverses every subscription made in ViewWillAppear. OnGameJoined and
		/// OnJoinedRoomSuccessEvent stay attached because Start and OnDestroy own them. It also
		/// clears the join code and podiums and turns the mic button off.
		/// </summary>
		public override void ViewWillDissappear()
		{
            base.ViewWillDissappear();

			// Unsubscribe to Models
			GameModel.OnGameCreated -= PopulatePlayers;
			GameModel.OnGameStarted -= OnGameStarted;
			GameModel.OnRoundStarted -= OnRoundStart;
			PhotonModel.OnServerConnected -= OnServerConnected;
			PhotonModel.OnCreatedRoomSuccessEvent -= OnCreatedRoomSuccessEvent;
			PhotonModel.OnJoinedRoomFailedEvent -= OnJoinedRoomFailedEvent;
			PhotonModel.OnCreateRoomFailedEvent -= OnCreateRoomFailedEvent;
			PhotonModel.StartGameEvent -= StartGameEvent;
			PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
			PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected -= OnServerDisconnected;
			PhotonModel.SetRemotePlayersEvent -= SetRemotePlayersEvent;
			PhotonModel.SendRemotePlayerStatusEvent -= SendRemotePlayerStatusEvent;
			PhotonModel.OnRemoveRemotePlayer -= OnRemoveRemotePlayer;
			PhotonModel.OnShufflePlayers -= OnShufflePlayers;
			PhotonModel.OnPlayerEnterRoom -= OnPlayerEnterRoom;
            PhotonModel.OnGoToHome -= OnGoToHomeHandler;
			VoiceModel.OnReceivingAudio -= OnReceivingAudio;
			MicButton.OnToggleSet -= OnMicToggleSet;
            VideoModel.OnLoadStartGameVideoSuccessfull -= OnLoadStartGameVideoSuccessfull;
            VideoModel.OnCompletedStartGameVideo -= OnCompletedStartGameVideo;

			JoinCode.text = "";
			ResetPodiums();
			uIGeniusRenderTexture.Cleanup();

			for (int i = 0; i < Players.Cells.Count; i++)
            {
                Players.Cells[i].GetComponent<UIReadyPlayerCell>().DestroyGenius();
            }

			// Play is left active while the view is away. ViewWillAppear decides its real
			// visibility on the next appearance.
			ButtonPlay.SetActive(true);

			MicButton.Init(false, false);
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			// The render texture is initialised one frame after appearing, through ShowGeniuses.
			StartCoroutine(ShowGeniuses());
		}

		/// <summary>
		/// These two subscriptions last for the object's whole lifetime, not only while it is
		/// visible, so join results reach the view even before it appears. OnDestroy removes them.
		/// </summary>
		private void Start()
		{
			GameModel.OnGameJoined += PopulatePlayers;
			PhotonModel.OnJoinedRoomSuccessEvent += OnJoinedRoomSuccessEvent;
		}

        private void OnLoadStartGameVideoSuccessfull(Texture texture)
        {
            videoRawImage.texture = texture;
        }

        /// <summary>
        /// Fades the video image to opaque black over 0.5 seconds and then performs the segue.
        /// SendStartNewRoundEvent also calls it directly when the video never loaded, so the
        /// transition still happens.
        /// </summary>
        private void OnCompletedStartGameVideo()
        {
            videoRawImage.DOColor(new Color (0, 0, 0, 1), 0.5f).OnComplete(() =>
            {
                SegueToSelectQuestionView.Perform();
            });
        }
		#region Global Controller Event Handlers

		/// <summary>
		/// Handles a newly created room. This client becomes master client, the failure flag resets
		/// and a new game is created from the setup data. The success callback publishes game data
		/// and records reconnect state. The failure callback hides Play and shows an alert whose
		/// every button leads home.
		/// </summary>
		private void OnCreatedRoomSuccessEvent(string hostState, string roomName, string hostPlayerId)
		{
			Debug.Log("PlayGameView -> OnCreatedRoomSuccessEvent " + roomName);
			PhotonController.SetMasterClientToNetwork();
			hasCreateGameFailed = false;
			GameController.CreateNewGame(GameSetupModel.GameData, 
			                             hostState, 
			                             roomName, 
			                             hostPlayerId, 
			                             () => 
			                             {
				                             PhotonController.SetGameDataToRoom();
				                             UpdateAndSaveGameSetupData(roomName);
											 UpdateReconnectData();
			                             },
			                             (alertData) => 
			                             {
											hasCreateGameFailed = true;
											ButtonPlay.SetActive(false);
				                            ModalView.Instance.ShowAlert(alertData, 
				                                                         false,
				                                                         (term) =>
				                                                         {
				                                                        	GoToHomeView();
				                                                        });
			                             });
            // Either map can be null here, because each may have been reassigned from
            // GetAllRemotePlayers or from a deserialised JSON value. Both are emptied for the
            // fresh room.
            if (selectedRemotePlayers != null)
            {
                selectedRemotePlayers.Clear();
            }
            if (connectedRemotePlayers != null)
            {
                connectedRemotePlayers.Clear();
            }
		}

		private void OnJoinedRoomSuccessEvent(string roomName)
		{
			// Play shows only for the host, and only while no game creation has failed in this
			// room.
			bool showPlayButton = PhotonController.IsHost && !hasCreateGameFailed;
			ButtonPlay.SetActive(showPlayButton);
			UpdateJoinCode(roomName);
		}

		/// <summary>
		/// Copies the room name and the created game's categories and id into the in-memory setup
		/// data. This method writes nothing out itself.
		/// </summary>
		private void UpdateAndSaveGameSetupData(string roomName)
		{
			GameSetupModel.GameSetupData.RoomName = roomName;
			GameSetupModel.GameSetupData.Categories = GameModel.GameData.Categories;
			GameSetupModel.GameSetupData.GameId = GameModel.GameData.GameId;
		}

		private void RepopulateGameSetupData()
		{
			GameSetupModel.RepopulateFromGameData(GameModel.GameData, PhotonModel.RoomName);
		}

		private void OnCreateRoomFailedEvent(int returnCode, string message)
		{
			Debug.Log(string.Format("OnCreateRoomFailedEvent {0}: {1}", returnCode, message));
			ModalView.Instance.ShowAlert(new AlertData(message, returnCode), 
			                             false,
			                             (buttonTerm) => 
			                             {
                                             // Only the OK term leads home. Any other button just
                                             // closes the alert and leaves the view in place.
                                             if (buttonTerm == Constants.TERM_OK)
                                             {
                                                 GoToHomeView();
                                             }
			                             });
		}

		private void OnJoinedRoomFailedEvent(int returnCode, string message)
		{
			Debug.Log("OnJoinedRoomFailedEvent");
			// Shows a single-button alert that uses the raw failure message as its message term.
			// OK leaves the room.
			AlertData alertData = new AlertData
			{
				TitleTerm = "Warning",
				MessageTerm = message,
				ButtonTerms = new List<string>
				{Constants.TERM_OK}
			};
			ModalView.Instance.ShowAlert(alertData, 
			                             false,
			                             (buttonTerm) =>
			                             {
				                             Debug.Log("ShowAlert");
				                             if (buttonTerm == Constants.TERM_OK)
				                             {
				                                 GoToHomeView();
				                             }
			                             });
		}

		/// <summary>
		/// Reloads both remote-player maps and restyles every cell. If the selection JSON is empty,
		/// the previous selection is kept. A cell whose player id is connected becomes ready with
		/// no spinner. Otherwise the cell's position is checked in the selection map. For example,
		/// a cell at position 2 holding player 7 is ready if the connected map has key 7, shows
		/// connecting if the selection map has key 2, and is otherwise blank.
		/// </summary>
		private void SetRemotePlayersEvent(int[] connectedId)
		{
			string remotePlayers = PhotonController.GetSelectedRemotePlayers();
            if (!string.IsNullOrEmpty(remotePlayers))
            {
				selectedRemotePlayers = JsonConvert.DeserializeObject<Dictionary<int, string>>(remotePlayers);
            }

			connectedRemotePlayers = PhotonController.GetAllRemotePlayers();

			for (int i = 0; i < Players.Cells.Count; i++)
			{
                if (connectedRemotePlayers != null && connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIReadyPlayerCell>().GetPlayerId))
                {
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().OnReadyStateChanged(true);
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().ConnectingSpinnerVisibility(false);
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().PlayerStatus(Constants.PLAYER_STATUS_READY);
                }
                else
                {
                    var cell = Players.Cells[i].GetComponent<UIReadyPlayerCell>();
                    if (selectedRemotePlayers.ContainsKey(i))
                    {
                        cell.ConnectingSpinnerVisibility(true);
                        cell.PlayerStatus(Constants.PLAYER_STATUS_CONNECTING);
                    }
                    else
                    {
						cell.ConnectingSpinnerVisibility(false);
                        cell.PlayerStatus(string.Empty);
                    }
                }
			}
		}

		private void ShowMicModal()
		{
			// "Yes" turns voice transmission on and shows the mic as on. Any other answer shows
			// the mic as off but still available.
			ModalView.Instance.ShowAlert(new AlertData
				{
					TitleTerm = "TURN_ON_MIC_ALERT_TITLE",
					MessageTerm = "TURN_ON_MIC_ALERT_MESSAGE",
                    ButtonTerms = new List<string>
                    {"Yes", "Button No"}
				},
			    true,
			    (buttonTerm) =>
			    {
                    if (buttonTerm == "Yes")
                    {
                        VoiceController.ManageTrasmitVoice(true);
                        MicButton.Init(true, true);
                    }
                    else
                    {
                        MicButton.Init(false, true);
                    }
				});
		}

        /// <summary>
        /// Restyles cells the same way as SetRemotePlayersEvent, but the selection JSON comes from
        /// the event payload instead of PhotonController. In the ready branch the spinner keeps its
        /// current state.
        /// </summary>
        private void SendRemotePlayerStatusEvent(string remotePlayers, string senderId)
        {
			selectedRemotePlayers = JsonConvert.DeserializeObject<Dictionary<int, string>>(remotePlayers);
            connectedRemotePlayers = PhotonController.GetAllRemotePlayers();

            for (int i = 0; i < Players.Cells.Count; i++)
            {
                if (connectedRemotePlayers != null && connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIReadyPlayerCell>().GetPlayerId))
                {
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().OnReadyStateChanged(true);
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().PlayerStatus(Constants.PLAYER_STATUS_READY);
                }
                else
                {
                    var cell = Players.Cells[i].GetComponent<UIReadyPlayerCell>();
                    if (selectedRemotePlayers.ContainsKey(i))
                    {
						cell.ConnectingSpinnerVisibility(true);
                        cell.PlayerStatus(Constants.PLAYER_STATUS_CONNECTING);
                    }
                    else
                    {
						cell.ConnectingSpinnerVisibility(false);
                        cell.PlayerStatus(string.Empty);
                    }

                }
            }
        }

        /// <summary>
        /// Parses a removal map keyed by player id as a string. A parse error is only logged and
        /// leaves that map null. Every cell is first marked not ready. It then becomes ready if
        /// connected, blank and not ready if its id string is in the removal map, connecting if its
        /// position is selected, and otherwise blank. For example, a cell holding player 7 that is
        /// not connected, with a payload key "7", ends blank.
        /// </summary>
        private void OnRemoveRemotePlayer(string removeRemotePlayers)
        {
			Dictionary<string, string> removePlayersDict = null;
			if (!string.IsNullOrEmpty(removeRemotePlayers))
			{
				try
				{
					removePlayersDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(removeRemotePlayers);
				}
				catch (Exception ex)
				{
					Debug.Log(ex.Message);
				}
			} else 
			{
				Debug.Log("[PlayGameView] removeRemotePlayers is null");
			}

			connectedRemotePlayers = PhotonController.GetAllRemotePlayers();
			string remotePlayers = PhotonController.GetSelectedRemotePlayers();
			if (!string.IsNullOrEmpty(remotePlayers))
            {
				try
				{
					// If this parse fails, the previous selectedRemotePlayers stays in use.
					selectedRemotePlayers = JsonConvert.DeserializeObject<Dictionary<int, string>>(remotePlayers);
				}
                catch (Exception ex)
				{
					Debug.Log(ex.Message);
				}
            }
			else 
            {
                Debug.Log("[PlayGameView] remotePlayers is null");
            }

			for (int i = 0; i < Players.Cells.Count; i++)
			{
				Players.Cells[i].GetComponent<UIReadyPlayerCell>().OnReadyStateChanged(false);
                if (connectedRemotePlayers != null && connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIReadyPlayerCell>().GetPlayerId))
                {
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().OnReadyStateChanged(true);
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().PlayerStatus(Constants.PLAYER_STATUS_READY);
                }
				else if (removePlayersDict != null && removePlayersDict.ContainsKey(Players.Cells[i].GetComponent<UIReadyPlayerCell>().GetPlayerId.ToString()))
				{
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().OnReadyStateChanged(false);
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().PlayerStatus(string.Empty);
				}
				else 
                {
                    var cell = Players.Cells[i].GetComponent<UIReadyPlayerCell>();
                    if (selectedRemotePlayers != null && selectedRemotePlayers.ContainsKey(i))
                    {
                        cell.ConnectingSpinnerVisibility(true);
                        cell.PlayerStatus(Constants.PLAYER_STATUS_CONNECTING);
                    }
                    else
                    {
						cell.ConnectingSpinnerVisibility(false);
                        cell.PlayerStatus(string.Empty);
                    }
				}
			}
        }

		#endregion

		#region PhotonController Event Handlers
		/// <summary>
		/// Back, home and error paths all call LeaveRoom. The view closes only when this success
		/// event arrives.
		/// </summary>
		private void OnLeftRoomSuccessEvent()
		{
			Dismiss();
		}

        private void OnGoToHomeHandler(bool isInBackground)
        {
            Dismiss();
        }

		/// <summary>
		/// Any disconnect other than the application quitting sends the player home by leaving the
		/// room.
		/// </summary>
		private void OnServerDisconnected(DisconnectCause cause)
		{
            if (cause != DisconnectCause.ApplicationQuit)
            {
                GoToHomeView();
            }
		}

		#endregion

        #region DataModel Event Handlers

		public override void ViewDisappeared()
		{
			base.ViewDisappeared();
            uIGeniusRenderTexture.Cleanup();
			for (int i = 0; i < Players.Cells.Count; i++) {
				Players.Cells[i].GetComponent<UIReadyPlayerCell> ().DestroyGenius ();
			}
            // Releases the start-game video player loaded in ViewWillAppear. The next appearance
            // loads the clip again.
            VideoModel.StartGameVideoPlayer.Release();
        }

		private void StartGameEvent()
		{
			// Starts the game with the currently connected remote-player map.
			GameController.StartNewGame(PhotonController.GetAllRemotePlayers());
		}

		/// <summary>
		/// Clears the player list and shows every empty podium. UpdateEmptyPodiums hides the
		/// surplus once players are populated.
		/// </summary>
		private void ResetPodiums()
		{
			Players.Clear();
			foreach (GameObject emptyPodium in EmptyPodiums)
			{
				emptyPodium.SetActive(true);
			}
		}

		/// <summary>
		/// The lobby has six slots in all. For example, four cells give 6 - 4 = 2, so
		/// EmptyPodiums[0] and [1] stay active and the rest are hidden. The clamp keeps the count
		/// between 0 and 6 when there are more than six cells.
		/// </summary>
		private void UpdateEmptyPodiums()
		{
			int emptyPods = 6 - Players.Cells.Count;
			emptyPods = Mathf.Clamp(emptyPods, 0, 6);
			for (int i = 0; i < EmptyPodiums.Count; i++)
			{
				EmptyPodiums[i].SetActive(i < emptyPods);
			}
		}

		/// <summary>
		/// Builds one cell per game-data player and then re-seats them among the podiums. It
		/// returns early when there is no player list.
		/// </summary>
		private void PopulatePlayers()
		{
			if (GameModel.GameData.Players == null) return;
			Players.Populate(new ArrayList(GameModel.GameData.Players), false);
			// Each backward pass moves the empty podium at index Count/2 to the front and inserts
			// the cell at that sibling index. With six podiums every cell goes to index 3. Walking
			// backwards while always inserting at one index leaves the cells in list order, with
			// the first cell at that index.
			for (int i = Players.Cells.Count - 1; i >= 0; i -= 1)
			{
				int toRemove = EmptyPodiums.Count / 2;
				EmptyPodiums[toRemove].transform.SetAsFirstSibling();
				Players.Cells[i].transform.SetSiblingIndex(toRemove);
                if (connectedRemotePlayers != null && connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIReadyPlayerCell>().GetPlayerId))
                {
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().OnReadyStateChanged(true);
                    Players.Cells[i].GetComponent<UIReadyPlayerCell>().PlayerStatus(Constants.PLAYER_STATUS_READY);
                }
			}
			// Cell count changes here, so the empty podiums, cell states and shared font size are
			// all recomputed.
			UpdateEmptyPodiums();
			UpdatePlayerStates();
			StartCoroutine(SetPlayersFontSize());
		}

		/// <summary>
		/// Reloads both maps. Unlike SetRemotePlayersEvent, an empty selection JSON clears the
		/// selection instead of keeping it. Cells are touched only when the connected map is not
		/// null. Connected cells become ready. Every other cell is first set not ready and then
		/// shows connecting or blank, depending on whether its position is selected.
		/// </summary>
		private void UpdatePlayerStates()
		{
			connectedRemotePlayers = PhotonController.GetAllRemotePlayers();
			string remotePlayers = PhotonController.GetSelectedRemotePlayers();
            if (!string.IsNullOrEmpty(remotePlayers))
            {
				selectedRemotePlayers = JsonConvert.DeserializeObject<Dictionary<int, string>>(remotePlayers);
			}
			else 
			{
				selectedRemotePlayers.Clear();
			}

            if (connectedRemotePlayers != null)
            {
                for (int i = 0; i < Players.Cells.Count; i++)
                {
                    if (connectedRemotePlayers != null && connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIReadyPlayerCell>().GetPlayerId))
                    {
                        Players.Cells[i].GetComponent<UIReadyPlayerCell>().OnReadyStateChanged(true);
                        Players.Cells[i].GetComponent<UIReadyPlayerCell>().PlayerStatus(Constants.PLAYER_STATUS_READY);
                    }
                    else
                    {
                        var playerCellUI = Players.Cells[i].GetComponent<UIReadyPlayerCell>();
                        playerCellUI.OnReadyStateChanged(false);
                        if (selectedRemotePlayers.ContainsKey(i))
                        {
                            playerCellUI.ConnectingSpinnerVisibility(true);
							playerCellUI.PlayerStatus(Constants.PLAYER_STATUS_CONNECTING);
                        }
                        else
                        {
							playerCellUI.ConnectingSpinnerVisibility(false);
                            playerCellUI.PlayerStatus(string.Empty);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Every client applies the shuffled order from the JSON. Only the host then waits one
		/// second, loads the regular questions and then the final-round questions, and starts the
		/// game over the network. If either load fails, Play comes back, loading hides and an alert
		/// shows the matching error code.
		/// </summary>
		private void OnShufflePlayers(string players)
		{
			// refreshed shuffled players after host start games
			List<Player> playerArr = JsonConvert.DeserializeObject<List<Player>>(players);
			GameController.SetShufflePlayers(playerArr);
			
            if (PhotonController.IsHost)
            {
                Sequence s = DOTween.Sequence().AppendInterval(1).OnComplete(() =>
                {
                    GameController.LoadQuestions(() =>
                    {
                        GameController.LoadFinalRoundQuestions(() =>
                        {
                            PhotonController.StartNewGame();
                        }, (error) =>
                        {
                            ButtonPlay.SetActive(true);
                            LoadingView.Instance.Hide();
                            ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.GetFinalRoundQuestions), false);
                        });
                    }, (error) =>
                    {
                        ButtonPlay.SetActive(true);
                        LoadingView.Instance.Hide();
                        Debug.LogError(error);
                        ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.GetQuestions), false);
                    });
                });
            }
		}

		/// <summary>
		/// Waits for the end of the frame so every cell's name text has sized itself. It then takes
		/// the smallest size, capped at 68, and applies it to every cell so all names match. For
		/// example, sizes 60, 52 and 70 give 52 for every cell.
		/// </summary>
		private IEnumerator SetPlayersFontSize()
		{
			float fontSize = 68.0f;
			yield return new WaitForEndOfFrame();
			for (int i = 0; i < Players.Cells.Count; i++)
			{
				float newFontSize = Players.Cells[i].GetComponent<UIReadyPlayerCell>().GetPlayerNameFontSize();
				if (newFontSize < fontSize)
				{
					fontSize = newFontSize;
				}
			}
			foreach (var t in Players.Cells)
			{
				t.GetComponent<UIReadyPlayerCell>().SetPlayerNameFontSize(fontSize);
			}
		}

		private IEnumerator ShowGeniuses()
		{
			yield return new WaitForEndOfFrame();
			uIGeniusRenderTexture.Init();
		}

		private void OnPlayerReady()
		{
		}

		private void UpdateJoinCode(string roomName)
		{
			JoinCode.text = roomName;
		}

		#endregion

		#region View Event Handlers

		/// <summary>
		/// The view closes when OnLeftRoomSuccessEvent fires. Unlike the home button, this path
		/// keeps the game save.
		/// </summary>
		public void ButtonBackTapped()
		{
			AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
			PhotonController.LeaveRoom();
		}

		/// <summary>
		/// The alert appears only in the copy callback, which SharingController calls.
		/// </summary>
		public void ButtonShareCodeTapped()
		{
			AudioController.PlaySound("Button Tap");
			SharingController.CopyJoinCode(
				JoinCode.text, () =>
				{
					var alertData = new AlertData
						{
											TitleTerm = Constants.TERM_CODE_COPIED_TITLE,
											MessageTerm = Constants.TERM_CODE_COPIED_DESCRIPTION,
											ButtonTerms = new List<string>
											{Constants.TERM_OK}
										};
					ModalView.Instance.ShowAlert(alertData, true);
				});
		}

		/// <summary>
		/// Play goes ahead only when every online player appears among the connected map's values.
		/// It hides Play, shows loading, shuffles and sends the order as JSON. OnShufflePlayers
		/// continues from there. Otherwise a please-wait alert appears after 0.25 seconds.
		/// </summary>
		public void ButtonPlayTapped()
		{
			AudioController.PlaySound(Constants.SFX_PLAY_GAME_BUTTON_TAPPED);
            if (CheckAllOnlinePlayersHasAvatar())
            {
                ButtonPlay.SetActive(false);
				LoadingView.Instance.Show();
				GameController.ShufflePlayers(players =>
				{
					string playersJson = JsonConvert.SerializeObject(players);
					PhotonController.ShufflePlayers(playersJson);
					PhotonController.SetGameDataToRoom();
				});
            }
            else 
            {
                Sequence s = DOTween.Sequence().AppendInterval(0.25f).OnComplete(() =>
                {
					var alertData = new AlertData
					{
						TitleTerm = Constants.TERM_PLEASE_WAIT,
						MessageTerm = Constants.TERM_REMOTEPLAYER_NOT_SELECTED_AVATAR,
                        ButtonTerms = new List<string>
                        { Constants.TERM_OK }
					};
					ModalView.Instance.ShowAlert(alertData, true);
				});
            }
		}

		public void ButtonHomeTapped()
		{
			AudioController.PlaySound("Button Tap");
			var alertData = new AlertData
				{
				TitleTerm = Constants.TERM_WARNING,
				MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
				ButtonTerms = new List<string>
						{Constants.TERM_OK, Constants.TERM_CANCEL}
			};
			ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
			{
				if (buttonTerm == Constants.TERM_OK)
				{
					GameController.DeleteGameSave();
					GoToHomeView();
				}
			});
		}

        /// <summary>
        /// Returns true when OnlinePlayers is null or empty. It returns false when any online
        /// player exists and the connected map is null, or when any online player's string is
        /// missing from the map's values. For example, online ["a","b"] against {1:"a"} gives
        /// false.
        /// </summary>
        private bool CheckAllOnlinePlayersHasAvatar ()
        {
			var remotePlayers = new Dictionary<int, string>();
            remotePlayers = PhotonController.GetAllRemotePlayers();
            var onlinePlayers = PhotonController.OnlinePlayers;

            if (onlinePlayers != null)
            {
                for (int i = 0; i < onlinePlayers.Count; i++)
                {
                    if (remotePlayers != null)
                    {
                        if (!remotePlayers.ContainsValue(onlinePlayers[i]))
                        {
                            return false;
                        }
                    }
                    else 
                    {
                        return false;
					}
				}
            }
			return true;
        }

		/// <summary>
		/// Deletes the saved game before leaving, so a later reconnect finds no save. The view
		/// closes when the room is left.
		/// </summary>
		public void GoToHomeView()
		{
            GameController.DeleteGameSave();
			PhotonController.LeaveRoom();
		}

		#endregion

		#region Private Event Handlers

		/// <summary>
		/// Only the host starts a round. A turn time other than manual also starts the timer and
		/// copies it to ReconnectController so a reconnect can resume it.
		/// </summary>
		private void OnGameStarted()
		{
			if (PhotonController.IsHost)
			{
				GameController.StartNewRound();
                if (GameController.TurnTimeType != TurnTime.Type.Manual)
                {
                    GameController.SetTurnTimer();
                    ReconnectController.Instance.SetTurnTimer(GameModel.GameData.TurnTimer);
                }
			}
		}

		private void OnRoundStart(Player player, bool IsFinalRound)
		{
			// Relays the round start to the network. Every client, the host included, then handles
			// it in SendStartNewRoundEvent.
			PhotonController.SendStartNewRound(player, IsFinalRound);
		}

		/// <summary>
		/// Non-hosts apply the round here because the host already started it locally. Every client
		/// then records SelectQuestionView as the reconnect state and saves. A loaded video plays.
		/// Otherwise loading hides and the fade-and-segue runs at once.
		/// </summary>
		private void SendStartNewRoundEvent(Player player, bool isFinalRound)
		{
			if (!PhotonController.IsHost)
			{
				GameController.SetStartNewRoundEvent(player, isFinalRound);
			}

            ReconnectController.Instance.SetReconnectState ("SelectQuestionView");
            GameController.SaveGame();

            switch (VideoModel.StartGameVideoState)
            {
                case VideoModel.VideoState.Loaded:
                    // start game transition
                    StartCoroutine(PlayStartGameVideo());
                    break;
                
                case VideoModel.VideoState.Unknown:
                case VideoModel.VideoState.Loading:
                case VideoModel.VideoState.Error:
                    LoadingView.Instance.Hide();
                    OnCompletedStartGameVideo();
                    Debug.LogError("Error loading start game video, video is not loaded");
                    break;
            }
        }

        /// <summary>
        /// Waits two seconds, then hides loading, shows the video, pauses music and plays. The
        /// clip's completion arrives through OnCompletedStartGameVideo.
        /// </summary>
        IEnumerator PlayStartGameVideo ()
        {
            yield return new WaitForSeconds(2.0f);

            LoadingView.Instance.Hide();
            videoRoot.SetActive(true);
            AudioController.PauseAllMusic();
            VideoController.PlayStartGameVideo();
        }

        private void OnReceivingAudio(bool receiving)
		{
			if (receiving)
			{
				MicButton.AnimateMicrophone(true);
			}
			else
			{
				MicButton.AnimateMicrophone(false);
			}
		}

		private void OnMicToggleSet(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			// Transmission follows the button state each time the user toggles it.
			VoiceController.ManageTrasmitVoice(isOn);
		}

		private void OnDestroy()
		{
			// Removes the lifetime subscriptions made in Start.
			GameModel.OnGameJoined -= PopulatePlayers;
			PhotonModel.OnJoinedRoomSuccessEvent -= OnJoinedRoomSuccessEvent;
		}

        public void ButtonTooltipTapped()
        {
            this.AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.JOIN_GAME, TooltipConstants.JOIN_GAME_TIP, null);
        }

        public void StopGameSetupVideo()
        {
            // Skipping to the end of the start video happens only in development builds.
            if (Debug.isDebugBuild)
            {
                VideoController.ForwardToEndStartGameVideo();
            }
        }

		#endregion
	}
}
