/*
 * Runs one multiple-choice ring question over Photon, with the host client holding the
 * authoritative RingData. A non-host client sends its selections, submissions, assists and
 * completion requests to HostPlayer. The host changes RingData and broadcasts it as JSON, and each
 * client's receiving RPC replaces its RingData, stores it with ReconnectModel and raises the
 * matching event. The expected order is InitBonus, then PopulatedQuestion or StartRingQuestion,
 * then selections and assists, then SubmitAnswer, OnRingDataUpdated with the points, and finally
 * CompleteRingQuestion. A player may toggle several answers, and only the exact set of correct
 * answers wins.
 */
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using static Meldaren.Data.QuestionData;
using Photon.Pun;
using Photon.Realtime;
using Player = Photon.Realtime.Player;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Meldaren.Models
{
    public class RingMultipleChoiceTextModel : MonoBehaviourPun, IRingQuestionModel
    {
        public Action OnInitialized { get; set; }
        public Action OnRingQuestionStarted { get; set; }
        public Action OnRingQuestionUpdated { get; set; }
        public Action OnRingQuestionEnded { get; set; }
        public Action OnCompleted { get; set; }
        public Color LogColor => new Color(155f / 255f, 1, 25f / 255f);

        public bool IsHost { get; set; }
        /// <summary>
        /// Finds the player whose UserId matches RingData.HostPlayerId. It falls back to the Photon
        /// master client when there is no RingData yet or when no player in PlayerList matches, for
        /// example if the stored host id is empty.
        /// </summary>
        private Player HostPlayer
        {
            get
            {
                if (RingData == null)
                {
                    return PhotonNetwork.MasterClient;
                }
                var host = PhotonNetwork.PlayerList.ToList().Find(x => x.UserId == RingData.HostPlayerId);
                if (host != null)
                {
                    return host;
                }
                else
                {
                    return PhotonNetwork.MasterClient;
                }
            }
        }
        public RingMultipleChoiceTextConfig Config;
        public RingMultipleChoiceTextData RingData;

        public GameModel GameModel;
        public ReconnectModel ReconnectModel;

        public Action OnRingDataUpdate;
        public Action OnSelectedFiftyFiftyAssist;
        public Action OnUpdateFiftyFiftyAssistAmount;
        public Action OnSelectedExtraTimeAssist;
        public Action OnUpdateExtraTimeAssistAmount;
        public Action OnUpdateSkipAssistAmount;
        public Action OnSkipQuestionAssist;

        /// <summary>
        /// Set by the first RingQuestionCompleted that is handled and cleared in RingInitComplete.
        /// Without it, a second completion for the same question would be processed again, such as
        /// one relayed from a remote request as well as the host's own.
        /// </summary>
        private bool ringQuestionCompletionHandled = false;

        /// <summary>
        /// Has no setup of its own and reports success at once; OnInitFailed is never invoked here.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Builds this question's state from the config and broadcasts it. GameModel must already
        /// be assigned, because IsPreQuestionBonus is read from it without a null check.
        /// </summary>
        public void InitBonus(RingConfigBase ringConfig, bool isHost, int playerId)
        {
            Config = ringConfig as RingMultipleChoiceTextConfig;
            IsHost = isHost;
            // If the room has no host key, the id stays empty and HostPlayer falls back to the
            // master client.
            var hostPlayerId = string.Empty;
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(PhotonData.hostKey))
            {
                hostPlayerId = (string)PhotonNetwork.CurrentRoom.CustomProperties[PhotonData.hostKey];
            }
            RingData = new RingMultipleChoiceTextData
            {
                PlayerId = playerId,
                HostPlayerId = hostPlayerId,
                IsPreQuestionBonus = GameModel.GameData.PreQuestionBonus,
                RingData = JsonConvert.DeserializeObject<RingQuestionData>(Config.Question)
            };
            // The first Answer[0] entries of Options become the correct answers: with options A,
            // B, C, D and Answer[0] = 2, Answers is A and B. GetRange throws if Answer[0] exceeds
            // the option count.
            RingData.Answers = RingData.RingData.Options.GetRange(0, RingData.RingData.Answer[0]);
            var random = new System.Random();
            // Sorts by a random key per option, so ShuffleOptions holds a random display order.
            // Options keeps its original order, which Answers and the fifty-fifty assist rely on.
            RingData.ShuffleOptions = RingData.RingData.Options.OrderBy(x => random.Next(0, RingData.RingData.Options.Count)).ToList();
            // Every client, including the caller, adopts this serialized RingData in
            // RingInitComplete, so all clients share one shuffle order.
            photonView.RPC(nameof(RingInitComplete), RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void RingInitComplete(string data)
        {
            Log("RingInitComplete: MultipleChoice " + data);
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(data);
            // Re-arms completion handling for the new question.
            ringQuestionCompletionHandled = false;
            ReconnectModel?.SetRingQuestionData(RingData);
            OnInitialized?.Invoke();
        }

        [PunRPC]
        public void RingInitFailed(string error)
        {
            Log("RingInitFailed: MultipleChoice");
        }

        /// <summary>
        /// Sets state locally only; no RPC is sent and no event is raised.
        /// </summary>
        public void SetRingData(RingMultipleChoiceTextData ring, bool isHost)
        {
            Log("SetRingData");
            IsHost = isHost;
            RingData = ring;
        }

        /// <summary>
        /// Only the host starts the question, so the turn timer starts once and the start broadcast
        /// is sent once.
        /// </summary>
        public void PopulatedQuestion()
        {
            if (IsHost)
            {
                StartRingQuestion();
            }
        }

        public void StartRingQuestion()
        {
            Log("StartRingQuestion: RingMultipleChoiceText");
            GameModel?.StartTurnTimer();
            photonView.RPC(nameof(RingQuestionStarted), RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void RingQuestionStarted(string jsonData)
        {
            Log("RingQuestionStarted: RingMultipleChoiceText");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionStarted?.Invoke();
        }

        public void SelectAnswer(int playerId, string answer)
        {
            if (IsHost)
            {
                SelectedAnswer(answer);
            }
            else
            {
                // A non-host client does not change its own RingData. It only sees the toggle when
                // the host's RingQuestionUpdated broadcast comes back.
                photonView.RPC(nameof(SelectedAnswer), HostPlayer, answer);
            }
        }

        [PunRPC]
        public void SelectedAnswer(string answer)
        {
            Log("SelectedAnswer: RingMultipleChoiceText");
            // Toggles membership: picking an already selected answer deselects it, so a player can
            // hold several answers at once.
            if (RingData.SelectedAnswer.Contains(answer))
            {
                RingData.SelectedAnswer.Remove(answer);
            }
            else
            {
                RingData.SelectedAnswer.Add(answer);
            }
            UpdateRingQuestion();
        }

        public void UpdateRingQuestion()
        {
            Log("UpdateRingQuestion: RingMultipleChoiceText");
            photonView.RPC(nameof(RingQuestionUpdated), RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void RingQuestionUpdated(string jsonData)
        {
            Log("RingQuestionUpdated: RingMultipleChoiceText");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionUpdated?.Invoke();
        }

        public void SubmitAnswer(int playerId)
        {
            // Ignores any further submit once the synced RingData marks the answers as submitted.
            if (RingData.IsAnswersSelected)
            {
                return;
            }
            Log("SubmitAnswer: RingMultipleChoiceText");
            if (IsHost)
            {
                SubmitedAnswer();
            }
            else
            {
                photonView.RPC(nameof(SubmitedAnswer), HostPlayer);
            }
        }

        [PunRPC]
        public void SubmitedAnswer()
        {
            Log("SubmitedAnswer: RingMultipleChoiceText");
            // Captures whether the turn timer was still running before it is stopped.
            RingData.IsTurnTimerRunning = GameModel?.IsTurnTimeRunning ?? false;
            GameModel?.StopTurnTimer();
            // With nothing selected, the player loses, and SelectedAnswer is set to the correct
            // answers list.
            if (RingData.SelectedAnswer.Count > 0)
            {
                RingData.IsWinner = CheckResult();
            }
            else
            {
                RingData.SelectedAnswer = RingData.Answers;
                RingData.IsWinner = false;
            }
            Log("SubmitedAnswer: Winner " + RingData.IsWinner);
            RingData.IsAnswersSelected = true;
            // Nothing is broadcast here. Other clients receive the result in the RingData sent by
            // EndRingQuestion, which OnRingDataUpdated calls.
            OnRingDataUpdate?.Invoke();
        }

        public void RingDataUpdate()
        {
            OnRingDataUpdate?.Invoke();
        }

        /// <summary>
        /// Stores the points and ends the question; EndRingQuestion broadcasts only on the host.
        /// </summary>
        public void OnRingDataUpdated(int pointsToEarn)
        {
            RingData.PointsToEarn = pointsToEarn;
            EndRingQuestion();
        }

        private bool CheckResult()
        {
            // Wrong picks are selected options not in Answers. A win needs no wrong picks and as
            // many picks as there are answers: with Answers A and B, picking A, B wins, while A
            // alone or A, B, C loses.
            RingData.SelectedWrongAnswer = RingData.SelectedAnswer.Where(x => RingData.Answers.All(y => y != x)).ToList();
            var isWinner = RingData.SelectedAnswer.Count == RingData.Answers.Count && RingData.SelectedWrongAnswer.Count == 0 ? true : false;
            Log("SubmitedAnswer: WrongAnswers Count " + RingData.SelectedWrongAnswer.Count);
            return isWinner;
        }

        public void SelectFiftyFiftyAssist(int playerId)
        {
            if (IsHost)
            {
                SelectedFiftyFiftyAssist();
            }
            else
            {
                photonView.RPC(nameof(SelectedFiftyFiftyAssist), HostPlayer);
            }
            // Analytics are logged on the calling client, whether or not it is the host.
            LogAssistAnalytics(Constants.ASSIST_HALFHALF);
        }

        [PunRPC]
        public void SelectedFiftyFiftyAssist()
        {
            Log("SelectedFiftyFiftyAssist: RingMultipleChoiceText");
            // Half of the wrong options are removed, rounded down. With 6 options and 2 answers,
            // (6 - 2) / 2 = 2 are removed; with 3 options and 2 answers, 0 are removed and the
            // loop does not run.
            var removeOption = (RingData.RingData.Options.Count - RingData.Answers.Count) / 2;
            List<string> newRemoved = new List<string>();
            // Draws random indices, with an exclusive upper bound, until enough distinct wrong
            // options are collected. Correct answers and options already picked are skipped and
            // redrawn.
            while (newRemoved.Count < removeOption)
            {
                var selectedIndex = UnityEngine.Random.Range(0, RingData.RingData.Options.Count);
                string optionsToRemove = RingData.RingData.Options[selectedIndex];

                if (!RingData.Answers.Contains(optionsToRemove) && !newRemoved.Contains(optionsToRemove))
                {
                    // A removed option is also dropped from the selection, so it cannot count as a
                    // wrong pick in CheckResult.
                    if (RingData.SelectedAnswer.Contains(optionsToRemove))
                    {
                        RingData.SelectedAnswer.Remove(optionsToRemove);
                    }
                    newRemoved.Add(optionsToRemove);
                }
            }
            RingData.RemoveFiftyFiftyAssistAnswer = newRemoved;
            // The amount event fires only on the host. Every client, host included, raises
            // OnSelectedFiftyFiftyAssist when the broadcast arrives.
            OnUpdateFiftyFiftyAssistAmount?.Invoke();
            photonView.RPC(nameof(RemovedFiftyFiftyAssistOptions), RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void RemovedFiftyFiftyAssistOptions(string jsonData)
        {
            Log("RemovedFiftyFiftyAssistOptions: RingMultipleChoiceText");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnSelectedFiftyFiftyAssist?.Invoke();
        }

        public void SelectExtraTimeAssist(int playerId)
        {
            if (IsHost)
            {
                SelectedExtraTimeAssist();
            }
            else
            {
                photonView.RPC(nameof(SelectedExtraTimeAssist), HostPlayer);
            }
            LogAssistAnalytics(Constants.ASSIST_EXTRA_TIME);
        }

        [PunRPC]
        public void SelectedExtraTimeAssist()
        {
            Log("SelectedExtraTimeAssist: RingMultipleChoiceText");
            // Extra time is applied to the host's GameModel. The broadcast RingData is unchanged
            // and only lets clients raise OnSelectedExtraTimeAssist.
            GameModel?.AssistExtraTime();
            OnUpdateExtraTimeAssistAmount?.Invoke();
            photonView.RPC(nameof(AddExtraTimeAssist), RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void AddExtraTimeAssist(string jsonData)
        {
            Log("AddExtraTimeAssist: RingMultipleChoiceText");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnSelectedExtraTimeAssist?.Invoke();
        }

        public void SelectSkipAssist(int playerId)
        {
            if (IsHost)
            {
                SelectedSkipAssist();
            }
            else
            {
                photonView.RPC(nameof(SelectedSkipAssist), HostPlayer);
            }
            LogAssistAnalytics(Constants.ASSIST_SKIP);
        }

        [PunRPC]
        public void SelectedSkipAssist()
        {
            Log("SelectedExtraTimeAssist: RingMultipleChoiceText");
            // Stops the turn timer on the host before every client is told to skip.
            GameModel?.StopTurnTimer();
            OnUpdateSkipAssistAmount?.Invoke();
            photonView.RPC(nameof(SkipQuestionAssist), RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        /// <summary>
        /// Broadcasts under the same RPC name; the receiving overload is the one that takes the
        /// JSON string.
        /// </summary>
        public void SkipQuestionAssist()
        {
            photonView.RPC(nameof(SkipQuestionAssist), RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void SkipQuestionAssist(string jsonData)
        {
            Log("SelectedExtraTimeAssist: RingMultipleChoiceText");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnSkipQuestionAssist?.Invoke();
        }

        public void EndRingQuestion()
        {
            // Non-host clients do nothing here, and the host's broadcast raises
            // OnRingQuestionEnded everywhere.
            if (IsHost)
            {
                Log("EndRingQuestion: RingMultipleChoiceText");
                photonView.RPC(nameof(RingQuestionEnded), RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
        }

        [PunRPC]
        public void RingQuestionEnded(string jsonData)
        {
            Log("RingQuestionEnded: RingMultipleChoiceText");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(jsonData);
            ReconnectModel?.SetRingQuestionData(RingData);
            OnRingQuestionEnded?.Invoke();
        }

        public void CompleteRingQuestion() 
        {
            // The host broadcasts its own RingData. A remote client instead sends its RingData to
            // the host, which relays it to everyone.
            if (IsHost)
            {
                Log("CompleteRingQuestion: RingMultipleChoiceText (Host)");
                photonView.RPC(nameof(RingQuestionCompleted), RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
            else
            {
                Log("CompleteRingQuestion: RingMultipleChoiceText (Remote)");
                photonView.RPC(nameof(RequestRingQuestionCompleted), HostPlayer, JsonConvert.SerializeObject(RingData));
            }
        }

        [PunRPC]
        public void RequestRingQuestionCompleted(string jsonData)
        {
            // Relays the requester's JSON unchanged, so every client adopts the remote client's
            // copy of RingData.
            if (IsHost)
            {
                photonView.RPC(nameof(RingQuestionCompleted), RpcTarget.All, jsonData);
            }
        }

        [PunRPC]
        public void RingQuestionCompleted(string jsonData)
        {
            if (ringQuestionCompletionHandled)
            {
                Log("RingQuestionCompleted: RingMultipleChoiceText — already handled, ignoring duplicate");
                return;
            }
            ringQuestionCompletionHandled = true;
            Log("RingQuestionCompleted: RingMultipleChoiceText");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceTextData>(jsonData);
            // Clears the stored reconnect data once the question is finished.
            ReconnectModel?.SetRingQuestionData(null);
            OnCompleted?.Invoke();
        }

        /// <summary>
        /// Leaves ringQuestionCompletionHandled as it is; only RingInitComplete re-arms it.
        /// </summary>
        public void Reset()
        {
            RingData = null;
            Config = null;
            IsHost = false;
        }

        private void LogAssistAnalytics(string assistName)
        {
            // GameModel must be assigned, since TurnTime is read without a null check.
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogAssistUsed(assistName, GameModel, "MultipleChoiceText", GameModel.TurnTime);
        }

        private void Log(string message)
        {
            Debug.Log(message.Colored(LogColor));
        }
    }
}
