/*
 * Runs a networked spin-the-wheel bonus over Photon. The host picks the winning option and stop
 * angle in InitBonus and broadcasts the whole SpinWheelData as JSON. Each later state change
 * (lever pulled, update, end, completion) is also sent by RPC to all clients, which replace their
 * GameData with the received copy. Control runs from InitBonus through PullLever, which is
 * forwarded to the master client when not host, into StartBonusGame, then EndBonusGame and
 * CompleteBonus. Every received state is handed to ReconnectModel, and listeners follow progress
 * through the OnInitialized, OnBonusGameStarted, OnBonusGameEnded, OnWheelAngleUpdated and
 * OnCompleted callbacks.
 */
using System;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Photon.Pun;
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Models.Analytics;
using UnityEngine;

namespace Meldaren.Models
{
    public class SpinWheelModel : MonoBehaviourPun, IBonusModel
    {
        public Action<float> OnWheelAngleUpdated;

        public SpinWheelConfig Config;
        public SpinWheelData GameData;
        public GameModel GameModel;
        public ReconnectModel ReconnectModel;
        public AnimationCurve SpinCurve;
        
        private const float SPIN_TIME = 14f;
        
        /// <summary>
        /// One-shot switches read by RewardOverride in the order assists, go-to-ring, bad luck; the
        /// first one set forces the result and is then cleared.
        /// </summary>
        [HideInInspector]
        public bool OverrideWinAssists;
        
        [HideInInspector]
        public bool OverrideWinGoToRing;
        
        [HideInInspector]
        public bool OverrideBadLuck;

        public Action OnInitialized { get; set; }
        public Action OnBonusGameStarted { get; set; }
        public Action OnBonusGameEnded { get; set; }
        public Action OnCompleted { get; set; }

        public Color LogColor => new Color(155f / 255f, 1f, 25f / 255f);

        public bool IsHost { get; set; }

        /// <summary>
        /// Type key passed both to ReconnectModel's BonusData and to analytics.
        /// </summary>
        private readonly string bonusType = "SpinWheel";

        /// <summary>
        /// Needs no setup, so it reports completion at once.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Every caller rolls a result and stop angle locally, but only the host broadcasts them.
        /// BonusInitComplete then replaces GameData on all clients, so the host's roll is the one
        /// that counts.
        /// </summary>
        public void InitBonus(BonusConfigBase bonusConfig, bool isHost, int playerId)
        {
            Log("InitBonus: Spin The Wheel");

            Config = (SpinWheelConfig)bonusConfig;
            IsHost = isHost;

            GameData = new SpinWheelData()
            {
                Options = Config.Options,
                IsLeverPulled = false,
                PlayerId = playerId,
                IsResultRevealed = false
            };

            // Must come before GetWheelStopAngle, which reads GameData.Result.
            GenerateRandomResult();
            
            GameData.WheelStopAngle = GetWheelStopAngle(GameData);

            if (IsHost)
            {
                photonView.RPC("BonusInitComplete", RpcTarget.All, JsonConvert.SerializeObject(GameData));
                LogAnalytics(Analytics.GameSessionMetrics.BonusEvent.Presented);
            }
            // Runs for host and non-host alike, storing the locally rolled data until
            // BonusInitComplete overwrites it.
            this.ReconnectModel?.SetBonusData(new BonusData(this.bonusType, this.GameData));
        }

        /// <summary>
        /// Rolls a uniform index over Options and re-rolls recursively while CheckReward rejects
        /// it. A forced result from RewardOverride skips both the roll and the check.
        /// </summary>
        private void GenerateRandomResult()
        {
            if (RewardOverride()) return;
            var index = UnityEngine.Random.Range(0, GameData.Options.Count);
            if (CheckReward(index))
            {
                GenerateRandomResult();
                return;
            }
            GameData.Result = index;
        }

        private bool RewardOverride()
        {
            bool hasResult = true;
            if (OverrideWinAssists)
            {
                hasResult = true;
                GameData.Result = GameData.Options.FindIndex(x => x.Contains(Rewards.REWARD_ASSISTS));
                OverrideWinAssists = false;
            }
            else if (OverrideWinGoToRing)
            {
                hasResult = true;
                GameData.Result = GameData.Options.FindIndex(x => x.Contains(Rewards.REWARD_GO_TO_RING));
                OverrideWinGoToRing = false;
            }
            else if(OverrideBadLuck)
            {
                hasResult = true;
                GameData.Result = GameData.Options.FindIndex(x => x.Contains(Rewards.REWARD_LOSE));
                OverrideBadLuck = false;
            }
            else
            {
                hasResult = false;
            }

            return hasResult;
        }

        /// <summary>
        /// Rejects an option containing REWARD_GO_TO_RING when the current category IsRing or the
        /// current player AreAllRingsCollected. With no GameModel assigned, nothing is rejected.
        /// </summary>
        private bool CheckReward(int randomIndex)
        {
            if (GameModel != null)
            {
                if (((GameData.Options[randomIndex].Contains(Rewards.REWARD_GO_TO_RING) && GameModel.GameData.CurrentCategory.IsRing) || 
                    (GameData.Options[randomIndex].Contains(Rewards.REWARD_GO_TO_RING) && GameModel.GameData.CurrentPlayer.AreAllRingsCollected())))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Runs on every client, host included, replacing GameData with the host's serialized copy
        /// before raising OnInitialized.
        /// </summary>
        [PunRPC]
        public void BonusInitComplete(string data)
        {
            Log("InitComplete: Spin The Wheel " + data);
            GameData = JsonConvert.DeserializeObject<SpinWheelData>(data);

            this.ReconnectModel?.SetBonusData(new BonusData(this.bonusType, this.GameData));
            OnInitialized?.Invoke();
        }

        [PunRPC]
        public void BonusInitFailed(string error)
        {
            Log("BonusInitFailed: Spin The Wheel");
        }

        /// <summary>
        /// Sets the data directly, with no RPC and no new roll, then raises OnInitialized as
        /// BonusInitComplete does.
        /// </summary>
        public void SetGameData(BonusGameData gameData,  bool isHost)
        {
            IsHost = isHost;
            GameData = (SpinWheelData)gameData;
            OnInitialized?.Invoke();
        }

        /// <summary>
        /// Ignored once GameData has IsLeverPulled, so repeat pulls after BonusGameStarted has
        /// arrived do nothing. The host starts the game itself and logs Activated; other clients
        /// ask the master client through PulledLever.
        /// </summary>
        public void PullLever(int playerId)
        {
            if (GameData.IsLeverPulled) return;
            
            Log("PullLever: Spin The Wheel");
            if (IsHost)
            {
                StartBonusGame();
                
                LogAnalytics(Analytics.GameSessionMetrics.BonusEvent.Activated);
            }
            else
            {
                photonView.RPC("PulledLever", RpcTarget.MasterClient);
            }
        }

        [PunRPC]
        public void PulledLever()
        {
            Log("BonusGameStarted: Spin The Wheel");
            StartBonusGame();
        }
        
        /// <summary>
        /// Flags the lever as pulled and the result as hidden, stores that state, then broadcasts
        /// it so every client's GameData matches before OnBonusGameStarted runs.
        /// </summary>
        public void StartBonusGame()
        {
            Log("StartBonusGame: Spin The Wheel");
            
            GameData.IsLeverPulled = true;
            GameData.IsResultRevealed = false;
            this.ReconnectModel?.SetBonusData(new BonusData(this.bonusType, this.GameData));
            
            photonView.RPC("BonusGameStarted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }

        [PunRPC]
        public void BonusGameStarted(string jsonData)
        {
            Log("BonusGameStarted: Spin The Wheel");
            
            GameData = JsonConvert.DeserializeObject<SpinWheelData>(jsonData);
            this.ReconnectModel?.SetBonusData(new BonusData(this.bonusType, this.GameData));
            OnBonusGameStarted?.Invoke();
        }

        /// <summary>
        /// Builds a negative angle that lands inside the result's section after four extra turns.
        /// With 8 options and Result 2, sections are 45° wide and the section centre is 90°. The 4°
        /// edge margin limits the random offset to [-18.5, 18.5], so an offset of 10 gives -90 + 10
        /// - 1440 = -1520.
        /// </summary>
        private float GetWheelStopAngle(SpinWheelData gameData)
        {
            float spaceBetweenSections = 360f / gameData.Options.Count;
            float stopAngleFromResult = gameData.Result * spaceBetweenSections;
            // Keeps the random stop point 4° in from each border of the section.
            float edgeOffset = 4;
            float randomAngleWithinOption = UnityEngine.Random.Range(-spaceBetweenSections * 0.5f + edgeOffset, spaceBetweenSections * 0.5f - edgeOffset);
            
            float stopAngle = -stopAngleFromResult + randomAngleWithinOption;

            float fullSpins = 360f * 4;
            return stopAngle - fullSpins;
        }
        
        /// <summary>
        /// Rebroadcasts the current GameData unchanged so clients resync; receivers raise no
        /// callback.
        /// </summary>
        public void UpdateBonusGame()
        {
            Log("UpdateBonusGame: Spin The Wheel");
            
            photonView.RPC("BonusGameUpdated", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }

        [PunRPC]
        public void BonusGameUpdated(string jsonData)
        {
            Log("BonusGameUpdated: Spin The Wheel");
            
            GameData = JsonConvert.DeserializeObject<SpinWheelData>(jsonData);
            this.ReconnectModel?.SetBonusData(new BonusData(this.bonusType, this.GameData));
        }
        
        /// <summary>
        /// Marks the result revealed and sends it. BonusGameEnded passes WheelStopAngle to
        /// OnWheelAngleUpdated before raising OnBonusGameEnded.
        /// </summary>
        public void EndBonusGame()
        {
            Log("EndBonusGame: Spin The Wheel");
            
            GameData.IsResultRevealed = true;
            photonView.RPC("BonusGameEnded", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }
        
        [PunRPC]
        public void BonusGameEnded(string jsonData)
        {
            Log("BonusGameEnded: Spin The Wheel");
            
            GameData = JsonConvert.DeserializeObject<SpinWheelData>(jsonData);
            this.ReconnectModel?.SetBonusData(new BonusData(this.bonusType, this.GameData));
            OnWheelAngleUpdated?.Invoke(GameData.WheelStopAngle);
            OnBonusGameEnded?.Invoke();
        }

        /// <summary>
        /// Only the host sends the completion RPC and logs Finished with GameData.GetReward(); on
        /// other clients the call does nothing.
        /// </summary>
        public void CompleteBonus()
        {
            if (IsHost)
            {
                photonView.RPC("BonusCompleted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
                LogAnalytics(Analytics.GameSessionMetrics.BonusEvent.Finished, GameData.GetReward());
            }
        }

        [PunRPC]
        public void BonusCompleted(string jsonData)
        {
            Log("BonusCompleted: Spin The Wheel");
            
            // Clears buffered Photon RPCs before the completed state is stored with the true flag
            // and OnCompleted fires.
            PhotonNetwork.RemoveBufferedRPCs();
            this.ReconnectModel?.SetBonusData(new BonusData(this.bonusType, this.GameData, true));
            OnCompleted?.Invoke();
        }
        
        /// <summary>
        /// An empty reward gives an empty reward type; any other reward gives "reward". Reads
        /// GameModel.GameData, so GameModel must be assigned.
        /// </summary>
        private void LogAnalytics(Analytics.GameSessionMetrics.BonusEvent bonusEvent, string reward = "")
        {
            string rewardType = reward == "" ? "" : "reward";
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogBonusEvent(this.bonusType, bonusEvent, this.GameModel.GameData, rewardType, reward);
        }

        private void Log(string message)
        {
            Debug.Log(message.Colored(LogColor));
        }
    }
}
