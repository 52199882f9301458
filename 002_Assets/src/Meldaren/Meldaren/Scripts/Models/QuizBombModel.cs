/*
 * Runs a one-tap chance bonus. During InitBonus every client rolls win or loss against
 * WinProbability and picks a reward index, but only the host's roll is broadcast and becomes the
 * shared state. Tapping the bomb, which is routed to the host, marks it as tapped and starts a
 * countdown. The countdown syncs the remaining seconds to everyone and ends the game at zero. A
 * skip, accepted only before the bomb is tapped, instead stops coroutines and tells every client
 * to skip. Three hidden flags can force the outcome of the next InitBonus. Each received state
 * replaces GameData and is stored as a reconnect snapshot.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Meldaren.Controllers;
using Meldaren.Models.Analytics;

namespace Meldaren.Models
{
    public class QuizBombModel : MonoBehaviourPun, IBonusModel
    {
        readonly string bonusType = "QuizBomb";

        public System.Action OnInitialized { get; set; }
        public System.Action OnBonusGameStarted { get; set; }
        public System.Action OnBonusGameUpdated { get; set; }
        public System.Action OnBonusGameEnded { get; set; }
        public System.Action OnCompleted { get; set; }

        public QuizBombConfig Config;
        public QuizBombData GameData;

        public GameModel GameModel;
        public ReconnectModel ReconnectModel;

        /// <summary>
        /// Receives the countdown seconds left, as stored by SyncTimer.
        /// </summary>
        public System.Action<int> OnSyncCountdownTimer;
        public System.Action OnSkipBonus;
        /// <summary>
        /// These three one-shot flags are read by RewardOverride during the next InitBonus, in the
        /// order win with assists, win with go-to-ring, then loss. Only the flag that is applied
        /// gets cleared.
        /// </summary>
        [HideInInspector]
        public bool OverrideWinAssists;
        [HideInInspector]
        public bool OverrideLossAssists;
        [HideInInspector]
        public bool OverrideWinGoToRing;

        public Color LogColor { get => new Color(155f / 255f, 1, 25f / 255f); }
        public bool IsHost { get; set; }

        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public void InitBonus(BonusConfigBase bonusConfig, bool isHost, int playerId)
        {
            Log("InitBonus: QuizBomb");

            Config = (QuizBombConfig)bonusConfig;

            IsHost = isHost;

            GameData = new QuizBombData() { WinProbability = Config.WinProbability, Rewards = Config.Rewards, PlayerId = playerId };

            // The integer Random.Range excludes its upper bound, so the roll is one of the 101
            // values from 0 to 100. For example, WinProbability 30 wins on 0 to 30, which is 31 of
            // the 101 values.
            int random = Random.Range(0, 101);

            GameData.IsWinner = random <= GameData.WinProbability;

            // This also runs on non-host clients, but their result is replaced when the host's
            // BonusInitComplete arrives.
            GenerateRandomResult();

            if (IsHost)
            {
                photonView.RPC("BonusInitComplete", RpcTarget.All, JsonConvert.SerializeObject(GameData));
                LogAnalytics(GameSessionMetrics.BonusEvent.Presented);
            }

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
        }

        /// <summary>
        /// Result is an index into Rewards, or -1 for a loss. When CheckReward rejects the drawn
        /// index, the method calls itself to draw again. The override flags are already cleared by
        /// then, so the redraw is random.
        /// </summary>
        void GenerateRandomResult()
        {
            if (RewardOverride())
                return;

            if (GameData.IsWinner)
            {
                int random = Random.Range(0, GameData.Rewards.Count);
                if (CheckReward(random))
                {
                    GenerateRandomResult();
                    return;
                }

                GameData.Result = random;
            }
            else
            {
                GameData.Result = -1;
            }
        }

        /// <summary>
        /// Returns true when a flag forced the result. In each forced win, Result is the first
        /// reward whose entry contains the given key.
        /// </summary>
        bool RewardOverride()
        {
            bool isOverwriteResult = true;
            if (OverrideWinAssists)
            {
                isOverwriteResult = true;
                GameData.IsWinner = true;
                GameData.Result = GameData.Rewards.FindIndex(x => x.Contains(Rewards.REWARD_ASSISTS));
                OverrideWinAssists = false;
            }
            else if (OverrideWinGoToRing)
            {
                isOverwriteResult = true;
                GameData.IsWinner = true;
                GameData.Result = GameData.Rewards.FindIndex(x => x.Contains(Rewards.REWARD_GO_TO_RING));
                OverrideWinGoToRing = false;
            }
            else if (OverrideLossAssists)
            {
                isOverwriteResult = true;
                GameData.IsWinner = false;
                GameData.Result = -1;
                OverrideLossAssists = false;
            }
            else
            {
                isOverwriteResult = false;
            }

            return isOverwriteResult;
        }

        /// <summary>
        /// Returns true when the drawn reward must be rejected: it contains go-to-ring while the
        /// current category is a ring, or while the current player has all rings collected. With no
        /// GameModel or no current category, nothing is rejected.
        /// </summary>
        private bool CheckReward(int randomIndex)
        {
            if (GameModel != null && GameModel.GameData.CurrentCategory != null)
            {
                if ( (GameData.Rewards[randomIndex].Contains(Rewards.REWARD_GO_TO_RING) && GameModel.GameData.CurrentCategory.IsRing) ||
                     (GameData.Rewards[randomIndex].Contains(Rewards.REWARD_GO_TO_RING) && GameModel.GameData.CurrentPlayer.AreAllRingsCollected()))
                {
                    return true;
                }
            }
            return false;
        }

        [PunRPC]
        public void BonusInitComplete(string data)
        {
            Log("InitComplete: Quiz Bomb " + data);

            GameData = JsonConvert.DeserializeObject<QuizBombData>(data);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnInitialized?.Invoke();
        }

        [PunRPC]
        public void BonusInitFailed(string error)
        {
            Log("BonusInitFailed: Quiz Bomb");
        }

        public void SetGameData(BonusGameData gameData, bool isHost)
        {
            IsHost = isHost;

            GameData = (QuizBombData)gameData;

            OnInitialized?.Invoke();
        }

        public void StartBonusGame()
        {
            // Only the host broadcasts the start.
            if (IsHost)
            {
                Log("StartBonusGame: Quiz Bomb");

                photonView.RPC("BonusGameStarted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
            }
        }

        [PunRPC]
        public void BonusGameStarted(string jsonData)
        {
            Log("BonusGameStarted: Quiz Bomb");

            GameData = JsonConvert.DeserializeObject<QuizBombData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameStarted?.Invoke();
        }

        /// <summary>
        /// The local guard drops taps made after the bomb is tapped. The host applies a tap
        /// directly and logs the activation; other clients ask the host through BombTriggered.
        /// </summary>
        public void BombTapped(int playerId)
        {
            if (GameData.IsBombTapped)
            {
                return;
            }

            Log("BombTapped: Quiz Bomb");

            if (IsHost)
            {
                UpdateBonusGame();
                LogAnalytics(GameSessionMetrics.BonusEvent.Activated);
            }
            else
            {
                photonView.RPC("BombTriggered", RpcTarget.MasterClient);
            }

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
        }

        [PunRPC]
        public void BombTriggered()
        {
            Log("BonusGameStarted: Quiz Bomb");

            // The host checks again, so two taps arriving close together start only one countdown.
            if (GameData.IsBombTapped)
            {
                return;
            }

            UpdateBonusGame();
        }

        /// <summary>
        /// The flag is set before the countdown and the broadcast, so the broadcast carries
        /// IsBombTapped as true and later taps and skips return early.
        /// </summary>
        public void UpdateBonusGame()
        {
            Log("UpdateBonusGame: Quiz Bomb");

            GameData.IsBombTapped = true;

            StartCoroutine(CountdownTimer());

            photonView.RPC("BonusGameUpdated", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }

        [PunRPC]
        public void BonusGameUpdated(string jsonData)
        {
            Log("BonusGameUpdated: Quiz Bomb");

            GameData = JsonConvert.DeserializeObject<QuizBombData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameUpdated?.Invoke();
        }

        public void EndBonusGame()
        {
            Log("EndBonusGame: Quiz Bomb");

            photonView.RPC("BonusGameEnded", RpcTarget.All, JsonConvert.SerializeObject(GameData));

            LogAnalytics(GameSessionMetrics.BonusEvent.Finished, GameData.IsWinner.ToString());
        }

        [PunRPC]
        public void BonusGameEnded(string jsonData)
        {
            Log("BonusGameEnded: Quiz Bomb");

            GameData = JsonConvert.DeserializeObject<QuizBombData>(jsonData);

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
            Log("BonusCompleted: Quiz Bomb");

            PhotonNetwork.RemoveBufferedRPCs();

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData, true));

            OnCompleted?.Invoke();
        }

        /// <summary>
        /// Sends the starting value at once, then each decrement. For example, CountdownTimer 3
        /// syncs 3, 2, 1 and 0 one second apart, then calls EndBonusGame.
        /// </summary>
        IEnumerator CountdownTimer()
        {
            photonView.RPC("SyncTimer", RpcTarget.All, new int[] { GameData.CountdownTimer });
            while (GameData.CountdownTimer > 0)
            {
                yield return new WaitForSeconds(1f);

                GameData.CountdownTimer--;

                photonView.RPC("SyncTimer", RpcTarget.All, new int[] { GameData.CountdownTimer });
            }
            EndBonusGame();
        }

        [PunRPC]
        public void SyncTimer(int[] time)
        {
            Log("SyncTimer: QuizBomb");

            // Every receiver, the sender included, overwrites its own countdown so its local data
            // matches the synced value.
            GameData.CountdownTimer = time[0];

            OnSyncCountdownTimer?.Invoke(GameData.CountdownTimer);
        }
        /// <summary>
        /// Skipping is refused once the bomb is tapped. The Skipped event is logged only on the
        /// host path.
        /// </summary>
        public void SkipTapped(int playerId)
        {
            if (GameData.IsBombTapped)
            {
                return;
            }

            Log("SkipTapped: Quiz Bomb");

            if (IsHost)
            {
                SkipTriggered();
                LogAnalytics(GameSessionMetrics.BonusEvent.Skipped);
            }
            else
            {
                photonView.RPC("SkipTriggered", RpcTarget.MasterClient);
            }
        }

        private void LogAnalytics(GameSessionMetrics.BonusEvent bonusEvent, string isWinner = "")
        {
            // The metadata name is "is_winner" only when a value is passed in.
            string metaName = isWinner == "" ? "" : "is_winner";
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogBonusEvent(bonusType, bonusEvent, GameModel.GameData, metaName, isWinner);
        }

        [PunRPC]
        public void SkipTriggered()
        {
            Log("SkipTriggered: Quiz Bomb");

            // Cancels any coroutine running on this client before the skip is broadcast.
            StopAllCoroutines();

            photonView.RPC("SkipBonusGame", RpcTarget.All);
        }

        [PunRPC]
        public void SkipBonusGame()
        {
            Log("SkipBonusGame: Quiz Bomb");

            // Leaves GameData unchanged and stores it with the same extra true argument that
            // BonusCompleted uses for its final snapshot.
            OnSkipBonus?.Invoke();

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData, true));
        }

        void Log(string message)
        {
            Debug.Log(message.Colored(LogColor));
        }
    }
}
