/*
 * Bridges game, registration, settings, sharing and API events to AnalyticsModel's metric groups.
 * Awake subscribes to eleven events across the models and OnDestroy removes the same eleven, so
 * the referenced models must be assigned before Awake runs. Answer handlers read the current
 * player and question from GameModel at the moment the event fires, so they rely on that state
 * still matching the answered question.
 */
using System;
using UnityEngine;
using Meldaren.Utilities.Networking;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine.Networking;

namespace Meldaren.Controllers
{
    public class AnalyticsController : MonoBehaviour
    {

        public AnalyticsModel AnalyticModel;
        public InAppPurchasingModel InAppPurchasingModel;
        public GameModel GameModel;
        public GameSetupModel GameSetupModel;
        public FinalRoundModel FinalRoundModel;
        public GameRegistrationModel GameRegistrationModel;
        public SettingsModel SettingsModel;
        public PlayersModel PlayersModel;
        public SharingModel SharingModel;
        public VideoModel VideoModel;
        public PhotonModel PhotonModel;
        public Models.ApiModel ApiModel;
        public CategoriesModel categoriesModel;
        
        /// <summary>
        /// Set in Awake, so it is null before the first Awake; if a second instance wakes up, it
        /// replaces the first.
        /// </summary>
        public static AnalyticsController Instance;
        
        private void Awake()
        {
            Instance = this;
            GameModel.OnCorrectAnswer += OnCorrectAnswer;
            GameModel.OnWrongAnswer += OnWrongAnswer;
            GameRegistrationModel.OnLoginFailed += OnLoginFailed;
            GameRegistrationModel.OnSuccessLogin += OnSuccessLogin;
            GameRegistrationModel.OnUserRegistered += OnUserRegistered;
            SettingsModel.OnRegionUpdated += OnRegionUpdated;
            GameModel.OnGameStarted += OnGameStarted;
            GameModel.OnGameCompleted += OnGameCompleted;
            FinalRoundModel.OnCompletedQuestion += OnFinalRoundCompletedQuestion;
            ApiModel.OnApiCallFinished += ApiCallFinished;
            SharingModel.OnShareCode += OnShareCode;
        }

        private void OnRegionUpdated(string prevCountryCode, string currentCountryCode)
        {
            AnalyticModel.SetRegionProperty(currentCountryCode);
        }

        private void OnUserRegistered(Models.ApiModel.RegisterUserResponse response)
        {
            AnalyticModel.ProductMetrics.LogUserRegistered(response.ResponseData.UserId);
        }

        private void OnSuccessLogin()
        {
        }

        private void OnLoginFailed(string response)
        {
        }

        private void OnFinalRoundCompletedQuestion(bool wasCorrect)
        {
            // Uses the first entry of the current player's Ages list as the age level, or "None"
            // when the list is empty.
            var age = GameModel.GameData.CurrentPlayer.Ages.Count > 0
                ? GameModel.GameData.CurrentPlayer.Ages[0].ToString()
                : "None";

            AnalyticModel.QuestionsMetrics.PostFinalRoundQuestionAnswered(
                wasCorrect,
                FinalRoundModel.FinalRoundData.SelectQuestionData.QuestionMasterID,
                GameModel.GameData.GameId.ToString(),
                age,
                GameModel.GameData.CurrentPlayer.UserId,
                FinalRoundModel.FinalRoundData.FinalRoundId);
        }

        private void OnWrongAnswer(Data.Player player, int earnedPoints)
        {
            PostQuestionDataToAnalytics(false);
        }

        private void OnCorrectAnswer(Data.Player player, int earnedPoints)
        {
            PostQuestionDataToAnalytics(true);
        }
        
        /// <summary>
        /// Shared by the correct and wrong answer handlers; only wasCorrect differs. Every other
        /// field comes from GameModel's current question and player when the event fires.
        /// </summary>
        private void PostQuestionDataToAnalytics(bool wasCorrect)
        {
            var age = GameModel.GameData.CurrentPlayer.Ages.Count > 0
                ? GameModel.GameData.CurrentPlayer.Ages[0].ToString()
                : "None";

            // new System.Version needs Application.version in a form it can parse, such as
            // "1.2.3", or the constructor throws before anything is posted.
            AnalyticsAnsweredQuestionData analyticsAnsweredQuestionData = new AnalyticsAnsweredQuestionData
            {
                GameId = GameModel.GameData.GameId,
                QuestionMasterID = GameModel.GameData.CurrentQuestion.QuestionMasterID,
                CategoryID = GameModel.GameData.CurrentQuestion.CategoryID,
                ClientVersion = new System.Version(Application.version),
                WasCorrect = wasCorrect,
                TimeAllowed = GameModel.GameData.CurrentQuestion.TimeAllowed,
                TimeSpend = GameModel.SpendQuestionTime,
                AssistHalfHalf = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_HALFHALF],
                AssistExtraTime = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_EXTRA_TIME],
                AssistSkip = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP],
                IsRingQuestion = GameModel.GameData.CurrentQuestion.IsRingQuestion,
                PlayerId = GameModel.GameData.CurrentPlayer.UserId,
                PlayerAgeLevel = age,
                ContentType = GetContentType(GameModel.GameData.CurrentQuestion)
            };
            AnalyticModel.QuestionsMetrics.PostQuestionAnsweredAnalytics(analyticsAnsweredQuestionData);
        }
        
        /// <summary>
        /// Ring questions are labelled "Ring_" plus the ring type. Other questions take the first
        /// non-null URL in the order sound, video, image, so a question with both sound and image
        /// counts as "Sound"; with none it is "Unknown".
        /// </summary>
        private string GetContentType(QuestionData questionData)
        {
            // The ring test reads GameModel's current question, not the argument; the one caller
            // passes that same question, so both agree.
            QuestionData currentQuestion = GameModel.GameData.CurrentQuestion;
            if (!currentQuestion.IsRingQuestion)
            {
                if (questionData.SoundURL != null)
                    return "Sound";
                if (questionData.VideoURL != null)
                    return "Video";
                if (questionData.ImageURL != null)
                    return "Image";
                return "Unknown";
            }
            else
            {
                return "Ring_" + currentQuestion.RingData.RingType;
            }
        }

        private void OnGameStarted()
        {
            // Only the host logs the start, so a multiplayer game produces one start event and not
            // one per client.
            if (PhotonModel.IsHost)
            {
                AnalyticModel.GameSessionMetrics.LogGameStartedEvent(GameSetupModel.GameSetupData, GameModel.gameData,
                    PhotonModel.GetRemotePlayers());
                // The owned count passed here is the size of the list returned by
                // GetFilterOwnedCategories(true).
                AnalyticModel.ProductMetrics.LogUsedRandomCategorySelection(GameModel.GameData.GameId, categoriesModel.UsedRandomSelection, categoriesModel.GetFilterOwnedCategories(true).Count);
            }
        }

        private void OnGameCompleted()
        {
            AnalyticModel.GameSessionMetrics.LogGameFinishedEvent(GameModel.GameData);
        }

        private void OnShareCode()
        {
            AnalyticModel.GameSessionMetrics.LogSharedJoinCodeEvent();   
        }

        public void ReportBoardTypeSelected(Board.Type board)
        {
            AnalyticModel.GameSessionMetrics.LogBoardTypeSelected(GameModel.GameData, board);
        }

        /// <summary>
        /// Durations are capped at 60000 ms before the cast to int, so 75000 is reported as 60000
        /// and a very large long cannot overflow the int.
        /// </summary>
        private void ApiCallFinished(UnityWebRequest request, long durationMs)
        {
            int cappedDurationMs = (int)Math.Min(durationMs, 60000L);
            AnalyticModel.TelemetryMetrics.LogApiTelemetry(request, cappedDurationMs);
        }

        /// <summary>
        /// Unsubscribes the same eleven handlers that Awake attached, so destroyed controllers are
        /// not called by models that outlive them.
        /// </summary>
        private void OnDestroy()
        {
            GameModel.OnCorrectAnswer -= OnCorrectAnswer;
            GameModel.OnWrongAnswer -= OnWrongAnswer;
            GameRegistrationModel.OnLoginFailed -= OnLoginFailed;
            GameRegistrationModel.OnSuccessLogin -= OnSuccessLogin;
            GameRegistrationModel.OnUserRegistered -= OnUserRegistered;
            SettingsModel.OnRegionUpdated -= OnRegionUpdated;
            GameModel.OnGameStarted -= OnGameStarted;
            GameModel.OnGameCompleted -= OnGameCompleted;
            SharingModel.OnShareCode -= OnShareCode;
            FinalRoundModel.OnCompletedQuestion -= OnFinalRoundCompletedQuestion;
            ApiModel.OnApiCallFinished -= ApiCallFinished;
        }

    }
}
