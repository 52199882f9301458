/*
 * Builds one localized line that sums up the standings after a round and passes it to the given
 * callback. The score compared is CollectedPoints in Points games and the CollectedRings count
 * otherwise. If every player has the same score, a tie line is used. Otherwise the gap between the
 * top two players picks a large-margin or slim-margin line prefixed with the leader's name, or a
 * falling-behind line prefixed with the last player's name. Each line is a random key from a
 * Constants array, translated through LocalizationManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Meldaren.Data;
using static Meldaren.Data.Game;
using Meldaren.Models.Localization;
using Meldaren.Managers;
using UnityEngine;
using Random = UnityEngine.Random;
using Type = Meldaren.Data.Game.Type;

namespace Meldaren.Models
{
    public class PostRoundMessagesModel : MonoBehaviour, IModel
    {
        public GameModel GameModel;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// The callback is invoked synchronously at the end, once per call.
        /// </summary>
        public void GetPostRoundMessage(Action<string> OnGetPostRoundMessage)
        {
            string message = "";
                if (GameModel.GameData.GameType == Type.Points)
                {
                    // True only when at least two distinct point totals exist. With no players, or
                    // with all totals equal, the tie message is used.
                    if (GameModel.GameData.Players.Select(x => x.CollectedPoints).Distinct().Skip(1).Any()) {
                        List<Player> sortedPlayers = GameModel.GameData.Players.OrderByDescending(p => p.CollectedPoints).ToList();

                        int spread = sortedPlayers[0].CollectedPoints;
                        // The bound i < 2 means only the runner-up is subtracted, so spread is
                        // first place minus second place. If the top two tie in a larger group,
                        // the spread is 0.
                        for (int i = 1; i < sortedPlayers.Count && i < 2; i++)
                        {
                            spread -= sortedPlayers[i].CollectedPoints;
                        }
                        // Gap as a percent of the leader's points: 50 vs 30 gives 40 (large
                        // margin), 50 vs 38 gives 24 (slim), and 50 vs 42 gives 16 (falling
                        // behind). Exactly 30 counts as large; exactly 20 falls to the last
                        // branch.
                        float percentage = (float)spread/ (float) sortedPlayers[0].CollectedPoints * 100f;
                        if(percentage >=30)
                        {
                            // Random.Range with int bounds excludes the upper bound, so any index
                            // of the array can be picked.
                            message = sortedPlayers[0].Name + " - " + LocalizationManager.GetTranslation(Constants.Post_Round_Message_CaseTie_Win_LargeMargin[Random.Range(0, Constants.Post_Round_Message_CaseTie_Win_LargeMargin.Length)]);
                        }
                        else if(percentage > 20)
                        {
                            message = sortedPlayers[0].Name + " - " + LocalizationManager.GetTranslation(Constants.Post_Round_Message_CaseTie_Win_SlimMargin[Random.Range(0, Constants.Post_Round_Message_CaseTie_Win_SlimMargin.Length)]);
                        }
                        else
                        {
                            // Names the last player in descending order, the one with the lowest
                            // score, rather than the leader.
                            message = sortedPlayers[sortedPlayers.Count - 1].Name + " - " + LocalizationManager.GetTranslation(Constants.Post_Round_Message_Case_FallingBehind[Random.Range(0, Constants.Post_Round_Message_Case_FallingBehind.Length)]);
                        }
                    }
                    else
                    {
                        message = LocalizationManager.GetTranslation(Constants.Post_Round_Message_CaseTie[Random.Range(0, Constants.Post_Round_Message_CaseTie.Length)]);
                    }
                }
                else
                {
                    // Same tie test, applied to the number of collected rings.
                    if (GameModel.GameData.Players.Select(x => x.CollectedRings.Count).Distinct().Skip(1).Any())
                    {
                        List<Player> sortedPlayers = GameModel.GameData.Players.OrderByDescending(p => p.CollectedRings.Count).ToList();

                        int spread = sortedPlayers[0].CollectedRings.Count;
                        for (int i = 1; i < sortedPlayers.Count && i < 2; i++)
                        {
                            spread -= sortedPlayers[i].CollectedRings.Count;
                        }
                        int levelOfSpread = spread;
                        // Ring gaps are absolute: 3 or more is a large margin and exactly 2 is
                        // slim. A gap of 1, or 0 when the top two tie, gives the falling-behind
                        // line. The gap is never negative because the list is sorted in descending
                        // order.
                        if(levelOfSpread >=3)
                        {
                            message = sortedPlayers[0].Name + " - " + LocalizationManager.GetTranslation(Constants.Post_Round_Message_CaseTie_Win_LargeMargin[Random.Range(0, Constants.Post_Round_Message_CaseTie_Win_LargeMargin.Length)]);
                        }
                        else if(levelOfSpread == 2)
                        {
                            message = sortedPlayers[0].Name + " - " + LocalizationManager.GetTranslation(Constants.Post_Round_Message_CaseTie_Win_SlimMargin[Random.Range(0, Constants.Post_Round_Message_CaseTie_Win_SlimMargin.Length)]);
                        }
                        else
                        {
                            message = sortedPlayers[sortedPlayers.Count - 1].Name + " - " + LocalizationManager.GetTranslation(Constants.Post_Round_Message_Case_FallingBehind[Random.Range(0, Constants.Post_Round_Message_Case_FallingBehind.Length)]);
                        }
                    }
                    else
                    {
                        message = LocalizationManager.GetTranslation(Constants.Post_Round_Message_CaseTie[Random.Range(0, Constants.Post_Round_Message_CaseTie.Length)]);
                    }
                }
                OnGetPostRoundMessage?.Invoke(message);
            
        }
    }
}
