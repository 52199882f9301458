/*
 * Runs one networked slider-range ring question over Photon, with the host acting as the
 * authority. The host builds RingData from the config and computes the slider scale. It then sends
 * the whole serialized RingData to all clients by RPC at each stage: init, start, updates,
 * assists, end and completion. Non-host players forward their actions to HostPlayer, and each
 * receiver replaces its RingData with the copy it receives, hands it to ReconnectModel, and raises
 * the matching controller callback. The expected order is InitBonus, PopulatedQuestion, slider
 * updates, SubmitAnswer, OnRingDataUpdated, and then CompleteRingQuestion.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models.Analytics;
using Photon.Pun;
using UnityEngine;

namespace Meldaren.Models
{
    public class RingSliderRangeModel : MonoBehaviourPun, IRingQuestionModel
    {
        public RingSliderRangeConfig Config;
        public RingSliderRangeData RingData;
        
        // Model dependencies
        public GameModel GameModel;
        public ReconnectModel ReconnectModel;
        
        // Controller Actions
        public Action OnInitialized { get; set; }
        public Action OnRingQuestionStarted { get; set; }
        public Action OnRingQuestionUpdated { get; set; }
        public Action OnRingQuestionEnded { get; set; }
        public Action OnRingDataUpdate;
        public Action OnSelectedExtraTimeAssist;
        public Action OnUpdateExtraTimeAssistAmount;
        public Action OnUpdateSkipAssistAmount;
        public Action OnSkipQuestionAssist;
        public Action OnCompleted { get; set; }

        /// <summary>
        /// Color used by Log to tint this model's console messages.
        /// </summary>
        public Color LogColor => new (0.6078432f, 1f, 0.09803922f);

        public bool IsHost { get; set; } // Is local player host

        /// <summary>
        /// Cleared when RingInitComplete runs and set by the first RingQuestionCompleted. A second
        /// completion RPC for the same question, such as one from both the host and a remote
        /// request, therefore raises OnCompleted only once.
        /// </summary>
        private bool ringQuestionCompletionHandled;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// The cast throws if the config is not a RingSliderRangeConfig. The question itself is
        /// deserialized from Config.Question, and only the host broadcasts the result. Other
        /// clients keep their locally built RingData until RingInitComplete replaces it.
        /// </summary>
        public void InitBonus(RingConfigBase ringConfig, bool isHost, int playerId)
        {
            Config = (RingSliderRangeConfig)ringConfig;
            IsHost = isHost;
            
            string hostKey = string.Empty;
            // When the room has no host property, HostPlayerId stays empty, and HostPlayer falls
            // back to the master client if no player's UserId matches it.
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(PhotonData.hostKey))
            {
                hostKey = (string)PhotonNetwork.CurrentRoom.CustomProperties[PhotonData.hostKey];
            }
            
            RingData = new RingSliderRangeData
            {
                PlayerId = playerId,
                HostPlayerId = hostKey,
                IsPreQuestionBonus = GameModel.GameData.PreQuestionBonus,
                RingData = JsonConvert.DeserializeObject<QuestionData.RingQuestionData>(Config.Question)
            };
            
            // The scale is built before the broadcast, so clients receive Parts and TotalParts
            // already filled in.
            GenerateScaleParts();

            if (IsHost)
            {
                photonView.RPC("RingInitComplete", RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
        }

        /// <summary>
        /// Reads min, max and step from Options[0], [1] and [3] using the invariant culture, so a
        /// value like "2.5" parses the same in every locale. Parts gets TotalParts + 1 values
        /// starting at min; for example, min 0, max 10 and step 2.5 give TotalParts 4 and Parts 0,
        /// 2.5, 5, 7.5, 10.
        /// </summary>
        private void GenerateScaleParts()
        {
            double min = double.Parse(RingData.RingData.Options[0], System.Globalization.CultureInfo.InvariantCulture);
            double max = double.Parse(RingData.RingData.Options[1], System.Globalization.CultureInfo.InvariantCulture);
            double step = double.Parse(RingData.RingData.Options[3], System.Globalization.CultureInfo.InvariantCulture);
            
            double difference = max - min;
            RingData.TotalParts = (int)Math.Round(difference / step);

            double tempMax = min;
            
            RingData.Parts.Add(tempMax);
            for (int i = 0; i < RingData.TotalParts; i++)
            {
                tempMax += step;
                RingData.Parts.Add(tempMax);
            }
        }

        [PunRPC]
        public void RingInitComplete(string data)
        {
            Log("RingInitComplete: SliderRange " + data);
            RingData = JsonConvert.DeserializeObject<RingSliderRangeData>(data);
            ringQuestionCompletionHandled = false;
            ReconnectModel?.SetRingQuestionData(RingData);
            OnInitialized?.Invoke();
        }

        [PunRPC]
        public void RingInitFailed(string error)
        {
            Log("RingInitFailed: SliderRange");
        }

        /// <summary>
        /// Sets the state directly, with no RPC and no change to the completion guard.
        /// </summary>
        public void SetRingData(RingSliderRangeData ringData, bool isHost)
        {
            Log("SetRingData");
            IsHost = isHost;
            RingData = ringData;
        }
        
        /// <summary>
        /// Only the host starts the question; the others wait for the RingQuestionStarted RPC.
        /// </summary>
        public void PopulatedQuestion()
        {
            if (IsHost)
            {
                StartRingQuestion();
            }
        }

        /// <summary>
        /// The turn timer is started on the host before all clients are told that the question has
        /// started.
        /// </summary>
        public void StartRingQuestion()
        {
            Log("StartRingQuestion: SliderRange");
            GameModel?.StartTurnTimer();
            photonView.RPC("RingQuestionStarted", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void RingQuestionStarted(string jsonData)
        {
            Log("RingQuestionStarted: SliderRange");
            RingData = JsonConvert.DeserializeObject<RingSliderRangeData>(jsonData);

            ReconnectModel?.SetRingQuestionData(RingData);
            
            OnRingQuestionStarted?.Invoke();
        }

        /// <summary>
        /// The host applies the value itself, while other players send it to HostPlayer. In both
        /// cases the host then broadcasts the updated RingData to everyone.
        /// </summary>
        public void UpdateSliderValue(int playerId, float sliderValue)
        {
            if (IsHost)
            {
                UpdatedSliderValue(sliderValue);
            }
            else
            {
                photonView.RPC("UpdatedSliderValue", HostPlayer, sliderValue);
            }
        }

        [PunRPC]
        public void UpdatedSliderValue(float sliderValue)
        {
            Log("SelectedAnswer: SliderRange");
            RingData.SliderValue = sliderValue;
            UpdateRingQuestion();
        }

        public void UpdateRingQuestion()
        {
            Log("UpdateRingQuestion: SliderRange");
            photonView.RPC("RingQuestionUpdated", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void RingQuestionUpdated(string jsonData)
        {
            Log("RingQuestionUpdated: SliderRange");
            RingData = JsonConvert.DeserializeObject<RingSliderRangeData>(jsonData);

            ReconnectModel?.SetRingQuestionData(RingData);
            
            OnRingQuestionUpdated?.Invoke();
        }
        
        /// <summary>
        /// The assist is applied on the host, but the analytics event is logged on whichever device
        /// made the selection.
        /// </summary>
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
            Log("SelectedExtraTimeAssist: SliderRange");
            GameModel?.AssistExtraTime();
            OnUpdateExtraTimeAssistAmount?.Invoke();
            
            photonView.RPC("AddExtraTimeAssist", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void AddExtraTimeAssist(string jsonData)
        {
            Log("AddExtraTimeAssist: SliderRange");
            RingData = JsonConvert.DeserializeObject<RingSliderRangeData>(jsonData);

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
            Log("SelectedExtraTimeAssist: SliderRange");
            GameModel?.StopTurnTimer();
            OnUpdateSkipAssistAmount?.Invoke();
            
            photonView.RPC("SkipQuestionAssist", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        /// <summary>
        /// Sends the current RingData to all clients from any caller, without checking whether it
        /// is the host.
        /// </summary>
        public void SkipQuestionAssist()
        {
            photonView.RPC("SkipQuestionAssist", RpcTarget.All, JsonConvert.SerializeObject(RingData));
        }

        [PunRPC]
        public void SkipQuestionAssist(string jsonData)
        {
            Log("SelectedExtraTimeAssist: SliderRange");
            RingData = JsonConvert.DeserializeObject<RingSliderRangeData>(jsonData);

            ReconnectModel?.SetRingQuestionData(RingData);
            
            OnSkipQuestionAssist?.Invoke();
        }

        /// <summary>
        /// Once answers are marked as selected, further submissions are ignored. That flag only
        /// reaches other clients through a later broadcast.
        /// </summary>
        public void SubmitAnswer(int playerId)
        {
            if (RingData.IsAnswersSelected)
            {
                return;
            }
            
            Log("SubmitAnswer: SliderRange");
            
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
            Log("SubmitedAnswer: SliderRange");

            // With no GameModel, the timer counts as not running.
            RingData.IsTurnTimerRunning = GameModel?.IsTurnTimeRunning ?? false;
            GameModel?.StopTurnTimer();
            
            RingData.IsWinner = CheckResult();
            
            Log("SubmitedAnswer: Winner " + RingData.IsWinner);
            
            RingData.IsAnswersSelected = true;
            
            OnRingDataUpdate?.Invoke();
        }

        public void RingDataUpdate()
        {
            OnRingDataUpdate?.Invoke();
        }

        /// <summary>
        /// Stores the points to earn and then ends the question, which broadcasts only when this
        /// client is the host.
        /// </summary>
        public void OnRingDataUpdated(int pointsToEarn)
        {
            RingData.PointsToEarn = pointsToEarn;
            EndRingQuestion();
        }

        /// <summary>
        /// maxValue is the last part at or below the slider value (0 if there is none), and
        /// minValue is the first part at or above it, or the slider value itself if there is none.
        /// The answer, found through Options[Answer[0]], wins when it lies between the two. With
        /// parts 0, 2.5, 5, 7.5, 10 and the slider at 6, the bounds are 5 and 7.5, so an answer of
        /// 7 wins and 8 loses.
        /// </summary>
        private bool CheckResult()
        {
            double maxValue = RingData.Parts.LastOrDefault(x => x <= RingData.SliderValue);
            double minValue = RingData.Parts.Where(x => x >= RingData.SliderValue).DefaultIfEmpty(RingData.SliderValue).First();
            
            double ans = double.Parse(RingData.RingData.Options[RingData.RingData.Answer[0]], System.Globalization.CultureInfo.InvariantCulture);
            if (ans >= maxValue && ans <= minValue)
            {
                return true;
            }

            return false;
        }
        
        public void EndRingQuestion()
        {
            if (IsHost)
            {
                Log("EndRingQuestion: SliderRange");
                photonView.RPC("RingQuestionEnded", RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
        }

        [PunRPC]
        public void RingQuestionEnded(string jsonData)
        {
            Log("RingQuestionEnded: SliderRange");
            RingData = JsonConvert.DeserializeObject<RingSliderRangeData>(jsonData);

            ReconnectModel?.SetRingQuestionData(RingData);
            
            OnRingQuestionEnded?.Invoke();
        }

        public void CompleteRingQuestion()
        {
            // The host broadcasts completion itself, while a remote player asks the host to do it.
            if (IsHost)
            {
                Log("CompleteRingQuestion: SliderRange (Host)");
                photonView.RPC("RingQuestionCompleted", RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
            else
            {
                Log("CompleteRingQuestion: SliderRange (Remote)");
                photonView.RPC("RequestRingQuestionCompleted", HostPlayer, JsonConvert.SerializeObject(RingData));
            }
        }

        [PunRPC]
        public void RequestRingQuestionCompleted(string jsonData)
        {
            if (IsHost)
            {
                photonView.RPC("RingQuestionCompleted", RpcTarget.All, JsonConvert.SerializeObject(RingData));
            }
        }
        
        [PunRPC]
        public void RingQuestionCompleted(string jsonData)
        {
            if (ringQuestionCompletionHandled)
            {
                Log("RingQuestionCompleted: SliderRange — already handled, ignoring duplicate");
                return;
            }
            ringQuestionCompletionHandled = true;

            Log("RingQuestionCompleted: SliderRange");
            RingData = JsonConvert.DeserializeObject<RingSliderRangeData>(jsonData);
            
            // Clears the question data held by ReconnectModel now that the question is finished.
            ReconnectModel?.SetRingQuestionData(null);
            
            OnCompleted?.Invoke();
        }

        /// <summary>
        /// Clears the question state; the completion guard is instead reset by the next
        /// RingInitComplete.
        /// </summary>
        public void Reset()
        {
            RingData = null;
            Config = null;
            IsHost = false;
        }

        /// <summary>
        /// Reports the assist with GameModel.TurnTime as the remaining time. GameModel is
        /// dereferenced without a null check, so it must be set.
        /// </summary>
        private void LogAssistAnalytics(String assistName)
        {
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogAssistUsed(assistName, GameModel, "SliderRange", GameModel.TurnTime);
        }

        /// <summary>
        /// Finds the room player whose UserId equals RingData.HostPlayerId. It returns the master
        /// client when RingData is null or no player matches.
        /// </summary>
        private Photon.Realtime.Player HostPlayer
        {
            get
            {
                if (RingData == null)
                {
                    return PhotonNetwork.MasterClient;
                }
                else
                {
                    Photon.Realtime.Player player = PhotonNetwork.PlayerList.ToList().Find(x => x.UserId == RingData.HostPlayerId);
                    if (player != null)
                    {
                        return player;
                    }
                    else
                    {
                        return PhotonNetwork.MasterClient;
                    }
                }
            }
        }
        
        private void Log(string message)
        {
            Debug.Log(message.Colored(LogColor));
        }
    }
    
}
