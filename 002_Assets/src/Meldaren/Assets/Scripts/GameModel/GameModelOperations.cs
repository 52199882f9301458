using System.Collections.Generic;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models
{
    /// <summary>
    /// The question book-keeping split out of GameModel. GameModel's MoveCurrentQuestionToAnswered,
    /// MoveQuestionToAnswered and AddToAnsweredFinalRoundQuestions clear the question's per-turn state and call these,
    /// which move the question between the game data's pools so that it is never served again in this game.
    /// </summary>
    public class GameModelOperations
    {
        private readonly QuestionSelector questionSelector;

        public GameModelOperations(QuestionSelector questionSelector)
        {
            this.questionSelector = questionSelector;
        }

        /// <summary>The current question leaves the current category's unanswered and spent pools for its answered pile.</summary>
        public void MoveCurrentQuestionToAnswered(GameData gameData)
        {
            if (gameData.CurrentQuestion == null || gameData.CurrentCategory == null)
                return;

            MoveToAnswered(gameData, gameData.CurrentQuestion, gameData.CurrentCategory.Category);
        }

        /// <summary>
        /// The question leaves its pools for the answered pile: of the given category, or, without one, of the current
        /// category; during the final round, without a category, the final-round pools and the player's answered list.
        /// </summary>
        public void MoveQuestionToAnswered(GameData gameData, QuestionData questionData, string categoryKey)
        {
            if (questionData == null)
                return;

            if (string.IsNullOrEmpty(categoryKey) && gameData.IsFinalRound)
            {
                RemoveById(gameData.UnansweredFinalRoundQuestions, questionData);
                RemoveById(gameData.SpentFinalRoundQuestions, questionData);
                AddToAnsweredFinalRoundQuestions(gameData, questionData);
                return;
            }

            if (string.IsNullOrEmpty(categoryKey))
            {
                if (gameData.CurrentCategory == null)
                    return;
                categoryKey = gameData.CurrentCategory.Category;
            }

            MoveToAnswered(gameData, questionData, categoryKey);
        }

        /// <summary>The current player's list of answered final-round questions gains the question, once.</summary>
        public void AddToAnsweredFinalRoundQuestions(GameData gameData, QuestionData questionData)
        {
            if (questionData == null || gameData.CurrentPlayer == null)
                return;

            var answered = gameData.CurrentPlayer.AnsweredFinalRoundQuestions;
            if (answered == null)
                answered = gameData.CurrentPlayer.AnsweredFinalRoundQuestions = new List<QuestionData>();

            if (!answered.Exists(q => q.QuestionMasterID == questionData.QuestionMasterID))
                answered.Add(questionData);
        }

        private void MoveToAnswered(GameData gameData, QuestionData questionData, string categoryKey)
        {
            if (string.IsNullOrEmpty(categoryKey))
                return;

            if (gameData.UnansweredQuestions != null && gameData.UnansweredQuestions.TryGetValue(categoryKey, out var unanswered))
                RemoveById(unanswered, questionData);

            if (gameData.SpentQuestions != null && gameData.SpentQuestions.TryGetValue(categoryKey, out var spent))
                RemoveById(spent, questionData);

            if (gameData.AnsweredQuestions == null)
                gameData.AnsweredQuestions = new Dictionary<string, List<QuestionData>>();

            if (!gameData.AnsweredQuestions.TryGetValue(categoryKey, out var answered) || answered == null)
                gameData.AnsweredQuestions[categoryKey] = answered = new List<QuestionData>();

            if (!answered.Exists(q => q.QuestionMasterID == questionData.QuestionMasterID))
                answered.Add(questionData);

            Debug.Log($"[GameModelOperations] Question {questionData.QuestionMasterID} answered in {categoryKey} " +
                      $"(last pick from the {questionSelector?.LastQuestionGotFrom} pool)");
        }

        private static void RemoveById(List<QuestionData> questions, QuestionData questionData)
        {
            questions?.RemoveAll(q => q != null && q.QuestionMasterID == questionData.QuestionMasterID);
        }
    }
}

// `using Meldaren.GameModelOperations;` lines name this namespace; the class lives in Meldaren.Models (a class
// Meldaren.GameModelOperations would clash with the namespace of the same name).
namespace Meldaren.GameModelOperations
{
}
