/*
 * Holds the question-level analytics calls: regular answers, final-round answers and attempts,
 * feedback and ring questions served. Regular answers come in as one AnalyticsAnsweredQuestionData
 * built by AnalyticsController.
 */
using UnityEngine;
using Meldaren.Data;

namespace Meldaren.Models.Analytics
{
    public class QuestionsMetrics
    {
        /// <summary>
        /// Prefixes console output with "[Analytics.QuestionsMetrics]" so these lines can be told
        /// apart from other metrics classes.
        /// </summary>
        private void Log(string message)
        {
            Debug.Log($"[Analytics.QuestionsMetrics] {message}");
        }
        
        /// <summary>
        /// Public entry point; it hands the whole data object on unchanged to the private
        /// PostQuestionAnsweredToFirebase.
        /// </summary>
        public void PostQuestionAnsweredAnalytics(AnalyticsAnsweredQuestionData data)
        {
            PostQuestionAnsweredToFirebase(data);
        }
        
        private void PostQuestionAnsweredToFirebase(AnalyticsAnsweredQuestionData data)
        {
        }

        public void PostFinalRoundQuestionAnswered(bool wasCorrect, int questionMasterID, string gameId, string age, int playerId,
            int finalRoundId)
        {
        }

        public void LogFinalRoundAttemptFinished(int gameId, int userId, bool wasWinner, int totalQuestionsToWin, int correctCount, int incorrectCount, int timeRemaining, int finalRoundId)
        {
        }

        public void LogQuestionFeedback(QuestionData questionData, 
            QuestionFeedbackType questionFeedback, bool wasCorrect, Data.Player player)
        {
        }

        public void LogRingQuestionServed(bool isRealRing, string ringType, int categoryId)
        {
        }
    }
}
