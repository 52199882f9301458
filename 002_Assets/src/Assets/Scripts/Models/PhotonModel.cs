using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Meldaren.Data;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Player = Meldaren.Data.Player;

namespace Meldaren.Models
{
    /// <summary>
    /// The game's link to Photon. The host device creates a room named after the game's join code and keeps
    /// the shared state in the room's properties (Host, HostState, TurnPlayerId, RemotePlayers, SelectedPlayers,
    /// CurrentQuestion, CompressedGameData, ReconnectGameData); remote devices join with the code.
    /// The RPCs travel through RpcDispatcher: a Select* call goes to the host, a Send* call to every device,
    /// and the receiving side raises the matching event here.
    /// </summary>
    public class PhotonModel : MonoBehaviourPunCallbacks, IModel
    {
        public RpcDispatcher RpcDispatcher;

        #region Actions

        public Action OnServerConnected;
        public Action<DisconnectCause> OnServerDisconnected;
        public Action<string, string, string> OnCreatedRoomSuccessEvent;
        public Action<int, string> OnCreateRoomFailedEvent;
        public Action<string> OnJoinedRoomSuccessEvent;
        public Action<int, string> OnJoinedRoomFailedEvent;
        public Action OnLeftRoomSuccessEvent;
        public Action<int> OnPlayerEnterRoom;
        public Action<int> OnPlayerRemoveRoom;
        public Action OnPlayerDisconnected;
        public Action OnPlayerGoesInBackground;
        public Action<bool> OnGoToHome;
        public Action<bool, bool> OnHostPlayerUpdatedEvent;
        public Action HostPlayerLeaveRoomEvent;

        public Action<int[]> SetRemotePlayersEvent;
        public Action<string, string> SendRemotePlayerStatusEvent;
        public Action<string> OnRemoveRemotePlayer;
        public Action<string> OnShufflePlayers;
        public Action StartGameEvent;

        public Action SelectRollADiceEvent;
        public Action<int, bool> SelectCategoryEvent;
        public Action<string> SetCurrentCategoryDataEvent;
        public Action<int, string> SelectRingCategoryEvent;
        public Action<string> SetCurrentRingCategoryDataEvent;
        public Action SelectQuestionEvent;
        public Action<string> SetQuestionDataEvent;
        public Action SelectRandomQuestionEvent;
        public Action SelectFinalRoundQuestionEvent;
        public Action ShowQuestionEvent;
        public Action<string> SubmitAnswerEvent;
        public Action<string> SelectAnswerEvent;
        public Action<AnswerResultData> SendAnswerResultEvent;
        public Action SendRoundCompletedEvent;
        public Action<bool> SendAssistsAwardedEvent;

        public Action<Player> SetNextPlayerEvent;
        public Action<bool> SendTurnStartedEvent;
        public Action<bool> SendTurnContinuedEvent;
        public Action<bool> SendFinalRoundStartedEvent;
        public Action SendFinalRoundContinuedEvent;
        public Action SelectTimeAssistEvent;
        public Action<int> SendTimeAssistEvent;
        public Action SelectSkipAssistEvent;
        public Action<int> SendSkipAssistEvent;
        public Action SelectFiftyFiftyAssistEvent;
        public Action<string, int> SendFiftyFiftyAssistEvent;
        public Action<string> MoveToNextTurnEvent;
        public Action<string> ContinueTurnEvent;

        public Action<Player, bool> SendStartNewRoundEvent;
        public Action StartNewRoundEvent;
        public Action SendStartNewTurnEvent;
        public Action SelectRingQuestionEvent;
        public Action MoveToRingQuestionEvent;
        public Action<string> SendPlayersRankingEvent;
        public Action SendGameCompletedEvent;
        public Action FinishGameEvent;

        public Action<Board.Type> SelectBoardTypeEvent;
        public Action MoveToVirtualBoardEvent;
        public Action<string> ChooseBoardCategoryEvent;
        public Action GoToBackViewEvent;

        public Action<int> SendTurnTimerUpdatedEvent;
        public Action<int> SendSetTurnTimerEvent;
        public Action TurnTimeOutEvent;
        public Action<bool> UpdateTurnTimerEvent;
        public Action SendNoBoostGivenEvent;
        public Action SendPreQuestionBoostEvent;
        public Action<int> SendPointsAddedEvent;
        public Action<bool, int> SetControllerViewEvent;
        public Action SendCloseTimesUpViewEvent;
        public Action<bool> SendCloseExplanationViewEvent;
        public Action<Player> SendUpdatedAssistsEvent;
        public Action SelectGoldenQuestionEvent;
        public Action<int> SetQuestionStatisticsEvent;

        #endregion

        // Join codes: six characters, lower case (JoinGameOverlayView lower-cases and trims what is typed and
        // HomeModel accepts six or more characters), without the look-alikes 0/o and 1/i/l.
        private const string JoinCodeCharacters = "abcdefghjkmnpqrstuvwxyz23456789";
        private const int JoinCodeLength = 6;
        private const string InitialHostState = "WaitingForPlayers";
        private const float ReconnectInterval = 5f;

        public bool IsReconnectionError;

        private string roomName = string.Empty;
        private string hostUserId;
        private bool inRoom;
        private bool isRoomCreated;
        private bool isGameStart;
        private bool isFinishGame;
        private bool isHostLeaveTheRoom;
        private bool disconnectRequested;
        private bool wasInRoomWhenPaused;
        private bool isCreatingWithNewCode;
        private string joinAfterConnect;
        private string lastJoinCode;
        private Dictionary<int, string> remotePlayers = new Dictionary<int, string>();
        private string selectedPlayers;
        private string currentQuestionData;
        private int currentPlayerId = -1;

        private string autoSaveRoomName;
        private Hashtable autoSaveProperties;
        private bool isRestoringAutoSave;
        private string autoSaveRoomTaken;

        #region State

        public string MyUserId => SystemInfo.deviceUniqueIdentifier;

        public string RoomName => roomName;

        public bool IsHost => !string.IsNullOrEmpty(hostUserId) && hostUserId == MyUserId;

        public bool IsHostActive => HostPlayer != null;

        public string HostState => RoomProperty(PhotonData.hostStateKey) as string;

        public string RoomTurnPlayerId => RoomProperty(PhotonData.turnPlayerId) as string;

        public bool IsMyTurn => !string.IsNullOrEmpty(RoomTurnPlayerId) && RoomTurnPlayerId == MyUserId;

        public bool IsHostTurn => !string.IsNullOrEmpty(RoomTurnPlayerId) && RoomTurnPlayerId == hostUserId;

        /// <summary>The game player id (Player.UserId) this device plays: the current player if it is one of its own, -1 if none.</summary>
        public int MyPlayerId
        {
            get
            {
                // A device can play several game players. With remotePlayers {2: A, 5: A, 7: B} on
                // device A, a currentPlayerId of 5 gives 5. A currentPlayerId of 7 gives whichever
                // of 2 and 5 the dictionary lists first.
                var mine = remotePlayers.Where(x => x.Value == MyUserId).Select(x => x.Key).ToList();
                if (mine.Contains(currentPlayerId))
                    return currentPlayerId;
                return mine.Count > 0 ? mine[0] : -1;
            }
        }

        public bool IsRoomCreated => isRoomCreated && PhotonNetwork.InRoom;

        public bool IsGameStart => isGameStart;

        public bool IsFinishGame => isFinishGame;

        public bool IsHostLeaveTheRoom => isHostLeaveTheRoom;

        public int PlayerCounter => ActivePlayers.Count;

        /// <summary>
        /// Fewer than two active Photon players in the room means the game is played on one device.
        /// </summary>
        public bool IsLocalGame => PlayerCounter < 2;

        /// <summary>The UserIds of the remote devices in the room now.</summary>
        public List<string> OnlinePlayers => ActivePlayers.Where(x => x.UserId != hostUserId).Select(x => x.UserId).ToList();

        /// <summary>False while Photon is connecting, joining, leaving or disconnecting.</summary>
        public bool IsAllowedToPerformAction
        {
            get
            {
                var state = PhotonNetwork.NetworkClientState;
                return state != ClientState.ConnectingToMasterServer && state != ClientState.Joining
                    && state != ClientState.Leaving && state != ClientState.Disconnecting;
            }
        }

        public bool IsConnected()
        {
            return PhotonNetwork.IsConnectedAndReady;
        }

        private List<Photon.Realtime.Player> ActivePlayers => PhotonNetwork.PlayerList.Where(x => !x.IsInactive).ToList();

        private Photon.Realtime.Player HostPlayer => string.IsNullOrEmpty(hostUserId)
            ? null
            : PhotonNetwork.PlayerList.ToList().Find(x => x.UserId == hostUserId && !x.IsInactive);

        #endregion

        #region Init

        private void Awake()
        {
            // The dispatcher is taken from the inspector, else from this object, else added here.
            if (RpcDispatcher == null)
                RpcDispatcher = GetComponent<RpcDispatcher>();
            if (RpcDispatcher == null)
                RpcDispatcher = gameObject.AddComponent<RpcDispatcher>();
            // PUN runs an RPC on the components of its PhotonView's GameObject: the view must sit beside the dispatcher.
            if (RpcDispatcher.PhotonView == null || RpcDispatcher.PhotonView.gameObject != RpcDispatcher.gameObject)
                RpcDispatcher.PhotonView = RpcDispatcher.GetComponent<PhotonView>();
            if (RpcDispatcher.PhotonView == null)
                RpcDispatcher.PhotonView = RpcDispatcher.gameObject.AddComponent<PhotonView>();

            // Subscribed in Awake, before Init and any RPC. OnDestroy removes the same handlers.
            SubscribeToDispatcher();
        }

        public void Init(Action<IModel> onCompleted, Action<IModel, string> onFailed)
        {
            // Completion is reported at once, and the connection finishes later through
            // OnConnectedToMaster.
            Connect(string.Empty);
            onCompleted?.Invoke(this);
        }

        private void OnDestroy()
        {
            // Cancels a pending Reconnect so that no retry stays scheduled.
            CancelInvoke();
            if (RpcDispatcher != null)
                UnsubscribeFromDispatcher();
        }

        #endregion

        #region Connection and rooms

        /// <summary>Connects to Photon as this device (UserId = device id); a non-empty roomName is joined once connected.</summary>
        public void Connect(string roomName)
        {
            disconnectRequested = false;
            CancelInvoke(nameof(Reconnect));
            // An empty name also drops any join still waiting from an earlier call.
            joinAfterConnect = string.IsNullOrEmpty(roomName) ? null : roomName;

            // When already connected, the join happens now only if the client is ready and out of
            // a room. Otherwise it waits in joinAfterConnect for OnConnectedToMaster.
            if (PhotonNetwork.IsConnected)
            {
                if (IsConnected() && !PhotonNetwork.InRoom && joinAfterConnect != null)
                {
                    joinAfterConnect = null;
                    JoinRoom(roomName);
                }
                return;
            }

            PhotonNetwork.AuthValues = new AuthenticationValues();
            // The device id is the Photon UserId, so MyUserId equals the local player's UserId and
            // the same device is recognised when it comes back.
            PhotonNetwork.AuthValues.UserId = SystemInfo.deviceUniqueIdentifier;
            PhotonNetwork.KeepAliveInBackground = 60f;
            PhotonNetwork.ConnectUsingSettings();
        }

        public void Disconnect()
        {
            // This stops the retry in OnDisconnected and keeps LeaveRoomState from reporting a
            // lost game.
            disconnectRequested = true;
            CancelInvoke(nameof(Reconnect));
            PhotonNetwork.Disconnect();
        }

        private void Reconnect()
        {
            // Skipped when the connection came back meanwhile, or when a disconnect was asked for
            // during the wait.
            if (!PhotonNetwork.IsConnected && !disconnectRequested)
                PhotonNetwork.ConnectUsingSettings();
        }

        /// <summary>Creates the room; an empty name gets a new join code (a new one again if that code is taken).</summary>
        public void CreateRoom(string roomName)
        {
            isCreatingWithNewCode = string.IsNullOrEmpty(roomName);
            // A given code is normalised the same way as in JoinRoom, so the room name matches
            // what joiners send.
            string name = isCreatingWithNewCode ? NewJoinCode() : NormaliseJoinCode(roomName);

            var properties = new Hashtable
            {
                { PhotonData.hostKey, MyUserId },
                { PhotonData.hostStateKey, InitialHostState }
            };

            // A false return means nothing was sent and no OnCreateRoomFailed will follow, so the
            // failure is reported here.
            if (!PhotonNetwork.CreateRoom(name, NewRoomOptions(properties)))
                OnCreateRoomFailedEvent?.Invoke(ErrorCode.OperationNotAllowedInCurrentState, "Not connected to Photon.");
        }

        /// <summary>Joins the room of a join code; -1 is reported for a code that cannot be one, or when nothing could be sent.</summary>
        public void JoinRoom(string roomName)
        {
            string code = NormaliseJoinCode(roomName);
            // The code is trimmed and lower-cased first, so " AB3xyz " becomes "ab3xyz". Fewer
            // than six characters is refused with -1 before anything is sent, and longer codes go
            // out as they are.
            if (code.Length < JoinCodeLength)
            {
                OnJoinedRoomFailedEvent?.Invoke(-1, Constants.CHECK_GAME_CODE);
                return;
            }

            lastJoinCode = code;
            if (!PhotonNetwork.JoinRoom(code))
                OnJoinedRoomFailedEvent?.Invoke(-1, "Not connected to Photon.");
        }

        /// <summary>
        /// The host brings back its saved game: the room of the saved code is created again with the saved state
        /// (connecting first when needed). When that code turned out to be taken, the next call joins it instead.
        /// </summary>
        public void ConnectAutoSaveGame(ReconnectData reconnectData, GameData gameData, string turnPlayer)
        {
            string name = reconnectData.SyncData.RoomName;
            // This is the call after a taken code. The saved room exists, so the device joins it
            // and connects first when needed.
            if (name == autoSaveRoomTaken)
            {
                autoSaveRoomTaken = null;
                if (IsConnected()) JoinRoom(name);
                else Connect(name);
                return;
            }

            // An empty turnPlayer makes it the host's own turn. Missing RemotePlayers are stored
            // as an empty map.
            autoSaveRoomName = name;
            // Set before any connecting, because OnConnectedToMaster creates the room from these
            // properties whenever they are present.
            autoSaveProperties = new Hashtable
            {
                { PhotonData.hostKey, MyUserId },
                { PhotonData.hostStateKey, reconnectData.State },
                { PhotonData.reconnectGameData, Serialization.SerializeReconnectData(reconnectData) },
                { PhotonData.compressedGameData, Compress(Serialization.Serialize(gameData, false)) },
                { PhotonData.remotePlayers, JsonConvert.SerializeObject(reconnectData.SyncData.RemotePlayers ?? new Dictionary<int, string>()) },
                { PhotonData.turnPlayerId, string.IsNullOrEmpty(turnPlayer) ? MyUserId : turnPlayer }
            };

            if (IsConnected()) CreateAutoSaveRoom();
            else Connect(string.Empty);
        }

        private void CreateAutoSaveRoom()
        {
            var properties = autoSaveProperties;
            // Taken before the call, so a later OnConnectedToMaster does not create the room a
            // second time.
            autoSaveProperties = null;
            isRestoringAutoSave = true;
            // Cleared so that a taken saved code is reported rather than swapped for a random one,
            // because the saved game must stay under its own code.
            isCreatingWithNewCode = false;
            if (!PhotonNetwork.CreateRoom(autoSaveRoomName, NewRoomOptions(properties)))
            {
                isRestoringAutoSave = false;
                OnCreateRoomFailedEvent?.Invoke(ErrorCode.OperationNotAllowedInCurrentState, "Not connected to Photon.");
            }
        }

        /// <summary>Leaves the room; the host first tells the others (buffered). Out of a room, the leave is reported at once.</summary>
        public void LeaveRoom()
        {
            if (PhotonNetwork.InRoom && IsHost)
            {
                // The notice goes out while the host is still in the room, since it could not be
                // sent after LeaveRoom.
                isHostLeaveTheRoom = true;
                RpcDispatcher.HostPlayerLeaveRoom();
            }

            // Out of a room, or when PUN refuses the leave, OnLeftRoom will not come, so the leave
            // is handled here and OnLeftRoomSuccessEvent still fires.
            if (!PhotonNetwork.InRoom || !PhotonNetwork.LeaveRoom())
                HandleLeftRoom();
        }

        /// <summary>Pauses (false) or resumes (true) the handling of incoming Photon messages.</summary>
        public void MessagePassing(bool isMessagePassing)
        {
            PhotonNetwork.IsMessageQueueRunning = isMessagePassing;
        }

        /// <summary>Gives the master client role back to the host device when it is in the room.</summary>
        public void SetMasterClientToNetwork()
        {
            var host = HostPlayer;
            // This acts only on the device that is master client now, and only while the host is
            // active.
            if (host == null || !PhotonNetwork.IsMasterClient)
                return;

            if (PhotonNetwork.MasterClient == null || PhotonNetwork.MasterClient.UserId != host.UserId)
                PhotonNetwork.SetMasterClient(host);
        }

        private RoomOptions NewRoomOptions(Hashtable properties)
        {
            // PublishUserId lets every device see the others' UserIds, on which hostUserId,
            // remotePlayers and TurnPlayerId all rest. PlayerTtl -1 keeps a departed device as an
            // inactive player, which is why ActivePlayers and HostPlayer skip inactive ones and
            // why a returning device rejoins. CleanupCacheOnLeave false keeps the buffered RPCs of
            // a device that left.
            return new RoomOptions
            {
                PublishUserId = true,
                MaxPlayers = 24,
                IsVisible = true,
                PlayerTtl = -1,
                EmptyRoomTtl = 0,
                IsOpen = true,
                CleanupCacheOnLeave = false,
                CustomRoomProperties = properties
            };
        }

        private static string NewJoinCode()
        {
            var code = new StringBuilder(JoinCodeLength);
            for (int i = 0; i < JoinCodeLength; i++)
                code.Append(JoinCodeCharacters[UnityEngine.Random.Range(0, JoinCodeCharacters.Length)]);
            return code.ToString();
        }

        private static string NormaliseJoinCode(string roomName)
        {
            return string.IsNullOrEmpty(roomName) ? string.Empty : roomName.Trim().ToLowerInvariant();
        }

        #endregion

        #region Room properties

        public void SetGameDataToRoom(GameData gameData)
        {
            if (gameData == null)
                return;
            SetRoomProperty(PhotonData.compressedGameData, Compress(Serialization.Serialize(gameData, false)));
        }

        public GameData GetGameDataFromRoom()
        {
            // The room holds the game data as gzip-compressed UTF-8 bytes. No entry, or no room,
            // gives null.
            var data = RoomProperty(PhotonData.compressedGameData) as byte[];
            return data == null ? null : Serialization.Deserialize(Decompress(data));
        }

        /// <summary>The host keeps the room's copy of the game data up to date.</summary>
        public void SyncGameData(GameData gameData)
        {
            if (IsHost)
                SetGameDataToRoom(gameData);
        }

        /// <summary>Game player id → UserId of the remote device that plays it.</summary>
        public Dictionary<int, string> GetAllRemotePlayers()
        {
            // This is a copy, so callers cannot change the cache.
            return new Dictionary<int, string>(remotePlayers);
        }

        public Dictionary<int, string> GetRemotePlayers()
        {
            return GetAllRemotePlayers();
        }

        /// <summary>JSON of podium index → UserId of the device that picked it (remote player selection).</summary>
        public string GetSelectedRemotePlayers()
        {
            // Never empty: "{}" lets callers deserialize to an empty dictionary.
            return string.IsNullOrEmpty(selectedPlayers) ? "{}" : selectedPlayers;
        }

        public string GetCurrentQuestionData()
        {
            // The room copy comes first. The cache answers out of a room, or when only the RPC has
            // arrived so far.
            return RoomProperty(PhotonData.currentQuestion) as string ?? currentQuestionData;
        }

        private object RoomProperty(string key)
        {
            return PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.CustomProperties[key] : null;
        }

        private void SetRoomProperty(string key, object value)
        {
            if (PhotonNetwork.InRoom)
                PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { key, value } });
        }

        private void LoadRoomState()
        {
            roomName = PhotonNetwork.CurrentRoom.Name;
            hostUserId = RoomProperty(PhotonData.hostKey) as string;
            remotePlayers = ReadRemotePlayers(RoomProperty(PhotonData.remotePlayers) as string);
            selectedPlayers = RoomProperty(PhotonData.selectedPlayers) as string;
            currentQuestionData = RoomProperty(PhotonData.currentQuestion) as string;
        }

        private static Dictionary<int, string> ReadRemotePlayers(string json)
        {
            return string.IsNullOrEmpty(json)
                ? new Dictionary<int, string>()
                : JsonConvert.DeserializeObject<Dictionary<int, string>>(json) ?? new Dictionary<int, string>();
        }

        private List<int> PlayerIdsOf(string userId)
        {
            return remotePlayers.Where(x => x.Value == userId).Select(x => x.Key).ToList();
        }

        private void SetTurnPlayer(Player player)
        {
            if (player == null || !IsHost)
                return;
            // Game players that no remote device has taken are played on the host device, so the
            // turn then goes to hostUserId. Only the host writes TurnPlayerId.
            string owner = remotePlayers.TryGetValue(player.UserId, out string userId) ? userId : hostUserId;
            SetRoomProperty(PhotonData.turnPlayerId, owner);
        }

        private static byte[] Compress(string text)
        {
            using (var output = new MemoryStream())
            {
                // The GZipStream must be closed before ToArray, because it writes its last block
                // and footer on dispose.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        private static string Decompress(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion

        #region Photon callbacks

        public override void OnConnectedToMaster()
        {
            base.OnConnectedToMaster();
            CancelInvoke(nameof(Reconnect));

            // A pending saved-game room comes before a pending join, and only one of them is acted
            // on per connection.
            if (autoSaveProperties != null)
            {
                CreateAutoSaveRoom();
            }
            else if (joinAfterConnect != null)
            {
                string name = joinAfterConnect;
                joinAfterConnect = null;
                JoinRoom(name);
            }

            OnServerConnected?.Invoke();
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            base.OnDisconnected(cause);
            // A disconnect this device asked for, or one caused by quitting, is not retried.
            bool unexpected = !disconnectRequested && cause != DisconnectCause.DisconnectByClientLogic
                && cause != DisconnectCause.ApplicationQuit;

            // Photon tells OnLeftRoom first; should it not have, the device is out of the room all the same.
            if (inRoom)
                LeaveRoomState();

            OnServerDisconnected?.Invoke(cause);

            // The retry runs after 5 seconds. Connect, Disconnect and OnConnectedToMaster each
            // cancel a retry still pending.
            if (unexpected)
                Invoke(nameof(Reconnect), ReconnectInterval);
        }

        public override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
            // This marks the device as the room's creator. inRoom waits for OnJoinedRoom.
            isRoomCreated = true;
            isRestoringAutoSave = false;
            LoadRoomState();
            OnCreatedRoomSuccessEvent?.Invoke(HostState, roomName, hostUserId);
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            base.OnCreateRoomFailed(returnCode, message);

            // A fresh random code that is already some room's name is replaced by another draw, as
            // often as that happens. A code the caller gave, or a saved code, is reported as a
            // failure instead.
            if (returnCode == ErrorCode.GameIdAlreadyExists && isCreatingWithNewCode)
            {
                CreateRoom(string.Empty);
                return;
            }

            // A saved game whose code is already a live room keeps that code here, so the next
            // ConnectAutoSaveGame for it joins that room rather than creating one.
            if (isRestoringAutoSave && returnCode == ErrorCode.GameIdAlreadyExists)
                autoSaveRoomTaken = autoSaveRoomName;
            isRestoringAutoSave = false;

            OnCreateRoomFailedEvent?.Invoke(returnCode, message);
        }

        /// <summary>
        /// PUN calls this on the creating device too, after OnCreatedRoom, so both paths end with
        /// inRoom set and the room state loaded.
        /// </summary>
        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
            inRoom = true;
            LoadRoomState();
            isHostLeaveTheRoom = false;
            isFinishGame = false;
            currentPlayerId = -1;
            // Any state outside PreGameStates means the game is under way, so a device joining
            // mid-game counts as in a started game. A room without HostState counts as not
            // started.
            isGameStart = HostState != null && !States.PreGameStates.Contains(HostState);
            OnJoinedRoomSuccessEvent?.Invoke(roomName);
        }

        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            base.OnJoinRoomFailed(returnCode, message);
            // This UserId is still in the room as an inactive player (rooms keep departed players
            // with PlayerTtl -1), so a plain join is refused and the device rejoins under the same
            // code. When the rejoin cannot be sent, the first failure is reported.
            if (returnCode == ErrorCode.JoinFailedFoundInactiveJoiner && !string.IsNullOrEmpty(lastJoinCode)
                && PhotonNetwork.RejoinRoom(lastJoinCode))
                return;
            OnJoinedRoomFailedEvent?.Invoke(returnCode, message);
        }

        public override void OnLeftRoom()
        {
            base.OnLeftRoom();
            if (inRoom)
                LeaveRoomState();
        }

        // Out of the room: when the connection dropped during a game, the device first says it lost the game
        // (PhotonController shows the loading view; the saved game brings it back once connected again).
        private void LeaveRoomState()
        {
            // Only a lost connection during a started game counts as a lost game. A requested
            // leave, or a leave while still connected, goes straight to HandleLeftRoom.
            if (isGameStart && !disconnectRequested && !PhotonNetwork.IsConnected)
                OnPlayerDisconnected?.Invoke();
            HandleLeftRoom();
        }

        private void HandleLeftRoom()
        {
            // This clears the room caches. hostUserId, isFinishGame and isHostLeaveTheRoom keep
            // their values until the next room is joined, where OnJoinedRoom and LoadRoomState set
            // them.
            inRoom = false;
            isRoomCreated = false;
            isGameStart = false;
            remotePlayers.Clear();
            selectedPlayers = null;
            currentQuestionData = null;
            currentPlayerId = -1;
            OnLeftRoomSuccessEvent?.Invoke();
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);

            // The master client announces the host's return while it still holds that role, and
            // only then hands the role back. AnnounceHostState acts only on the master client, so
            // the reverse order would leave the announcement unsent.
            if (newPlayer.UserId == hostUserId)
            {
                AnnounceHostState();
                SetMasterClientToNetwork();
            }

            var ids = PlayerIdsOf(newPlayer.UserId);
            // A device playing no game player is reported once as -1, so listeners still hear of
            // it.
            if (ids.Count == 0)
                ids.Add(-1);
            foreach (int id in ids)
                OnPlayerEnterRoom?.Invoke(id);
        }

        public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
        {
            base.OnPlayerLeftRoom(otherPlayer);

            // A host that left is announced by whichever remote device is master client.
            if (otherPlayer.UserId == hostUserId)
                AnnounceHostState();

            var ids = PlayerIdsOf(otherPlayer.UserId);
            if (ids.Count == 0)
                ids.Add(-1);
            foreach (int id in ids)
                OnPlayerRemoveRoom?.Invoke(id);
        }

        public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
        {
            base.OnMasterClientSwitched(newMasterClient);
            // A remote device that becomes master client while the host is away takes over the
            // announcement.
            if (newMasterClient != null && newMasterClient.IsLocal && !IsHostActive)
                AnnounceHostState();
        }

        public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
            base.OnRoomPropertiesUpdate(propertiesThatChanged);
            // These caches follow the room. HostState and TurnPlayerId are read from the room each
            // time and need no cache.
            if (propertiesThatChanged.ContainsKey(PhotonData.hostKey))
                hostUserId = propertiesThatChanged[PhotonData.hostKey] as string;
            if (propertiesThatChanged.ContainsKey(PhotonData.remotePlayers))
                remotePlayers = ReadRemotePlayers(propertiesThatChanged[PhotonData.remotePlayers] as string);
            if (propertiesThatChanged.ContainsKey(PhotonData.selectedPlayers))
                selectedPlayers = propertiesThatChanged[PhotonData.selectedPlayers] as string;
            if (propertiesThatChanged.ContainsKey(PhotonData.currentQuestion))
                currentQuestionData = propertiesThatChanged[PhotonData.currentQuestion] as string;
        }

        // The master client (a remote device while the host is away) tells every device whether the host is in the room.
        private void AnnounceHostState()
        {
            // The host never announces itself. Only isGameStart travels, and each receiver works
            // out from its own player list whether the host is there.
            if (PhotonNetwork.IsMasterClient && !IsHost)
                RpcDispatcher.HostPlayerChanged(isGameStart);
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                // Only a device that was in a room when paused acts on resume.
                wasInRoomWhenPaused = PhotonNetwork.InRoom;
                if (wasInRoomWhenPaused)
                    OnPlayerGoesInBackground?.Invoke();
                return;
            }

            if (!wasInRoomWhenPaused)
                return;
            wasInRoomWhenPaused = false;

            // Back from the background: a device still in a started game leaves the room and joins again to catch
            // up; one that lost the room goes home (the saved game brings it back).
            if (PhotonNetwork.InRoom)
            {
                if (isGameStart)
                    OnPlayerDisconnected?.Invoke();
            }
            else
            {
                // A device out of the room on resume goes home, and connects again if the
                // connection is gone too.
                OnGoToHome?.Invoke(true);
                if (!PhotonNetwork.IsConnected)
                    Connect(string.Empty);
            }
        }

        #endregion

        #region Players and game start

        /// <summary>A remote device takes the game players it picked.</summary>
        public void SelectRemotePlayer(List<int> playerIds)
        {
            RpcDispatcher.SelectRemotePlayer(playerIds, HostPlayer);
        }

        public void UpdateRemotePlayerStatus(string ids)
        {
            SendToHost(host => RpcDispatcher.UpdateRemotePlayerStatus(ids, host));
        }

        /// <summary>The host drops a game player from its device before the game starts.</summary>
        public void RemoveRemotePlayer(int playerId)
        {
            if (!remotePlayers.TryGetValue(playerId, out string userId))
                return;
            // The key is written as a string, matching how OnRemoveRemotePlayerReceived parses it
            // back.
            var removed = new Dictionary<string, string> { { playerId.ToString(), userId } };
            RpcDispatcher.RemoveRemotePlayer(JsonConvert.SerializeObject(removed));
        }

        public void ShufflePlayers(string players)
        {
            RpcDispatcher.ShufflePlayers(players);
        }

        public void StartNewGame()
        {
            RpcDispatcher.StartNewGame();
        }

        private void OnSelectRemotePlayer(int[] playerIds, Photon.Realtime.Player sender)
        {
            // A device's new pick replaces its old one. Ids it held but did not send again are
            // freed first, then every sent id is given to the sender, even one that another device
            // held. For example, if A held {2, 5} and sends [5, 7], then 2 is freed, 5 stays and 7
            // becomes A's.
            foreach (int id in PlayerIdsOf(sender.UserId).Except(playerIds))
                remotePlayers.Remove(id);
            foreach (int id in playerIds)
                remotePlayers[id] = sender.UserId;

            // The host writes the room copy, from which the other devices refresh their caches in
            // OnRoomPropertiesUpdate.
            if (IsHost)
                SetRoomProperty(PhotonData.remotePlayers, JsonConvert.SerializeObject(remotePlayers));

            SetRemotePlayersEvent?.Invoke(playerIds);
        }

        private void OnUpdateRemotePlayerStatus(string ids, Photon.Realtime.Player sender)
        {
            if (!IsHost)
                return;
            SetRoomProperty(PhotonData.selectedPlayers, ids);
            // The host stores the picks in the room, then tells every device who changed them.
            RpcDispatcher.SendRemotePlayerStatus(ids, sender.UserId);
        }

        private void OnSendRemotePlayerStatus(string ids, string senderId)
        {
            selectedPlayers = ids;
            SendRemotePlayerStatusEvent?.Invoke(ids, senderId);
        }

        private void OnRemoveRemotePlayerReceived(string removeRemotePlayers)
        {
            var removed = string.IsNullOrEmpty(removeRemotePlayers)
                ? new Dictionary<string, string>()
                : JsonConvert.DeserializeObject<Dictionary<string, string>>(removeRemotePlayers);

            foreach (var entry in removed)
            {
                // JSON object keys arrive as strings, and a key that is not a number is skipped.
                if (int.TryParse(entry.Key, out int id))
                    remotePlayers.Remove(id);
            }

            // A device left with no player: its picks on the podiums are free again.
            var selected = JsonConvert.DeserializeObject<Dictionary<int, string>>(GetSelectedRemotePlayers());
            // A UserId counts as gone only when it no longer plays any player. If A played 2 and
            // 5, removing 2 keeps A's podium picks, and removing 5 as well frees them.
            var gone = removed.Values.Where(x => !remotePlayers.ContainsValue(x)).ToList();
            foreach (int index in selected.Where(x => gone.Contains(x.Value)).Select(x => x.Key).ToList())
                selected.Remove(index);
            selectedPlayers = JsonConvert.SerializeObject(selected);

            if (IsHost)
            {
                SetRoomProperty(PhotonData.remotePlayers, JsonConvert.SerializeObject(remotePlayers));
                SetRoomProperty(PhotonData.selectedPlayers, selectedPlayers);
            }

            OnRemoveRemotePlayer?.Invoke(removeRemotePlayers);
        }

        private void OnStartNewGame()
        {
            isGameStart = true;
            StartGameEvent?.Invoke();
        }

        #endregion

        #region Turn, questions and answers

        public void SelectRollADice() => SendToHost(RpcDispatcher.SelectRollADice);

        public void SelectCategory(int categoryId, bool isRandom) => SendToHost(host => RpcDispatcher.SelectCategory(categoryId, isRandom, host));

        public void SendCurrentCategoryData(string categoryData) => RpcDispatcher.SendCurrentCategoryData(categoryData);

        public void SelectRingCategory(int categoryId, string ringColor) => SendToHost(host => RpcDispatcher.SelectRingCategory(categoryId, ringColor, host));

        public void SendCurrentRingCategoryData(string categoryData) => RpcDispatcher.SendCurrentRingCategoryData(categoryData);

        public void SelectQuestion() => SendToHost(RpcDispatcher.SelectQuestion);

        /// <summary>The host shows a question on every device; it is kept in the room for devices that come back.</summary>
        public void SendQuestionData(string questionData)
        {
            // Stored before the RPC goes out, so a device that joins or comes back reads it in
            // LoadRoomState. Out of a room nothing is stored.
            SetRoomProperty(PhotonData.currentQuestion, questionData);
            RpcDispatcher.SendQuestionData(questionData);
        }

        public void SelectRandomQuestion() => SendToHost(RpcDispatcher.SelectRandomQuestion);

        public void SelectFinalRoundQuestion() => SendToHost(RpcDispatcher.SelectFinalRoundQuestion);

        public void SelectRingQuestion() => SendToHost(RpcDispatcher.SelectRingQuestion);

        public void SelectGoldenQuestion() => RpcDispatcher.SelectGoldenQuestion();

        public void ShowQuestion() => RpcDispatcher.ShowQuestion();

        /// <summary>The answer is shown as picked on every device and handed to the host, which judges it.</summary>
        public void SubmitAnswer(string answer)
        {
            RpcDispatcher.SelectAnswer(answer);
            SendToHost(host => RpcDispatcher.SubmitAnswer(answer, host));
        }

        public void SendAnswerResult(AnswerResultData result) => RpcDispatcher.SendAnswerResult(Serialization.SerializeObject(result));

        public void SendAssistsAwarded(bool isAssistsAwarded) => RpcDispatcher.SendAssistsAwarded(isAssistsAwarded);

        public void SetQuestionStatistics(int questionCorrectnessData) => RpcDispatcher.SetQuestionStatistics(questionCorrectnessData);

        public void ButtonNextPlayerTappedEvent(string viewName) => SendToHost(host => RpcDispatcher.ButtonNextPlayerTappedEvent(host, viewName));

        public void ButtonContinuePlayerTappedEvent(string viewName) => SendToHost(host => RpcDispatcher.ButtonContinuePlayerTappedEvent(host, viewName));

        public void SendRoundCompleted() => RpcDispatcher.SendRoundCompleted();

        /// <summary>The host passes the turn: the room's TurnPlayerId becomes the device that plays the player.</summary>
        public void SetNextPlayer(Player player)
        {
            SetTurnPlayer(player);
            RpcDispatcher.SetNextPlayer(Serialization.SerializePlayerData(player));
        }

        public void SendTurnStarted(bool isFinalRound) => RpcDispatcher.SendTurnStarted(isFinalRound);

        public void SendTurnContinued(bool isFinalRound) => RpcDispatcher.SendTurnContinued(isFinalRound);

        public void SendFinalRoundStarted(bool isFinalRound) => RpcDispatcher.SendFinalRoundStarted(isFinalRound);

        public void SendFinalRoundContinued() => RpcDispatcher.SendFinalRoundContinued();

        public void SendGameCompleted() => RpcDispatcher.SendGameCompleted();

        public void SendPlayersRanking(string playersRanking) => RpcDispatcher.SendPlayersRanking(playersRanking);

        /// <summary>Asks for the per-round save, which the host makes.</summary>
        public void StartNewRound()
        {
            if (IsHost)
                StartNewRoundEvent?.Invoke();
        }

        public void SendStartNewRound(Player player, bool isFinalRound)
        {
            SetTurnPlayer(player);
            RpcDispatcher.SendStartNewRound(Serialization.SerializePlayerData(player), isFinalRound);
        }

        public void StartNewTurn() => SendToHost(RpcDispatcher.StartNewTurn);

        public void RingCollected(int userId, string ringColor) => RpcDispatcher.RingCollected(userId, ringColor);

        public void SendUpdatedAssists(Player player) => RpcDispatcher.SendUpdatedAssists(Serialization.SerializePlayerData(player));

        public void SendNoBoostGiven() => RpcDispatcher.SendNoBoostGiven();

        public void SendPreQuestionBoost() => RpcDispatcher.SendPreQuestionBoost();

        #endregion

        #region Assists

        public void SelectTimeAssist() => SendToHost(RpcDispatcher.SelectTimeAssist);

        public void SendTimeAssist(int amount) => RpcDispatcher.SendTimeAssist(amount);

        public void SelectSkipAssist() => SendToHost(RpcDispatcher.SelectSkipAssist);

        public void SendSkipAssist(bool isRing, int amount) => RpcDispatcher.SendSkipAssist(amount);

        public void SelectFiftyFiftyAssist() => SendToHost(RpcDispatcher.SelectFiftyFiftyAssist);

        public void SendFiftyFiftyAssist(string answers, int amount) => RpcDispatcher.SendFiftyFiftyAssist(answers, amount);

        public void SendFiftyFiftyAssist(int amount) => RpcDispatcher.SendFiftyFiftyAssist(string.Empty, amount);

        #endregion

        #region Board and views

        public void SelectBoardType(Board.Type board) => SendToHost(host => RpcDispatcher.SelectBoardType(board.ToString(), host));

        public void SelectVitualBoard() => SendToHost(RpcDispatcher.SelectVitualBoard);

        public void SelectBoardCategory(string boardCategoryData) => SendToHost(host => RpcDispatcher.SelectBoardCategory(boardCategoryData, host));

        public void ButtonBackTappedEvent() => SendToHost(RpcDispatcher.ButtonBackTappedEvent);

        public void CloseTimesUpView() => SendToHost(RpcDispatcher.CloseTimesUpView);

        public void CloseExplanationView(bool isCorrectAnswer) => SendToHost(host => RpcDispatcher.CloseExplanationView(host, isCorrectAnswer));

        public void SetControllerView(bool value, int playerID) => SendToHost(host => RpcDispatcher.SetControllerView(value, playerID, host));

        #endregion

        #region Timer and points

        public void OnTurnTimerUpdate(int timer) => RpcDispatcher.SendTurnTimerUpdated(timer);

        public void OnSetTurnTimer(int turnTime) => RpcDispatcher.SendSetTurnTimer(turnTime);

        public void TurnTimeOut() => RpcDispatcher.TurnTimeOut();

        public void OnPointsUpdated(int amount) => RpcDispatcher.SendPointsAdded(amount);

        #endregion

        #region Game end

        /// <summary>Asks the host to finish the game on every device.</summary>
        public void FinishGame() => SendToHost(RpcDispatcher.FinishGame);

        /// <summary>Marks the game as finished on this device only.</summary>
        public void LocalFinishGame()
        {
            isFinishGame = true;
            FinishGameEvent?.Invoke();
        }

        private void OnFinishGameRequested(Photon.Realtime.Player sender)
        {
            if (!IsHost)
                return;
            // ActivePlayers includes the host itself, so the host finishes through the same RPC as
            // everyone else.
            foreach (var player in ActivePlayers)
                RpcDispatcher.SendFinishGame(player);
        }

        private void OnSendFinishGame()
        {
            isFinishGame = true;
            FinishGameEvent?.Invoke();
        }

        #endregion

        #region Receivers

        // A Select* request reaches the host only; the host answers to every device where the game has no view doing so.
        private void SendToHost(Action<Photon.Realtime.Player> send)
        {
            var host = HostPlayer;
            // HostPlayer skips an inactive host, so a request made while the host is away is
            // dropped, not queued.
            if (host == null)
            {
                Debug.LogWarning("PhotonModel: the host device is not in the room; request not sent.");
                return;
            }
            send(host);
        }

        private void OnHostPlayerChanged(bool isGameStart)
        {
            OnHostPlayerUpdatedEvent?.Invoke(!IsHostActive, isGameStart);
        }

        private void OnHostPlayerLeaveRoom()
        {
            isHostLeaveTheRoom = true;
            HostPlayerLeaveRoomEvent?.Invoke();
        }

        private void OnSendQuestionData(string questionData)
        {
            currentQuestionData = questionData;
            SetQuestionDataEvent?.Invoke(questionData);
        }

        private void OnSendAnswerResult(string resultData)
        {
            SendAnswerResultEvent?.Invoke(JsonConvert.DeserializeObject<AnswerResultData>(resultData));
        }

        private void OnSetNextPlayer(byte[] playerData)
        {
            var player = Serialization.DeserializePlayerData(playerData);
            // Kept so that MyPlayerId prefers the player whose turn it is.
            currentPlayerId = player != null ? player.UserId : -1;
            SetNextPlayerEvent?.Invoke(player);
        }

        private void OnSendStartNewRound(byte[] playerData, bool isFinalRound)
        {
            var player = Serialization.DeserializePlayerData(playerData);
            currentPlayerId = player != null ? player.UserId : -1;
            SendStartNewRoundEvent?.Invoke(player, isFinalRound);
        }

        private void OnSendUpdatedAssists(byte[] playerData)
        {
            SendUpdatedAssistsEvent?.Invoke(Serialization.DeserializePlayerData(playerData));
        }

        private void OnNextPlayerButton(string viewName)
        {
            if (IsHost) RpcDispatcher.SendNextPlayerTurnEvent(viewName);
        }

        private void OnContinuePlayerButton(string viewName)
        {
            if (IsHost) RpcDispatcher.SendContinuePlayerTurnEvent(viewName);
        }

        private void OnStartNewTurnRequested()
        {
            if (IsHost) RpcDispatcher.SendStartNewTurn();
        }

        private void OnSelectRingQuestion()
        {
            // Every device raises the event, and only the host moves all devices on to the ring
            // question.
            SelectRingQuestionEvent?.Invoke();
            if (IsHost) RpcDispatcher.MoveToRingQuestion();
        }

        private void OnSelectBoardType(string boardType)
        {
            if (IsHost) RpcDispatcher.SendBoardType(boardType);
        }

        private void OnSendBoardType(string boardType)
        {
            // A board type name that does not parse into Board.Type is ignored.
            if (Enum.TryParse(boardType, out Board.Type board))
                SelectBoardTypeEvent?.Invoke(board);
        }

        private void OnSelectVitualBoard()
        {
            if (IsHost) RpcDispatcher.MoveToVirtualBoard();
        }

        private void OnSelectBoardCategory(string boardCategoryData)
        {
            if (IsHost) RpcDispatcher.ChooseBoardCategory(boardCategoryData);
        }

        private void OnButtonBackTapped()
        {
            if (IsHost) RpcDispatcher.GoToBackView();
        }

        private void OnCloseTimesUpView()
        {
            if (IsHost) RpcDispatcher.SendCloseTimesUpView();
        }

        private void OnCloseExplanationView(bool isCorrectAnswer)
        {
            if (IsHost) RpcDispatcher.SendCloseExplanationView(isCorrectAnswer);
        }

        private void SubscribeToDispatcher()
        {
            var rpc = RpcDispatcher;
            rpc.OnHostPlayerChangedEvent += OnHostPlayerChanged;
            rpc.OnHostPlayerLeaveRoomEvent += OnHostPlayerLeaveRoom;
            rpc.OnShufflePlayersEvent += RaiseShufflePlayers;
            rpc.OnStartNewGameEvent += OnStartNewGame;
            rpc.OnSelectRemotePlayerEvent += OnSelectRemotePlayer;
            rpc.OnUpdateRemotePlayerStatusEvent += OnUpdateRemotePlayerStatus;
            rpc.OnSendRemotePlayerStatusEvent += OnSendRemotePlayerStatus;
            rpc.OnRemoveRemotePlayerEvent += OnRemoveRemotePlayerReceived;
            rpc.OnSelectRollADiceEvent += RaiseSelectRollADice;
            rpc.OnSelectCategoryEvent += RaiseSelectCategory;
            rpc.OnSendCurrentCategoryDataEvent += RaiseSetCurrentCategoryData;
            rpc.OnSelectRingCategoryEvent += RaiseSelectRingCategory;
            rpc.OnSendCurrentRingCategoryDataEvent += RaiseSetCurrentRingCategoryData;
            rpc.OnSelectQuestionEvent += RaiseSelectQuestion;
            rpc.OnSendQuestionDataEvent += OnSendQuestionData;
            rpc.OnSelectRandomQuestionEvent += RaiseSelectRandomQuestion;
            rpc.OnSelectFinalRoundQuestionEvent += RaiseSelectFinalRoundQuestion;
            rpc.OnShowQuestionEvent += RaiseShowQuestion;
            rpc.OnSubmitAnswerEvent += RaiseSubmitAnswer;
            rpc.OnSelectAnswerEvent += RaiseSelectAnswer;
            rpc.OnSendAnswerResultEvent += OnSendAnswerResult;
            rpc.OnSendRoundCompletedEvent += RaiseSendRoundCompleted;
            rpc.OnSendAssistsAwardedEvent += RaiseSendAssistsAwarded;
            rpc.OnSetNextPlayerEvent += OnSetNextPlayer;
            rpc.OnSendTurnStartedEvent += RaiseSendTurnStarted;
            rpc.OnSendTurnContinuedEvent += RaiseSendTurnContinued;
            rpc.OnSendFinalRoundStartedEvent += RaiseSendFinalRoundStarted;
            rpc.OnSendFinalRoundContinuedEvent += RaiseSendFinalRoundContinued;
            rpc.OnSelectTimeAssistEvent += RaiseSelectTimeAssist;
            rpc.OnSendTimeAssistEvent += RaiseSendTimeAssist;
            rpc.OnSelectSkipAssistEvent += RaiseSelectSkipAssist;
            rpc.OnSendSkipAssistEvent += RaiseSendSkipAssist;
            rpc.OnSelectFiftyFiftyAssistEvent += RaiseSelectFiftyFiftyAssist;
            rpc.OnSendFiftyFiftyAssistEvent += RaiseSendFiftyFiftyAssist;
            rpc.OnNextPlayerButtonEvent += OnNextPlayerButton;
            rpc.OnSendNextPlayerTurnEvent += RaiseMoveToNextTurn;
            rpc.OnContinuePlayerButtonEvent += OnContinuePlayerButton;
            rpc.OnSendContinuePlayerTurnEvent += RaiseContinueTurn;
            rpc.OnSendStartNewRoundEvent += OnSendStartNewRound;
            rpc.OnStartNewTurnEvent += OnStartNewTurnRequested;
            rpc.OnSendStartNewTurnEvent += RaiseSendStartNewTurn;
            rpc.OnSelectRingQuestionEvent += OnSelectRingQuestion;
            rpc.OnMoveToRingQuestionEvent += RaiseMoveToRingQuestion;
            rpc.OnSendPlayersRankingEvent += RaiseSendPlayersRanking;
            rpc.OnSendGameCompletedEvent += RaiseSendGameCompleted;
            rpc.OnFinishGameEvent += OnFinishGameRequested;
            rpc.OnSendFinishGameEvent += OnSendFinishGame;
            rpc.OnSelectBoardTypeEvent += OnSelectBoardType;
            rpc.OnSendBoardTypeEvent += OnSendBoardType;
            rpc.OnSelectVitualBoardEvent += OnSelectVitualBoard;
            rpc.OnMoveToVirtualBoardEvent += RaiseMoveToVirtualBoard;
            rpc.OnSelectBoardCategoryEvent += OnSelectBoardCategory;
            rpc.OnChooseBoardCategoryEvent += RaiseChooseBoardCategory;
            rpc.OnButtonBackTappedEvent += OnButtonBackTapped;
            rpc.OnGoToBackViewEvent += RaiseGoToBackView;
            rpc.OnSendTurnTimerUpdatedEvent += RaiseSendTurnTimerUpdated;
            rpc.OnSendSetTurnTimerEvent += RaiseSendSetTurnTimer;
            rpc.OnTurnTimeOutEvent += RaiseTurnTimeOut;
            rpc.OnUpdateTurnTimerEvent += RaiseUpdateTurnTimer;
            rpc.OnSendNoBoostGivenEvent += RaiseSendNoBoostGiven;
            rpc.OnSendPreQuestionBoostEvent += RaiseSendPreQuestionBoost;
            rpc.OnSendPointsAddedEvent += RaiseSendPointsAdded;
            rpc.OnSetControllerViewEvent += RaiseSetControllerView;
            rpc.OnCloseTimesUpViewEvent += OnCloseTimesUpView;
            rpc.OnSendCloseTimesUpViewEvent += RaiseSendCloseTimesUpView;
            rpc.OnCloseExplanationViewEvent += OnCloseExplanationView;
            rpc.OnSendCloseExplanationViewEvent += RaiseSendCloseExplanationView;
            rpc.OnSendUpdatedAssistsEvent += OnSendUpdatedAssists;
            rpc.OnSelectGoldenQuestionEvent += RaiseSelectGoldenQuestion;
            rpc.OnSetQuestionStatisticsEvent += RaiseSetQuestionStatistics;
        }

        private void UnsubscribeFromDispatcher()
        {
            var rpc = RpcDispatcher;
            rpc.OnHostPlayerChangedEvent -= OnHostPlayerChanged;
            rpc.OnHostPlayerLeaveRoomEvent -= OnHostPlayerLeaveRoom;
            rpc.OnShufflePlayersEvent -= RaiseShufflePlayers;
            rpc.OnStartNewGameEvent -= OnStartNewGame;
            rpc.OnSelectRemotePlayerEvent -= OnSelectRemotePlayer;
            rpc.OnUpdateRemotePlayerStatusEvent -= OnUpdateRemotePlayerStatus;
            rpc.OnSendRemotePlayerStatusEvent -= OnSendRemotePlayerStatus;
            rpc.OnRemoveRemotePlayerEvent -= OnRemoveRemotePlayerReceived;
            rpc.OnSelectRollADiceEvent -= RaiseSelectRollADice;
            rpc.OnSelectCategoryEvent -= RaiseSelectCategory;
            rpc.OnSendCurrentCategoryDataEvent -= RaiseSetCurrentCategoryData;
            rpc.OnSelectRingCategoryEvent -= RaiseSelectRingCategory;
            rpc.OnSendCurrentRingCategoryDataEvent -= RaiseSetCurrentRingCategoryData;
            rpc.OnSelectQuestionEvent -= RaiseSelectQuestion;
            rpc.OnSendQuestionDataEvent -= OnSendQuestionData;
            rpc.OnSelectRandomQuestionEvent -= RaiseSelectRandomQuestion;
            rpc.OnSelectFinalRoundQuestionEvent -= RaiseSelectFinalRoundQuestion;
            rpc.OnShowQuestionEvent -= RaiseShowQuestion;
            rpc.OnSubmitAnswerEvent -= RaiseSubmitAnswer;
            rpc.OnSelectAnswerEvent -= RaiseSelectAnswer;
            rpc.OnSendAnswerResultEvent -= OnSendAnswerResult;
            rpc.OnSendRoundCompletedEvent -= RaiseSendRoundCompleted;
            rpc.OnSendAssistsAwardedEvent -= RaiseSendAssistsAwarded;
            rpc.OnSetNextPlayerEvent -= OnSetNextPlayer;
            rpc.OnSendTurnStartedEvent -= RaiseSendTurnStarted;
            rpc.OnSendTurnContinuedEvent -= RaiseSendTurnContinued;
            rpc.OnSendFinalRoundStartedEvent -= RaiseSendFinalRoundStarted;
            rpc.OnSendFinalRoundContinuedEvent -= RaiseSendFinalRoundContinued;
            rpc.OnSelectTimeAssistEvent -= RaiseSelectTimeAssist;
            rpc.OnSendTimeAssistEvent -= RaiseSendTimeAssist;
            rpc.OnSelectSkipAssistEvent -= RaiseSelectSkipAssist;
            rpc.OnSendSkipAssistEvent -= RaiseSendSkipAssist;
            rpc.OnSelectFiftyFiftyAssistEvent -= RaiseSelectFiftyFiftyAssist;
            rpc.OnSendFiftyFiftyAssistEvent -= RaiseSendFiftyFiftyAssist;
            rpc.OnNextPlayerButtonEvent -= OnNextPlayerButton;
            rpc.OnSendNextPlayerTurnEvent -= RaiseMoveToNextTurn;
            rpc.OnContinuePlayerButtonEvent -= OnContinuePlayerButton;
            rpc.OnSendContinuePlayerTurnEvent -= RaiseContinueTurn;
            rpc.OnSendStartNewRoundEvent -= OnSendStartNewRound;
            rpc.OnStartNewTurnEvent -= OnStartNewTurnRequested;
            rpc.OnSendStartNewTurnEvent -= RaiseSendStartNewTurn;
            rpc.OnSelectRingQuestionEvent -= OnSelectRingQuestion;
            rpc.OnMoveToRingQuestionEvent -= RaiseMoveToRingQuestion;
            rpc.OnSendPlayersRankingEvent -= RaiseSendPlayersRanking;
            rpc.OnSendGameCompletedEvent -= RaiseSendGameCompleted;
            rpc.OnFinishGameEvent -= OnFinishGameRequested;
            rpc.OnSendFinishGameEvent -= OnSendFinishGame;
            rpc.OnSelectBoardTypeEvent -= OnSelectBoardType;
            rpc.OnSendBoardTypeEvent -= OnSendBoardType;
            rpc.OnSelectVitualBoardEvent -= OnSelectVitualBoard;
            rpc.OnMoveToVirtualBoardEvent -= RaiseMoveToVirtualBoard;
            rpc.OnSelectBoardCategoryEvent -= OnSelectBoardCategory;
            rpc.OnChooseBoardCategoryEvent -= RaiseChooseBoardCategory;
            rpc.OnButtonBackTappedEvent -= OnButtonBackTapped;
            rpc.OnGoToBackViewEvent -= RaiseGoToBackView;
            rpc.OnSendTurnTimerUpdatedEvent -= RaiseSendTurnTimerUpdated;
            rpc.OnSendSetTurnTimerEvent -= RaiseSendSetTurnTimer;
            rpc.OnTurnTimeOutEvent -= RaiseTurnTimeOut;
            rpc.OnUpdateTurnTimerEvent -= RaiseUpdateTurnTimer;
            rpc.OnSendNoBoostGivenEvent -= RaiseSendNoBoostGiven;
            rpc.OnSendPreQuestionBoostEvent -= RaiseSendPreQuestionBoost;
            rpc.OnSendPointsAddedEvent -= RaiseSendPointsAdded;
            rpc.OnSetControllerViewEvent -= RaiseSetControllerView;
            rpc.OnCloseTimesUpViewEvent -= OnCloseTimesUpView;
            rpc.OnSendCloseTimesUpViewEvent -= RaiseSendCloseTimesUpView;
            rpc.OnCloseExplanationViewEvent -= OnCloseExplanationView;
            rpc.OnSendCloseExplanationViewEvent -= RaiseSendCloseExplanationView;
            rpc.OnSendUpdatedAssistsEvent -= OnSendUpdatedAssists;
            rpc.OnSelectGoldenQuestionEvent -= RaiseSelectGoldenQuestion;
            rpc.OnSetQuestionStatisticsEvent -= RaiseSetQuestionStatistics;
        }

        // Wrappers, so that each RPC reaches the subscribers of the moment it arrives.
        private void RaiseShufflePlayers(string players) => OnShufflePlayers?.Invoke(players);
        private void RaiseSelectRollADice() => SelectRollADiceEvent?.Invoke();
        private void RaiseSelectCategory(int id, bool isRandom) => SelectCategoryEvent?.Invoke(id, isRandom);
        private void RaiseSetCurrentCategoryData(string categoryData) => SetCurrentCategoryDataEvent?.Invoke(categoryData);
        private void RaiseSelectRingCategory(int id, string ringColor) => SelectRingCategoryEvent?.Invoke(id, ringColor);
        private void RaiseSetCurrentRingCategoryData(string categoryData) => SetCurrentRingCategoryDataEvent?.Invoke(categoryData);
        private void RaiseSelectQuestion() => SelectQuestionEvent?.Invoke();
        private void RaiseSelectRandomQuestion() => SelectRandomQuestionEvent?.Invoke();
        private void RaiseSelectFinalRoundQuestion() => SelectFinalRoundQuestionEvent?.Invoke();
        private void RaiseShowQuestion() => ShowQuestionEvent?.Invoke();
        private void RaiseSubmitAnswer(string answer) => SubmitAnswerEvent?.Invoke(answer);
        private void RaiseSelectAnswer(string answer) => SelectAnswerEvent?.Invoke(answer);
        private void RaiseSendRoundCompleted() => SendRoundCompletedEvent?.Invoke();
        private void RaiseSendAssistsAwarded(bool isAssistsAwarded) => SendAssistsAwardedEvent?.Invoke(isAssistsAwarded);
        private void RaiseSendTurnStarted(bool isFinalRound) => SendTurnStartedEvent?.Invoke(isFinalRound);
        private void RaiseSendTurnContinued(bool isFinalRound) => SendTurnContinuedEvent?.Invoke(isFinalRound);
        private void RaiseSendFinalRoundStarted(bool isFinalRound) => SendFinalRoundStartedEvent?.Invoke(isFinalRound);
        private void RaiseSendFinalRoundContinued() => SendFinalRoundContinuedEvent?.Invoke();
        private void RaiseSelectTimeAssist() => SelectTimeAssistEvent?.Invoke();
        private void RaiseSendTimeAssist(int amount) => SendTimeAssistEvent?.Invoke(amount);
        private void RaiseSelectSkipAssist() => SelectSkipAssistEvent?.Invoke();
        private void RaiseSendSkipAssist(int amount) => SendSkipAssistEvent?.Invoke(amount);
        private void RaiseSelectFiftyFiftyAssist() => SelectFiftyFiftyAssistEvent?.Invoke();
        private void RaiseSendFiftyFiftyAssist(string answers, int amount) => SendFiftyFiftyAssistEvent?.Invoke(answers, amount);
        private void RaiseMoveToNextTurn(string viewName) => MoveToNextTurnEvent?.Invoke(viewName);
        private void RaiseContinueTurn(string viewName) => ContinueTurnEvent?.Invoke(viewName);
        private void RaiseSendStartNewTurn() => SendStartNewTurnEvent?.Invoke();
        private void RaiseMoveToRingQuestion() => MoveToRingQuestionEvent?.Invoke();
        private void RaiseSendPlayersRanking(string playersRanking) => SendPlayersRankingEvent?.Invoke(playersRanking);
        private void RaiseSendGameCompleted() => SendGameCompletedEvent?.Invoke();
        private void RaiseMoveToVirtualBoard() => MoveToVirtualBoardEvent?.Invoke();
        private void RaiseChooseBoardCategory(string boardCategoryData) => ChooseBoardCategoryEvent?.Invoke(boardCategoryData);
        private void RaiseGoToBackView() => GoToBackViewEvent?.Invoke();
        private void RaiseSendTurnTimerUpdated(int timer) => SendTurnTimerUpdatedEvent?.Invoke(timer);
        private void RaiseSendSetTurnTimer(int turnTime) => SendSetTurnTimerEvent?.Invoke(turnTime);
        private void RaiseTurnTimeOut() => TurnTimeOutEvent?.Invoke();
        private void RaiseUpdateTurnTimer(bool isStop) => UpdateTurnTimerEvent?.Invoke(isStop);
        private void RaiseSendNoBoostGiven() => SendNoBoostGivenEvent?.Invoke();
        private void RaiseSendPreQuestionBoost() => SendPreQuestionBoostEvent?.Invoke();
        private void RaiseSendPointsAdded(int amount) => SendPointsAddedEvent?.Invoke(amount);
        private void RaiseSetControllerView(bool value, int playerID) => SetControllerViewEvent?.Invoke(value, playerID);
        private void RaiseSendCloseTimesUpView() => SendCloseTimesUpViewEvent?.Invoke();
        private void RaiseSendCloseExplanationView(bool isCorrectAnswer) => SendCloseExplanationViewEvent?.Invoke(isCorrectAnswer);
        private void RaiseSelectGoldenQuestion() => SelectGoldenQuestionEvent?.Invoke();
        private void RaiseSetQuestionStatistics(int questionCorrectnessData) => SetQuestionStatisticsEvent?.Invoke(questionCorrectnessData);

        #endregion
    }
}
