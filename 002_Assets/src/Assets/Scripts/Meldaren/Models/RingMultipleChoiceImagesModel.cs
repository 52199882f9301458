/*
 * Runs one networked multiple-choice image question in a ring round, with the host holding the
 * authoritative state. The host builds a RingMultipleChoiceImagesData from the config and
 * broadcasts it as JSON. Each RPC handler replaces the local RingData with the received copy,
 * mirrors it into ReconnectModel and raises an event for the view. Client actions (answer toggles,
 * assists, submit, completion) go to HostPlayer, which changes the state and broadcasts it again.
 * The usual order is InitBonus, RingInitComplete, PopulatedQuestion, selections and assists,
 * SubmitAnswer, OnRingDataUpdated, and finally CompleteRingQuestion, which a flag guards against
 * running twice per ring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using Player = Photon.Realtime.Player;
using UnityEngine;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.GameModelOperations;
using Photon.Pun.UtilityScripts;
using HashTable = ExitGames.Client.Photon.Hashtable;

namespace Meldaren.Models
{
    public class RingMultipleChoiceImagesModel : MonoBehaviourPun, IRingQuestionModel
    {
        #region Private Variables
        
        /// <summary>
        /// Assigned by InitBonus with a direct cast, so passing a different RingConfigBase subtype
        /// throws InvalidCastException there.
        /// </summary>
        public RingMultipleChoiceImagesConfig Config;
        /// <summary>
        /// Shared question state, replaced as a whole on every broadcast, so a reference to an
        /// older instance held elsewhere goes stale after any RPC.
        /// </summary>
        public RingMultipleChoiceImagesData RingData;
        public GameModel GameModel;
        public ReconnectModel ReconnectModel;
        
        public Action OnInitialized { get; set; }
        public Action OnRingQuestionStarted { get; set; }
        public Action OnRingQuestionUpdated { get; set; }
        public Action OnRingQuestionEnded { get; set; }
        public Action OnCompleted { get; set; }
        
        /// <summary>
        /// Raised on the host after a submit, and by RingDataUpdate; it is not broadcast.
        /// </summary>
        public Action OnRingDataUpdate;
        public Action OnSelectedFiftyFiftyAssist;
        public Action OnUpdateFiftyFiftyAssistAmount;
        public Action OnSelectedExtraTimeAssist;
        public Action OnUpdateExtraTimeAssistAmount;
        public Action OnUpdateSkipAssistAmount;
        public Action OnSkipQuestionAssist;
        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a new Color on each access; used only to tint this model's log lines.
        /// </summary>
        public Color LogColor => new Color(155f / 255f, 1, 25f / 255f);
        
        /// <summary>
        /// Set by the first RingQuestionCompleted and cleared only in RingInitComplete, so each
        /// ring completes at most once per client.
        /// </summary>
        private bool ringQuestionCompletionHandled = false;
        
        #endregion

        #region IRingQuestionModel

        public bool IsHost { get; set; }
        
        /// <summary>
        /// Resolves the host by the user id stored in RingData and falls back to the master client
        /// when RingData is null or no listed player matches, for example when HostPlayerId is
        /// empty.
        /// </summary>
        Player HostPlayer
        {
            get
            {
                if (RingData == null) 
                    return PhotonNetwork.MasterClient;
                return PhotonNetwork.PlayerList.ToList().Find(x => x.UserId == RingData.HostPlayerId) ?? PhotonNetwork.MasterClient;
            }
        }
        
        /// <summary>
        /// Reports success at once and never calls OnInitFailed; the real setup happens in
        /// InitBonus.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            if (OnInitCompleted != null)
            {
                OnInitCompleted(this);
            }
        }

        public void InitBonus(RingConfigBase ringConfig, bool isHost, int playerId)
        {
            Config = (RingMultipleChoiceImagesConfig)ringConfig;
            IsHost = isHost;
            
            string hostId = string.Empty;
            // If the room has no host property, hostId stays empty and HostPlayer then resolves to
            // the master client.
            if ( ((RoomInfo)PhotonNetwork.CurrentRoom).CustomProperties.ContainsKey(PhotonData.hostKey))
                hostId = (string)((RoomInfo)PhotonNetwork.CurrentRoom).CustomProperties[PhotonData.hostKey];
            RingData = new RingMultipleChoiceImagesData
            {
                PlayerId = playerId, 
                HostPlayerId = hostId,
                IsPreQuestionBonus = GameModel.GameData.PreQuestionBonus,
                RingData = JsonConvert.DeserializeObject<QuestionData.RingQuestionData>(Config.Question)
            };
            
            // The first Answer[0] entries of the unshuffled Options are the correct ones: Options
            // [A,B,C,D] with Answer[0] = 2 gives Answers [A,B]. GetRange throws if Answer[0] is
            // negative or larger than the option count.
            RingData.Answers = RingData.RingData.Options.GetRange(0, RingData.RingData.Answer[0]);
            // Orders by a random key per option; each client shuffles on its own, but the host's
            // order replaces it when RingInitComplete arrives.
            RingData.ShuffleOptions = RingData.RingData.Options.OrderBy(x => UnityEngine.Random.value).ToList();    
            // Non-hosts still build RingData locally, but they wait for the host's broadcast
            // before raising OnInitialized.
            if (IsHost)
            {
                photonView.RPC("RingInitComplete", RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
        }

        [PunRPC]
        public void RingInitComplete(string data)
        {
            Log("RingInitComplete: MultipleChoice " + data);
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(data);

            // Clearing the flag here lets the new ring's completion RPC be handled even though the
            // previous ring set it.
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
        /// Replaces the state locally only: it sends no RPC, does not update ReconnectModel and
        /// raises no event.
        /// </summary>
        public void SetRingData(RingMultipleChoiceImagesData ringData, bool isHost)
        {
            Log("SetRingData");
            
            IsHost = isHost;
            RingData = ringData;
        }

        public void PopulatedQuestion()
        {
            // Only the host starts the question, so the turn timer and the start broadcast happen
            // once per room.
            if (IsHost)
            {
                StartRingQuestion();
            }
        }
        
        public void StartRingQuestion()
        {
            Log("StartRingQuestion: RingMultipleChoiceImages");
            // The turn timer runs on the host's GameModel; clients only receive the resulting
            // state.
            GameModel?.StartTurnTimer();
            photonView.RPC("RingQuestionStarted", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void RingQuestionStarted(string jsonData)
        {
            Log("RingQuestionStarted: RingMultipleChoiceImages");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(jsonData);

            // Store ring question data in ReconnectModel for late-joining observers
            ReconnectModel?.SetRingQuestionData(RingData);

            OnRingQuestionStarted?.Invoke();
        }
        
        /// <summary>
        /// playerId is not used; the answer text itself identifies the option.
        /// </summary>
        public void SelectAnswer(int playerId, string answer)
        {
            if (IsHost)
            {
                SelectedAnswer(answer);
            }
            else
            {
                photonView.RPC("SelectedAnswer", HostPlayer, answer);
            }
        }

        [PunRPC]
        public void SelectedAnswer(string answer)
        {
            Log("SelectedAnswer: RingMultipleChoiceImages");
            // Toggles the option: a second selection of the same answer removes it, and Contains
            // keeps the list free of duplicates.
            if (RingData.SelectedAnswer.Contains(answer))
                RingData.SelectedAnswer.Remove(answer);
            else
                RingData.SelectedAnswer.Add(answer);
            
            // Every toggle broadcasts the full RingData, so all clients see the current selection.
            UpdateRingQuestion();
        }

        public void UpdateRingQuestion()
        {
            Log("UpdateRingQuestion: RingMultipleChoiceImages");
            photonView.RPC("RingQuestionUpdated", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }
        
        [PunRPC]
        public void RingQuestionUpdated(string jsonData)
        {
            Log("RingQuestionUpdated: RingMultipleChoiceImages");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(jsonData);

            // Keep ReconnectModel in sync for late-joining observers
            ReconnectModel?.SetRingQuestionData(RingData);

            OnRingQuestionUpdated?.Invoke();
        }

        public void SelectFiftyFiftyAssist(int playerId)
        {
            if (IsHost)
            {
                SelectedFiftyFiftyAssist();
            }
            else
            {
                photonView.RPC("SelectedFiftyFiftyAssist", HostPlayer);
            }
            
            // Analytics are logged on the client that chose the assist, whether or not it is the
            // host.
            LogAssistAnalytics(Constants.ASSIST_HALFHALF);
        }
        
        [PunRPC]
        public void SelectedFiftyFiftyAssist()
        {
            Log("SelectedFiftyFiftyAssist: RingMultipleChoiceImages");
            // Removes half of the wrong options, rounded down: 4 options with 1 answer gives
            // (4-1)/2 = 1, and 6 options with 2 answers gives 2. If every option is correct the
            // count is 0 and nothing is removed.
            int removeWrongAnswers = (RingData.ShuffleOptions.Count - RingData.Answers.Count) / 2;
            List<string> removeOptions = new List<string>();
            // Draws random indices and skips correct answers and options already picked, until the
            // required number of distinct wrong options is collected.
            while (removeOptions.Count < removeWrongAnswers)
            {
                int removeOptionIndex = UnityEngine.Random.Range(0, RingData.ShuffleOptions.Count);
                string removeAnswer = RingData.ShuffleOptions[removeOptionIndex];
                if (!RingData.Answers.Contains(removeAnswer) && !removeOptions.Contains(removeAnswer))
                {
                    removeOptions.Add(removeAnswer);
                    // Removed options are deselected so they cannot be part of the submitted
                    // answer.
                    if (RingData.SelectedAnswer.Contains(removeAnswer))
                        RingData.SelectedAnswer.Remove(removeAnswer);
                }
            }
            
            RingData.RemoveFiftyFiftyAssistAnswer = removeOptions;
            
            // Raised on the host before the broadcast; the other clients only get
            // OnSelectedFiftyFiftyAssist.
            OnUpdateFiftyFiftyAssistAmount?.Invoke();
            photonView.RPC("RemovedFiftyFiftyAssistOptions", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }
        
        [PunRPC]
        public void RemovedFiftyFiftyAssistOptions(string jsonData)
        {
            Log("RemovedFiftyFiftyAssistOptions: RingMultipleChoiceImages");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(jsonData);

            // Keep ReconnectModel in sync for late-joining observers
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
                photonView.RPC("SelectedExtraTimeAssist", HostPlayer);
            }
            
            LogAssistAnalytics(Constants.ASSIST_EXTRA_TIME);
        }
        
        [PunRPC]
        public void SelectedExtraTimeAssist()
        {
            Log("SelectedExtraTimeAssist: RingMultipleChoiceImages");

            // Extra time is applied to the host's timer; RingData is unchanged and the broadcast
            // only tells every client to raise OnSelectedExtraTimeAssist.
            GameModel?.AssistExtraTime();
            OnUpdateExtraTimeAssistAmount?.Invoke();
            photonView.RPC("AddExtraTimeAssist", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }
        
        [PunRPC]
        public void AddExtraTimeAssist(string jsonData)
        {
            Log("AddExtraTimeAssist: RingMultipleChoiceImages");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(jsonData);

            // Keep ReconnectModel in sync for late-joining observers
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
                photonView.RPC("SelectedSkipAssist", HostPlayer);
            }
            
            LogAssistAnalytics(Constants.ASSIST_SKIP);
        }
        
        [PunRPC]
        public void SelectedSkipAssist()
        {
            Log("SelectedExtraTimeAssist: RingMultipleChoiceImages");

            // Stopping the host's timer keeps the turn from timing out while the skip is processed
            // on all clients.
            GameModel?.StopTurnTimer();
            OnUpdateSkipAssistAmount?.Invoke();
            photonView.RPC("SkipQuestionAssist", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        /// <summary>
        /// Broadcasts the current state to the string overload on all clients without the host
        /// check, the timer stop or the OnUpdateSkipAssistAmount event of SelectedSkipAssist.
        /// </summary>
        public void SkipQuestionAssist()
        {
            photonView.RPC("SkipQuestionAssist", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }
        
        [PunRPC]
        public void SkipQuestionAssist(string jsonData)
        {
            Log("SelectedExtraTimeAssist: RingMultipleChoiceImages");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(jsonData);

            // Keep ReconnectModel in sync for late-joining observers
            ReconnectModel?.SetRingQuestionData(RingData);

            OnSkipQuestionAssist?.Invoke();
        }
        
        public void SubmitAnswer(int playerId)
        {
            // Blocks a second submit once the result is set; on a non-host this checks the last
            // copy received from the host.
            if (RingData.IsAnswersSelected)
                return;
            
            Log("SubmitAnswer: RingMultipleChoiceImages");
            if (IsHost)
            {
                SubmitedAnswer();
            }
            else
            {
                photonView.RPC("SubmitedAnswer", HostPlayer);
            }
        }
        
        [PunRPC]
        public void SubmitedAnswer()
        {
            Log("SubmitedAnswer: RingMultipleChoiceImages");

            // Reads whether the timer was still running before stopping it; reversing these two
            // lines would always record false.
            RingData.IsTurnTimerRunning = GameModel?.IsTurnTimeRunning ?? false;
            GameModel?.StopTurnTimer();
            // With nothing selected, the correct answers become the selection, so the result can
            // show them, and the player loses.
            if(RingData.SelectedAnswer.Count > 0) 
                RingData.IsWinner = CheckResult();
            else
            {
                // Assigns the same list instance as Answers, not a copy.
                RingData.SelectedAnswer = RingData.Answers;
                RingData.IsWinner = false;
            }
            
            Log("SubmitedAnswer: Winner " + RingData.IsWinner);
            RingData.IsAnswersSelected = true;
            // Nothing is broadcast here; the result reaches the other clients through
            // EndRingQuestion once the points are set.
            OnRingDataUpdate?.Invoke();
        }

        public void RingDataUpdate()
        {
            OnRingDataUpdate?.Invoke();
        }

        /// <summary>
        /// Stores the points and then ends the question, which broadcasts only when this client is
        /// the host.
        /// </summary>
        public void OnRingDataUpdated(int pointsToEarn)
        {
            RingData.PointsToEarn = pointsToEarn;
            EndRingQuestion();
        }
        
        /// <summary>
        /// A selection wins only when it holds exactly the correct options: with Answers [A,B],
        /// [B,A] wins, [A] loses on count, and [A,C] loses because C is wrong. It also writes the
        /// wrong picks into SelectedWrongAnswer.
        /// </summary>
        private bool CheckResult()
        {
            RingData.SelectedWrongAnswer = RingData.SelectedAnswer.Where(x => RingData.Answers.All(y => y != x)).ToList();
            bool isWinner = RingData.SelectedAnswer.Count == RingData.Answers.Count && RingData.SelectedWrongAnswer.Count == 0;
            Log("SubmitedAnswer: WrongAnswers Count " + RingData.SelectedWrongAnswer.Count);
            return isWinner;
        }

        public void EndRingQuestion()
        {
            if (IsHost)
            {
                Log("EndRingQuestion: RingMultipleChoiceImages");
                photonView.RPC("RingQuestionEnded", RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }        
        }
        
        [PunRPC]
        public void RingQuestionEnded(string jsonData)
        {
            Log("RingQuestionEnded: RingMultipleChoiceImages");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(jsonData);

            // Keep ReconnectModel in sync for late-joining observers
            ReconnectModel?.SetRingQuestionData(RingData);

            OnRingQuestionEnded?.Invoke();
        }
        
        /// <summary>
        /// A non-host sends its own copy of RingData, and the host forwards that JSON unchanged to
        /// everyone.
        /// </summary>
        public void CompleteRingQuestion()
        {
            if (IsHost)
            {
                Log("CompleteRingQuestion: RingMultipleChoiceImages (Host)");
                photonView.RPC("RingQuestionCompleted", RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
            else
            {
                Log("CompleteRingQuestion: RingMultipleChoiceImages (Remote)");
                photonView.RPC("RequestRingQuestionCompleted", HostPlayer, JsonConvert.SerializeObject(RingData));
            }
        }
        
        [PunRPC]
        public void RequestRingQuestionCompleted(string jsonData)
        {
            // Non-hosts ignore this, so only the host relays a completion.
            if (IsHost)
                photonView.RPC("RingQuestionCompleted", RpcTarget.All, jsonData);
        }
        
        [PunRPC]
        public void RingQuestionCompleted(string jsonData)
        {
            // The host and a remote may both request completion; only the first
            // RingQuestionCompleted to arrive is acted on.
            if (ringQuestionCompletionHandled)
            {
                Log("RingQuestionCompleted: RingMultipleChoiceImages — already handled, ignoring duplicate");
                return;
            }
            
            ringQuestionCompletionHandled = true;
            
            Log("RingQuestionCompleted: RingMultipleChoiceImages");
            RingData = JsonConvert.DeserializeObject<RingMultipleChoiceImagesData>(jsonData);
            
            // Clear ring question data from ReconnectModel (ring ended)
            ReconnectModel?.SetRingQuestionData(null);
            
            OnCompleted?.Invoke();
        }
        
        /// <summary>
        /// Clears the question state but leaves ringQuestionCompletionHandled set; RingInitComplete
        /// clears that flag for the next ring.
        /// </summary>
        public void Reset()
        {
            RingData = null;
            Config = null;
            IsHost = false;
        }
        #endregion

        private void LogAssistAnalytics(string assistName)
        {
            // Sends the assist name, the game model, a fixed question-type label and the current
            // turn time to the session metrics.
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogAssistUsed(assistName, GameModel,
                "MultipleChoiceImages", GameModel.TurnTime);
        }

        private void Log(string message)
        {
            // Colored is an extension defined outside this class; it tints the message with
            // LogColor.
            Debug.Log(message.Colored(LogColor));
        }
    }
}
