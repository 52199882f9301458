/*
 * Runs one networked drag-and-match ring question over Photon. The host holds the authoritative
 * RingData, and every broadcast receiver replaces its own copy with the JSON it gets. A non-host
 * player sends match updates, assists, submits and completion requests to the player returned by
 * HostPlayer. The host applies each request and rebroadcasts the whole state to all players. The
 * calls run in this order: InitBonus, RingInitComplete, StartRingQuestion through
 * PopulatedQuestion, match updates, SubmitAnswer, OnRingDataUpdated with the points,
 * EndRingQuestion, then CompleteRingQuestion. Each receiver stores the data in ReconnectModel, and
 * the completion handler clears it.
 */
using System.Collections.Generic;
using System.Linq;
using BonusSelectorAssembly;
using Meldaren.GameModelOperations;
using Meldaren.Interfaces;
using Meldaren.QuestionSelector;
using Photon.Pun;

namespace Meldaren.Models {
    public class RingDragAndMatchModel : MonoBehaviourPun, IRingQuestionModel, IModel {
        public System.Action OnInitialized { get; set; }
        public System.Action OnRingQuestionStarted { get; set; }
        public System.Action OnRingQuestionUpdated { get; set; }
        /// <summary>
        /// Raised after the host scores an answer, and also by RingDataUpdate; OnRingDataUpdated is
        /// the method that takes the resulting points and ends the question.
        /// </summary>
        public System.Action OnRingDataUpdate;
        public System.Action OnSelectedExtraTimeAssist;
        public System.Action OnUpdateExtraTimeAssistAmount;
        public System.Action OnUpdateSkipAssistAmount;
        public System.Action OnSkipQuestionAssist;
        public System.Action OnRingQuestionEnded { get; set; }

        public System.Action OnCompleted { get; set; }

        public Meldaren.Data.RingDragAndMatchConfig Config;
        public Meldaren.Data.RingDragAndMatchData RingData;
        public Meldaren.Models.GameModel GameModel;
        public Meldaren.Models.ReconnectModel ReconnectModel;
        /// <summary>
        /// Makes RingQuestionCompleted raise OnCompleted once per question even if the completion
        /// RPC arrives twice; only RingInitComplete clears it.
        /// </summary>
        private bool ringQuestionCompletionHandled;

        public UnityEngine.Color LogColor => new UnityEngine.Color(0.60784316f, 1f, 0.09803922f);

        public bool IsHost { get; set; }

        /// <summary>
        /// Finds the target for host-only RPCs: the room player whose UserId equals
        /// RingData.HostPlayerId. It falls back to the master client when RingData is not set yet
        /// or no player matches, for example when HostPlayerId stayed empty because the room had no
        /// host property.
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
        /// Reports success at once and never calls OnInitFailed; the question state is built later
        /// in InitBonus.
        /// </summary>
        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed) {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Every caller builds the state locally, but only the host broadcasts it, so all players
        /// end up with the host's shuffle through RingInitComplete. Config must be a
        /// RingDragAndMatchConfig whose Question JSON holds at least eight options, and GameModel
        /// must be set; otherwise the cast, GetRange or the GameData read throws.
        /// </summary>
        public void InitBonus(RingConfigBase ringConfig, bool isHost, int playerId) {
            Config = (Meldaren.Data.RingDragAndMatchConfig)ringConfig;
            IsHost = isHost;

            string hostPlayerId = string.Empty;
            if (Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(Meldaren.Data.PhotonData.hostKey)) {
                hostPlayerId = (string)Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties[Meldaren.Data.PhotonData.hostKey];
            }

            this.RingData = new Meldaren.Data.RingDragAndMatchData {
                PlayerId = playerId,
                HostPlayerId = hostPlayerId,
                IsPreQuestionBonus = GameModel.GameData.PreQuestionBonus,
                RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.QuestionData.RingQuestionData>(this.Config.Question)
            };

            // Split 8 options into 4 drag items and 4 drop zones
            RingData.DragOptions = RingData.RingData.Options.GetRange(0, 4);
            // The pairing is positional: drag option i belongs with option i + 4, which is the
            // rule CheckResult scores against.
            RingData.DropOptions = RingData.RingData.Options.GetRange(4, 4);

            // Shuffle drop options for initial random positions
            var random = new System.Random();
            // Sorting by a random key in 0..Count-1 reorders the drop zones; equal keys keep their
            // relative order because OrderBy is stable.
            RingData.DropOptions = RingData.DropOptions
                .OrderBy(x => random.Next(0, RingData.DropOptions.Count))
                .ToList();

            // MatchOptions[i] holds the drag option placed on drop zone i; it starts as the drag
            // options in their original order.
            RingData.MatchOptions = RingData.DragOptions.ToArray();

            // RpcTarget.All also runs RingInitComplete on the host itself, so the host adopts the
            // same serialized state as everyone else.
            if (IsHost) {
                photonView.RPC(nameof(RingInitComplete), Photon.Pun.RpcTarget.All,
                    Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
            }
        }

        [Photon.Pun.PunRPC]
        public void RingInitComplete(string data) {
            Log("RingInitComplete: DragAndMatch " + data);
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndMatchData>(data);
            ringQuestionCompletionHandled = false;
            ReconnectModel?.SetRingQuestionData(RingData);
            OnInitialized?.Invoke();
        }

        [Photon.Pun.PunRPC]
        public void RingInitFailed(string error) {
            Log("RingInitFailed: DragAndMatch");
        }

        /// <summary>
        /// Sets the state and role directly, with no RPC and no ReconnectModel update; HostPlayer
        /// then uses the HostPlayerId carried in this data.
        /// </summary>
        public void SetRingData(Meldaren.Data.RingDragAndMatchData ringData, bool isHost) {
            Log("SetRingData");
            IsHost = isHost;
            this.RingData = ringData;
        }

        /// <summary>
        /// Only the host starts the question, so the turn timer and the start broadcast each happen
        /// once.
        /// </summary>
        public void PopulatedQuestion() {
            if (IsHost) {
                StartRingQuestion();
            }
        }

        /// <summary>
        /// Starts the turn timer on the calling player only, then broadcasts RingData so every
        /// player raises OnRingQuestionStarted.
        /// </summary>
        public void StartRingQuestion() {
            Log("StartRingQuestion: DragAndMatch");
            GameModel?.StartTurnTimer();
            photonView.RPC(nameof(RingQuestionStarted), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void RingQuestionStarted(string jsonData) {
            Log("RingQuestionStarted: DragAndMatch");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndMatchData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionStarted?.Invoke();
        }

        /// <summary>
        /// The map is keyed by drag option text, with the drop zone index as its value or -1 when
        /// the option is not placed. The host applies it directly and other players forward it, so
        /// only the host rewrites MatchOptions.
        /// </summary>
        public void UpdateMatchOption(int playerId, Dictionary<string, int> matchOptions) {
            if (IsHost) {
                UpdatedMatchOption(Newtonsoft.Json.JsonConvert.SerializeObject(matchOptions));
            }
            else {
                photonView.RPC(nameof(UpdatedMatchOption), HostPlayer, Newtonsoft.Json.JsonConvert.SerializeObject(matchOptions));
            }
        }

        [Photon.Pun.PunRPC]
        public void UpdatedMatchOption(string jsonData) {
            Log("SelectedAnswer: DragAndMatch");
            Dictionary<string, int> matchOptions = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(jsonData);
            string[] updatedMatchOptions = new string[RingData.DragOptions.Count];
            foreach (var kvp in matchOptions) {
                if (kvp.Value != -1) {
                    updatedMatchOptions[kvp.Value] = kvp.Key;
                }
            }
            RingData.MatchOptions = updatedMatchOptions;
            UpdateRingQuestion();
        }

        /// <summary>
        /// Sends the full current RingData, not just the change, so receivers simply overwrite
        /// their copy.
        /// </summary>
        public void UpdateRingQuestion() {
            Log("UpdateRingQuestion: DragAndMatch");
            photonView.RPC(nameof(RingQuestionUpdated), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void RingQuestionUpdated(string jsonData) {
            Log("RingQuestionUpdated: DragAndMatch");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndMatchData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionUpdated?.Invoke();
        }

        /// <summary>
        /// The host applies the assist itself and other players ask the host. Analytics is logged
        /// on the calling player in both cases.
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

        /// <summary>
        /// Reads GameModel.TurnTime without a null check, so GameModel must be set.
        /// </summary>
        private void LogAssistAnalytics(string assistName) {
            Meldaren.Controllers.AnalyticsController.Instance
                .AnalyticModel
                .GameSessionMetrics
                .LogAssistUsed(assistName, this.GameModel, "DragAndMatch", this.GameModel.TurnTime);
        }

        [Photon.Pun.PunRPC]
        public void SelectedExtraTimeAssist() {
            Log("SelectedExtraTimeAssist: DragAndMatch");
            GameModel?.AssistExtraTime();
            OnUpdateExtraTimeAssistAmount?.Invoke();
            photonView.RPC(nameof(AddExtraTimeAssist), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void AddExtraTimeAssist(string jsonData) {
            Log("AddExtraTimeAssist: DragAndMatch");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndMatchData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnSelectedExtraTimeAssist?.Invoke();
        }

        /// <summary>
        /// Routed like the extra-time assist: the host applies the skip directly, other players
        /// send it to HostPlayer, and the caller logs analytics.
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
            Log("SelectedExtraTimeAssist: DragAndMatch");
            GameModel?.StopTurnTimer();
            OnUpdateSkipAssistAmount?.Invoke();
            photonView.RPC(nameof(SkipQuestionAssist), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        /// <summary>
        /// Unlike SelectedSkipAssist, this broadcasts the skip without stopping the timer or
        /// raising OnUpdateSkipAssistAmount.
        /// </summary>
        public void SkipQuestionAssist() {
            photonView.RPC(nameof(SkipQuestionAssist), Photon.Pun.RpcTarget.All,
                Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
        }

        [Photon.Pun.PunRPC]
        public void SkipQuestionAssist(string jsonData) {
            Log("SelectedExtraTimeAssist: DragAndMatch");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndMatchData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnSkipQuestionAssist?.Invoke();
        }

        /// <summary>
        /// Returns early once the local copy has IsAnswersSelected set. A non-host copy gets that
        /// flag only from a later broadcast, because SubmitedAnswer runs on the host and does not
        /// broadcast.
        /// </summary>
        public void SubmitAnswer(int playerId) {
            if (RingData.IsAnswersSelected) {
                return;
            }

            Log("SubmitAnswer: DragAndMatch");
            if (IsHost) {
                SubmitedAnswer();
                return;
            }

            photonView.RPC(nameof(SubmitedAnswer), HostPlayer);
        }

        [Photon.Pun.PunRPC]
        public void SubmitedAnswer() {
            Log("SubmitedAnswer: DragAndMatch");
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
        /// Stores the points, then ends the question. EndRingQuestion does nothing on non-host
        /// players, so the points reach the others only when this runs on the host.
        /// </summary>
        public void OnRingDataUpdated(int pointsToEarn) {
            RingData.PointsToEarn = pointsToEarn;
            EndRingQuestion();
        }

        /// <summary>
        /// Wins only if every zone holds its partner. For zone i, it finds the placed option's
        /// index in Options, takes the partner at index + 4 and checks that the partner sits at
        /// drop zone i. Example: with Options [A,B,C,D,a,b,c,d] and DropOptions [c,a,d,b], the
        /// winning MatchOptions is [C,A,D,B]. It stops at the first mismatch and returns false when
        /// MatchOptions is empty.
        /// </summary>
        private bool CheckResult() {
            bool result = false;

            for (int i = 0; i < RingData.MatchOptions.Length; i++) {
                var index = RingData.RingData.Options.FindIndex((x) => x == RingData.MatchOptions[i]);
                result = RingData.DropOptions.FindIndex(x => x == RingData.RingData.Options[index + 4]) == i;

                if (result == false) {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Host only; the broadcast carries PointsToEarn, set just before by OnRingDataUpdated.
        /// </summary>
        public void EndRingQuestion() {
            if (IsHost) {
                Log("EndRingQuestion: DragAndMatch");
                photonView.RPC(nameof(RingQuestionEnded), Photon.Pun.RpcTarget.All,
                    Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
            }
        }

        [Photon.Pun.PunRPC]
        public void RingQuestionEnded(string jsonData) {
            Log("RingQuestionEnded: DragAndMatch");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndMatchData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionEnded?.Invoke();
        }

        /// <summary>
        /// The host broadcasts its own data. A non-host sends its own RingData to the host, which
        /// relays that JSON unchanged, so in that case every player adopts the requester's copy.
        /// </summary>
        public void CompleteRingQuestion() {
            if (IsHost) {
                Log("CompleteRingQuestion: DragAndMatch (Host)");
                photonView.RPC(nameof(RingQuestionCompleted), Photon.Pun.RpcTarget.All,
                    Newtonsoft.Json.JsonConvert.SerializeObject(RingData));
            }
            else {
                Log("CompleteRingQuestion: DragAndMatch (Remote)");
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
                Log("RingQuestionCompleted: DragAndMatch — already handled, ignoring duplicate");
                return;
            }
            ringQuestionCompletionHandled = true;
            Log("RingQuestionCompleted: DragAndMatch");
            RingData = Newtonsoft.Json.JsonConvert.DeserializeObject<Meldaren.Data.RingDragAndMatchData>(jsonData);
            ReconnectModel?.SetRingQuestionData(null);
            OnCompleted?.Invoke();
        }

        /// <summary>
        /// Clears the question state and host role but leaves ringQuestionCompletionHandled set
        /// until the next RingInitComplete.
        /// </summary>
        public void Reset() {
            RingData = null;
            Config = null;
            IsHost = false;
        }

        /// <summary>
        /// Every message goes to the Unity console in LogColor.
        /// </summary>
        private void Log(string message) {
            UnityEngine.Debug.Log(LogExtenssion.Colored(message, LogColor));
        }
    }
}
