/*
 * Decides each turn whether to start a bonus mini-game and which one, then hands the matching
 * global config and the current player's UserId to that bonus model. CheckForBoosts first honours
 * the inspector debug flags, otherwise asks BonusSelector; any started boost sets boostGiven, and
 * two seconds later CheckBoostGivenOrNot raises OnNoBoostGiven if none was. InitSelector must run
 * before CheckForBoosts, since it creates the selector; it can restore selector state from
 * reconnect data, which GetBonusSelectorReconnectData reads back. SetBoostData routes restored
 * bonus data to the right model by type name.
 */
using Meldaren.Bonuses.Jackpot;
using Meldaren.Data;
using System;
using System.Linq;
using UnityEngine;

namespace Meldaren.Models
{
    public class BoostsModel : MonoBehaviour, IModel
    {
        #region Public Properties
        /// <summary>
        /// Bonus models started by the Boosts methods and fed restored data by SetBoostData; each
        /// must be assigned before it is used.
        /// </summary>
        public SpinWheelModel SpinWheelModel;
        public BonusJackpotModel BonusJackpotModel;
        public QuizBombModel QuizBombModel;
        public PitfallModel PitfallModel;
        public PointsGrabModel PointsGrabModel;
        #endregion Public Properties

        #region Inspector Properties
        /// <summary>
        /// Reset at the start of each CheckForBoosts, set by any Boosts method, and read two
        /// seconds later by CheckBoostGivenOrNot.
        /// </summary>
        private bool boostGiven;
        
        /// <summary>
        /// Each flag forces its boost on the next CheckForBoosts and is then cleared, so it applies
        /// to one turn only.
        /// </summary>
        [Header("Debug options to force boosts")]
        public bool SpinTheWheelBoost;
        public bool JackpotBoost;
        public bool QuizBombBoost;
        public bool PitfallBoost;
        public bool PointsGrabBoost;
        public bool PreQuestionBoost;
        public bool OverrideBonusFrequency;
        /// <summary>
        /// Raised two seconds after a CheckForBoosts that started no boost.
        /// </summary>
        public Action OnNoBoostGiven;
        /// <summary>
        /// Raised for the pre-question boost, which starts no bonus model of its own.
        /// </summary>
        public Action OnPreQuestionBoost;
        #endregion Inspector Properties

        #region Private Properties

        private int lastBoostQuestionIndex;
        private BonusSelector bonusSelector;
        #endregion Private Properties

        /// <summary>
        /// Bonus Probability
        /// </summary>
        [HideInInspector] public float BonusProbabilityValue;

        #region Public methods

        /// <summary>
        /// Read from the global config on each access; InitSelector passes it to the BonusSelector.
        /// </summary>
        public BonusConfig BonusConfig => GlobalConfigModel.GlobalConfig.BonusesConfig;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }
        
        /// <summary>
        /// Debug flags take precedence; otherwise BonusSelector picks. A forced boost returns early
        /// without scheduling the two-second check, since a boost was given in that case.
        /// InitSelector must have run first.
        /// </summary>
        public void CheckForBoosts(GameData gameData, int questionAsked)
        {
            boostGiven = false;

            if (BonusesOverride(gameData))
            {
                return;
            }

            // Select may return null, which is handled as a turn with no boost.
            var bonusSelected = bonusSelector.Select();

            if (bonusSelected != null)
            {
                // Ids are compared exactly; an unknown id is only logged, leaves boostGiven false
                // and so leads to OnNoBoostGiven.
                if (bonusSelected.Id == "spinToWin")
                {
                    SpinTheWheelBoosts(gameData);
                }
                else if (bonusSelected.Id == "pitfall")
                {
                    PitfallBoosts(gameData);
                }
                else if (bonusSelected.Id == "pointsgrab")
                {
                    PointsGrabBoosts(gameData);
                }
                else if (bonusSelected.Id == "quizbomb")
                {
                    QuizBombBoosts(gameData);
                }
                else if (bonusSelected.Id == "jackpot")
                {
                    JackpotBoosts(gameData);
                }
                else if (bonusSelected.Id == "prequestion")
                {
                    PreQuestionBoosts(gameData);
                }
                else
                {
                    Debug.Log("Unknown bonus id " + bonusSelected.Id);
                }
            }
            else
            {
                Debug.Log("No bonus selected");
            }
            
            // The check is deferred so it reads boostGiven after this call returns; another
            // CheckForBoosts within those two seconds resets the flag the pending check will read.
            Invoke(nameof(CheckBoostGivenOrNot), 2f);
            
            return;
        }

        /// <summary>
        ///  Check if any debugging properties in inspector are enabled, this overrides the automatic bonus frequency
        /// </summary>
        /// <param name="gameData"></param>
        /// <returns></returns>
        private bool BonusesOverride(GameData gameData)
        {
            // Flags are tested in a fixed order: spin wheel, jackpot, quiz bomb, pitfall, points
            // grab, pre-question. Only the first set flag fires per call, and the others stay set
            // for later calls.
            bool result = true;
            // If any debugging properties are enabled in the inspector, override the bonus frequency and force the given boost
            if (SpinTheWheelBoost)
            {
                SpinTheWheelBoosts(gameData);
                SpinTheWheelBoost = false;
            }
            else if (JackpotBoost)
            {
                JackpotBoosts(gameData);
                JackpotBoost = false;
            }
            else if (QuizBombBoost)
            {
                QuizBombBoosts(gameData);
                QuizBombBoost = false;
            }
            else if (PitfallBoost)
            {
                PitfallBoosts(gameData);
                PitfallBoost = false;
            }
            else if (PointsGrabBoost)
            {
                PointsGrabBoosts(gameData);
                PointsGrabBoost = false;
            }
            else if (PreQuestionBoost)
            {
                PreQuestionBoosts(gameData);
                PreQuestionBoost = false;
            }
            else
            {
                // No overrides enabled. Return false to calculate bonus frequency normally
                result = false;
            }

            return result;
        }
        #endregion Public methods

        #region Boost Logic
        /// <summary>
        /// Called when a SpinTheWheel boost should be given.
        /// Sets the boostGiven variable
        /// </summary>
        private void SpinTheWheelBoosts(GameData gameData)
        {
            boostGiven = true;
            // ToList builds a new list, so the ring filtering below leaves the global config's
            // options untouched.
            var stwConfig = new SpinWheelConfig()
            {
                Options = GlobalConfigModel.GlobalConfig.SpinWheelConfig.Options.ToList()
            };
            
            // On ring categories, every option whose text contains the lose or go-to-ring reward
            // is dropped, and a lose entry is put before each remaining one, so half the wheel
            // loses: [A, LOSE, B, RING] becomes [LOSE, A, LOSE, B].
            if (gameData.CurrentCategory.IsRing)
            {
                var normalStwOptions = stwConfig.Options
                    .Where(x => !x.Contains(Rewards.REWARD_LOSE) && !x.Contains(Rewards.REWARD_GO_TO_RING))
                    .ToList();
                // Capacity is twice the kept options, one lose entry for each.
                var ringStwOptions = new System.Collections.Generic.List<string>(normalStwOptions.Count * 2);
                foreach (var option in normalStwOptions)
                {
                    ringStwOptions.Add(Rewards.REWARD_LOSE);
                    ringStwOptions.Add(option);
                }
                stwConfig.Options = ringStwOptions;
            }
            
            SpinWheelModel.InitBonus(stwConfig, true, gameData.CurrentPlayer.UserId);
        }

        /// <summary>
        /// Called when a Jackpot boost should be given.
        /// Sets the boostGiven variable
        /// </summary>
        private void JackpotBoosts(GameData gameData)
        {
            boostGiven = true;
            BonusJackpotModel.InitBonus(GlobalConfigModel.GlobalConfig.JackpotConfig, true, gameData.CurrentPlayer.UserId);
        }

        /// <summary>
        /// Called when a QuizBomb boost should be given.
        /// Sets the boostGiven variable
        /// </summary>
        private void QuizBombBoosts(GameData gameData)
        {
            boostGiven = true;
            QuizBombModel.InitBonus(GlobalConfigModel.GlobalConfig.QuizBombConfig, true, gameData.CurrentPlayer.UserId);
        }

        /// <summary>
        /// Called when a Pitfall boost should be given.
        /// Sets the boostGiven variable
        /// </summary>
        private void PitfallBoosts(GameData gameData)
        {
            boostGiven = true;
            PitfallModel.InitBonus(GlobalConfigModel.GlobalConfig.PitfallConfig, true, gameData.CurrentPlayer.UserId);
        }

        /// <summary>
        /// Called when a PointsGrab boost should be given.
        /// Sets the boostGiven variable
        /// </summary>
        private void PointsGrabBoosts(GameData gameData)
        {
            boostGiven = true;
            PointsGrabModel.InitBonus(GlobalConfigModel.GlobalConfig.PointsGrabConfig, true, gameData.CurrentPlayer.UserId);
        }

        /// <summary>
        /// Called when a PreQuestion boost should be given.
        /// Sets the boostGiven variable
        /// </summary>
        private void PreQuestionBoosts(GameData gameData)
        {
            // Only raises the event; no bonus model is started here.
            OnPreQuestionBoost?.Invoke();
            boostGiven = true;
        }
        #endregion Boost Logic

        private void CheckBoostGivenOrNot()
        {
            if (!boostGiven)    //if boost is selectect & should never receive the boost.. OnNoBoostGiven() will be called to update the % 
            {
                OnNoBoostGiven?.Invoke();
            }
        }

        #region Bonus Events
        /// <summary>
        /// Routes restored bonus data by type name. These names differ from the selector ids, with
        /// GrabBucks going to PointsGrabModel; unmatched types, pre-question included, are ignored.
        /// </summary>
        public void SetBoostData(BonusData bonusData, bool isHost)
        {
            if (bonusData.BonusType == "SpinWheel")
            {
                SpinWheelModel.SetGameData(bonusData.SpinWheelData, isHost);
            }
            else if (bonusData.BonusType == "Jackpot")
            {
                BonusJackpotModel.SetGameData(bonusData.BonusJackpotGameData, isHost);
            }
            else if (bonusData.BonusType == "QuizBomb")
            {
                QuizBombModel.SetGameData(bonusData.QuizBombData, isHost);
            }
            else if (bonusData.BonusType == "Pitfall"){
                PitfallModel.SetGameData (bonusData.PitfallData, isHost);
            }
            else if (bonusData.BonusType == "GrabBucks"){
                PointsGrabModel.SetGameData (bonusData.PointsGrabData, isHost);
            }
        }
        #endregion  Bonus Events
        
        #region Reconnection support

        /// <summary>
        /// Always builds a new selector from the game data and BonusConfig. With reconnect data it
        /// restores PreviousRound and replaces either turn collection only when the stored one is
        /// not null; if the stored selector data is null, the fresh selector is kept and nothing is
        /// logged.
        /// </summary>
        public void InitSelector(GameData gameData, ReconnectData reconnectData)
        {
            bonusSelector = new BonusSelector(gameData, BonusConfig);

            if (reconnectData != null)
            {
                var data = reconnectData.SyncData.BonusSelectorData;
                if (data != null)
                {
                    bonusSelector.PreviousRound = data.PreviousRound;
                    if (data.GivenEvenTurns != null)
                    {
                        bonusSelector.GivenEvenTurns = data.GivenEvenTurns;
                    }
                    if (data.GivenOddTurns != null)
                    {
                        bonusSelector.GivenOddTurns = data.GivenOddTurns;
                    }
                    Debug.Log("Initialised BonusSelector with reconnection data");
                }
            }
            else
            {
                Debug.Log("Initialised BonusSelector");
            }
        }
        
        /// <summary>
        /// Reads the three selector fields that InitSelector restores, for storing in reconnect
        /// data; InitSelector must have run first.
        /// </summary>
        public BonusSelectorReconnectData GetBonusSelectorReconnectData()
        {
            return new BonusSelectorReconnectData()
            {
                PreviousRound = bonusSelector.PreviousRound,
                GivenEvenTurns = bonusSelector.GivenEvenTurns,
                GivenOddTurns = bonusSelector.GivenOddTurns
            };
        }
        
        #endregion
    }
}
