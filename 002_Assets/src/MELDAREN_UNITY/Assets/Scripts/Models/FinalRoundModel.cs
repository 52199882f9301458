/*
 * Runs a host-driven final quiz round over Photon PUN. Only the host builds and changes
 * FinalRoundData, then sends the whole object as JSON through an RPC to all clients, itself
 * included; each receiver replaces its local copy, hands it to ReconnectModel and raises the
 * matching event. A round goes InitFinalRound, then StartFinalRound (which starts the host's
 * one-second Timer), then repeats ServeQuestion, SubmitAnswer, CompleteQuestion and
 * UpdateFinalRound until the correct-answer target is met, then EndFinalRound and
 * CompleteFinalRound. A non-host's only outgoing RPC is the answer forwarded in SubmitAnswer.
 * After a rejoin, SetFinalRoundData and FinalRoundReconnect resume from stored state.
 */
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Interfaces;
using Photon.Pun;
using Photon.Realtime;
using Player = Photon.Realtime.Player;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Meldaren.Models
{
    public class FinalRoundModel : MonoBehaviourPun, IFinalRoundModel, IModel
    {
        #region Public Properties

        public System.Action OnInitialized { get; set; }
        /// <summary>
        /// Round state held by every client; the host changes it in place, while each broadcast RPC
        /// below replaces it wholesale from JSON on every receiver, discarding any local changes.
        /// </summary>
        public FinalRoundData FinalRoundData;
        public FinalRoundConfigs FinalRoundConfig;
        public System.Action OnFinalRoundStarted { get; set; }
        public System.Action OnFinalRoundUpdated { get; set; }
        public System.Action OnFinalRoundEnded { get; set; }
        public System.Action OnCompleted { get; set; }
        public System.Action OnServedQuestion { get; set; }
        public System.Action OnSelectedAnswer;
        public System.Action<bool> OnCompletedQuestion;
        public System.Action<int> OnSyncTimer;
        /// <summary>
        /// Raised by the FinalRoundTimeout broadcast, and also locally by StartFinalRound when a
        /// non-host rejoins after the time has run out.
        /// </summary>
        public System.Action OnFinalRoundTimeOut;
        /// <summary>
        /// Gates every state-changing step; set by InitFinalRound or SetFinalRoundData and cleared
        /// by Reset.
        /// </summary>
        public bool IsHost { get; set; }
        #endregion Public Properties

        #region Private Properties
        public Color LogColor => new Color(155f / 255f, 1f, 25f / 255f);

        /// <summary>
        /// Player that receives forwarded answers: the room member whose UserId matches
        /// HostPlayerId, or the master client when none matches, as when HostPlayerId stayed empty
        /// because the room had no host property.
        /// </summary>
        private Player HostPlayer
        {
            get
            {
                var hostPlayer = PhotonNetwork.PlayerList.ToList().Find(x => x.UserId == FinalRoundData.HostPlayerId);
                if (hostPlayer != null)
                {
                    return hostPlayer;
                }
                return PhotonNetwork.MasterClient;
            }
        }
        #endregion Private Properties

        #region Inspector Properties

        public GameModel GameModel;
        public ReconnectModel ReconnectModel;
        #endregion Inspector Properties

        #region Public Methods

        /// <summary>
        /// Reports success at once and never invokes OnInitFailed; round state is built later by
        /// InitFinalRound.
        /// </summary>
        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed)
        {
            if (OnInitCompleted != null)
            {
                OnInitCompleted.Invoke(this);
            }
        }
       
        /// <summary>
        /// Each client builds its own FinalRoundData here, but only the host picks a question, sets
        /// TotalQuestions and broadcasts; a non-host's local copy stands until the host's
        /// FinalRoundInitComplete replaces it.
        /// </summary>
        public void InitFinalRound(FinalRoundConfigs finalRoundConfig, bool isHost, int playerId)
        {
            Log("Init Final Round");

            FinalRoundConfig = finalRoundConfig;
            IsHost = isHost;
            var host = string.Empty;
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(PhotonData.hostKey))
            {
                host = (string)PhotonNetwork.CurrentRoom.CustomProperties[PhotonData.hostKey];
            }

            //Calculate Total Time and Animation Speed 
            var ageData = GetAgeData();
            // FinalRoundId is drawn from 10000 to 99998, since Unity's integer Random.Range
            // excludes the maximum. TotalTime is the seconds Timer counts down; with extra time
            // the product is truncated, so Time 45 and AddExtraTime 1.5 give (int)67.5 = 67.
            FinalRoundData = new FinalRoundData
            {
                FinalRoundId = UnityEngine.Random.Range(10000, 99999),
                PlayerId = playerId,
                HostPlayerId = host,
                TotalTime = GameModel.GameData.CurrentPlayer.IsAddExtraTime ? (int)(ageData.Time * GlobalConfigModel.GlobalConfig.AddExtraTime) : ageData.Time,
                AnimationSpeed = ageData.AnimationSpeed,
            };

            if (IsHost)
            {
                //Serve Question
                FinalRoundData.SelectQuestionData = ChooseQuestion();

                if (GameModel != null)
                {
                    var finalRoundAttempt = GameModel.GameData.CurrentPlayer.FinalRoundAttempts;
                    // The correct-answer target comes from QuestionsCounter by attempt number,
                    // clamped to its last entry: with [3, 5, 7], attempt 1 gives 3, attempt 2
                    // gives 5, and attempt 3 or higher gives 7.
                    FinalRoundData.TotalQuestions = finalRoundAttempt >= ageData.QuestionsCounter.Count ? ageData.QuestionsCounter[ageData.QuestionsCounter.Count - 1] : ageData.QuestionsCounter[finalRoundAttempt - 1];
                }

                // RpcTarget.All includes the sender, so the host also passes through
                // FinalRoundInitComplete and ends up holding the same deserialized object as
                // everyone else.
                photonView.RPC(nameof(FinalRoundInitComplete), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Uses the question JSON stored in the Adult config when no game model or game data is
        /// available; otherwise asks GameModel for the next final-round question.
        /// </summary>
        private QuestionData ChooseQuestion()
        {
            if (GameModel == null || GameModel.GameData == null)
            {
                return JsonConvert.DeserializeObject<QuestionData>(FinalRoundConfig.Adult.Question);
            }
            return GameModel.ChooseFinalRoundQuestion();
        }

        /// <summary>
        /// Maps the current player's weighted age to a config bucket; any value other than JUNIOR
        /// or TEEN, including out-of-range numbers, falls to Adult.
        /// </summary>
        private FinalRoundAgeData GetAgeData()
        {
            var weightedAge = GameModel.GameData.CurrentPlayer.WeightedAge;
            switch ((AgeLevel.Age)weightedAge)
            {
                case AgeLevel.Age.JUNIOR:
                    return FinalRoundConfig.Junior;
                case AgeLevel.Age.TEEN:
                    return FinalRoundConfig.Teen;
                default:
                    return FinalRoundConfig.Adult;
            }
        }

        private void SetPhotonRoomCustomProperties(string key, object value)
        {
            var properties = new ExitGames.Client.Photon.Hashtable();
            properties.Add(key, value);
            // Photon merges the given key into the room's existing custom properties, so other
            // keys are kept.
            PhotonNetwork.CurrentRoom.SetCustomProperties(properties);
        }

        private void Log(string message)
        {
            Debug.Log(LogExtenssion.Colored(message, LogColor));
        }

        #endregion Private Methods

        #region Public RPC Methods

        [PunRPC]
        public void FinalRoundInitComplete(string jsonData)
        {
            Log("InitComplete: FinalRound " + jsonData);
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            // Keeping ReconnectModel in step after each broadcast lets a rejoining client restore
            // this state through SetFinalRoundData.
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnInitialized?.Invoke();
        }

        /// <summary>
        /// Only logs; no event is raised and state is left as it is.
        /// </summary>
        [PunRPC]
        public void FinalRoundInitFailed(string error)
        {
            Log("InitFailed: FinalRound");
        }

        /// <summary>
        /// Restores round state and role locally without any RPC or event, as needed before
        /// FinalRoundReconnect or StartFinalRound after a rejoin.
        /// </summary>
        public void SetFinalRoundData(FinalRoundData finalRoundData, bool isHost)
        {
            Log("SetFinalRoundData");
            IsHost = isHost;
            FinalRoundData = finalRoundData;
        }

        /// <summary>
        /// Host-only resume. A scored question advances through UpdateFinalRound. An answer that
        /// was locked but not scored is rebroadcast as OnCompleteQuestion, with correctness
        /// recomputed from the stored answer; this bypasses CompleteQuestion, so the counters are
        /// not changed again. If no answer is stored, nothing is sent.
        /// </summary>
        public void FinalRoundReconnect()
        {
            if (IsHost)
            {
                if (FinalRoundData.IsQuestionCompleted)
                {
                    UpdateFinalRound();
                }
                else
                {
                    if (FinalRoundData.IsAnswerSelected && !string.IsNullOrEmpty(FinalRoundData.SelectedAnswer))
                    {
                        var isCorrectAnswer = FinalRoundData.SelectQuestionData.CorrectAnswer == FinalRoundData.SelectedAnswer;
                        photonView.RPC(nameof(OnCompleteQuestion), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData), isCorrectAnswer);
                    }
                }
            }
        }

        #region StartFinalRound

        /// <summary>
        /// The host starts the countdown and announces the start. A non-host only handles the
        /// rejoin case where the stored data already has the answer locked and no time left, and
        /// raises the timeout event locally.
        /// </summary>
        public void StartFinalRound()
        {
            if (IsHost)
            {
                Log("StartFinalRound");
                // The coroutine's first tick comes one second after this, so the start broadcast
                // goes out before any SyncTimer.
                StartCoroutine(Timer());
                photonView.RPC(nameof(FinalRoundStarted), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
            }
            else
            {
                //reconnect after timeout
                if (FinalRoundData.IsAnswerSelected)
                {
                    if (FinalRoundData.TotalTime <= 0)
                    {
                        Log("StartFinalRound: non-host reconnect, timer ran out");
                        OnFinalRoundTimeOut?.Invoke();
                    }
                }
            }
        }

        [PunRPC]
        public void FinalRoundStarted(string jsonData)
        {
            Log("FinalRoundStarted");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnFinalRoundStarted?.Invoke();
        }
        #endregion StartFinalRound

        #region ServeQuestion
        /// <summary>
        /// Clears the per-question flags before picking, so the broadcast carries an unanswered
        /// question; TotalTime is not reset, so one countdown spans the whole round.
        /// </summary>
        public void ServeQuestion()
        {
            if (IsHost)
            {
                Log("ServeQuestion");
                FinalRoundData.IsQuestionCompleted = false;
                FinalRoundData.IsAnswerSelected = false;
                FinalRoundData.SelectedAnswer = "";
                FinalRoundData.SelectQuestionData = ChooseQuestion();
                photonView.RPC(nameof(ServedQuestion), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
            }
        }

        [PunRPC]
        public void ServedQuestion(string jsonData)
        {
            Log("ServedQuestion");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnServedQuestion?.Invoke();
        }
        #endregion ServeQuestion

        #region SubmitAnswer
        /// <summary>
        /// Both guards run on the caller first so nothing is sent when the answer is already locked
        /// or time is up; the host applies the answer directly, others forward it to HostPlayer.
        /// </summary>
        public void SubmitAnswer(int playerId, string answer)
        {
            if (FinalRoundData.IsAnswerSelected)
            {
                return;
            }

            if (FinalRoundData.TotalTime <= 0)
            {
                //timeout
                return;
            }

            Log("SubmitAnswer: FinalRound");
            if (IsHost)
            {
                SubmitedAnswer(answer);
            }
            else
            {
                photonView.RPC(nameof(SubmitedAnswer), HostPlayer, answer);
            }
        }

        /// <summary>
        /// Runs on the host. The guards are repeated against the host's own state because two
        /// clients may submit before either sees the lock: the first answer to arrive wins, and
        /// later ones are dropped, as are answers arriving after the timer reached zero.
        /// </summary>
        [PunRPC]
        public void SubmitedAnswer(string answer)
        {

            Log("SubmitedAnswer: FinalRound");
            if (FinalRoundData.IsAnswerSelected)
            {
                return;
            }

            if (FinalRoundData.TotalTime <= 0)
            {
                //timeout
                return;
            }
            PhotonNetwork.RemoveBufferedRPCs();

            // Lock and answer are set together before the broadcast, so every client sees the
            // locked state together with the chosen answer.
            FinalRoundData.IsAnswerSelected = true;
            FinalRoundData.SelectedAnswer = answer;
            photonView.RPC(nameof(OnSubmitedAnswer), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
        }

        [PunRPC]
        public void OnSubmitedAnswer(string jsonData)
        {
            Log("OnSubmitedAnswer: FinalRound");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnSelectedAnswer?.Invoke();
        }

        #endregion SubmitAnswer

        #region CompleteQuestion
        /// <summary>
        /// Host-only scoring. A correct answer adds one; a wrong one adds to TotalIncorrectAnswer
        /// and takes one off TotalCorrectAnswer, never below zero. With a target of 3: at 2
        /// correct, a right answer makes 3 and stops the timer; a wrong one makes 1; at 0, a wrong
        /// answer leaves 0.
        /// </summary>
        public void CompleteQuestion()
        {
            if (IsHost)
            {
                Log("CompleteQuestion");
                FinalRoundData.IsQuestionCompleted = true;
                // Exact, case-sensitive string comparison between the stored answer and
                // CorrectAnswer.
                var isCorrectAnswer = FinalRoundData.SelectQuestionData.CorrectAnswer == FinalRoundData.SelectedAnswer;

                if (isCorrectAnswer)
                {
                    FinalRoundData.TotalCorrectAnswer++;
                    if (FinalRoundData.TotalCorrectAnswer >= FinalRoundData.TotalQuestions)
                    {
                        // Stops the Timer once the target is reached, so no further ticks or
                        // timeout follow; this stops every coroutine on this component.
                        StopAllCoroutines();
                    }
                }
                else
                {
                    FinalRoundData.TotalIncorrectAnswer++;
                    FinalRoundData.TotalCorrectAnswer = FinalRoundData.TotalCorrectAnswer > 0 ? FinalRoundData.TotalCorrectAnswer - 1 : 0;
                }

                // Update the player's answered questions and correct answer count
                GameModel?.AnswerFinalRoundQuestion(FinalRoundData.SelectQuestionData, isCorrectAnswer);

                // Correctness travels as its own argument, so listeners need not recompute it from
                // the data.
                photonView.RPC(nameof(OnCompleteQuestion), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData), isCorrectAnswer);
            }
        }

        [PunRPC]
        public void OnCompleteQuestion(string jsonData, bool isCorrectAnswer)
        {
            Log("OnCompleteQuestion: FinalRound");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnCompletedQuestion?.Invoke(isCorrectAnswer);
        }
        #endregion CompleteQuestion

        #region UpdateFinalRound
        /// <summary>
        /// Host-only step after a scored question: below the target it serves the next question,
        /// otherwise it ends the round and stops the timer. FinalRoundUpdated is sent after
        /// ServedQuestion or FinalRoundEnded and carries the resulting data.
        /// </summary>
        public void UpdateFinalRound()
        {
            if (IsHost)
            {
                Log("UpdateFinalRound");
                PhotonNetwork.RemoveBufferedRPCs();
                if (FinalRoundData.TotalCorrectAnswer < FinalRoundData.TotalQuestions)
                {
                    ServeQuestion();
                }
                else
                {
                    EndFinalRound();
                    StopAllCoroutines();
                }
                photonView.RPC(nameof(FinalRoundUpdated), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
            }
        }

        [PunRPC]
        public void FinalRoundUpdated(string jsonData)
        {
            Log("FinalRoundUpdated");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnFinalRoundUpdated?.Invoke();
        }
        #endregion UpdateFinalRound

        #region EndFinalRound

        /// <summary>
        /// IsWinner needs an exact match; when reached through UpdateFinalRound, TotalCorrectAnswer
        /// is already at least TotalQuestions.
        /// </summary>
        public void EndFinalRound()
        {
            if (IsHost)
            {
                Log("EndFinalRound");
                FinalRoundData.IsWinner = FinalRoundData.TotalCorrectAnswer == FinalRoundData.TotalQuestions;
                photonView.RPC(nameof(FinalRoundEnded), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
            }
        }

        [PunRPC]
        public void FinalRoundEnded(string jsonData)
        {
            Log("FinalRoundEnded");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnFinalRoundEnded?.Invoke();
        }
        #endregion EndFinalRound

        #region Complete
        /// <summary>
        /// Last step of the round; receivers clear ReconnectModel's round data, so a later rejoin
        /// has nothing to restore.
        /// </summary>
        public void CompleteFinalRound()
        {
            if (IsHost)
            {
                Log("CompleteFinalRound");
                photonView.RPC(nameof(FinalRoundCompleted), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
            }
        }

        [PunRPC]
        public void FinalRoundCompleted(string jsonData)
        {
            Log("FinalRoundCompleted");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(null);
            OnCompleted?.Invoke();
        }
        #endregion Complete

        #region Timer
        /// <summary>
        /// Runs only on the host, started by StartFinalRound. Each second it decrements TotalTime
        /// and broadcasts the value: from 3 it sends 2, 1, 0 and the loop ends. It then locks
        /// answers so SubmitAnswer and SubmitedAnswer reject input, and broadcasts the timeout.
        /// StopAllCoroutines in CompleteQuestion or UpdateFinalRound skips all of this.
        /// </summary>
        private IEnumerator Timer()
        {
            while (FinalRoundData.TotalTime > 0)
            {
                yield return new WaitForSeconds(1);
                FinalRoundData.TotalTime--;
                photonView.RPC(nameof(SyncTimer), RpcTarget.All, FinalRoundData.TotalTime);
            }
            if (IsHost)
            {
                FinalRoundData.IsAnswerSelected = true;
                photonView.RPC(nameof(FinalRoundTimeout), RpcTarget.All, JsonConvert.SerializeObject(FinalRoundData));
            }
        }

        /// <summary>
        /// Every client stores the remaining seconds both in its data and in the room's custom
        /// properties under finalRoundTimer, so each client writes the same value on each tick.
        /// </summary>
        [PunRPC]
        public void SyncTimer(int timer)
        {
            FinalRoundData.TotalTime = timer;
            SetPhotonRoomCustomProperties(PhotonData.finalRoundTimer, timer);
            OnSyncTimer?.Invoke(FinalRoundData.TotalTime);
        }

        [PunRPC]
        public void FinalRoundTimeout(string jsonData)
        {
            Log("FinalRoundTimeout");
            FinalRoundData = JsonConvert.DeserializeObject<FinalRoundData>(jsonData);
            ReconnectModel?.SetFinalRoundData(FinalRoundData);
            OnFinalRoundTimeOut?.Invoke();
        }
        #endregion Timer

        /// <summary>
        /// Only clears the host role; FinalRoundData and event subscribers are kept.
        /// </summary>
        public void Reset()
        {
            IsHost = false;
        }
        #endregion Public RPC Methods
    }
}
