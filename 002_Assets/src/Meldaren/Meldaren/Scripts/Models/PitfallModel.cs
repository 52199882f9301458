/*
 * Runs a timed single-question bonus over Photon. The host builds the authoritative PitfallData,
 * serializes it to JSON and broadcasts it through RPCs, and every receiver replaces its local
 * GameData with the received copy. The flow is: InitBonus picks the question, PopulatedQuestion
 * starts the round and its timer, answers from any client reach the host through SubmitAnswer and
 * SubmitedAnswer, and EndBonusGame and CompleteBonus close the round. Each received state is also
 * handed to ReconnectModel, so SetGameData can later restore a client from it. If the timer runs
 * out before an answer arrives, the round is scored as lost.
 */
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Meldaren.Models.Analytics;
using Photon.Pun;
using System.Collections;
using UnityEngine;

namespace Meldaren.Models
{
    public class PitfallModel : MonoBehaviourPun, IBonusModel
    {
        /// <summary>
        /// Type key attached to every BonusData snapshot and analytics event sent from this model.
        /// </summary>
        readonly string bonusType = "Pitfall";

        public System.Action OnInitialized { get; set; }
        public System.Action OnBonusGameStarted { get; set; }
        public System.Action OnBonusGameUpdated { get; set; }
        public System.Action OnBonusGameEnded { get; set; }
        public System.Action OnCompleted { get; set; }

        public PitfallConfig Config;
        public PitfallData GameData;

        public GameModel GameModel;
        public ReconnectModel ReconnectModel;
        public PhotonModel PhotonModel;
        /// <summary>
        /// Receives the total seconds and the current progress fraction, which runs from 0 to 1.
        /// </summary>
        public System.Action<int, float> OnSyncTimer;

        public Color LogColor { get => new Color(155f / 255f, 1, 25f / 255f); }
        public bool IsHost { get; set; }

        /// <summary>
        /// There is no asynchronous setup, so success is reported at once and OnInitFailed is never
        /// called.
        /// </summary>
        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Runs on every client, but only the host chooses the question and broadcasts. A non-host
        /// keeps a GameData with no question until BonusInitComplete replaces it.
        /// </summary>
        public void InitBonus(BonusConfigBase bonusConfig, bool isHost, int playerId)
        {
            Log("InitBonus: Pitfall");

            Config = (PitfallConfig)bonusConfig;

            IsHost = isHost;

            // TotalTime, taken from Config.Timer, is the number of seconds over which the Timer
            // coroutine spreads progress from 0 to 1.
            GameData = new PitfallData() { PlayerId = playerId, TotalTime = Config.Timer};

            if (IsHost)
            {
                if (GameModel != null)
                {
                    GameData.QuestionData = GameModel.ChoosePitfallQuestion();
                }
                else
                {
                    // Used only when no GameModel is assigned; the question then comes from JSON
                    // stored in the config.
                    GameData.QuestionData = JsonConvert.DeserializeObject<QuestionData>(Config.Question);
                }

                // The RPC targets All, so the host also receives it and swaps in the deserialized
                // copy of its own data.
                photonView.RPC("BonusInitComplete", RpcTarget.All, JsonConvert.SerializeObject(GameData));
                LogAnalytics(GameSessionMetrics.BonusEvent.Presented, "meta");
            }

            // On a non-host, this snapshot is stored before the question has arrived;
            // BonusInitComplete stores a full snapshot later.
            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
        }

        [PunRPC]
        public void BonusInitComplete(string data)
        {
            Log("InitComplete: Pitfall " + data);

            GameData = JsonConvert.DeserializeObject<PitfallData>(data);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnInitialized?.Invoke();
        }

        [PunRPC]
        public void BonusInitFailed(string error)
        {
            Log("BonusInitFailed: Pitfall");
        }

        /// <summary>
        /// Restores a stored state instead of running InitBonus. Passing another bonus's data makes
        /// the cast throw. Firing OnSyncTimer lets the UI resume at the saved progress.
        /// </summary>
        public void SetGameData(BonusGameData gameData, bool isHost)
        {
            IsHost = isHost;

            GameData = (PitfallData)gameData;

            OnInitialized?.Invoke();
            OnSyncTimer?.Invoke(GameData.TotalTime, GameData.Timer);
        }

        /// <summary>
        /// Called once the question is populated. Only the host starts the round and logs the
        /// question id.
        /// </summary>
        public void PopulatedQuestion()
        {
            if (IsHost)
            {
                StartBonusGame();
                LogAnalytics(GameSessionMetrics.BonusEvent.Activated, "question_id", GameData.QuestionData.QuestionMasterID.ToString());
            }
        }

        public void StartBonusGame()
        {
            Log("StartBonusGame: Pitfall");

            // The coroutine starts before the broadcast. Each tick it reads the GameData field, so
            // it uses whichever object the RPC has just swapped in.
            StartCoroutine(Timer(GameData.TotalTime));

            ReconnectModel?.SetBonusData(new BonusData(bonusType,GameData));

            photonView.RPC("BonusGameStarted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }

        [PunRPC]
        public void BonusGameStarted(string jsonData)
        {
            Log("BonusGameStarted: Pitfall");

            GameData = JsonConvert.DeserializeObject<PitfallData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameStarted?.Invoke();

            // If the received state already records an answer, the flag is cleared so that
            // SubmitAnswer's guard lets the answer through and it is replayed through the normal
            // scoring path.
            if (GameData.IsAnswerSelected)
            {
                GameData.IsAnswerSelected = false;
                SubmitAnswer(GameData.SelectedAnswer);
            }
        }

        /// <summary>
        /// The local flag blocks repeat submits on this client. The host checks the flag again in
        /// SubmitedAnswer, because other clients learn of an answer only from a later broadcast.
        /// </summary>
        public void SubmitAnswer(string answer)
        {
            if (GameData.IsAnswerSelected)
            {
                return;
            }

            Log("SubmitAnswer: Pitfall");

            if (IsHost)
            {
                SubmitedAnswer(answer);
            }
            else
            {
                photonView.RPC("SubmitedAnswer", RpcTarget.MasterClient, answer);
            }
        }

        [PunRPC]
        public void SubmitedAnswer(string answer)
        {
            Log("SubmitedAnswer: Pitfall");

            if (GameData.IsAnswerSelected)
            {
                return;
            }

            // Stops the Timer coroutine so that a timeout cannot overwrite a result that has
            // already been scored.
            StopAllCoroutines();

            GameData.IsAnswerSelected = true;
            GameData.SelectedAnswer = answer;

            // Scoring is an exact, case-sensitive string comparison with CorrectAnswer.
            GameData.IsWinner = GameData.QuestionData.CorrectAnswer == answer;

            GameModel?.AnswerPitfallQuestion(GameData.QuestionData);

            UpdateBonusGame();
        }

        /// <summary>
        /// Broadcasts the host's current state. It is called after an answer is scored or when time
        /// runs out.
        /// </summary>
        public void UpdateBonusGame()
        {
            Log("UpdateBonusGame: Pitfall");

            photonView.RPC("BonusGameUpdated", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }


        [PunRPC]
        public void BonusGameUpdated(string jsonData)
        {
            Log("BonusGameUpdated: Pitfall");

            GameData = JsonConvert.DeserializeObject<PitfallData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameUpdated?.Invoke();
        }

        public void EndBonusGame()
        {
            // Only the host ends the round; calls on other clients do nothing.
            if (IsHost)
            {
                Log("EndBonusGame: Pitfall");

                photonView.RPC("BonusGameEnded", RpcTarget.All, JsonConvert.SerializeObject(GameData));

                LogAnalytics(GameSessionMetrics.BonusEvent.Finished, "is_winner", GameData.IsWinner.ToString());
            }
        }

        [PunRPC]
        public void BonusGameEnded(string jsonData)
        {
            Log("BonusGameEnded: Pitfall");

            GameData = JsonConvert.DeserializeObject<PitfallData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameEnded?.Invoke();
        }

        public void CompleteBonus()
        {
            if (IsHost)
            {
                photonView.RPC("BonusCompleted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
            }
        }

        [PunRPC]
        public void BonusCompleted(string jsonData)
        {
            Log("BonusCompleted: Pitfall");

            PhotonNetwork.RemoveBufferedRPCs();

            // The extra true argument sets this final snapshot apart from the in-progress ones
            // stored by the earlier RPCs.
            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData, true));

            OnCompleted?.Invoke();
        }

        /// <summary>
        /// Progress ticks once per second and resumes from the existing GameData.Timer. For
        /// example, with totalTime 10 each tick adds 0.1, and the loop keeps going while the value
        /// is still at or below 1. It therefore ends after about 10 or 11 waits, depending on float
        /// rounding near 1.
        /// </summary>
        IEnumerator Timer(int totalTime)
        {
            float syncTime = 1;
            float increaseTimeAmount = (1f / totalTime) * syncTime;
            photonView.RPC("SyncTimer", RpcTarget.All, totalTime, GameData.Timer);
            while (GameData.Timer <= 1)
            {
                GameData.Timer += increaseTimeAmount;

                // Each tick's progress is stored only locally. Other clients learn the timer state
                // only from the SyncTimer call made at the start.
                ReconnectModel?.SetBonusTimeData(new BonusData(bonusType, GameData));

                yield return new WaitForSeconds(syncTime);
            }
            // A timeout marks the round as answered and lost, so a late SubmitedAnswer returns
            // early.
            GameData.IsAnswerSelected = true;
            GameData.IsWinner = false;

            UpdateBonusGame();
        }

        [PunRPC]
        public void SyncTimer(int totalTimer, float currentTime)
        {
            Log("SyncTimer: Pitfall");

            OnSyncTimer?.Invoke(totalTimer, currentTime);
        }

        public void Reset()
        {
            StopAllCoroutines();
        }

        private void LogAnalytics(GameSessionMetrics.BonusEvent bonusEvent, string metaName = "meta", string metaValue = "")
        {
            // Every event needs GameModel.GameData, so without a GameModel analytics are skipped.
            if (GameModel == null)
            {
                return;
            }

            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogBonusEvent(bonusType, bonusEvent, GameModel.GameData, metaName, metaValue);
        }

        void Log(string message)
        {
            Debug.Log(message.Colored(LogColor));
        }
    }
}
