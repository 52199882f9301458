/*
 * Collects the product and store analytics calls: registration, views, category, multipack and
 * QuizBucks purchases, room joins and errors. Purchase methods each pair a fixed event name with
 * their data and funnel into three private helpers, one per product kind. Only the random-category
 * methods write anything here, and they write it through Log to the Unity console.
 */
using Meldaren.Data;
using Meldaren.Utilities.Networking;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using System;
using static Meldaren.Models.ApiModel;

namespace Meldaren.Models.Analytics
{
    public class ProductMetrics
    {
        private string lastViewForCategoryEvent;
        /// <summary>
        /// Every console line gets the "[Analytics.ProductMetrics]" prefix, so these messages can
        /// be filtered out of the Unity log.
        /// </summary>
        private void Log(string message)
        {
            Debug.Log($"[Analytics.ProductMetrics] {message}");
        }

        public void LogUserRegistered(int userId)
        {
        }

        public void LogInstructionsVideoAction(VideoAction action, double videoTime, string videoUrlPath)
        {
        }

        public void LogIntroVideoAction(VideoAction action, double videoTime)
        {
        }

        /// <summary>
        /// Builds the parameter name from the enum member's name, lower-cased and prefixed; a
        /// member named Paused gives "video_paused".
        /// </summary>
        private string GetParameterName(VideoAction action)
        {
            return "video_" + action.ToString().ToLower();
        }

        public void LogViewAppeared(string viewName)
        {
        }

        /// <summary>
        /// Reads the stored "UserID" int from PlayerPrefs; when no value was ever saved, it returns
        /// the string "-1" and not null.
        /// </summary>
        public static string GetUserId()
        {
            return PlayerPrefs.GetInt("UserID", -1).ToString();
        }

        public void LogGeniusesViewGeniusSelected(CharacterData.CharacterName geniusId)
        {
        }

        public void LogRulesViewInstructionsDocumentOpened()
        {
        }

        public void LogRulesViewInstructionsDocumentPageChanged(int oldPage, int newPage)
        {
        }

        public void LogCategoryItemOnListShown(CategoryData category)
        {
        }

        public void LogMultiPackItemOnListShown(MultiPackData multiPackData)
        {
        }

        public void LogCategoryDetailShown(CategoryData category)
        {
            LogCategoryEvent("category_detail_shown", category);
        }
        public void LogMultiPackDetailShown(MultiPackData multiPackData)
        {
            LogMultiPackEvent("multipack_detail_shown", multiPackData);
        }

        public void LogCategoryPurchaseStarted(CategoryData category)
        {
            LogCategoryEvent("category_purchase_started", category);
        }

        /// <summary>
        /// A completed purchase is the only category event that also passes the store Product; the
        /// meta slot is left as an empty string.
        /// </summary>
        public void LogCategoryPurchaseCompleted(CategoryData category, Product product)
        {
            LogCategoryEvent("category_purchase_completed", category, "", product);
        }

        public void LogCategoryPurchaseCancelled(CategoryData category)
        {
            LogCategoryEvent("category_purchase_user_cancelled", category);
        }

        /// <summary>
        /// Failure text reaches the helper as meta, prefixed with "Error: ", so "timeout" becomes
        /// "Error: timeout".
        /// </summary>
        public void LogCategoryPurchaseFailed(CategoryData category, string error)
        {
            LogCategoryEvent("category_purchase_failed", category, "Error: " + error);
        }

        /// <summary>
        /// Shared sink for every category event. The meta and product parameters are optional, so
        /// callers that have no error or Product simply leave them out.
        /// </summary>
        private void LogCategoryEvent(string eventName, CategoryData category, string meta = "", Product product = null)
        {
        }
        
        private void LogMultiPackEvent(string eventName, MultiPackData multiPackData, string meta = "", Product product = null)
        {
            
        }

        public void LogQuizBucksPurchaseStarted(Quizbucks quizBucks)
        {
            LogQuizBucksPurchaseEvent("quizbucks_purchase_started", quizBucks);
        }

        public void LogQuizBucksPurchaseCompleted(Quizbucks quizBucks, Product product)
        {
            LogQuizBucksPurchaseEvent("quizbucks_purchase_completed", quizBucks, "", product);
        }

        public void LogQuizBucksPurchaseFailed(Quizbucks quizBucks, string error)
        {
            // Unlike the category failure, the error is passed as meta with no "Error: " prefix.
            LogQuizBucksPurchaseEvent("quizbucks_purchase_failed", quizBucks, error);
        }

        public void LogQuizBucksPurchaseCancelled(Quizbucks quizBucks)
        {
            LogQuizBucksPurchaseEvent("quizbucks_purchase_user_cancelled", quizBucks);
        }

        private void LogQuizBucksPurchaseEvent(string eventName, Quizbucks quizBucks, string meta = "", Product product = null)
        {
        }

        public void LogJoinRoomSucceeded(string roomName, GameData gameData)
        {
        }


        public void LogJoinRoomAttempted(string roomName)
        {
        }

        public void LogJoinRoomFailed(string roomName, int errorCode, string errorMessage)
        {
        }

        public void LogHomeViewPlayNewGame()
        {
        }

        public void LogHomeViewPlayNewGameError(string error)
        {
        }

        public void LogLanguageChanged(string countryCode)
        {
        }

        public void LogUnresponsiveInteractionDetected(string interactedElement, int sequenceCount, Vector2 tapPosition, Vector2 tapCoordinateWithinScreen)
        {
        }

        /// <summary>
        /// Returns null, empty or short-enough input unchanged. Longer input is cut so that the
        /// text plus "..." fits in maxLength, e.g. "abcdefghij" with 8 gives "abcde...".
        /// </summary>
        private string TruncateString(string inputString, int maxLength)
        {
            if (string.IsNullOrEmpty(inputString) || inputString.Length <= maxLength)
            {
                return inputString;
            }
            int truncateLength = maxLength - 3;
            // For maxLength below 3 the cut length would be negative, which Substring rejects, so
            // it is clamped to 0 and the result is just "...".
            if (truncateLength < 0)
            {
                truncateLength = 0;
            }
            return inputString.Substring(0, truncateLength) + "...";
        }

        public void LogServerOutageDetected(string response)
        {
        }

        public void LogAudioQuestionNotLoaded(QuestionData questionData)
        {
        }

        public void LogVideoQuestionNotLoaded(QuestionData questionData)
        {
        }

        public void LogImageQuestionNotLoaded(QuestionData questionData)
        {
        }

        public void LogRedeemCode(bool wasSuccess, SetRedeemCodeRequest data, string meta)
        {
        }

        public void LogMultiPackPurchaseStarted(MultiPackData multiPackData)
        {
            LogMultiPackEvent("multipack_purchase_started", multiPackData);
        }

        public void LogMultiPackPurchaseCancelled(MultiPackData multiPackData)
        {
            LogMultiPackEvent("multipack_purchase_user_cancelled", multiPackData);

        }

        public void LogMultiPackPurchaseCompleted(MultiPackData multiPackData, Product product)
        {
            LogMultiPackEvent("multipack_purchase_completed", multiPackData, "", product);
        }

        /// <summary>
        /// The multipack failure carries no error text, so only the event name and pack data reach
        /// the helper.
        /// </summary>
        public void LogMultiPackPurchaseFailed(MultiPackData multiPackData)
        {
            LogMultiPackEvent("multipack_purchase_failed", multiPackData);
        }

        public void LogNetworkRestricted()
        {
        }

        public void LogBurstPrevented()
        {
        }

        /// <summary>
        /// gameId is accepted but left out of the message; (true, 4) logs
        /// "used_random_category_selection. used_random_selection: True, owned: 4".
        /// </summary>
        public void LogUsedRandomCategorySelection(int gameId, bool usedRandomSelection, int count)
        {
            Log(string.Format("used_random_category_selection. used_random_selection: {0}, owned: {1}", usedRandomSelection, count));
        }
        
        public void LogToggleForRandomSelectionInteracted(bool useRandomCategories)
        {
            // The bool is printed with .NET casing, so the line ends in "True" or "False".
            Log(string.Format("random_selection_toggled. use_random_selection: {0}", useRandomCategories));
        }
        
        public void LogDuplicateSkusDetected(int duplicateCount, int totalCategories, int uniqueSkuCount)
        {
        }

    }
}
