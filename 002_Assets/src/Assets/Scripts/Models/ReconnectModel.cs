/*
 * Keeps a shared snapshot of game progress, a view-state string plus sync data, so a player who
 * drops out can rejoin the Photon room at the same point. The host's setters change the snapshot
 * and broadcast it as JSON through an RPC to every client. Each receiver replaces its copy,
 * mirrors it into room custom properties and writes it to a local file through a throttled save.
 * On rejoin, ReconnectGame reads the snapshot back from the room, patches GameData and branches on
 * the stored state to helpers that reload media or feed controllers before raising OnReconnected
 * or OnError. Those helpers share the OnSuccess field and the video and audio model events, so
 * each new content load overwrites the callback stored by the previous one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Controllers;
using DG.Tweening;
using static Meldaren.States;

namespace Meldaren.Models
{
    /// <summary>
    /// Derives from MonoBehaviourPun so that photonView is available for the ReconnectDataUpdated
    /// RPC; the component's object therefore needs a PhotonView, and the RPC is matched by its
    /// method name as a string.
    /// </summary>
    public class ReconnectModel : MonoBehaviourPun, IModel
    {
        /// <summary>
        /// Local file under Application.persistentDataPath that WriteSaveToDisk overwrites and
        /// LoadReconnectData reads; the same name is passed to persistenceForRecovery.Delete when
        /// saved data is discarded.
        /// </summary>
        private const string SavedReconnectDataFilename = "SavedReconnectData.json";
        public PhotonModel PhotonModel;
        /// <summary>
        /// Starts as null and must be assigned in the inspector: ReconnectGame calls it to validate
        /// question content for a host outside the pre-game states, and both delete paths call it
        /// to remove saved files.
        /// </summary>
        [SerializeField] private PersistenceForRecovery persistenceForRecovery = null;
        public GameModel GameModel;
        public GameController GameController;
        public VideoModel VideoModel;
        public VideoController VideoController;
        public AudioModel AudioModel;
        public AudioController AudioController;
        public DiceModel DiceModel;
        public FinalRoundController FinalRoundController;
        public RingsController RingsController;
        public GoldenQuestionController GoldenQuestionController;

        /// <summary>
        /// The current snapshot. It is replaced as a whole on every received RPC, file load or room
        /// read, and set to null by OnLeftRoomSuccessEvent; the read-only helpers check it for null
        /// before use.
        /// </summary>
        private ReconnectData ReconnectData = new ReconnectData();
        /// <summary>
        /// Empty when there is no snapshot, so HasReconnectData means that a host id has actually
        /// been recorded.
        /// </summary>
        public string HostPlayerId => ReconnectData == null ? string.Empty : ReconnectData.SyncData.HostPlayerId;
        public bool HasReconnectData => !string.IsNullOrEmpty(HostPlayerId);
        /// <summary>
        /// Compares the host recorded in the snapshot with the local user, which can differ from
        /// PhotonModel.IsHost; most setters gate on the latter.
        /// </summary>
        private bool IsHost => HostPlayerId == PhotonNetwork.LocalPlayer.UserId;
        private bool IsConnected => PhotonNetwork.IsConnected;
        /// <summary>
        /// Writing goes through SetQuestionActive, so setting true also clears the bonus data.
        /// </summary>
        public bool IsQuestionActive
        {
            get => ReconnectData != null && ReconnectData.SyncData.IsQuestionActive;
            set => SetQuestionActive(value);
        }
        public bool IsRingDataAvailable()
        {
            // True only for the six ring view names; unlike HasRingDataForState, it does not check
            // that the matching ring payload is present.
            string hostState = ReconnectData.State;
            return hostState == "RingMultipleChoiceTextView" ||
                   hostState == "RingSingleChoiceTextView" ||
                   hostState == "RingMultipleChoiceImagesView" ||
                   hostState == "RingSliderRangeView" ||
                   hostState == "RingDragAndOrderView" ||
                   hostState == "RingDragAndMatchView";
        }

        /// <summary>
        /// OnReconnected fires when ReconnectGame has finished preparing a state, OnError carries
        /// an ErrorCodes value, and OnUpdateReconnectData receives the state of every applied RPC.
        /// </summary>
        public System.Action<ReconnectData> OnReconnected;
        public System.Action<int> OnError;
        public System.Action<string> OnUpdateReconnectData;
        /// <summary>
        /// One-shot hook installed by the golden spin and golden question paths for a non-host;
        /// ReconnectDataUpdated calls it with each new state so the reconnect can be retried later.
        /// </summary>
        System.Action<string> waitForStateTransition = null;
        /// <summary>
        /// Completion callback shared by every download helper; each helper overwrites it, and the
        /// matching load handler invokes whatever is stored when the load answers.
        /// </summary>
        private System.Action OnSuccess;

        // Deferred save: prevents disk+CPU spikes from multiple quick SendReconnectDataUpdated calls.
        private float _lastSaveTime = 0f;
        /// <summary>
        /// _lastSaveTime is in Time.realtimeSinceStartup seconds and _pendingSaveData always holds
        /// the newest JSON. With a 0.5 s interval, a write at t=20.0 followed by a call at t=20.3
        /// schedules the write for about t=20.8.
        /// </summary>
        private Tween _deferredSaveTween = null;
        private string _pendingSaveData = null;
        private const float SaveThrottleInterval = 0.5f;

        /// <summary>
        /// Subscribes to GameModel and PhotonModel events that drive the snapshot, then reports
        /// completion synchronously.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            GameModel.OnRoundStarted += OnRoundStarted;
            GameModel.OnNextPlayerSet += OnNextPlayerSet;
            GameModel.OnSkipAssist += OnSkipAssist;
            GameModel.OnUpdateSkipAssist += OnUpdateSkipAssist;
            GameModel.OnGameTimeout += OnGameTimeout;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.OnPlayerGoesInBackground += OnPlayerGoesInBackground;
            PhotonModel.SetQuestionStatisticsEvent += OnSetQuestionStatisticsEvent;
            if (OnInitCompleted != null)
            {
                OnInitCompleted(this);
            }
        }
        public void InitReconnectData(string hostState, string roomName, string hostPlayerId)
        {
            // Replaces any previous snapshot with a fresh one, so every earlier sync data is
            // dropped. There is no host check before the broadcast.
            ReconnectData = new ReconnectData();
            ReconnectData.State = hostState;
            ReconnectData.SyncData.RoomName = roomName;
            ReconnectData.SyncData.HostPlayerId = hostPlayerId;

            SendReconnectDataUpdated();
        }
        public void SetReconnectPlayers(Dictionary<int, string> remotePlayers)
        {
            // Gated on the host recorded in the snapshot rather than PhotonModel.IsHost, so it
            // works only after InitReconnectData has stored a host id.
            if (IsHost && IsConnected)
            {
                ReconnectData.SyncData.RemotePlayers = remotePlayers;
                SendReconnectDataUpdated();
            }
        }
        /// <summary>
        /// True when this device's unique identifier appears among the stored values, or when a
        /// host id is recorded and the local player is not that host. For example, a snapshot with
        /// host "A" read on player "B" returns true. Returns false when there is no snapshot.
        /// </summary>
        public bool IsExitingRemotePlayer()
        {
            if (ReconnectData == null)
                return false;
            if (ReconnectData.SyncData.RemotePlayers != null && ReconnectData.SyncData.RemotePlayers.ContainsValue(SystemInfo.deviceUniqueIdentifier))
                return true;
            else if (!string.IsNullOrEmpty(ReconnectData.SyncData.HostPlayerId) && !IsHost)
                return true;
            return false;
        }
        public void SetReconnectTurnPlayer(int turnPlayerId)
        {
            // Not host-gated: anyone calling this broadcasts the whole snapshot with the new turn
            // player.
            ReconnectData.SyncData.TurnPlayerUserId = turnPlayerId;
            SendReconnectDataUpdated();
        }
        public void SetReconnectState(string state)
        {
            // Non-host or offline calls are ignored silently; the same gate guards most setters
            // below.
            if (PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.State = state;
                SendReconnectDataUpdated();
            }
        }
        public void SetFinalRoundData(FinalRoundData finalRoundData)
        {
            if (PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.SyncData.FinalRoundData = finalRoundData;
                SendReconnectDataUpdated();
            }
        }
        public void SetFinalRoundTimer(int timer)
        {
            // Updates only the local copy without a broadcast; the value travels with the next
            // broadcast, and FinalRoundData must already exist.
            if (PhotonModel.IsHost)
            {
                ReconnectData.SyncData.FinalRoundData.TotalTime = timer;
            }
        }
        public void SetRingQuestionData(RingGameDataBase ringGameDataBase)
        {
            // Null data means the question has ended. In that case the turn player and turn timer
            // are captured from GameModel and every ring slot is cleared. Non-null data is stored
            // in the slot matching its concrete type.
            if (PhotonModel.IsHost && IsConnected)
            {
                var isActive = ringGameDataBase != null;
                // For non-null data this goes through SetBonusData(null), which broadcasts on its
                // own, so that path sends two RPCs.
                SetQuestionActive(isActive);

                // A ring type that matches none of the branches below leaves every slot unchanged,
                // but the snapshot is still broadcast.
                if (ringGameDataBase == null)
                {
                    ReconnectData.SyncData.TurnPlayerUserId = GameModel.GameData.CurrentPlayer.UserId;
                    ReconnectData.SyncData.TurnTime = GameModel.GameData.TurnTimer;
                    ResetRingQuestionData();
                }
                else if (ringGameDataBase is RingMultipleChoiceTextData multipleChoiceTextRingGameDataBase)
                    ReconnectData.SyncData.RingMultipleChoiceTextData = multipleChoiceTextRingGameDataBase;
                else if (ringGameDataBase is RingSingleChoiceTextData singleChoiceTextRingGameDataBase)
                    ReconnectData.SyncData.RingSingleChoiceTextData = singleChoiceTextRingGameDataBase;
                else if (ringGameDataBase is RingMultipleChoiceImagesData multipleChoiceImagesRingGameDataBase)
                    ReconnectData.SyncData.RingMultipleChoiceImagesData = multipleChoiceImagesRingGameDataBase;
                else if (ringGameDataBase is RingSliderRangeData sliderRingGameDataBase)
                    ReconnectData.SyncData.RingSliderRangeData = sliderRingGameDataBase;
                else if (ringGameDataBase is RingDragAndOrderData dragOrderRingGameDataBase)
                    ReconnectData.SyncData.RingDragAndOrderData = dragOrderRingGameDataBase;
                else if (ringGameDataBase is RingDragAndMatchData dragMatchRingGameDataBase)
                    ReconnectData.SyncData.RingDragAndMatchData = dragMatchRingGameDataBase;

                SendReconnectDataUpdated();
            }
        }

        /// <summary>
        /// Resets the correctness value to -1, which ReconnectGame treats as having nothing to
        /// restore because it only copies values of 0 or more.
        /// </summary>
        private void ResetRingQuestionData()
        {
            ReconnectData.SyncData.RingMultipleChoiceTextData = null;
            ReconnectData.SyncData.RingSingleChoiceTextData = null;
            ReconnectData.SyncData.RingMultipleChoiceImagesData = null;
            ReconnectData.SyncData.RingSliderRangeData = null;
            ReconnectData.SyncData.RingDragAndOrderData = null;
            ReconnectData.SyncData.RingDragAndMatchData = null;
            ReconnectData.SyncData.QuestionCorrectnessData = -1;
        }

        /// <summary>
        /// Routes PhotonModel's statistics event into the host-gated setter, so only a connected
        /// host records and rebroadcasts it.
        /// </summary>
        private void OnSetQuestionStatisticsEvent(int questionCorrectnessData)
        {
            SetQuestionCorrectnessData(questionCorrectnessData);
        }

        public void SetQuestionCorrectnessData(int questionCorrectnessData)
        {
            if (PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.SyncData.QuestionCorrectnessData = questionCorrectnessData;
                SendReconnectDataUpdated();
            }
        }

        public void SetExplanationState(string explanationState)
        {
            // When the explanation or result overlay opens, the state being left is recorded
            // first. For example, a state of "RingSliderRangeView" followed by
            // SetExplanationState("ExplanationView") stores "RingSliderRangeView", which
            // MoveToExplanationState later uses to rebuild the slider ring.
            if (PhotonModel.IsHost && IsConnected)
            {
                // Save the ring state so we can return to it
                if (explanationState == "ExplanationView" || 
                    explanationState == "QuestionResultOverlayView")
                {
                    ReconnectData.SyncData.RingStateBeforeExplanation = ReconnectData.State;
                }
                
                // Other explanation states overwrite State without touching the saved ring state.
                ReconnectData.State = explanationState;
                SendReconnectDataUpdated();
            }
        }

        public void ClearExplanationState()
        {
            // Changes only the local copy; it travels with the next broadcast.
            if (PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.SyncData.RingStateBeforeExplanation = null;
            }
        }

        public void SetBonusData(BonusData bonusGameData)
        {
            // Broadcasts right away, unlike SetBonusTimeData below, which only updates the local
            // copy for the next broadcast.
            if(PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.SyncData.BonusGameData = bonusGameData;
                SendReconnectDataUpdated();
            }
        }
        public void SetBonusTimeData(BonusData bonusGameData)
        {
            if(PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.SyncData.BonusGameData = bonusGameData;
            }
        }
        public BonusData GetBonusData()
        {
            // Returns null when there is no snapshot or sync data.
            if (ReconnectData != null && ReconnectData.SyncData != null)
                return ReconnectData.SyncData.BonusGameData;
            else
                return null;
        }

        public string GetRingStateBeforeExplanation()
        {
            // Returns the ring view to rebuild after an explanation, or null when there is no
            // snapshot or nothing was recorded.
            if (ReconnectData != null && ReconnectData.SyncData != null)
                return ReconnectData.SyncData.RingStateBeforeExplanation;
            else
                return null;
        }

        private void OnRoundStarted(Player player, bool isFinalRound)
        {
            // The flag is cleared locally first, so the broadcast made by SetReconnectTurnPlayer
            // carries it together with the new turn player.
            ReconnectData.SyncData.IsQuestionActive = false;
            SetReconnectTurnPlayer(player.UserId);
        }
        private void OnNextPlayerSet(Player player)
        {
            // Same pattern as OnRoundStarted: the flag is reset locally, then one broadcast
            // carries the flag and the new turn player.
            ReconnectData.SyncData.IsQuestionActive = false;
            SetReconnectTurnPlayer(player.UserId);
        }
        private void OnSkipAssist()
        {
            // Skipping the assist sends the host back to the question intro; the call does nothing
            // on non-hosts or while offline.
            SetReconnectState("QuestionIntroView");
        }
        private void OnUpdateSkipAssist()
        {
        }
        public void SetDiceData(bool isHost)
        {
            // Passes the stored dice data, or null when there is no snapshot or sync data, to
            // DiceModel.
            DiceModel.SetDiceData(isHost, ReconnectData?.SyncData?.DiceData);
        }
        public void SetDiceData(DiceData diceData)
        {
            // Host-only; the dice data is restored later through the SetDiceData(bool) overload
            // above.
            if (PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.SyncData.DiceData = diceData;
                SendReconnectDataUpdated();
            }
        }
        public void SetPlayedGoldenQuestion(bool isPlayed)
        {
            if (PhotonModel.IsHost && IsConnected)
            {
                // Stored with the golden question and handed to
                // GoldenQuestionController.SetGoldenQuestion by every golden restore path.
                ReconnectData.SyncData.IsPlayedGoldenQuestion = isPlayed;
                SendReconnectDataUpdated();
            }
        }
        public void SetGoldenQuestion(GoldenQuestion goldenQuestion)
        {
            if (PhotonModel.IsHost && IsConnected)
            {
                // Host-only; the golden restore paths read this question back and give it to
                // GoldenQuestionController.
                ReconnectData.SyncData.GoldenQuestion = goldenQuestion;
                SendReconnectDataUpdated();
            }
        }
        public void SetGoldenSpinGameData(GoldenSpinGameData goldenSpinGameData)
        {
            if (PhotonModel.IsHost && IsConnected)
            {
                // Read by MoveToGoldenQuestionSpin, whose SpinStarted and IsResultRevealed flags
                // decide whether a non-host rebuilds or waits.
                ReconnectData.SyncData.GoldenSpinGameData = goldenSpinGameData;
                SendReconnectDataUpdated();
            }
        }
        public void SetGoldenQuestionData(GoldenQuestionData goldenQuestionData)
        {
            if (PhotonModel.IsHost && IsConnected)
            {
                // Read by MoveToGoldenQuestionView, whose answer flags decide whether a non-host
                // rebuilds or waits.
                ReconnectData.SyncData.GoldenQuestionData = goldenQuestionData;
                SendReconnectDataUpdated();
            }
        }
        private void SendReconnectDataUpdated()
        {
            // RpcTarget.All includes the sender, so the host applies its own update through
            // ReconnectDataUpdated, with the room properties, disk save and events, exactly like
            // the other clients.
            string jsonData = Serialization.SerializeReconnectData(ReconnectData);
            Debug.Log($"SendReconnectDataUpdated : {jsonData} - {HostPlayerId} - {IsHost}");
            photonView.RPC("ReconnectDataUpdated", RpcTarget.All, jsonData);
        }
        private void OnGameTimeout()
        {
            // Rebroadcasts the snapshot unchanged so that values set without a broadcast, such as
            // the turn, final round and golden question timers, reach the other clients and the
            // room.
            if (PhotonModel.IsHost && IsConnected)
            {
                SendReconnectDataUpdated();
            }
        }
        /// <summary>
        /// Runs on every client for every broadcast. The order matters: the snapshot is replaced
        /// first so that the room properties, the saved file and the listeners all see the new
        /// data, and waitForStateTransition runs last so a retry it schedules reads the updated
        /// room.
        /// </summary>
        [PunRPC]
        public void ReconnectDataUpdated(string jsonData)
        {
            Debug.Log($"ReconnectDataUpdated : {jsonData} - {HostPlayerId} - {IsHost}");
            ReconnectData = Serialization.DeserializeReconnectData(jsonData);
            // Both keys are read back later: reconnectGameData by ReconnectGame and
            // SaveReconnectDataFromRoom. The writes are skipped when not in a room.
            SetPhotonRoomCustomProperties(PhotonData.hostStateKey, ReconnectData.State);
            SetPhotonRoomCustomProperties(PhotonData.reconnectGameData, jsonData);
            SaveReconnectData(jsonData);
            OnUpdateReconnectData?.Invoke(ReconnectData.State);
            waitForStateTransition?.Invoke(ReconnectData.State);
        }
        
        /// <summary>
        /// Adopts the JSON stored in the room and saves it locally; nothing happens when the
        /// property is absent.
        /// </summary>
        public void SaveReconnectDataFromRoom()
        {
            object customSavedGame = GetPhotonRoomCustomProperties(PhotonData.reconnectGameData);
            if (customSavedGame != null)
            {
                string reconnectData = (string)customSavedGame;
                // TypeNameHandling.None ignores any $type metadata, so members deserialize only as
                // their declared types.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                };
                ReconnectData = JsonConvert.DeserializeObject<ReconnectData>(reconnectData, settings);
                SaveReconnectData(reconnectData);
            }
        }
        /// <summary>
        /// Throttles writes. A call within 0.5 s of the last write is deferred and restarts the
        /// timer, so a burst of updates ends in a single write of the newest JSON. OnSuccess is
        /// invoked in both branches before or after the write.
        /// </summary>
        private void SaveReconnectData(string reconnectData, Action OnSuccess = null)
        {
            // Stored first so that both the immediate write and any later deferred flush use the
            // latest JSON.
            _pendingSaveData = reconnectData;
            
            // Check if enough time has passed since the last save
            if (Time.realtimeSinceStartup - _lastSaveTime < SaveThrottleInterval)
            {
                // Defer to avoid disk + CPU spikes
                _deferredSaveTween?.Kill();
                // Killing the previous tween before creating this one keeps at most one deferred
                // flush pending.
                _deferredSaveTween = DOVirtual.DelayedCall(SaveThrottleInterval, FlushPendingSave)
                    .SetUpdate(true); // SetUpdate(true) = uses unscaledTime, works during pause
                
                // Still invoke OnSuccess immediately since save will happen soon
                OnSuccess?.Invoke();
                return;
            }
            
            WriteSaveToDisk(reconnectData);
            OnSuccess?.Invoke();
        }

        /// <summary>
        /// Clears the tween reference so later Kill calls do not target a finished tween, then
        /// writes whatever JSON is pending at that moment.
        /// </summary>
        private void FlushPendingSave()
        {
            _deferredSaveTween = null;
            if (_pendingSaveData != null)
            {
                WriteSaveToDisk(_pendingSaveData);
            }
        }

        private void WriteSaveToDisk(string reconnectData)
        {
            // The timestamp is set before the write, so even a failed write starts a new throttle
            // window.
            _lastSaveTime = Time.realtimeSinceStartup;
            
            string path = Application.persistentDataPath + "/" + SavedReconnectDataFilename;
            // IO errors are logged and not rethrown, so callers of SaveReconnectData never see a
            // save failure.
            try
            {
                System.IO.File.WriteAllText(path, reconnectData);
                Debug.Log("SaveReconnectData path:" + path + ", Data: " + reconnectData);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ReconnectModel] Failed to save reconnect data: {ex.Message}");
            }
        }
        /// <summary>
        /// Reads the whole saved file and, when it is not empty, replaces the snapshot with it
        /// before reporting the room name and host id. A missing file makes StreamReader throw,
        /// which is caught and passed to onError as its message. An empty file keeps the in-memory
        /// snapshot and reports its values.
        /// </summary>
        public void LoadReconnectData(Action<string, string> OnSuccess, Action<string> onError)
        {
            string path = Application.persistentDataPath + "/" + SavedReconnectDataFilename;
            try
            {
                System.IO.StreamReader reader = new System.IO.StreamReader(path);
                string reconnectData = reader.ReadToEnd();
                reader.Close();
                Debug.Log("LoadReconnectData path :" + path + " and Data : " + reconnectData);
                if (!string.IsNullOrEmpty(reconnectData))
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.None
                    };
                    ReconnectData = JsonConvert.DeserializeObject<ReconnectData>(reconnectData, settings);
                }
                OnSuccess?.Invoke(ReconnectData.SyncData.RoomName, ReconnectData.SyncData.HostPlayerId);
            }
            catch (Exception e)
            {
                onError?.Invoke(e.Message);
            }
        }
        /// <summary>
        /// Succeeds only with a snapshot and a GameData that has both categories and players. The
        /// turn player's entry in RemotePlayers, or an empty string when there is none, is passed
        /// along. For example, with TurnPlayerUserId 3, the value stored under key 3 is returned.
        /// </summary>
        public void RestoreGame(System.Action<ReconnectData, string> OnGameRestore, System.Action OnGameRestoreFailed)
        {
            if (ReconnectData != null && GameModel.GameData != null)
            {
                if (IsGameDataValid(GameModel.GameData))
                {
                    Debug.Log("RestoreGame : " + Serialization.SerializeReconnectData(ReconnectData));
                    string turnPlayerAvatarUrl = "";
                    if (ReconnectData.SyncData.RemotePlayers != null &&
                      ReconnectData.SyncData.RemotePlayers.Count > 0 &&
                      ReconnectData.SyncData.RemotePlayers.ContainsKey(ReconnectData.SyncData.TurnPlayerUserId))
                        turnPlayerAvatarUrl = ReconnectData.SyncData.RemotePlayers[ReconnectData.SyncData.TurnPlayerUserId];

                    OnGameRestore?.Invoke(ReconnectData, turnPlayerAvatarUrl);
                }
                else
                {
                    OnGameRestoreFailed?.Invoke();
                }
            }
            else
            {
                OnGameRestoreFailed?.Invoke();
            }
        }
        private bool IsGameDataValid(GameData gameData)
        {
            // Only categories and players are checked here; question content is validated
            // separately in ReconnectGame.
            return gameData.Categories != null && gameData.Players != null;
        }

        /// <summary>
        /// Rebuilds local game state from the room. It takes GameData and the snapshot from room
        /// properties, patches category, turn player and timer, lets a host validate question
        /// content, then branches on the stored state. Every branch ends in OnReconnected or
        /// OnError, some only after asynchronous downloads or a later retry.
        /// </summary>
        public void ReconnectGame(bool keepRuntimeGameDataInsteadOfGettingFromPhoton = false)
        {
            GameData gameData = PhotonModel.GetGameDataFromRoom();
            if (gameData != null)
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                };
                // The snapshot always comes from the room property written by
                // ReconnectDataUpdated, even when the local GameData is kept.
                ReconnectData = JsonConvert.DeserializeObject<ReconnectData>(
                    (string)GetPhotonRoomCustomProperties(PhotonData.reconnectGameData), settings);

                // With this flag set, the room's GameData serves only as the null check, and the
                // local GameModel data is patched instead.
                if (keepRuntimeGameDataInsteadOfGettingFromPhoton)
                {
                    Debug.LogWarning($"Avoiding overwrite the new question with the one from the reconnect data {gameData.CurrentQuestion?.QuestionMasterID}");
                    gameData = GameModel.GameData;
                }

                // The category object comes from the snapshot, but its color is taken from this
                // game's own Categories entry with the same Id.
                gameData.CurrentCategory = ReconnectData.SyncData.CurrentCategory;
                if (gameData.CurrentCategory != null)
                {
                    // We need to keep the colors unique per game, that means we cannot reconnect the colors
                    gameData.CurrentCategory.CategoryColor = gameData.Categories.Find(x => x.Id == gameData.CurrentCategory.Id).CategoryColor;
                }
                // Find returns null when no player has the stored turn id, which leaves
                // CurrentPlayer null.
                gameData.CurrentPlayer = gameData.Players.Find(x => x.UserId == ReconnectData.SyncData.TurnPlayerUserId);
                gameData.TurnTimer = ReconnectData.SyncData.TurnTime;
                // Only a host outside PreGameStates validates question content. On failure it
                // flags the error, discards the saved data, leaves the room and reports
                // ReconnectInvalidQuestionContent without entering any state branch.
                if (PhotonModel.IsHost && 
                    !PreGameStates.Contains(ReconnectData.State) && 
                    !persistenceForRecovery.IsQuestionContentDataValid(gameData))
                {
                    Debug.LogError("Invalid question content data while ReconnectGame");
                    PhotonModel.IsReconnectionError = true;
                    DestroyInvalidReconnectionData();
                    OnError?.Invoke(ErrorCodes.ReconnectInvalidQuestionContent);
                }
                else
                {
                    GameModel.SetGameData(gameData);
                    AudioController.StopAllMusic();
                    // A non-host copies the correctness statistics only when they are 0 or more;
                    // the -1 written by ResetRingQuestionData means there is nothing to copy.
                    if (!PhotonModel.IsHost && ReconnectData.SyncData.QuestionCorrectnessData >= 0)
                    {
                        GameModel.GameData.questionCorrectnessData = ReconnectData.SyncData.QuestionCorrectnessData;
                    }

                    // States not listed here reconnect immediately with no preparation through the
                    // default case.
                    switch (ReconnectData.State)
                    {
                        case "QuestionIntroView":
                            MoveToQuestionIntro(gameData,
                                () => OnReconnected?.Invoke(ReconnectData),
                                (errorTag) => 
                                {
                                    Debug.LogError("No content was found for intro " + errorTag);
                                    OnError?.Invoke(ErrorCodes.ReconnectNoContentForIntro);
                                });
                            break;
                        case "QuestionView":
                            Debug.Log("It will move to question");
                            MoveToQuestion(gameData,
                                () =>
                                {
                                    Debug.Log("It will invoke ");
                                    GameModel.LoadQuestionStatistics();
                                    OnReconnected?.Invoke(ReconnectData);
                                },
                                (errorTag) =>
                                {
                                    Debug.LogError("No content was found for question " + errorTag);
                                    OnError?.Invoke(ErrorCodes.ReconnectNoContentForQuestion);
                                });
                            break;
                        case "FinalRoundView":
                            MoveToFinalRound(() =>
                            {
                                OnReconnected?.Invoke(ReconnectData);
                            },
                            () =>
                            {
                                Debug.LogError("No content was found for final round");
                                OnError?.Invoke(ErrorCodes.ReconnectNoContentForFinalRound);
                            });
                            break;
                        // Placed after the exact matches, this catches any state starting with
                        // "Ring". Names that HasRingDataForState does not know end in the fallback
                        // below.
                        case string state when state.StartsWith("Ring"):
                            MoveToRingQuestion(gameData,
                                () =>
                                {
                                    GameModel.LoadQuestionStatistics();
                                    OnReconnected?.Invoke(ReconnectData);
                                },
                                () =>
                                {
                                    // The fallback changes State only in the local snapshot and
                                    // does not broadcast it, so OnReconnected listeners route to
                                    // SelectQuestionView instead of raising an error.
                                    ReconnectData.State = "SelectQuestionView";
                                    OnReconnected?.Invoke(ReconnectData);
                                });
                            break;
                        case "ExplanationView":
                        case "QuestionResultOverlayView":
                            // Uses the ring state saved before the explanation, with the same
                            // SelectQuestionView fallback as the ring branch.
                            MoveToExplanationState(gameData,
                                () =>
                                {
                                    GameModel.LoadQuestionStatistics();
                                    OnReconnected?.Invoke(ReconnectData);
                                },
                                () =>
                                {
                                    ReconnectData.State = "SelectQuestionView";
                                    OnReconnected?.Invoke(ReconnectData);
                                });
                            break;
                        case "WinningView":
                            // Both callbacks raise OnReconnected, so this state and the three
                            // golden states after the intro never report an error through OnError.
                            MoveToWinningView(gameData.GoldenQuestionConfig, 
                                () => OnReconnected?.Invoke(ReconnectData),
                                () => OnReconnected?.Invoke(ReconnectData));
                            break;
                        case "GoldenQuestionIntroView":
                            MoveToGoldenQuestionIntro(gameData.GoldenQuestionConfig, 
                                () => OnReconnected?.Invoke(ReconnectData),
                                (errorTag) =>
                                {
                                    Debug.LogError("No content was found for golden intro " + errorTag);
                                    OnError?.Invoke(ErrorCodes.ReconnectNoContentForGoldenIntro);
                                });
                            break;
                        case "GoldenSpinView":
                            // For a non-host this may call neither callback and instead wait for
                            // the next state broadcast, which retries ReconnectGame.
                            MoveToGoldenQuestionSpin(gameData.GoldenQuestionConfig,
                                 () => OnReconnected?.Invoke(ReconnectData),
                                 () => OnReconnected?.Invoke(ReconnectData));
                            break;
                        case "GoldenQuestionView":
                            MoveToGoldenQuestionView(gameData.GoldenQuestionConfig,
                                 () => OnReconnected?.Invoke(ReconnectData),
                                 () => OnReconnected?.Invoke(ReconnectData));
                            break;
                        case "GoldenQuestionWinView":
                            MoveToGoldenQuestionWinView(gameData.GoldenQuestionConfig,
                                 () => OnReconnected?.Invoke(ReconnectData),
                                 () => OnReconnected?.Invoke(ReconnectData));
                            break;
                        default:
                            OnReconnected?.Invoke(ReconnectData);
                            break;
                    }
                }
            }
            else
            {
                Debug.Log("Game data is null for reconnection");
                OnError?.Invoke(ErrorCodes.ReconnectGameDataNull);
            }
        }

        /// <summary>
        /// Removes the saved snapshot file through persistenceForRecovery, logging failures, clears
        /// three PlayerPrefs keys, including one named by the current room, saves the prefs and
        /// leaves the Photon room. ClearReconnectData clears the same keys but stays in the room.
        /// </summary>
        private void DestroyInvalidReconnectionData()
        {
            Debug.Log("DestroyInvalidReconnectionData");    
            try
            {
                var f = SavedReconnectDataFilename;
                persistenceForRecovery.Delete(f);
            }
            catch (Exception exception)
            {
                Debug.LogError($"Failed to delete invalid reconnect data file. Error: {exception.Message}");
            }
            PlayerPrefs.DeleteKey("SavedGame");
            PlayerPrefs.DeleteKey("PlayedRoomId");
            PlayerPrefs.DeleteKey(PhotonModel.RoomName);
            PlayerPrefs.Save();
            PhotonNetwork.LeaveRoom();
        }
        /// <summary>
        /// Chooses the intro video tag. An active final round uses "FINALROUND" with id 0.
        /// Otherwise ring categories use "RING", random ones "RANDOM", and any other category uses
        /// its name with commas and spaces removed, so "Art, Music" becomes "ArtMusic".
        /// </summary>
        private void MoveToQuestionIntro(GameData gameData, Action OnSuccess, Action<string> onError)
        {
            CategoryData categoryData = gameData.CurrentCategory;
            if (GameModel.IsFinalRoundActivated())
            {
                DownloadQuestionIntroContent("FINALROUND", 0, () => { OnSuccess?.Invoke(); }, onError);
            }
            else
            {
                string videoTag;
                if (!categoryData.IsRing)
                {
                    if (categoryData.IsRandom)
                    {
                        videoTag = "RANDOM";
                    }
                    else
                    {
                        videoTag = categoryData.Category.Replace(",", "");
                        videoTag = videoTag.Replace(" ", "");
                    }
                }
                else
                {
                    videoTag = "RING";
                }
                DownloadQuestionIntroContent(videoTag, categoryData.Id, () => { OnSuccess?.Invoke(); }, onError);
            }
        }
        /// <summary>
        /// Stores the completion, subscribes both video events and only then starts the load. Each
        /// handler removes both subscriptions, so only the first answer is handled.
        /// </summary>
        private void DownloadQuestionIntroContent(string videoTag, int categoryId, Action OnSuccess, Action<string> onError)
        {
            this.OnSuccess = OnSuccess;
            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadIntroVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError += OnLoadIntroVideoError;
            VideoController.LoadCategoryIntroVideo(videoTag, categoryId);
        }
        private void OnLoadIntroVideoSuccessfull(Texture rawData, string videoTag)
        {
            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadIntroVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError -= OnLoadIntroVideoError;
            OnSuccess?.Invoke();
        }
        private void OnLoadIntroVideoError(string videoTag)
        {
            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadIntroVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError -= OnLoadIntroVideoError;
            OnSuccess?.Invoke();
        }

        /// <summary>
        /// Target of the delayed Invoke calls in the golden paths; the method is looked up by its
        /// name. It rereads everything from the room with the default flag.
        /// </summary>
        private void WaitAndReconnectGame()
        {
            ReconnectGame();
        }

        private void MoveToQuestion(GameData gameData, Action OnSuccess, Action<string> onError)
        {
            // Logs the bonus, host role, selected answer and turn timer of the question being
            // restored before its media is loaded.
            Debug.Log(string.Format("PreQuestionBonus {0}, IsHost={1}, SelectedAnswer={2}, TurnTimer={3}", 
                gameData.PreQuestionBonus, 
                PhotonModel.IsHost, 
                gameData.CurrentQuestion?.SelectedAnswer, 
                gameData.TurnTimer));
            DownloadQuestionContent(gameData.CurrentQuestion, OnSuccess, onError);
        }

        /// <summary>
        /// Video questions wait for the video model events, and their error callback is kept in a
        /// field. Sound questions wait for the audio and then fetch an image. Other questions fetch
        /// the image directly, except during the final round, where success is immediate.
        /// </summary>
        private void DownloadQuestionContent(QuestionData currentQuestion, Action OnSuccess, Action<string> onError)
        {
            if (currentQuestion.IsVideoType())
            {
                this.OnSuccess = OnSuccess;
                VideoController.LoadQuestionVideo(currentQuestion);
                VideoModel.OnLoadQuestionVideoSuccessfull += OnLoadQuestionVideoSuccessfull;
                VideoModel.OnErrorLoadingQuestionVideo += OnErrorLoadingQuestionVideo;
                downloadQuestionContentOnErrorCallback = onError;
            }
            else if (currentQuestion.IsSoundType())
            {
                this.OnSuccess = OnSuccess;
                AudioController.LoadAudioFromURL(currentQuestion);
                AudioModel.OnQuestionAudioLoaded += OnLoadQuestionAudioSuccessfull;
            }
            else
            {
                if (!GameModel.GameData.IsFinalRound)
                {
                    GameModel.GetQuestionImage((imageTexture2D) =>
                    {
                        GameModel.GameData.CurrentQuestion.Image = imageTexture2D;
                        OnSuccess?.Invoke();
                    });
                }
                else
                    OnSuccess?.Invoke();
            }
        }

        /// <summary>
        /// Shared by the regular and golden video loaders; it holds the onError of the most recent
        /// video load.
        /// </summary>
        private System.Action<string> downloadQuestionContentOnErrorCallback;

        /// <summary>
        /// Relays the failing path to whichever error callback the latest video load stored.
        /// </summary>
        private void OnErrorLoadingQuestionVideo(string path)
        {
            Debug.LogError("OnErrorLoadingQuestionVideo while reconnecting");
            downloadQuestionContentOnErrorCallback?.Invoke(path);
        }
        private void OnLoadQuestionVideoSuccessfull(Texture rawData)
        {
            // Removes both subscriptions before continuing, so a later question video load does
            // not reach this reconnect callback.
            VideoModel.OnLoadQuestionVideoSuccessfull -= OnLoadQuestionVideoSuccessfull;
            VideoModel.OnErrorLoadingQuestionVideo -= OnErrorLoadingQuestionVideo;
            OnSuccess?.Invoke();
        }
        private void OnLoadQuestionAudioSuccessfull()
        {
            AudioModel.OnQuestionAudioLoaded -= OnLoadQuestionAudioSuccessfull;
            // The image is stored only when one is returned; success is reported either way.
            GameModel.GetQuestionImage((imageTexture2D) =>
            {
                if (imageTexture2D != null)
                {
                    GameModel.GameData.CurrentQuestion.Image = imageTexture2D;
                }
                OnSuccess?.Invoke();
            });
        }
        /// <summary>
        /// Succeeds only with stored final round data. A timer stored under finalRoundTimer in the
        /// room replaces the snapshot's TotalTime; the cast requires that the property holds an
        /// int.
        /// </summary>
        private void MoveToFinalRound(Action OnSuccess, Action OnFailed)
        {
            if (ReconnectData.SyncData.FinalRoundData != null)
            {
                if (((Photon.Realtime.RoomInfo)PhotonNetwork.CurrentRoom).CustomProperties.ContainsKey(PhotonData.finalRoundTimer))
                {
                    ReconnectData.SyncData.FinalRoundData.TotalTime = (int)GetPhotonRoomCustomProperties(PhotonData.finalRoundTimer);
                }
                FinalRoundController.SetFinalRoundData(ReconnectData.SyncData.FinalRoundData);
                OnSuccess?.Invoke();
            }
            else
            {
                OnFailed?.Invoke();
            }
        }
        /// <summary>
        /// RingsController receives the sync data, the current state and onSuccess, and calls it
        /// when the ring view is ready; missing data for the state reports OnFailed instead.
        /// </summary>
        private void MoveToRingQuestion(GameData gameData, Action onSuccess, Action OnFailed)
        {
            if (ReconnectData.SyncData != null)
            {
                if (HasRingDataForState(ReconnectData.SyncData, ReconnectData.State))
                {
                    RingsController.SetRingData(ReconnectData.SyncData, ReconnectData.State, onSuccess);
                }
                else
                {
                    OnFailed?.Invoke();
                }
            }
            else
            {
                OnFailed?.Invoke();
            }
        }
        /// <summary>
        /// Maps each ring view name to its payload slot. For example, "RingSliderRangeView" is true
        /// only when RingSliderRangeData is set; any other name returns false.
        /// </summary>
        private bool HasRingDataForState(SyncData syncData, string hostState)
        {
            switch (hostState)
            {
                case "RingMultipleChoiceTextView": return syncData.RingMultipleChoiceTextData != null;
                case "RingSingleChoiceTextView": return syncData.RingSingleChoiceTextData != null;
                case "RingMultipleChoiceImagesView": return syncData.RingMultipleChoiceImagesData != null;
                case "RingSliderRangeView": return syncData.RingSliderRangeData != null;
                case "RingDragAndOrderView": return syncData.RingDragAndOrderData != null;
                case "RingDragAndMatchView": return syncData.RingDragAndMatchData != null;
                default: return false;
            }
        }
        /// <summary>
        /// Rebuilds the ring view that preceded the explanation, not the explanation state itself.
        /// Without a saved ring state, or without its payload, onFailed runs.
        /// </summary>
        private void MoveToExplanationState(GameData gameData, Action onSuccess, Action onFailed)
        {
            if (ReconnectData.SyncData != null)
            {
                var ringState = ReconnectData.SyncData.RingStateBeforeExplanation;
                
                
                if (!string.IsNullOrEmpty(ringState) && HasRingDataForState(ReconnectData.SyncData, ringState))
                {
                    RingsController.SetRingData(ReconnectData.SyncData, ringState, onSuccess);
                }
                else
                {
                    onFailed?.Invoke();
                }
            }
            else
            {
                onFailed?.Invoke();
            }
        }
        /// <summary>
        /// The golden question is set up with an empty completion, and success is reported
        /// immediately without waiting for it.
        /// </summary>
        private void MoveToWinningView(string goldenQuestionConfig, Action OnSuccess, Action OnFailed)
        {
            if (ReconnectData.SyncData != null)
            {
                GoldenQuestionController.SetGoldenQuestion(ReconnectData.SyncData.GoldenQuestion, goldenQuestionConfig, PhotonModel.IsHost, ReconnectData.SyncData.IsPlayedGoldenQuestion, () => { });
                OnSuccess?.Invoke();
            }
            else
            {
                OnFailed?.Invoke();
            }
        }
        /// <summary>
        /// The intro video load starts only after GoldenQuestionController finishes setting up the
        /// question. onError, with an empty tag, runs only when there is no sync data.
        /// </summary>
        private void MoveToGoldenQuestionIntro(string goldenQuestionConfig, Action OnSuccess, Action<string> onError)
        {
            if (ReconnectData.SyncData != null)
            {
                GoldenQuestionController.SetGoldenQuestion(ReconnectData.SyncData.GoldenQuestion, goldenQuestionConfig, PhotonModel.IsHost, ReconnectData.SyncData.IsPlayedGoldenQuestion, () =>
                {
                    DownloadGoldenQuestionIntroContent(OnSuccess, onError);
                });
            }
            else
            {
                onError?.Invoke("");
            }
        }
        /// <summary>
        /// Only the success event is subscribed. The video name and URL come from the global golden
        /// question config.
        /// </summary>
        private void DownloadGoldenQuestionIntroContent(Action OnSuccess, Action<string> onError)
        {
            this.OnSuccess = OnSuccess;
            VideoModel.OnLoadGoldenQuestionIntroVideoSuccessfull += OnLoadGoldenQuestionIntroVideoSuccessfull;
            VideoController.LoadGoldenQuestionIntroVideo("goldenQuestionIntro.video", GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.IntroVideo);
        }
        private void OnLoadGoldenQuestionIntroVideoSuccessfull(Texture rawData)
        {
            VideoModel.OnLoadGoldenQuestionIntroVideoSuccessfull -= OnLoadGoldenQuestionIntroVideoSuccessfull;
            OnSuccess?.Invoke();
        }
        /// <summary>
        /// A host always rebuilds the spin view. A non-host whose spin has started while the host
        /// is active either waits or rebuilds, depending on the result. A true result, or a false
        /// result not yet revealed, turns on PhotonModel.MessagePassing and installs a hook that
        /// retries ReconnectGame one second after a suitable state update arrives.
        /// </summary>
        private void MoveToGoldenQuestionSpin(string goldenQuestionConfig, Action OnSuccess, Action onError)
        {
            if (ReconnectData.SyncData != null)
            {
                if (PhotonModel.IsHost)
                {
                    SetGoldenQuestionSpinData(goldenQuestionConfig, OnSuccess, onError);
                }
                else
                {
                    var goldenSpinData = ReconnectData.SyncData.GoldenSpinGameData;
                    if (goldenSpinData.SpinStarted && PhotonModel.IsHostActive)
                    {
                        var goldenQuestion = ReconnectData.SyncData.GoldenQuestion;
                        Debug.Log($"Golden Question Spin {goldenQuestion.Result.ToString()}");
                        if (goldenQuestion.Result)
                        {
                            PhotonModel.MessagePassing(true);
                            // Stays installed while updates still report GoldenSpinView and fires
                            // only once the host has moved on.
                            waitForStateTransition = (string stateName) =>
                            {
                                if("GoldenSpinView" != stateName)
                                {
                                    Invoke(nameof(WaitAndReconnectGame), 1f);
                                    waitForStateTransition = null;
                                }
                            };
                        }
                        else
                        {
                            if (goldenSpinData.IsResultRevealed)
                            {
                                SetGoldenQuestionSpinData(goldenQuestionConfig, OnSuccess, onError);
                            }
                            else
                            {
                                PhotonModel.MessagePassing(true);
                                // Fires on the very next update whatever its state, because the
                                // unrevealed result may arrive without a state change.
                                waitForStateTransition = (string stateName) =>
                                {
                                    Invoke(nameof(WaitAndReconnectGame), 1f);
                                    waitForStateTransition = null;
                                };
                            }
                        }
                    }
                    else
                    {
                        SetGoldenQuestionSpinData(goldenQuestionConfig, OnSuccess, onError);
                    }
                }



            }
            else
            {
                onError?.Invoke();
            }
        }
        /// <summary>
        /// Sets up the golden question, then on completion applies the spin data and loads the
        /// golden intro video. Any string error is adapted to the parameterless OnError.
        /// </summary>
        private void SetGoldenQuestionSpinData(string goldenQuestionConfig, Action OnSuccess, Action OnError)
        {
            if (ReconnectData.SyncData != null)
            {
                GoldenQuestionController.SetGoldenQuestion(ReconnectData.SyncData.GoldenQuestion, goldenQuestionConfig, PhotonModel.IsHost, ReconnectData.SyncData.IsPlayedGoldenQuestion, () =>
                {
                    GoldenQuestionController.SetGoldenSpinData(ReconnectData.SyncData.GoldenSpinGameData);
                    DownloadGoldenQuestionIntroContent(OnSuccess, (error) => { OnError?.Invoke(); });
                });
            }
            else
            {
                OnError?.Invoke();
            }
        }
        /// <summary>
        /// Same decision shape as the spin path, driven by the answer flags. A correct validated
        /// answer waits for the state to leave GoldenQuestionView. A wrong validated answer
        /// rebuilds. A selected but unvalidated answer waits for the next update. Everything else
        /// rebuilds.
        /// </summary>
        private void MoveToGoldenQuestionView(string goldenQuestionConfig, Action OnSuccess, Action onError)
        {
            if (ReconnectData.SyncData != null)
            {
                if (PhotonModel.IsHost)
                {
                    SetGoldenQuestionViewData(goldenQuestionConfig, OnSuccess, onError);
                }
                else
                {
                    var goldenQuestionData = ReconnectData.SyncData.GoldenQuestionData;
                    if (goldenQuestionData.IsAnswerSelected && PhotonModel.IsHostActive)
                    {
                        if (goldenQuestionData.IsAnswerValidated)
                        {
                            if (goldenQuestionData.IsAnswerCorrect)
                            {
                                PhotonModel.MessagePassing(true);
                                waitForStateTransition = (string stateName) =>
                                {
                                    if("GoldenQuestionView" != stateName)
                                    {
                                        Invoke(nameof(WaitAndReconnectGame), 1f);
                                        waitForStateTransition = null;
                                    }
                                };
                            }
                            else
                            {
                                SetGoldenQuestionViewData(goldenQuestionConfig, OnSuccess, onError);
                            }
                        }
                        else
                        {
                            PhotonModel.MessagePassing(true);
                            waitForStateTransition = (string stateName) =>
                            {
                                Invoke(nameof(WaitAndReconnectGame), 1f);
                                waitForStateTransition = null;
                            };
                        }
                    }
                    else
                    {
                        SetGoldenQuestionViewData(goldenQuestionConfig, OnSuccess, onError);
                    }
                }
            }
            else
            {
                onError?.Invoke();
            }
        }
        /// <summary>
        /// Callers have already checked SyncData for null. The locally kept GoldenQuestionTime is
        /// copied into the question data's timer before it is handed to the controller, and then
        /// the question media is loaded.
        /// </summary>
        private void SetGoldenQuestionViewData(string goldenQuestionConfig, Action OnSuccess, Action OnError)
        {
            GoldenQuestionController.SetGoldenQuestion(ReconnectData.SyncData.GoldenQuestion, goldenQuestionConfig, PhotonModel.IsHost, ReconnectData.SyncData.IsPlayedGoldenQuestion, () =>
            {
                ReconnectData.SyncData.GoldenQuestionData.Timer = ReconnectData.SyncData.GoldenQuestionTime;
                GoldenQuestionController.SetGoldenQuestionData(ReconnectData.SyncData.GoldenQuestionData);
                DownloadGoldenQuestionContent(ReconnectData.SyncData.GoldenQuestionData.Question, () => OnSuccess?.Invoke(), (error) => OnError?.Invoke());
            });
        }
        /// <summary>
        /// Like DownloadQuestionContent, but with golden handlers and GoldenQuestionController's
        /// image lookup. Every non-video question, including sound ones, gets an image request, and
        /// a returned image is written onto the passed question.
        /// </summary>
        private void DownloadGoldenQuestionContent(QuestionData currentQuestion, Action OnSuccess, Action<string> onError)
        {
            if (currentQuestion.IsVideoType())
            {
                this.OnSuccess = OnSuccess;
                VideoController.LoadQuestionVideo(currentQuestion);
                VideoModel.OnLoadQuestionVideoSuccessfull += OnLoadGoldenQuestionVideoSuccessfull;
                VideoModel.OnErrorLoadingQuestionVideo += OnErrorLoadingGoldenQuestionVideo;
                downloadQuestionContentOnErrorCallback = onError;
            }
            else if (currentQuestion.IsSoundType())
            {
                this.OnSuccess = OnSuccess;
                AudioController.LoadAudioFromURL(currentQuestion);
                // Assignment with = replaces every existing handler on this delegate. The lambda
                // then sets it to null, so it runs at most once.
                AudioModel.OnQuestionAudioLoaded = () =>
                {
                    GoldenQuestionController.GetQuestionImage(imageTexture2D =>
                    {
                        if (imageTexture2D != null)
                        {
                            currentQuestion.Image = imageTexture2D;
                        }
                        OnSuccess?.Invoke();
                    });
                    AudioModel.OnQuestionAudioLoaded = null;
                };
            }
            else
            {
                GoldenQuestionController.GetQuestionImage(imageTexture2D =>
                {
                    if (imageTexture2D != null)
                    {
                        currentQuestion.Image = imageTexture2D;
                    }
                    OnSuccess?.Invoke();
                });
            }
        }
        /// <summary>
        /// Uses the same stored error callback as the regular loader, so the most recent video
        /// load's onError receives the path.
        /// </summary>
        private void OnErrorLoadingGoldenQuestionVideo(string path)
        {
            Debug.LogError("OnErrorLoadingQuestionVideo while reconnecting");
            downloadQuestionContentOnErrorCallback?.Invoke(path);
        }
        private void OnLoadGoldenQuestionVideoSuccessfull(Texture rawData)
        {
            // Removes both golden subscriptions before continuing, so later question video loads
            // do not reach this callback.
            VideoModel.OnLoadQuestionVideoSuccessfull -= OnLoadGoldenQuestionVideoSuccessfull;
            VideoModel.OnErrorLoadingQuestionVideo -= OnErrorLoadingGoldenQuestionVideo;
            OnSuccess?.Invoke();
        }
        /// <summary>
        /// Restores the golden question and its data, then loads the win video; the error callback
        /// passed to the download ignores failures.
        /// </summary>
        private void MoveToGoldenQuestionWinView(string goldenQuestionConfig, Action OnSuccess, Action onError)
        {
            if (ReconnectData.SyncData != null)
            {
                GoldenQuestionController.SetGoldenQuestion(ReconnectData.SyncData.GoldenQuestion, goldenQuestionConfig, PhotonModel.IsHost, ReconnectData.SyncData.IsPlayedGoldenQuestion, () =>
                {
                    GoldenQuestionController.SetGoldenQuestionData(ReconnectData.SyncData.GoldenQuestionData);
                    DownloadGoldenQuestionWinContent(OnSuccess, (error) => { });
                });
            }
            else
            {
                onError?.Invoke();
            }
        }
        /// <summary>
        /// Subscribes both win video events before starting the load. Each handler removes both
        /// subscriptions and then invokes the stored completion.
        /// </summary>
        private void DownloadGoldenQuestionWinContent(Action OnSuccess, Action<string> onError)
        {
            this.OnSuccess = OnSuccess;
            VideoModel.OnLoadGoldenQuestionWinVideoSuccessfull += OnLoadGoldenQuestionWinVideoSuccessfull;
            VideoModel.OnLoadGoldenQuestionWinVideoError += OnLoadGoldenQuestionWinVideoError;
            VideoController.LoadGoldenQuestionWinVideo("goldenQuestionWin.video", GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.WinVideo);
        }
        private void OnLoadGoldenQuestionWinVideoSuccessfull(Texture rawData)
        {
            VideoModel.OnLoadGoldenQuestionWinVideoSuccessfull -= OnLoadGoldenQuestionWinVideoSuccessfull;
            VideoModel.OnLoadGoldenQuestionWinVideoError -= OnLoadGoldenQuestionWinVideoError;
            OnSuccess?.Invoke();
        }
        private void OnLoadGoldenQuestionWinVideoError()
        {
            VideoModel.OnLoadGoldenQuestionWinVideoSuccessfull -= OnLoadGoldenQuestionWinVideoSuccessfull;
            VideoModel.OnLoadGoldenQuestionWinVideoError -= OnLoadGoldenQuestionWinVideoError;
            OnSuccess?.Invoke();
        }
        public void SetGoldenQuestionTimer(int timer)
        {
            // Kept only locally until the next broadcast; SetGoldenQuestionViewData copies it into
            // the question timer on rejoin.
            if (PhotonModel.IsHost)
            {
                ReconnectData.SyncData.GoldenQuestionTime = timer;
            }
        }
        private void SetPhotonRoomCustomProperties(string key, object value)
        {
            // Does nothing outside a room. Only the given key is sent, and Photon's
            // SetCustomProperties leaves the other room properties in place.
            if (PhotonNetwork.InRoom)
            {
                ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable();
                roomProperties.Add(key, value);
                PhotonNetwork.CurrentRoom.SetCustomProperties(roomProperties);
            }
        }
        private object GetPhotonRoomCustomProperties(string key)
        {
            // Returns null when the key is absent, which lets callers test for a missing property.
            if (((Photon.Realtime.RoomInfo)PhotonNetwork.CurrentRoom).CustomProperties.ContainsKey(key))
                return ((Photon.Realtime.RoomInfo)PhotonNetwork.CurrentRoom).CustomProperties[key];
            return null;
        }

        public void ResetGameData()
        {
            // Clears the per-round payloads and broadcasts. Golden question, ranking, turn,
            // explanation and correctness fields are kept.
            if (PhotonModel.IsHost && IsConnected)
            {
                ReconnectData.SyncData.FinalRoundData = null;
                ReconnectData.SyncData.BonusGameData = null;
                ReconnectData.SyncData.CurrentCategory = null;
                ReconnectData.SyncData.DiceData = null;
                ReconnectData.SyncData.RingMultipleChoiceTextData = null;
                ReconnectData.SyncData.RingSingleChoiceTextData = null;
                ReconnectData.SyncData.RingMultipleChoiceImagesData = null;
                ReconnectData.SyncData.RingSliderRangeData = null;
                ReconnectData.SyncData.RingDragAndOrderData = null;
                ReconnectData.SyncData.RingDragAndMatchData = null;
                SendReconnectDataUpdated();
            }
        }
        private void OnLeftRoomSuccessEvent()
        {
            Debug.Log("ReconnectModel -> OnLeftRoomSuccessEvent");
            // After this, HasReconnectData is false and the null-checking getters return their
            // empty values.
            ReconnectData = null;
        }
        private void OnPlayerGoesInBackground()
        {

            // Cancel any deferred save and write latest data to disk immediately; this is immediate because if they return out of the app before the 0.5sec delay time, the save will already happened and that will be the last state
            _deferredSaveTween?.Kill();
            _deferredSaveTween = null;
            _lastSaveTime = 0f; // Reset so SaveReconnectData won't re-trigger the deferred path
            // Because the reset timestamp is long past, this writes to disk immediately.
            SaveReconnectData(Serialization.SerializeReconnectData(ReconnectData));
            // Uses the host recorded in the snapshot; a host also rebroadcasts so the room
            // properties hold the latest state.
            if (IsHost && IsConnected)
            {
                SendReconnectDataUpdated();
            }
        }
        public void SetReconnectCategory(CategoryData category)
        {
            if (PhotonModel.IsHost && IsConnected)
            {
                // first save game so we won't lose data while waiting sync
                GameModel.SaveGame();
                // This category is what ReconnectGame restores into CurrentCategory, and what
                // MoveToQuestionIntro builds its video tag from.
                ReconnectData.SyncData.CurrentCategory = category;
                SendReconnectDataUpdated();
            }
        }
        public void SetTurnTimer(int timer)
        {
            if (PhotonModel.IsHost)
            {
                // Local only until the next broadcast; ReconnectGame copies it into
                // GameData.TurnTimer.
                ReconnectData.SyncData.TurnTime = timer;
            }
        }

        public void SetRankedPlayers(List<int> rankedPlayers)
        {
            if(PhotonModel.IsHost && IsConnected)
            {
                // Host-only and broadcast right away; GetRankedPlayers below reads this list back.
                ReconnectData.SyncData.RankedPlayers = rankedPlayers;
                SendReconnectDataUpdated();
            }
        }

        public List<int> GetRankedPlayers()
        {
            // Returns the list from the current snapshot.
            return ReconnectData.SyncData.RankedPlayers;
        }

        /// <summary>
        /// Sets the flag locally. Only a true value triggers SetBonusData(null), which broadcasts
        /// for a connected host; a false value is sent with the next broadcast.
        /// </summary>
        public void SetQuestionActive(bool isActive)
        {
            ReconnectData.SyncData.IsQuestionActive = isActive;
            if (isActive)
            {
                SetBonusData(null);
            }
        }

        /// <summary>
        /// Replaces the snapshot with a deserialization of its own JSON using TypeNameHandling.All,
        /// then writes the room properties and the local file without an RPC. OnSuccess runs
        /// through SaveReconnectData even when the write is deferred, and nothing runs when there
        /// is no snapshot.
        /// </summary>
        public void SyncReconnectData(Action OnSuccess)
        {
            if (ReconnectData != null)
            {
                var reconnectData = Serialization.SerializeReconnectData(ReconnectData);
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All
                };
                ReconnectData = JsonConvert.DeserializeObject<ReconnectData>(reconnectData, settings);
                SetPhotonRoomCustomProperties(PhotonData.hostStateKey, ReconnectData.State);
                SetPhotonRoomCustomProperties(PhotonData.reconnectGameData, reconnectData);
                SaveReconnectData(reconnectData, () => OnSuccess?.Invoke());
            }
        }

        public void SetBonusSelectorData(BonusSelectorReconnectData selectorData)
        {
            // Stored without a host check or a broadcast, so it travels with the next broadcast.
            ReconnectData.SyncData.BonusSelectorData = selectorData;
        }

        /// <summary>
        /// Deletes both saved files, logging failures, and clears the same PlayerPrefs keys as
        /// DestroyInvalidReconnectionData, but stays in the room and leaves the in-memory snapshot
        /// as it is.
        /// </summary>
        public void ClearReconnectData()
        {
            try
            {
                var f = SavedReconnectDataFilename;
                persistenceForRecovery.Delete(f);
                f = "SavedGameData.json";
                persistenceForRecovery.Delete(f);
            }
            catch (Exception exception)
            {
                Debug.LogError($"Failed to delete invalid reconnect data file. Error: {exception.Message}");
            }
            PlayerPrefs.DeleteKey("SavedGame");
            PlayerPrefs.DeleteKey("PlayedRoomId");
            PlayerPrefs.DeleteKey(PhotonModel.RoomName);
            PlayerPrefs.Save();
        }

        private void OnDestroy()
        {
            // Kills a pending deferred save so FlushPendingSave does not run on a destroyed
            // component; a killed tween's callback does not fire, so that pending JSON is not
            // written.
            _deferredSaveTween?.Kill();
        }
    }
}
