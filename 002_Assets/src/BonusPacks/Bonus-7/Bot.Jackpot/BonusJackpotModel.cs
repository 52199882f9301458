/*
 * Runs a three-reel jackpot bonus shared over Photon. InitBonus draws a result and builds reels
 * that each end on it; only the host broadcasts that data, and every client then adopts the host's
 * copy in BonusInitComplete. A spin request is either started directly by the host or sent to the
 * master client, which sets SpinStarted and broadcasts BonusGameStarted. Each client then tweens
 * the reels, and the host's tween completion drives EndBonusGame and CompleteBonus, which awards
 * points. Every state change is also saved to ReconnectModel, so a rejoining client can resume
 * through SetGameData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Meldaren.Models;
using Meldaren.Models.Analytics;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Assertions;
using VoxelBusters.CoreLibrary;

namespace Meldaren.Bonuses.Jackpot
{
    public class BonusJackpotModel : MonoBehaviourPun, IBonusModel
    {
        /// <summary>
        /// Tint for this model's Debug.Log output, applied in Log.
        /// </summary>
        public Color LogColor => new Color(155 / 255f, 255 / 255f, 25 / 255f);
        
        /// <summary>
        /// Base duration; the second and third reels add 0.6s and 1.2s, so the reels take 1.2s,
        /// 1.8s and 2.4s and stop left to right.
        /// </summary>
        private const float REEL_SPIN_TIME = 1.2f;
        public BonusJackpotConfig Config;

        /// <summary>
        /// Raised on every tween update and once more when the game ends, so views can reread each
        /// reel's NormalisedPosition.
        /// </summary>
        public Action OnReelsPositionUpdated;
        public Action OnInitialized { get; set; }
        public Action OnBonusGameStarted { get; set; }
        public Action OnBonusGameEnded { get; set; }
        public Action OnCompleted { get; set; }

        public GameModel GameModel;
        public ReconnectModel ReconnectModel;

        /// <summary>
        /// One-shot flags read by GenerateResult and cleared as soon as they take effect.
        /// </summary>
        [HideInInspector]
        public bool OverrideWin;
        [HideInInspector]
        public bool OverrideLoss;
        
        public bool IsHost { get; set; }
        
        public BonusJackpotGameData GameData;
        /// <summary>
        /// Builds a new list on each access, sorted by Reward from highest to lowest;
        /// GenerateResult searches it by Id.
        /// </summary>
        public List<Symbol> GetRewards => new List<Symbol>(GameData.Symbols.OrderByDescending(s => s.Reward));
        /// <summary>
        /// Reel lengths by index: reel 0 gets 32 symbols, reel 1 gets 45 and reel 2 gets 60;
        /// InitBonus reads indices 0 to 2.
        /// </summary>
        private List<int> SymbolsCount = new List<int> {32, 45, 60};

        /// <summary>
        /// Checked before every other override in GenerateResult and cleared there once read.
        /// </summary>
        [HideInInspector]
        public bool OverrideBonus;
        private Sequence spinSequence;
        
        /// <summary>
        /// Key under which the game data is saved for reconnect and reported to analytics.
        /// </summary>
        private readonly string bonusType = "Jackpot";

        /// <summary>
        /// Reports success at once; this method never calls the failure callback.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public void InitBonus(global::BonusConfigBase bonusConfig, bool isHost, int playerId)
        {
            Log($"InitBonus: Jackpot, isHost: {isHost}");
            // The cast throws if a different config type is passed in.
            Config = (BonusJackpotConfig) bonusConfig;
            Assert.IsNotNull(Config.Symbols, "Jackpot bonus config invalid, missing symbols");
            Assert.IsNotNull(Config.SymbolWinProbabilities, "Jackpot bonus config invalid, missing win probabilities");
            IsHost = isHost;

            var gameData = new BonusJackpotGameData()
            {
                Reels = new List<Reel>()
            };

            gameData.Symbols = Config.Symbols;

            // The result is drawn before the reels are built because each reel's last symbol is
            // set to it; null means a loss.
            Symbol result = GenerateResult(Config);
            gameData.Result = result;

            for (int i = 0; i < 3; i++)
            {
                gameData.Reels.Add(GenerateReel(Config, SymbolsCount[i], result));
            }

            GameData = gameData;

            // RpcTarget.All includes the host, so the host also replaces its GameData with the
            // deserialized copy in BonusInitComplete.
            if (IsHost)
            {
                photonView.RPC("BonusInitComplete", RpcTarget.All, JsonConvert.SerializeObject(GameData));
                LogAnalytics(GameSessionMetrics.BonusEvent.Presented);
            }
            
            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
        }

        /// <summary>
        /// Fills the reel with random symbols, except that the last slot holds resultSymbol when it
        /// is not null. For example, with 32 symbols, indices 0 to 30 are random and index 31 is
        /// the result. On a loss, every slot is random.
        /// </summary>
        private Reel GenerateReel(BonusJackpotConfig config, int symbolsCount, Symbol resultSymbol = null)
        {
            var reel = new Reel {NormalisedPosition = 1f};

            var symbols = new List<Symbol>();

            for (int j = 0; j < symbolsCount; j++)
            {
                if (j == symbolsCount - 1 && resultSymbol != null)
                {
                    symbols.Add(resultSymbol);
                    continue;
                }
                
                Symbol randomSymbol = config.GetRandomSymbol();
                
                symbols.Add(randomSymbol);
            }

            reel.Symbols = symbols;

            return reel;
        }

        /// <summary>
        /// Priority order: OverrideBonus, then OverrideWin, then OverrideLoss, then a random draw.
        /// Returning null means a loss.
        /// </summary>
        private Symbol GenerateResult(BonusJackpotConfig config)
        {
            if (OverrideBonus)
            {
                Symbol overrideSymbol = null;

                // The debug value "lose" forces a loss and clears both the value and the flag.
                if (SROptions.Current.OverrideJackpotResult == "lose")
                {
                    SROptions.Current.OverrideJackpotResult = string.Empty;
                    OverrideBonus = false;
                    return null;
                }
                
                // Any other non-empty value is treated as a symbol Id; if nothing matches, the
                // code falls through to the checks below.
                if (SROptions.Current.OverrideJackpotResult != String.Empty)
                {
                    overrideSymbol = GetRewards.Find(s => s.Id == SROptions.Current.OverrideJackpotResult);
                    SROptions.Current.OverrideJackpotResult = string.Empty;
                }

                OverrideBonus = false;

                if (overrideSymbol != null)
                {
                    overrideSymbol.IsJackpot = config.JackpotSymbol.Id == overrideSymbol.Id;
                    return overrideSymbol;
                }
            }
            
            if (OverrideWin)
            {
                OverrideWin = false;
                Symbol overrideSymbol = null;
                // Picks uniformly among the config symbols, ignoring SymbolWinProbabilities.
                overrideSymbol = config.Symbols[UnityEngine.Random.Range(0, config.Symbols.Count)];
                overrideSymbol.IsJackpot = config.JackpotSymbol.Id == overrideSymbol.Id;
                return overrideSymbol;
            }
            
            if (OverrideLoss)
            {
                OverrideLoss = false;
                return null;
            }
            
            // WinProbability is treated as a percentage. For example, 25 wins when the roll in 0
            // to 100 is at most 25; a value of 100 always wins.
            bool doesWin = UnityEngine.Random.Range(0, 100f) <= config.WinProbability;

            if (!doesWin)
            {
                return null;
            }

            Symbol symbol = null;
            
            // Weights are sorted in ascending order, and the cumulative walk below picks a symbol
            // in proportion to its weight.
            List<BonusJackpotConfig.SymbolWinProbability> sortedProbabilities =
                config.SymbolWinProbabilities.OrderBy(p => p.Probability).ToList();

            float probabilitiesSum = 0;
            
            for (int i = 0; i < sortedProbabilities.Count; i++)
            {
                probabilitiesSum += sortedProbabilities[i].Probability;
            }

            float size = UnityEngine.Random.Range(0f, probabilitiesSum);

            float leftSpan = 0;
            // Example: weights 10, 30 and 60 give a sum of 100. A roll of 35 fails against the
            // running total of 10, then passes against 40, so the second entry's Id is chosen.
            for (int i = 0; i < sortedProbabilities.Count; i++)
            {
                leftSpan += sortedProbabilities[i].Probability;

                if (size < leftSpan)
                {
                    symbol = config.Symbols.Find(s => s.Id == sortedProbabilities[i].Id);
                    break;
                }
            }

            // The jackpot flag is set by comparing the chosen Id with the config's JackpotSymbol.
            symbol.IsJackpot = config.JackpotSymbol.Id == symbol.Id;
            return symbol;
        }

        /// <summary>
        /// Runs on every client, replacing any locally generated data with the host's serialized
        /// copy before raising OnInitialized.
        /// </summary>
        [PunRPC]
        public void BonusInitComplete(string jsonData)
        {
            Log($"BonusInitComplete: Jackpot {jsonData}");
            GameData = JsonConvert.DeserializeObject<BonusJackpotGameData>(jsonData);
            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
            OnInitialized?.Invoke();
        }
        
        [PunRPC]
        public void BonusInitFailed(string error)
        {
            Log($"BonusInitFailed: Jackpot {error}");
        }

        /// <summary>
        /// Reconnect path: adopts stored data without any RPC or new draw.
        /// </summary>
        public void SetGameData(global::BonusGameData gameData, bool isHost)
        {
            IsHost = isHost;
            GameData = (BonusJackpotGameData)gameData;
            OnInitialized?.Invoke();
        }

        /// <summary>
        /// SpinStarted makes repeated calls no-ops. A non-host cannot start the game itself, so it
        /// asks the master client.
        /// </summary>
        public void StartSpin()
        {
            if (GameData.SpinStarted)
            {
                return;
            }
            
            Log($"Spin: Jackpot");

            if (IsHost)
            {
                StartBonusGame();
                LogAnalytics(GameSessionMetrics.BonusEvent.Activated);
            }
            else
            {
                photonView.RPC("Spinned", RpcTarget.MasterClient);
            }
        }

         [PunRPC]
        public void Spinned()
        {
            if (GameData.SpinStarted)
            {
                return;
            }
            
            Log($"BonusGameStarted: Jackpot");
            StartBonusGame();
        }
        
        /// <summary>
        /// SpinStarted is set before serializing, so both the reconnect copy and the broadcast copy
        /// carry it.
        /// </summary>
        public void StartBonusGame()
        {
            Log($"StartBonusGame: Jackpot");
            GameData.SpinStarted = true;
            
            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
            photonView.RPC("BonusGameStarted", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }
        
        /// <summary>
        /// Every client animates locally. The tween getters and setters read GameData through the
        /// field, so they act on the copy assigned just above.
        /// </summary>
        [PunRPC]
        public void BonusGameStarted(string jsonData)
        {
            Log($"BonusGameStarted: Jackpot");
            GameData = JsonConvert.DeserializeObject<BonusJackpotGameData>(jsonData);

            spinSequence = DOTween.Sequence();
            var easing = Ease.OutSine;

            // Join starts all three tweens together, and their different durations make the reels
            // stop one after another.
            spinSequence
                .Append(DOTween.To(() => GameData.Reels[0].NormalisedPosition, x => GameData.Reels[0].NormalisedPosition = x, GameData.Reels[0].NormalisedStopPosition, REEL_SPIN_TIME)
                    .SetEase(easing))
                .Join(DOTween.To(() => GameData.Reels[1].NormalisedPosition, x => GameData.Reels[1].NormalisedPosition = x, GameData.Reels[1].NormalisedStopPosition, REEL_SPIN_TIME + 0.6f)
                    .SetEase(easing))
                .Join(DOTween.To(() => GameData.Reels[2].NormalisedPosition, x => GameData.Reels[2].NormalisedPosition = x, GameData.Reels[2].NormalisedStopPosition, REEL_SPIN_TIME + 1.2f)
                    .SetEase(easing))
                .OnUpdate(() => OnReelsPositionUpdated?.Invoke())
                .OnComplete(() =>
                {
                    // Only the host ends the game, so BonusGameEnded is broadcast once even though
                    // every client runs the tween.
                    if (IsHost)
                    {
                        EndBonusGame();
                    }
                });

            
            OnBonusGameStarted?.Invoke();
        }

        public void UpdateBonusGame()
        {
        }
        
        /// <summary>
        /// Replaces the data and saves it for reconnect; no event is raised.
        /// </summary>
        [PunRPC]
        public void BonusGameUpdated(string jsonData)
        {
            GameData = JsonConvert.DeserializeObject<BonusJackpotGameData>(jsonData);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
        }

        /// <summary>
        /// IsResultRevealed is set before serializing, so clients receive it with the final data.
        /// </summary>
        public void EndBonusGame()
        {
            Log($"EndBonusGame: Jackpot");
            GameData.IsResultRevealed = true;
            photonView.RPC("BonusGameEnded", RpcTarget.All, JsonConvert.SerializeObject(GameData));
        }

        [PunRPC]
        public void BonusGameEnded(string jsonData)
        {
            Log($"BonusGameEnded: Jackpot");
            GameData = JsonConvert.DeserializeObject<BonusJackpotGameData>(jsonData);
            
            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData));
            
            // Kill(true) completes the sequence, so any reels still moving jump to their stop
            // positions; the explicit update event that follows refreshes the views.
            spinSequence?.Kill(true);
            OnReelsPositionUpdated?.Invoke();
            OnBonusGameEnded?.Invoke();
        }

        /// <summary>
        /// Host only. Points are added when a result exists and it is the jackpot or has a nonzero
        /// reward. For a loss, analytics record prize "0" and is_jackpot "False".
        /// </summary>
        public void CompleteBonus()
        {
            if (IsHost)
            {
                if (GameData.Result != null && (GameData.Result.IsJackpot || GameData.Result.Reward != 0))
                {
                    GameModel?.AddPoints(GameData.Result.Reward);
                }
                photonView.RPC("BonusCompleted", RpcTarget.All, JsonConvert.SerializeObject(GameData));

                var prize = 0;
                var isJackkpot = false;

                if (GameData.Result != null)
                {
                    prize = GameData.Result.Reward;
                    isJackkpot = GameData.Result.IsJackpot;
                }
                
                LogAnalytics(GameSessionMetrics.BonusEvent.Finished, isJackkpot.ToString(), prize.ToString());
            }
        }

        [PunRPC]
        public void BonusCompleted(string jsonData)
        {
            Log($"BonusCompleted: Jackpot");
            PhotonNetwork.RemoveBufferedRPCs(0);

            ReconnectModel?.SetBonusData(new BonusData(bonusType, GameData, true));
            OnCompleted?.Invoke();
        }

        /// <summary>
        /// A dimension name is sent only when its value is non-empty. Presented and Activated send
        /// both pairs empty, while Finished sends, for example, is_jackpot "True" and prize "500".
        /// GameModel must be set, because its GameData is read.
        /// </summary>
        private void LogAnalytics(GameSessionMetrics.BonusEvent bonusEvent, string isJackpot = "", string prize = "") 
        {
            string dimension01 = isJackpot == "" ? "" : "is_jackpot";
            string dimension02 = prize == "" ? "" : "prize";
        
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogBonusEvent(
                this.bonusType,
                bonusEvent,
                GameModel.GameData,
                dimension01,
                isJackpot,
                dimension02,
                prize);
        }

        private void Log(string message)
        {
            Debug.Log(message.Colored(LogColor));
        }
    }
}
