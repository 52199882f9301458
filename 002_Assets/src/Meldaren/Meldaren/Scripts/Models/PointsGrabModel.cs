/*
 * Runs a timed coin-collecting bonus. A set number of numbered slots each hold a normal or a rare
 * coin, and each collected coin adds its reward to one shared point total. The host owns the
 * authoritative PointsGrabData and broadcasts it as JSON. Collect requests go from any client to
 * the host. The host scores the coin, rolls a new one, tells everyone to hide the slot, and after
 * RespawnTime tells everyone to show it again. A one-second countdown on the host syncs the
 * remaining time and ends the game at zero. CompleteBonus then adds the total to GameModel. Every
 * received state is stored in ReconnectModel so that SetGameData can restore it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Meldaren.Models.PowerChargeMeter;
using Meldaren.Controllers;
using Meldaren.Models.Analytics;

namespace Meldaren.Models
{
    public class PointsGrabModel : MonoBehaviourPun, IBonusModel
    {
        readonly string bonusType = "GrabBucks";

        /// <summary>
        /// Host-side set of slot ids whose coin has been collected but not yet respawned. It is not
        /// part of GameData, so it is neither broadcast nor restored on reconnect.
        /// </summary>
        readonly HashSet<int> respawningSlots = new HashSet<int>();

        public System.Action OnInitialized { get; set; }
        public System.Action OnBonusGameStarted { get; set; }
        public System.Action OnBonusGameUpdated { get; set; }
        public System.Action OnBonusGameEnded { get; set; }
        public System.Action OnCompleted { get; set; }

        public PointsGrabConfig Config;
        public PointsGrabData GameData;

        public GameModel GameModel;
        public ReconnectModel ReconnectModel;

        /// <summary>
        /// Receives the remaining game seconds. The two handlers below receive the id of the slot
        /// that was hidden or shown.
        /// </summary>
        public System.Action<float> OnSyncTimer;
        public System.Action<int> OnCoinDestroyed;
        public System.Action<int> OnCoinRespawned;

        public Color LogColor { get => new Color(155f / 255f, 1, 25f / 255f); }
        public bool IsHost { get; set; }

        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public void InitBonus(BonusConfigBase bonusConfig, bool isHost, int playerId)
        {
            Log("InitBonus: GrabBucks");

            Config = (PointsGrabConfig)bonusConfig;

            IsHost = isHost;
            // Cleared so that slots still locked from an earlier round cannot block collection in
            // this one.
            respawningSlots.Clear();

            GameData = new PointsGrabData()
            {
                GameTime = Config.GameTime,
                SpinSpeed = Config.SpinSpeed,
                CoinsCount = Config.CoinsCount,
                RareCoinProbability = Config.RareCoinProbability,
                CoinReward = Config.CoinReward,
                RareCoinReward = Config.RareCoinReward,
                RespawnTime = Config.RespawnTime
            };

            for (int i = 0; i < GameData.CoinsCount; i++)
            {
                // Slot ids are 1-based and CollectedCoin looks slots up by Id, not by list index.
                // For example, CoinsCount 5 gives ids 1 to 5.
                GameData.Slots.Add(new CoinSlot(i+1));
            }

            // Only the host rolls the coins. Other clients keep empty slots until
            // BonusInitComplete replaces their GameData.
            if (IsHost)
            {
                for (int i = 0; i < GameData.Slots.Count; i++)
                {
                    GameData.Slots[i].Coin = GenerateCoin();
                }

                photonView.RPC("BonusInitComplete", RpcTarget.All, JsonConvert.SerializeObject(GameData));
            }

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            // Unlike the calls inside the host branch, this runs on every client.
            LogAnalytics(GameSessionMetrics.BonusEvent.Presented);

        }

        [PunRPC]
        public void BonusInitComplete(string data)
        {
            Log("InitComplete: GrabBucks " + data);

            GameData = JsonConvert.DeserializeObject<PointsGrabData>(data);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnInitialized?.Invoke();
        }

        [PunRPC]
        public void BonusInitFailed(string error)
        {
            Log("BonusInitFailed: GrabBucks");
        }

        public void SetGameData(BonusGameData gameData, bool isHost)
        {
            IsHost = isHost;

            GameData = (PointsGrabData)gameData;

            OnInitialized?.Invoke();
        }

        /// <summary>
        /// Called once the slots are populated. Only the host starts the game and logs the
        /// activation.
        /// </summary>
        public void PopulateCoinSlots()
        {
            if (IsHost)
            {
                StartBonusGame();
                LogAnalytics(GameSessionMetrics.BonusEvent.Activated);
            }
        }

        public void StartBonusGame()
        {
            Log("StartBonusGame: GrabBucks");

            // The countdown runs on the client that calls this method and is started before the
            // start broadcast goes out.
            StartCoroutine(Timer());

            photonView.RPC("BonusGameStarted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }

        [PunRPC]
        public void BonusGameStarted(string jsonData)
        {
            Log("BonusGameStarted: GrabBucks");

            GameData = JsonConvert.DeserializeObject<PointsGrabData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameStarted?.Invoke();
        }


        /// <summary>
        /// Routes a collect request to the host, which is the only client that scores coins.
        /// </summary>
        public void CollectCoin(int playerId, int slotId)
        {
            Log("CollectCoin: GrabBucks");

            if (IsHost)
            {
                CollectedCoin(slotId);
            }
            else
            {
                photonView.RPC("CollectedCoin", RpcTarget.MasterClient, slotId);
            }
        }

        [PunRPC]
        public void CollectedCoin(int slotId)
        {
            Log("CollectedCoin: GrabBucks");

            // Find returns null when no slot has this id.
            CoinSlot slot = GameData.Slots.Find(x => x.Id == slotId);

            // The first collect of a slot adds its id and goes on. Any further collect of the same
            // slot before RespawnCoin removes the id returns here, so each spawned coin scores
            // exactly once.
            if (!respawningSlots.Add(slotId))
            {
                return;
            }

            // For example, with CoinReward 10 and RareCoinReward 50, collecting a normal coin and
            // then a rare one gives a total of 60.
            GameData.TotalCollectedPoints += slot.Coin.CoinType == CoinType.Rare ? GameData.RareCoinReward : GameData.CoinReward;

            DestroyCoin(slot.Id);

            // The replacement coin is rolled while the slot is hidden, so the respawned coin may
            // be of a different type. Clients receive it with the broadcast below.
            slot.SetCoinData(GenerateCoin());

            StartCoroutine(RespawnCoin(slot.Id));

            UpdateBonusGame();
        }

        public void DestroyCoin(int slotId)
        {
            Log("DestroyCoin: GrabBucks");

            photonView.RPC("DestroyedCoin", RpcTarget.All, slotId);
        }

        [PunRPC]
        public void DestroyedCoin(int slotId)
        {
            Log("DestroyedCoin: GrabBucks");

            OnCoinDestroyed?.Invoke(slotId);
        }

        /// <summary>
        /// After RespawnTime seconds, the slot id is released before the show broadcast, so the
        /// coin can be collected as soon as it reappears. Stopping all coroutines cancels any
        /// respawn still waiting.
        /// </summary>
        public IEnumerator RespawnCoin(int slotId)
        {
            Log("RespawnCoin: GrabBucks");

            yield return new WaitForSeconds(GameData.RespawnTime);

            respawningSlots.Remove(slotId);

            photonView.RPC("RespawnedCoin", RpcTarget.All, slotId);
        }

        [PunRPC]
        public void RespawnedCoin(int slotId)
        {
            Log("RespawnedCoin: GrabBucks");

            OnCoinRespawned?.Invoke(slotId);
        }

        public void UpdateBonusGame()
        {
            Log("UpdateBonusGame: GrabBucks");

            photonView.RPC("BonusGameUpdated", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }


        [PunRPC]
        public void BonusGameUpdated(string jsonData)
        {
            Log("BonusGameUpdated: GrabBucks");

            GameData = JsonConvert.DeserializeObject<PointsGrabData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameUpdated?.Invoke();
        }

        public void EndBonusGame()
        {
            Log("EndBonusGame: GrabBucks");

            photonView.RPC("BonusGameEnded", RpcTarget.All, JsonConvert.SerializeObject(GameData));

            LogAnalytics(GameSessionMetrics.BonusEvent.Finished, GameData.TotalCollectedPoints.ToString());
        }

        [PunRPC]
        public void BonusGameEnded(string jsonData)
        {
            Log("BonusGameEnded: GrabBucks");

            GameData = JsonConvert.DeserializeObject<PointsGrabData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));

            OnBonusGameEnded?.Invoke();
        }

        public void CompleteBonus()
        {
            if (IsHost)
            {
                // Points are added to the game once, on the host, before the completion broadcast.
                GameModel?.AddPoints(GameData.TotalCollectedPoints);
                photonView.RPC("BonusCompleted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
            }
        }

        [PunRPC]
        public void BonusCompleted(string jsonData)
        {
            Log("BonusCompleted: GrabBucks");

            PhotonNetwork.RemoveBufferedRPCs();

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData, true));

            OnCompleted?.Invoke();
        }

        /// <summary>
        /// For example, GameTime 30 gives 30 one-second waits and syncs the values 29 down to 0.
        /// Once the value reaches 0 the loop exits. Clients see the time only through OnSyncTimer;
        /// their GameData.GameTime changes only when a later broadcast replaces GameData.
        /// </summary>
        IEnumerator Timer()
        {
            while (GameData.GameTime > 0)
            {
                yield return new WaitForSeconds(1f);
                GameData.GameTime--;

                ReconnectModel?.SetBonusTimeData(new BonusData(bonusType, GameData));

                photonView.RPC("SyncTimer", RpcTarget.All, GameData.GameTime);
            }

            if (IsHost)
            {
                // Cancels the RespawnCoin coroutines still pending, so no coin reappears after the
                // game has ended.
                StopAllCoroutines();
                EndBonusGame();
            }
        }

        [PunRPC]
        public void SyncTimer(float timer)
        {
            Log("SyncTimer: GrabBucks");

            OnSyncTimer?.Invoke(timer);
        }

        public void Reset()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Random.Range with float bounds includes both ends, so RareCoinProbability acts as a
        /// percentage. For example, 20 gives about a one-in-five chance of a rare coin, and 100
        /// always gives a rare one.
        /// </summary>
        Coin GenerateCoin()
        {
            Coin coin = new Coin();

            bool isRare = Random.Range(0f, 100f) <= GameData.RareCoinProbability;

            coin.CoinType = isRare ? CoinType.Rare : CoinType.Normal;

            return coin;
        }

        private void LogAnalytics(GameSessionMetrics.BonusEvent bonusEvent, string prize = "")
        {
            // The metadata name is "points" only when a value is passed in.
            string metaName = prize == "" ? "" : "points";
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogBonusEvent(bonusType, bonusEvent, GameModel.GameData, metaName, prize);
        }

        void Log(string message)
        {
        }
    }
}
