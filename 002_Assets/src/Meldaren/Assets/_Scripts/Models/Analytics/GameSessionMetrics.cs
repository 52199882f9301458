/*
 * Defines game-session analytics entry points and private helpers that turn setup and game state
 * into plain arrays and serialized strings for event payloads. Player age levels, category names
 * and ids, and local versus remote player ids are read from GameSetupData, GameData and the
 * remote-player dictionary. GetRemotePlayersIds produces the id array that GetLocalPlayersIds
 * removes from the selected players. Per-player values and collected ring colors are serialized
 * through Serialization.SerializeObject, and CalculateQuestionRemainingTime adjusts a ring's
 * remaining time for the extra-time assist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models.Analytics
{
    public class GameSessionMetrics
    {
        /// <summary>
        /// Writes to the Unity console with a fixed class tag in front of the message.
        /// </summary>
        private void Log(string message)
        {
            Debug.LogFormat("[Analytics.GameSessionMetrics] {0}", message);
        }

        public void LogSharedJoinCodeEvent()
        {
        }

        public void LogGameStartedEvent(GameSetupData gameSetupData, GameData gameData, Dictionary<int, string> remotePlayers)
        {
        }

        private AgeLevel.Age[] GetPlayersAgeLevel(GameSetupData gameSetupData)
        {
            // A null setup, a null player list or an empty one all give an empty array instead of
            // throwing.
            if (gameSetupData?.SelectedPlayers == null || !gameSetupData.SelectedPlayers.Any())
                return Array.Empty<AgeLevel.Age>();
		
            // Each player gives the first entry of its Ages, or the enum's default value when that
            // player has no ages, so the result has one entry per selected player.
            return gameSetupData.SelectedPlayers
                .Select(player => player.Ages.FirstOrDefault())
                .ToArray();
        }

        /// <summary>
        /// Names are added in the order of gameData.Categories, matching GetSelectedCategoriesIds
        /// index for index.
        /// </summary>
        private string[] GetSelectedCategories(GameData gameData)
        {
            var selectedCategories = new List<string>();
            foreach (var category in gameData.Categories)
            {
                selectedCategories.Add(category.Category);
            }
            return selectedCategories.ToArray();
        }

        /// <summary>
        /// Same traversal as GetSelectedCategories, so position i in both arrays describes the same
        /// category.
        /// </summary>
        private int[] GetSelectedCategoriesIds(GameData gameData)
        {
            var selectedCategories = new List<int>();
            foreach (var category in gameData.Categories)
            {
                selectedCategories.Add(category.Id);
            }
            return selectedCategories.ToArray();
        }

        /// <summary>
        /// Keeps, in selection order, each selected player whose UserId is not among the remote
        /// ids; for example, selected ids 1, 2, 3 with remote ids [2] give [1, 3].
        /// </summary>
        private int[] GetLocalPlayersIds(GameSetupData gameSetupData, int[] remotePlayersIds)
        {
            var localPlayers = new List<int>();
            foreach (var target in gameSetupData.SelectedPlayers)
            {
                var isRemotePlayer = remotePlayersIds.Contains(target.UserId);
                if (!isRemotePlayer) localPlayers.Add(target.UserId);
            }
            return localPlayers.ToArray();
        }
        
        /// <summary>
        /// A null dictionary gives an empty array, so every selected player then counts as local.
        /// </summary>
        private int[] GetRemotePlayersIds(Dictionary<int, string> remotePlayers)
        {
            if (remotePlayers == null)
            {
                return Array.Empty<int>();
            }
            
            return remotePlayers.Select(keyValuePair => keyValuePair.Key).ToArray();
        }
        
        public void LogGameFinishedEvent(GameData gameData)
        {
        }

        /// <summary>
        /// Applies the selector to each player in gameData.Players order and serializes the
        /// resulting list into one string.
        /// </summary>
        private string GetAllPlayersProperty<TProperty>(GameData gameData, Func<Player, TProperty> selector)
        {
            return Serialization.SerializeObject(gameData.Players.Select(selector).ToList());
        }

        /// <summary>
        /// Produces a nested list with one array of ring colors per player, in player order, before
        /// serialization.
        /// </summary>
        private string GetAllPlayersCollectedRings(GameData gameData)
        {
            return Serialization.SerializeObject(gameData.Players.Select(player => player.CollectedRings.Select(r => r.Color).ToArray()).ToList());
        }

        public void LogBoardTypeSelected(GameData gameData, Board.Type board)
        {
        }

        public void LogGameAborted(GameData gameData)
        {
        }

        private void LogNewGameCategoryPicked(GameData gameData, CategoryData category)
        {
        }

        /// <summary>
        /// Starts from the ring's remaining time and, only for the extra-time assist, subtracts
        /// GameModel.AssistExtraTimeSeconds; for example, 25 seconds left with a 10-second assist
        /// gives 15.
        /// </summary>
        private int CalculateQuestionRemainingTime(string assistName, GameModel gameModel, int ringRemainingTime, bool isRingQuestion)
        {
            int remainingTime = 0;
            remainingTime = ringRemainingTime;
            if (assistName.Equals(Constants.ASSIST_EXTRA_TIME))
            {
                remainingTime -= gameModel.AssistExtraTimeSeconds;
            }
            return remainingTime;
        }

        public void LogAssistUsed(string assistName, GameModel gameModel, string ringType = "none", int ringRemainingTime = 0)
        {
        }

        /// <summary>
        /// Stages of a bonus that LogBonusEvent receives as its event name.
        /// </summary>
        public enum BonusEvent
        {
            Presented,
            Activated,
            Finished,
            Skipped
        }

        public void LogBonusEvent(string bonusType, BonusEvent eventName, GameData gameData, string metaName = "meta", string metaValue = "", string metaBName = "metaB", string metaBValue = "")
        {
        }

        public void LogDiceRolled(int diceResult, GameData gameData)
        {
        }

        public void LogInteractionOutOfTurnAttempted(GameModel gameModel, string localUserId)
        {
        }

        public void LogVirtualBoardCategorySelected(GameModel gameModel, int categoryId)
        {
        }

        public void LogVirtualBoardSpacePicked(GameModel gameModel, int index, int categoryId, string type, string ringColor)
        {
        }

        public void LogVirtualBoardTurnTimedOut(GameModel gameModel)
        {
        }
    }
}
