/*
 * Declares the analytics entry points for golden-question events. Every one takes the user and
 * game ids, and the later stages add the question id and details such as whether the answer was
 * correct, the voucher code, the tapped link, the prize, or the email sent with the prize form.
 */
using UnityEngine;

namespace Meldaren.Models.Analytics
{
    public class GoldenQuestionMetrics
    {
        public void LogGoldenQuestionOffered(int userId, int gameId)
        {
        }

        public void LogGoldenQuestionJackpotStarted(int userId, int gameId)
        {
        }

        public void LogGoldenQuestionJackpotEnded(int userId, int gameId, bool win)
        {
        }

        public void LogGoldenQuestionStarted(int userId, int gameId, int questionId)
        {
        }

        public void LogGoldenQuestionEnded(int userId, int gameId, int questionId, bool answerCorrect)
        {
        }

        public void LogGoldenQuestionVoucherShown(int userId, int gameId, int questionId, string code)
        {
        }

        public void LogGoldenQuestionVoucherLinkTapped(int userId, int gameId, int questionId, string code, string url)
        {
        }

        public void LogGoldenQuestionPrizeFormShown(int userId, int gameId, int questionId, string prize)
        {
        }

        /// <summary>
        /// Takes the same parameters as LogGoldenQuestionPrizeFormSentFailed, so either outcome of
        /// one prize-form submission can be reported with the same values.
        /// </summary>
        public void LogGoldenQuestionPrizeFormSent(int userId, int gameId, int questionId, string prize, string email)
        {
        }

        public void LogGoldenQuestionPrizeFormSentFailed(int userId, int gameId, int questionId, string prize, string email)
        {
        }
    }
}
