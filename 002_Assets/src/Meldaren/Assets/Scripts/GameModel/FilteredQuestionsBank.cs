using System.Collections.Generic;
using Meldaren.Data;

namespace Meldaren.Models
{
    /// <summary>
    /// The questions a round may still ask, taken from the game data: the unanswered pool (questions this user has
    /// never been asked) and the spent pool (questions asked in earlier games), each without the questions already
    /// answered in this game. QuestionSelector picks from it.
    /// </summary>
    public class FilteredQuestionsBank
    {
        public List<QuestionData> Unanswered { get; }
        public List<QuestionData> Spent { get; }

        private FilteredQuestionsBank(List<QuestionData> unanswered, List<QuestionData> spent, List<QuestionData> answered)
        {
            var answeredIds = new HashSet<int>();
            if (answered != null)
            {
                foreach (var question in answered)
                {
                    if (question != null)
                        answeredIds.Add(question.QuestionMasterID);
                }
            }

            Unanswered = WithoutAnswered(unanswered, answeredIds);
            Spent = WithoutAnswered(spent, answeredIds);
        }

        /// <summary>
        /// The bank of one category: its unanswered and spent questions, less the ones answered in this game.
        /// </summary>
        public static FilteredQuestionsBank CreateForNormalRound(GameData gameData, string categoryKey)
        {
            return new FilteredQuestionsBank(
                Lookup(gameData.UnansweredQuestions, categoryKey),
                Lookup(gameData.SpentQuestions, categoryKey),
                Lookup(gameData.AnsweredQuestions, categoryKey));
        }

        /// <summary>
        /// The final-round bank: the final-round questions, unanswered then spent, less the ones any player has
        /// already answered in this game's final round.
        /// </summary>
        public static FilteredQuestionsBank CreateForFinalRound(GameData gameData)
        {
            var answered = gameData.Players != null ? gameData.AnsweredFinalRoundQuestions : null;
            return new FilteredQuestionsBank(gameData.UnansweredFinalRoundQuestions, gameData.SpentFinalRoundQuestions, answered);
        }

        private static List<QuestionData> Lookup(Dictionary<string, List<QuestionData>> questions, string categoryKey)
        {
            if (questions == null || string.IsNullOrEmpty(categoryKey))
                return null;

            return questions.TryGetValue(categoryKey, out var list) ? list : null;
        }

        private static List<QuestionData> WithoutAnswered(List<QuestionData> questions, HashSet<int> answeredIds)
        {
            var result = new List<QuestionData>();
            if (questions == null)
                return result;

            var seen = new HashSet<int>();
            foreach (var question in questions)
            {
                if (question == null || answeredIds.Contains(question.QuestionMasterID))
                    continue;
                if (seen.Add(question.QuestionMasterID))
                    result.Add(question);
            }

            return result;
        }
    }
}
