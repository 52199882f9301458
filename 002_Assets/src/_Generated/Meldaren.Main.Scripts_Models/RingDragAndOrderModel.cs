/*
 * Runs one networked drag-and-order ring question over Photon: players drop shuffled options into
 * numbered slots and win only if the slots read in the question's original option order. The host
 * holds the authoritative RingDragAndOrderData. Other players send slot updates, assists, submits
 * and completion requests to HostPlayer, and the host rebroadcasts the whole state as JSON. Each
 * player adopts that state and stores it in ReconnectModel. The calls run in this order:
 * InitBonus, RingInitComplete, StartRingQuestion through PopulatedQuestion, slot updates,
 * SubmitAnswer, OnRingDataUpdated, EndRingQuestion, then CompleteRingQuestion, whose handler
 * clears the reconnection data.
 */
using System.Collections.Generic;
using System.Linq;
using BonusSelectorAssembly;
using Meldaren.GameModelOperations;
using Meldaren.Interfaces;
using Meldaren.QuestionSelector;
using Photon.Pun;

namespace Meldaren.Models {
    public class RingDragAndOrderModel : MonoBehaviourPun, IRingQuestionModel, IModel {
        public System.Action OnInitialized { get; set; }
        public System.Action OnRingQuestionStarted { get; set; }
        public System.Action OnRingQuestionUpdated { get; set; }
        /// <summary>
        /// Raised after the host scores, and also by RingDataUpdate; OnRingDataUpdated then takes
        /// the points and ends the question.
        /// </summary>
        public System.Action OnRingDataUpdate;
        public System.Action OnSelectedExtraTimeAssist;
        public System.Action OnUpdateExtraTimeAssistAmount;
        public System.Action OnUpdateSkipAssistAmount;
        public System.Action OnSkipQuestionAssist;
        public System.Action OnRingQuestionEnded { get; set; }

        public System.Action OnCompleted { get; set; }

        public Meldaren.Data.RingDragAndOrderConfig Config;
        public Meldaren.Data.RingDragAndOrderData RingData;
        public Meldaren.Models.GameModel GameModel;
        public Meldaren.Models.ReconnectModel ReconnectModel;
        /// <summary>
        /// Makes RingQuestionCompleted handle completion once per question; only RingInitComplete
        /// clears it.
        /// </summary>
        private bool ringQuestionCompletionHandled;

        public UnityEngine.Color LogColor => new UnityEngine.Color(0.60784316f, 1f, 0.09803922f);

        public bool IsHost { get; set; }

        /// <summary>
        /// Returns the room player whose UserId matches RingData.HostPlayerId, or the master client
        /// when RingData is null or no player matches.
        /// </summary>
        private Photon.Realtime.Player HostPlayer {
            get {
                if (RingData == null) {
                    return Photon.Pun.PhotonNetwork.MasterClient;
                }

                var player = Photon.Pun.PhotonNetwork
                    .PlayerList
                    .ToList()
                    .Find(x => x.UserId == RingData.HostPlayerId);

                return player ?? Photon.Pun.PhotonNetwork.MasterClient;
            }
        }

        /// <summary>
        /// Reports success immediately and never calls OnInitFailed; the real setup is done in
        /// InitBonus.
        /// </summary>
        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed) {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Builds the state on every caller, but only the host's copy is broadcast and adopted.
        /// Config must be a RingDragAndOrderConfig, and GameModel must be set for the GameData
        /// read.
        /// </summary>
        public void InitBonus(RingConfigBase ringConfig, bool isHost, int playerId) {
            Config = (Meldaren.Data.RingDragAndOrderConfig)ringConfig;
            IsHost = isHost;

            string hostPlayerId = string.Empty;
            if (Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(Meldaren.Data.PhotonData.hostKey)) {
                hostPlayerId = (string)Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties[Meldaren.Data.PhotonData.hostKey];
            }

            this.RingData = new Meldaren.Data.RingDragAndOrderData {
                PlayerId = playerId,
                HostPlayerId = hostPlayerId,
                IsPreQuestionBonus = GameModel.GameData.PreQuestionBonus,
                RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.QuestionData.RingQuestionData>(this.Config.Question)
            };

            // Shuffle options for initial random positions
            var random = new System.Random();
            // All options become drag items, reordered by a random key in 0..Count-1; equal keys
            // keep their relative order because OrderBy is stable.
            RingData.ShuffleDragOptions = RingData.RingData.Options
                .OrderBy(x => random.Next(0, RingData.RingData.Options.Count))
                .ToList();

            // DropOptions starts empty (all drop slots are empty)
            RingData.DropOptions = new string[RingData.ShuffleDragOptions.Count];

            // RpcTarget.All also runs RingInitComplete on the host, so the host adopts its own
            // serialized state too.
            if (IsHost) {
                photonView.RPC(nameof(RingInitComplete), Photon.Pun.RpcTarget.All,
                    Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
            }
        }

        [Photon.Pun.PunRPC]
        public void RingInitComplete(string data) {
            Log("RingInitComplete: DragAndOrder " + data);
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndOrderData>(data);
            ringQuestionCompletionHandled = false;
            ReconnectModel?.SetRingQuestionData(RingData);
            OnInitialized?.Invoke();
        }

        [Photon.Pun.PunRPC]
        public void RingInitFailed(string error) {
            Log("RingInitFailed: DragAndOrder");
        }

        /// <summary>
        /// Only the host starts the question, so the timer and the start broadcast happen once.
        /// </summary>
        public void PopulatedQuestion() {
            if (IsHost) {
                StartRingQuestion();
            }
        }

        /// <summary>
        /// Sets the state and role with no broadcast and no ReconnectModel update.
        /// </summary>
        public void SetRingData(Meldaren.Data.RingDragAndOrderData ringData, bool isHost) {
            Log("SetRingData");
            IsHost = isHost;
            this.RingData = ringData;
        }

        /// <summary>
        /// Starts the turn timer on the caller only, then broadcasts the state so every player
        /// raises OnRingQuestionStarted.
        /// </summary>
        public void StartRingQuestion() {
            Log("StartRingQuestion: DragAndOrder");
            GameModel?.StartTurnTimer();
            photonView.RPC(nameof(RingQuestionStarted), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void RingQuestionStarted(string jsonData) {
            Log("RingQuestionStarted: DragAndOrder");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndOrderData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionStarted?.Invoke();
        }

        /// <summary>
        /// The map is keyed by option text, with the slot index as its value or -1 when the option
        /// is not placed. The host applies it directly and other players forward it to HostPlayer.
        /// </summary>
        public void UpdateDropOption(int playerId, Dictionary<string, int> dropOptions) {
            if (IsHost) {
                UpdatedDropOption(Newtonsoft.Json.JsonConvert.SerializeObject(dropOptions));
            }
            else {
                photonView.RPC(nameof(UpdatedDropOption), HostPlayer, Newtonsoft.Json.JsonConvert.SerializeObject(dropOptions));
            }
        }

        [Photon.Pun.PunRPC]
        public void UpdatedDropOption(string jsonData) {
            Log("SelectedAnswer: DragAndOrder");
            Dictionary<string, int> dropOptions = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(jsonData);
            string[] updatedDropOptions = new string[RingData.ShuffleDragOptions.Count];
            foreach (var kvp in dropOptions) {
                if (kvp.Value != -1 && kvp.Value < dropOptions.Count) {
                    updatedDropOptions[kvp.Value] = kvp.Key;
                }
            }
            RingData.DropOptions = updatedDropOptions;
            UpdateRingQuestion();
        }

        /// <summary>
        /// Broadcasts the whole current state so that receivers overwrite their copy.
        /// </summary>
        public void UpdateRingQuestion() {
            Log("UpdateRingQuestion: DragAndOrder");
            photonView.RPC(nameof(RingQuestionUpdated), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void RingQuestionUpdated(string jsonData) {
            Log("RingQuestionUpdated: DragAndOrder");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndOrderData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionUpdated?.Invoke();
        }

        /// <summary>
        /// The host applies the assist itself and other players ask the host; the calling player
        /// logs analytics either way.
        /// </summary>
        public void SelectExtraTimeAssist(int playerId) {
            if (IsHost) {
                SelectedExtraTimeAssist();
            }
            else {
                photonView.RPC(nameof(SelectedExtraTimeAssist), HostPlayer);
            }

            LogAssistAnalytics(global::Constants.ASSIST_EXTRA_TIME);
        }

        [Photon.Pun.PunRPC]
        public void SelectedExtraTimeAssist() {
            Log("SelectedExtraTimeAssist: DragAndOrder");
            GameModel?.AssistExtraTime();
            OnUpdateExtraTimeAssistAmount?.Invoke();
            photonView.RPC(nameof(AddExtraTimeAssist), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void AddExtraTimeAssist(string jsonData) {
            Log("AddExtraTimeAssist: DragAndOrder");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndOrderData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnSelectedExtraTimeAssist?.Invoke();
        }

        /// <summary>
        /// The host applies the skip directly, other players send it to HostPlayer, and the caller
        /// logs analytics.
        /// </summary>
        public void SelectSkipAssist(int playerId) {
            if (IsHost) {
                SelectedSkipAssist();
            }
            else {
                photonView.RPC(nameof(SelectedSkipAssist), HostPlayer);
            }

            LogAssistAnalytics(global::Constants.ASSIST_SKIP);
        }

        [Photon.Pun.PunRPC]
        public void SelectedSkipAssist() {
            Log("SelectedExtraTimeAssist: DragAndOrder");
            GameModel?.StopTurnTimer();
            OnUpdateSkipAssistAmount?.Invoke();
            photonView.RPC(nameof(SkipQuestionAssist), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        /// <summary>
        /// Broadcasts the skip without stopping the timer or raising OnUpdateSkipAssistAmount.
        /// </summary>
        public void SkipQuestionAssist() {
            photonView.RPC(nameof(SkipQuestionAssist), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void SkipQuestionAssist(string jsonData) {
            Log("SelectedExtraTimeAssist: DragAndOrder");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndOrderData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnSkipQuestionAssist?.Invoke();
        }

        /// <summary>
        /// Returns early once the local copy shows an answer was submitted; a non-host copy learns
        /// that only from a later broadcast.
        /// </summary>
        public void SubmitAnswer(int playerId) {
            if (RingData.IsAnswersSelected) {
                return;
            }

            Log("SubmitAnswer: DragAndOrder");
            if (IsHost) {
                SubmitedAnswer();
                return;
            }

            photonView.RPC(nameof(SubmitedAnswer), HostPlayer);
        }

        [Photon.Pun.PunRPC]
        public void SubmitedAnswer() {
            Log("SubmitedAnswer: DragAndOrder");
            ((RingGameDataBase)RingData).IsTurnTimerRunning = GameModel?.IsTurnTimeRunning ?? false;
            GameModel?.StopTurnTimer();

            RingData.IsWinner = CheckResult();
            Log("SubmitedAnswer: Winner " + RingData.IsWinner);
            RingData.IsAnswersSelected = true;
            OnRingDataUpdate?.Invoke();
        }

        /// <summary>
        /// Raises the data-update event without scoring or changing any state.
        /// </summary>
        public void RingDataUpdate() {
            OnRingDataUpdate?.Invoke();
        }

        /// <summary>
        /// Stores the points and ends the question; only the host's call broadcasts them.
        /// </summary>
        public void OnRingDataUpdated(int pointsToEarn) {
            RingData.PointsToEarn = pointsToEarn;
            EndRingQuestion();
        }

        /// <summary>
        /// SequenceEqual compares slot by slot against the unshuffled options. A win therefore
        /// needs option i in slot i for every slot, and any empty slot or length difference loses.
        /// Example: with Options [A,B,C], DropOptions [A,B,C] wins, while [A,C,B] or [A,B,null]
        /// loses.
        /// </summary>
        private bool CheckResult() {
            return RingData.RingData.Options.SequenceEqual(RingData.DropOptions);
        }

        /// <summary>
        /// Host only; the broadcast carries PointsToEarn set by OnRingDataUpdated.
        /// </summary>
        public void EndRingQuestion() {
            if (IsHost) {
                Log("EndRingQuestion: DragAndOrder");
                photonView.RPC(nameof(RingQuestionEnded), Photon.Pun.RpcTarget.All,
                    Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
            }
        }

        [Photon.Pun.PunRPC]
        public void RingQuestionEnded(string jsonData) {
            Log("RingQuestionEnded: DragAndOrder");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndOrderData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionEnded?.Invoke();
        }

        /// <summary>
        /// The host broadcasts its own data. A non-host sends its own copy to the host, which
        /// relays that JSON unchanged to all players.
        /// </summary>
        public void CompleteRingQuestion() {
            if (IsHost) {
                Log("CompleteRingQuestion: DragAndOrder (Host)");
                photonView.RPC(nameof(RingQuestionCompleted), Photon.Pun.RpcTarget.All,
                    Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
            }
            else {
                Log("CompleteRingQuestion: DragAndOrder (Remote)");
                photonView.RPC(nameof(RequestRingQuestionCompleted), HostPlayer,
                    Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
            }
        }

        [Photon.Pun.PunRPC]
        public void RequestRingQuestionCompleted(string jsonData) {
            if (IsHost) {
                photonView.RPC(nameof(RingQuestionCompleted), Photon.Pun.RpcTarget.All, jsonData);
            }
        }

        [Photon.Pun.PunRPC]
        public void RingQuestionCompleted(string jsonData) {
            if (ringQuestionCompletionHandled) {
                Log("RingQuestionCompleted: DragAndOrder — already handled, ignoring duplicate");
                return;
            }
            ringQuestionCompletionHandled = true;
            Log("RingQuestionCompleted: DragAndOrder");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndOrderData>(jsonData);
            ReconnectModel?.SetRingQuestionData(null);
            OnCompleted?.Invoke();
        }

        /// <summary>
        /// Leaves ringQuestionCompletionHandled set until the next RingInitComplete.
        /// </summary>
        public void Reset() {
            RingData = null;
            Config = null;
            IsHost = false;
        }

        /// <summary>
        /// Tags the assist as DragAndOrder and reads GameModel.TurnTime without a null check, so
        /// GameModel must be set.
        /// </summary>
        private void LogAssistAnalytics(string assistName) {
            Meldaren.Controllers.AnalyticsController.Instance
                .AnalyticModel
                .GameSessionMetrics
                .LogAssistUsed(assistName, this.GameModel, "DragAndOrder", this.GameModel.TurnTime);
        }

        /// <summary>
        /// Every message goes to the Unity console in LogColor.
        /// </summary>
        private void Log(string message) {
            UnityEngine.Debug.Log(LogExtenssion.Colored(message, LogColor));
        }
    }
}
