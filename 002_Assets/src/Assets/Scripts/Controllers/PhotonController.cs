/*
 * Sits between the game's UI and controllers and the Photon networking layer: nearly every public
 * method forwards straight to PhotonModel, and a few add GameModel's GameData or a side step such
 * as microphone permission, analytics or a follow-up sync. Awake builds the network restriction
 * detector, Start subscribes to GameModel, PhotonModel and detector events, and OnDestroy removes
 * that same set. Room events are split by role: the host shows toasts as players come and go,
 * while a non-host reacts to losing the host with alerts, leaving the room and deleting its local
 * save. Permission to act on input is derived from PhotonModel's turn state and the shared
 * GameData.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Data;
using Meldaren.Models;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Player = Meldaren.Data.Player;

namespace Meldaren.Controllers {
    public class PhotonController : MonoBehaviour {
        public PhotonModel PhotonModel;
        public GameController GameController;
        public VoiceModel VoiceModel;
      
        /// <summary>
        /// Built in Awake with this controller; Photon disconnect causes are handed to it, and its
        /// two events raise the error alerts below.
        /// </summary>
        private global::Utilities.NetworkRestrictionDetector networkRestrictionDetector;

        public GameModel GameModel;
        public bool IsHost => PhotonModel.IsHost;
        public bool IsHostActive => PhotonModel.IsHostActive;
        /// <summary>
        /// Read through GameModel on every access, so it can be null before a game exists; the turn
        /// checks below guard for that.
        /// </summary>
        private GameData GameData => GameModel.GameData;
        public bool IsHostTurn => PhotonModel.IsHostTurn;
        public bool IsMyTurn => PhotonModel.IsMyTurn;

        /// <summary>
        /// True when the local device may act: on its own turn, as host,
        /// or when the game data names this player as the current player.
        /// </summary>
        public bool IsClickAllowed => PhotonModel.IsMyTurn || PhotonModel.IsHost || IsMyTurnByGameData;

        /// <summary>
        /// Lets a non-host act when the game data, rather than the room turn, names it as current;
        /// for example MyPlayerId 3 with CurrentPlayer.UserId 3 gives true, while an id of -1, a
        /// missing GameData or CurrentPlayer, or being host gives false.
        /// </summary>
        private bool IsMyTurnByGameData => !PhotonModel.IsHost
            && PhotonModel.MyPlayerId != -1
            && GameData != null
            && GameData.CurrentPlayer != null
            && GameData.CurrentPlayer.UserId == PhotonModel.MyPlayerId;

        /// <summary>
        /// Diagnostic helper that logs the current player from the game data,
        /// the local player, the click permission (IsClickAllowed) and the room's turn player.
        /// </summary>
        public void LogTurnDiagnostics(string context)
        {
            // Missing game data falls back to id -1 and name "?" so building the log line never
            // throws.
            var currentPlayer = GameData?.CurrentPlayer;
            var currentPlayerId = currentPlayer?.UserId ?? -1;
            var currentPlayerName = currentPlayer?.Name ?? "?";

            var myId = PhotonModel.MyPlayerId;
            string clickedBy;
            // The host is shown as HOST; any other device is named by looking up its own id in the
            // game's player list, keeping "?" when no match is found.
            if (PhotonModel.IsHost)
            {
                clickedBy = "HOST";
            }
            else
            {
                var playerName = "?";
                if (GameData != null && GameData.Players != null)
                {
                    var me = GameData.Players.Find(x => x.UserId == myId);
                    if (me != null) playerName = me.Name;
                }
                clickedBy = $"'{playerName}'(id={myId})";
            }

            // Puts every turn-related value on one line, prefixed by a fixed tag and the caller's
            // context so entries can be filtered.
            UnityEngine.Debug.Log($"[OUT-4839][{context}] IsClickAllowed={IsClickAllowed} IsHost={PhotonModel.IsHost} | currentPlayer='{currentPlayerName}'(id={currentPlayerId}) clickedBy={clickedBy} | roomTurnPlayerId='{PhotonModel.RoomTurnPlayerId}' myUserId='{PhotonModel.MyUserId}'");
        }
        public bool IsRoomCreated => PhotonModel.IsRoomCreated;
        public bool IsConnected => PhotonModel.IsConnected();
        public string MyUserId => PhotonModel.MyUserId;
        public int MyPlayerId => PhotonModel.MyPlayerId;
        public List<string> OnlinePlayers => PhotonModel.OnlinePlayers;

        
        public bool IsAllowedToJoin => PhotonModel.IsAllowedToPerformAction;
      
       
        public string CurrentHostState => PhotonModel.HostState;
       
        public string CurrentQuestion => PhotonModel.GetCurrentQuestionData();

        public int PlayerCounter => PhotonModel.PlayerCounter;

        /// <summary>
        /// Created here rather than in Start so the detector's events already exist when Start
        /// subscribes to them.
        /// </summary>
        void Awake()
        {
            networkRestrictionDetector = new global::Utilities.NetworkRestrictionDetector(this);
        }

        /// <summary>
        /// Every subscription made here is mirrored in OnDestroy; adding one means removing it
        /// there as well.
        /// </summary>
        void Start() {
            GameModel.OnGameSaved += OnGameSaved;
            GameModel.OnTurnTimerUpdate += OnTurnTimerUpdate;
            GameModel.OnSetTurnTimer += OnSetTurnTimer;
            GameModel.OnPointsUpdated += OnPointsUpdated;

            PhotonModel.OnPlayerGoesInBackground += OnPlayerGoesInBackground;
            PhotonModel.OnPlayerDisconnected += OnPlayerDisconnected;
            PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
            PhotonModel.HostPlayerLeaveRoomEvent += HostPlayerLeaveRoomEvent;
            PhotonModel.SetRemotePlayersEvent += SetRemotePlayersEvent;

            PhotonModel.OnServerDisconnected += OnServerDisconnected;
            PhotonModel.OnPlayerRemoveRoom += OnPlayerRemoveRoom;
            PhotonModel.OnPlayerEnterRoom += OnPlayerEnterRoom;

            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;

            networkRestrictionDetector.OnNetworkRestrictsGaming += OnNetworkRestrictsGaming;
            networkRestrictionDetector.OnConnectionTimeout += OnConnectionTimeout;
        }

        /// <summary>
        /// Raised by the detector; shows a single-button error alert with the provider-restriction
        /// message.
        /// </summary>
        private void OnNetworkRestrictsGaming()
        {
            UI.ModalView.Instance.ShowAlert(new AlertData
            {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.TERM_RESTRICTED_BY_INTERNET_PROVIDER,
                ButtonTerms = new List<string>
                {
                    Constants.TERM_OK
                }
            });
        }

        /// <summary>
        /// Raised by the detector on a connection timeout; shows the single-button no-connection
        /// alert.
        /// </summary>
        private void OnConnectionTimeout()
        {
            UI.ModalView.Instance.ShowAlert(new AlertData
            {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.TERM_NO_INTERNET_CONNECTION,
                ButtonTerms = new List<string>
                {
                    Constants.TERM_OK
                }
            });
        }

        public void Connect()
        {
            PhotonModel.Connect("");
        }


        public void Disconnect() {
            PhotonModel.Disconnect();
        }

        public void ConnectAutoSaveGame(ReconnectData reconnectData, string turnPlayer) {
            // Player device re-establishes connection after network drop
            // WE need to reconnect to the Room and grab game data
            PhotonModel.ConnectAutoSaveGame(reconnectData, GameData, turnPlayer);
        }

        /// <summary>
        /// Microphone permission is requested before the room is created; JoinRoom keeps the same
        /// order.
        /// </summary>
        public void CreateRoom(string roomName = "")
        {
            VoiceModel.SetMicrophonePermission();
            PhotonModel.CreateRoom(roomName);
        }


        public void LeaveRoom() {
            // Record game session metrics
            // Track abort who closed the game, not the player on what turn this game was
            if (IsHost && !PhotonModel.IsFinishGame) {
                // Reached only on the host while the game is unfinished, so a completed game or a
                // non-host leaving records no abort; the room is left in every case.
                AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogGameAborted(GameData);
            }

            PhotonModel.LeaveRoom();
        }

        public void JoinRoom(string roomName) {
            VoiceModel.SetMicrophonePermission();
            PhotonModel.JoinRoom(roomName);
        }

        public void SetGameDataToRoom() {
            PhotonModel.SetGameDataToRoom(GameData);
        }

        public GameData GetGameDataFromRoom() {
            return PhotonModel.GetGameDataFromRoom();
        }

        public Dictionary<int, string> GetAllRemotePlayers() {
            return PhotonModel.GetAllRemotePlayers();
        }

        public string GetSelectedRemotePlayers()
        {
            return PhotonModel.GetSelectedRemotePlayers();
        }

        public void SelectRemotePlayer(List<int> PlayerIds) {
            PhotonModel.SelectRemotePlayer(PlayerIds);
        }

        public void UpdateRemotePlayerStatus(string Ids)
        {
            PhotonModel.UpdateRemotePlayerStatus(Ids);
        }

        public void ShufflePlayers(string players) {
            PhotonModel.ShufflePlayers(players);
        }

        public void StartNewGame() {
            PhotonModel.StartNewGame();
        }

        public void SelectRollADice() {
            PhotonModel.SelectRollADice();
        }

        public void SelectCategory(int categoryId, bool isRandom) {
            PhotonModel.SelectCategory(categoryId, isRandom);
        }

        public void SendCurrentCategoryData(string categoryData) {
            PhotonModel.SendCurrentCategoryData(categoryData);
        }

        public void SelectRingCategory(int categoryId, string ringColor) {
            PhotonModel.SelectRingCategory(categoryId, ringColor);
        }

        public void SendCurrentRingCategoryData(string categoryData) {
            PhotonModel.SendCurrentRingCategoryData(categoryData);
        }

        public void SelectQuestion() {
            PhotonModel.SelectQuestion();
        }

        public void SendQuestionData(string questionData) {
            PhotonModel.SendQuestionData(questionData);
        }
        
        public void SelectRandomQuestion() {
            PhotonModel.SelectRandomQuestion();
        }
        
        public void SelectFinalRoundQuestion() {
            PhotonModel.SelectFinalRoundQuestion();
        }
        
        public void ShowQuestion() {
            PhotonModel.ShowQuestion();
        }

        public void SubmitAnswer(string answer) {
            PhotonModel.SubmitAnswer(answer);
        }

        /// <summary>
        /// The result goes out first and GameData is synced right after, so the room holds state
        /// that already includes it.
        /// </summary>
        public void SendAnswerResult(AnswerResultData result) {
            PhotonModel.SendAnswerResult(result);
            SyncGameData();
        }

        public void SendAssistsAwarded(bool isAssistsAwarded) {
            PhotonModel.SendAssistsAwarded(isAssistsAwarded);
        }

        public void ButtonNextPlayerTappedEvent(string viewName)
        {
            PhotonModel.ButtonNextPlayerTappedEvent(viewName);
        }

        public void ButtonContinuePlayerTappedEvent(string viewName)
        {
            PhotonModel.ButtonContinuePlayerTappedEvent(viewName);
        }

        public void SendRoundCompleted() {
            PhotonModel.SendRoundCompleted();
        }

        public void SetNextPlayer(Player player) {
            PhotonModel.SetNextPlayer(player);
        }

        public void SendTurnStarted(bool isFinalRound) {
            PhotonModel.SendTurnStarted(isFinalRound);
        }

        public void SendTurnContinued(bool isFinalRound) {
            PhotonModel.SendTurnContinued(isFinalRound);
        }

        public void SendFinalRoundStarted(bool isFinalRound) {
            PhotonModel.SendFinalRoundStarted(isFinalRound);
        }

        public void SendFinalRoundContinued() {
            PhotonModel.SendFinalRoundContinued();
        }

        public void SendGameCompleted() {
            PhotonModel.SendGameCompleted();
        }

        public void SelectRingQuestion() {
            PhotonModel.SelectRingQuestion();
        }

        public void SelectTimeAssist() {
            PhotonModel.SelectTimeAssist();
        }

        public void SendTimeAssist(int amount) {
            PhotonModel.SendTimeAssist(amount);
        }

        public void SelectSkipAssist()
        {
            PhotonModel.SelectSkipAssist();
        }

        public void SendSkipAssist(bool isRing, int amount)
        {
            PhotonModel.SendSkipAssist(isRing, amount);
        }

        public void SelectFiftyFiftyAssist()
        {
            PhotonModel.SelectFiftyFiftyAssist();
        }

        public void SendFiftyFiftyAssist(string answers, int amount) {
            PhotonModel.SendFiftyFiftyAssist(answers, amount);
        }

        public void SendFiftyFiftyAssist(int amount) {
            PhotonModel.SendFiftyFiftyAssist(amount);
        }

        public void StartNewRound() {
            PhotonModel.StartNewRound();
        }

        public void SendStartNewRound(Player player, bool IsFinalRound) {
            PhotonModel.SendStartNewRound(player, IsFinalRound);
        }

        public void StartNewTurn() {
            PhotonModel.StartNewTurn();
        }

        public void RingCollected(int userId, string ringColor) {
            PhotonModel.RingCollected(userId, ringColor);
        }

        public void FinishGame() {
            PhotonModel.FinishGame();
        }

        /// <summary>
        /// Marks the game as finished locally.
        /// </summary>
        public void LocalFinishGame() {
            PhotonModel.LocalFinishGame();
        }

        public void SelectBoardType(Board.Type board) {
            PhotonModel.SelectBoardType(board);
            // Reported to analytics only after the model has taken the selection.
            AnalyticsController.Instance.ReportBoardTypeSelected(board);
        }

        public void SelectVitualBoard()
        {
            PhotonModel.SelectVitualBoard();
        }

        public void SelectBoardCategory(string boardCategoryData)
        {
            PhotonModel.SelectBoardCategory(boardCategoryData);
        }

        public void ButtonBackTappedEvent()
        {
            PhotonModel.ButtonBackTappedEvent();
        }

        public void CloseTimesUpView()
        {
            PhotonModel.CloseTimesUpView();
        }

        public void CloseExplanationView(bool isCorrectAnswer)
        {
            PhotonModel.CloseExplanationView(isCorrectAnswer);
        }

        public void MessagePassing(bool isMessagePassing = false)
        {
            PhotonModel.MessagePassing(isMessagePassing);
        }

        public void SendNoBoostGiven()
        {
            PhotonModel.SendNoBoostGiven();
        }

        public void SendPreQuestionBoost()
        {
            PhotonModel.SendPreQuestionBoost();
        }

        public void OnTurnTimerUpdate(int timer) {
            PhotonModel.OnTurnTimerUpdate(timer);
        }

        /// <summary>
        /// Forwards the new turn length and also sets the reconnect controller's AFK timer to it;
        /// the null-conditional skips that step when no ReconnectController instance exists.
        /// </summary>
        private void OnSetTurnTimer(int turnTime) {
            PhotonModel.OnSetTurnTimer(turnTime);

            // Update AFK timer
            ReconnectController.Instance?.SetTurnTimer(turnTime);
        }

        /// <summary>
        /// A timeout is sent only once GameData.TurnTimer has reached zero or below; for example
        /// TurnTimer 5 returns without sending anything.
        /// </summary>
        public void TurnTimeOut() {
            if (GameModel.GameData.TurnTimer > 0) return; // timer was updated by others
            PhotonModel.TurnTimeOut();
        }

        public void OnPointsUpdated(int amount) {
            PhotonModel.OnPointsUpdated(amount);
        }

        // Set controller view with player existing/not existing
        public void SetControllerView(bool value, int playerID)
        {
            PhotonModel.SetControllerView(value, playerID);
        }

        public void SendPlayersRanking(string playersRanking)
        {
            PhotonModel.SendPlayersRanking(playersRanking);
        }

        //Check for the host status. If in a game and not the local host. Handle the situation in Local.
        public void OnHostPlayerUpdatedEvent(bool status, bool isGameStart) {
            // The host never reacts to its own status change.
            if (IsHost) {
                return;
            }

            // Status true with the game unfinished opens an alert; any other combination clears
            // the related alert and overlays.
            if (status && !PhotonModel.IsFinishGame)
            {
                // isGameStart picks between the main-device-lost alert with Start Screen and Wait
                // buttons, and the host-quit alert with only an OK button.
                var alertData = new AlertData
                {
                    TitleTerm = isGameStart ? Constants.TERM_MAIN_DEVICE_LOST_TITLE : Constants.TERM_HOST_DEVICE_QUIT_TITLE,
                    MessageTerm = isGameStart ? Constants.TERM_MAIN_DEVICE_LOST_DESCRIPTION : Constants.TERM_HOST_DEVICE_QUIT_DESCRIPTION,
                    ButtonTerms = isGameStart ? new List<string>
                    {
                        Constants.TERM_START_SCREEN,
                        Constants.TERM_WAIT
                    } : new List<string>
                    {
                        Constants.TERM_OK
                    }
                };

                // Created before the alert so the button callback can kill it; it only gets steps
                // when isGameStart is false.
                var seq = DOTween.Sequence();
                UI.ModalView.Instance.ShowAlert(alertData, true, buttonTerm => {
                    // Start Screen stops any pending automatic exit, then leaves the room.
                    if (buttonTerm == Constants.TERM_START_SCREEN)
                    {
                        if (seq != null)
                            seq.Kill();
                        LeaveRoom();
                    }
                    else if (buttonTerm == Constants.TERM_WAIT)
                    {
                        // Wait keeps the player in the room, showing the loading view only while
                        // disconnected or while the host is inactive.
                        if (!PhotonModel.IsConnected() || !IsHostActive)
                        {
                            UI.LoadingView.Instance.Show();
                        }
                    }
                });

                // Without a started game the device exits on its own after 2 seconds: save
                // deleted, reconnect data reset, room left, and both modal and loading views
                // hidden.
                if (!isGameStart)
                {
                    seq.AppendInterval(2.0f).OnComplete(() =>
                    {
                        GameController.DeleteGameSave();
                        ReconnectController.Instance.ResetGameData();

                        LeaveRoom();

                        UI.ModalView.Instance.Hide();
                        UI.LoadingView.Instance.Hide();
                    });
                }
            }
            else
            {
                // Removes a still-queued main-device-lost alert so it does not appear later, then
                // hides any modal and loading view.
                UI.ModalView.Instance.RemoveAlertQueued(Constants.TERM_MAIN_DEVICE_LOST_TITLE);
                UI.ModalView.Instance.Hide();
                UI.LoadingView.Instance.Hide();
            }
                    
        }

        /// <summary>
        /// Non-host only; leaves through PhotonModel directly rather than LeaveRoom above, so no
        /// abort metric is logged, and deletes the local save.
        /// </summary>
        private void HostPlayerLeaveRoomEvent() {
            if (IsHost)
            {
                return;
            }

            PhotonModel.LeaveRoom();

            GameController.DeleteGameSave();

            if (UI.ModalView.Instance != null)
                UI.ModalView.Instance.Hide();

            // The host-quit alert appears half a second after any open modal has been hidden.
            var seq = DOTween.Sequence();
            seq.AppendInterval(0.5f).OnComplete(() => {
                var alertData = new AlertData
                {
                    TitleTerm = Constants.TERM_HOST_DEVICE_QUIT_TITLE,
                    MessageTerm = Constants.TERM_HOST_DEVICE_QUIT_DESCRIPTION,
                    ButtonTerms = new List<string> {
                        Constants.TERM_OK
                    }
                };

                UI.ModalView.Instance.ShowAlert(alertData);
            });
        }

        /// <summary>
        /// Disconnect causes go to the detector; any alert it raises comes back through its two
        /// subscribed events.
        /// </summary>
        private void OnServerDisconnected(DisconnectCause cause) {
            networkRestrictionDetector.OnPhotonServerDisconnected(cause);
        }

        private void OnPlayerRemoveRoom(int playerId) {
          
            // Host only, and skipped while the host itself is leaving; a finished game or a host
            // state of "WinningView" also shows nothing.
            if (IsHost && !PhotonModel.IsHostLeaveTheRoom)
            {
                if (PhotonModel.IsFinishGame || PhotonModel.HostState == "WinningView")
                {
                    return;
                }

                // The player is dropped from the remote list only before the game starts;
                // afterwards the entry stays.
                ManageLeftPlayer(playerId);

                // The toast uses the player's name when GameModel resolves it, otherwise the
                // generic disconnected message.
                GameModel.GetPlayerName(playerId, (playerName) => {
                    UI.ToastNotificationView.Instance.ShowPlayerDisconnected(playerName);
                }, () =>{
                    UI.ToastNotificationView.Instance.ShowPlayerDisconnected();
                });
            }
        }

        private void OnPlayerEnterRoom(int playerId)
        {

            // Only the host announces joining players, and only once the game has started.
            if (IsHost && PhotonModel.IsGameStart)
            {

                GameModel.GetPlayerName(playerId, (playerName) => {
                    UI.ToastNotificationView.Instance.ShowPlayerConnected(playerName);
                }, () => {
                    UI.ToastNotificationView.Instance.ShowPlayerConnected();
                });
            }
        }

        private void ManageLeftPlayer(int playerId)
        {
            if (!PhotonModel.IsGameStart)
                PhotonModel.RemoveRemotePlayer(playerId);
        }

        public void SetRemotePlayersEvent(int[] connectedId)
        {
            // Only the host shows the connected toast, and it carries no player name.
            if (IsHost)
            {
                UI.ToastNotificationView.Instance.ShowPlayerConnected();
            }
        }

        /// <summary>
        /// Compares the string user id, not the integer player id.
        /// </summary>
        public bool IsMyPlayer(string userId) {
            return userId == PhotonModel.MyUserId;
        }

        private void OnPlayerGoesInBackground() {
            // Syncs and saves only when no question is active; GameData is pushed to the room
            // before the local save.
            if (!ReconnectController.Instance.IsQuestionActive) {
                SyncGameData();
                GameController.SaveGame();
            }
        }

        private void OnPlayerDisconnected() {
            // Show loading view while trying to reconnect
            UI.LoadingView.Instance.Show();
            // Leaves through PhotonNetwork directly, bypassing PhotonModel and the abort metric in
            // LeaveRoom, with the loading view left showing.
            PhotonNetwork.LeaveRoom();
        }

        private void OnGameSaved() {
            // Each game save also pushes GameData to the room.
            SyncGameData();
        }

        /// <summary>
        /// Shared sync point used after saves, answer results and backgrounding; it always sends
        /// GameModel's current GameData.
        /// </summary>
        public void SyncGameData() {
            PhotonModel.SyncGameData(GameData);
        }

        public void SendUpdatedAssists(Player player) {
            PhotonModel.SendUpdatedAssists(player);
        }

        public void SetMasterClientToNetwork() {
            PhotonModel.SetMasterClientToNetwork();
        }

        private void OnLeftRoomSuccessEvent() {
            // Queued alerts are cleared before hiding so none pop up after the room is left.
            UI.ModalView.Instance.ClearAlertQueued();
            UI.ModalView.Instance.Hide();
        }

        public void SelectGoldenQuestion() {
            PhotonModel.SelectGoldenQuestion();
        }

        private void OnDestroy() {
            // Removes exactly the subscriptions added in Start.
            GameModel.OnGameSaved -= OnGameSaved;
            GameModel.OnTurnTimerUpdate -= OnTurnTimerUpdate;
            GameModel.OnSetTurnTimer -= OnSetTurnTimer;
            GameModel.OnPointsUpdated -= OnPointsUpdated;

            PhotonModel.OnPlayerGoesInBackground -= OnPlayerGoesInBackground;
            PhotonModel.OnPlayerDisconnected -= OnPlayerDisconnected;
            PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
            PhotonModel.HostPlayerLeaveRoomEvent -= HostPlayerLeaveRoomEvent;
            PhotonModel.SetRemotePlayersEvent -= SetRemotePlayersEvent;

            PhotonModel.OnServerDisconnected -= OnServerDisconnected;
            PhotonModel.OnPlayerRemoveRoom -= OnPlayerRemoveRoom;
            PhotonModel.OnPlayerEnterRoom -= OnPlayerEnterRoom;

            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;

            networkRestrictionDetector.OnNetworkRestrictsGaming -= OnNetworkRestrictsGaming;
            networkRestrictionDetector.OnConnectionTimeout -= OnConnectionTimeout;
        }
    }
}
