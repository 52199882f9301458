/*
 * Fetches and caches a per-question correctness percentage for the player's selected language, and
 * reacts to the game's answer events. LoadQuestionStatistics stores the caller's callback and
 * starts a lookup. The lookup's success or error handler writes cachedCorrectness and then calls
 * that callback, and GetCurrentQuestionCorrectness returns whatever was last cached. Awake
 * subscribes to GameModel's correct and wrong answer events and OnDestroy removes the same
 * handlers, so gameModel must be assigned before either runs.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Meldaren.Data;

namespace Meldaren.Models
{
    public class QuestionStatisticsModel : MonoBehaviour, IModel
    {
        private const bool UseGlobalRegion = false;
        private const int MinimumQuestionAnsweredTimes = 3;
        [SerializeField] private GameModel gameModel;
        [SerializeField] private SettingsModel settingsModel;

        /// <summary>
        /// Starts at the -1 sentinel, so a read before any lookup completes reports no data rather
        /// than zero percent.
        /// </summary>
        private int cachedCorrectness = NoCorrectnessData;
        private const int NoCorrectnessData = -1;

        public Action<int> OnLoadQuestionStatistics;

        private void Awake()
        {
            gameModel.OnCorrectAnswer += OnCorrectAnswer;
            gameModel.OnWrongAnswer += OnWrongAnswer;
        }

        private void OnWrongAnswer(Player player, int points)
        {
            SubmitQuestionResult(false);
        }

        private void OnCorrectAnswer(Player player, int points)
        {
            SubmitQuestionResult(true);
        }

        public void LoadQuestionStatistics(QuestionData questionId, Action<int> OnLoadQuestionStatistics)
        {
            // Overwrites the field, and the handlers below read the field when they fire, so only
            // the most recent caller's callback is invoked.
            this.OnLoadQuestionStatistics = OnLoadQuestionStatistics;

            // The selected language value serves as the region key for the lookup.
            var region = settingsModel.SelectedLanguage;
            LoadCorrectnessPercentageInRegion(questionId.QuestionMasterID, region);
        }

        public int GetCurrentQuestionCorrectness()
        {
            Debug.Log($"[QuestionStatisticsModel] Using current question correct percentage {cachedCorrectness}");
            return cachedCorrectness;
        }

        private void LoadCorrectnessPercentageInRegion(int questionId, string region)
        {
            Debug.Log($"[QuestionStatisticsModel] Loading correctness in region {region} for question {questionId}");
            GetCorrectnessPercentageFromFirestore(questionId, region, correctness =>
            {
                cachedCorrectness = correctness;
                OnLoadQuestionStatistics?.Invoke(cachedCorrectness);
            }, error =>
            {
                // An error resets the cache to the sentinel so the previous question's value is
                // not reused.
                cachedCorrectness = NoCorrectnessData;
                OnLoadQuestionStatistics?.Invoke(cachedCorrectness);
            });
        }

        public void Init(Action<IModel> onInitCompleted, Action<IModel, string> onInitFailed)
        {
            onInitCompleted?.Invoke(this);
        }

        private void OnDestroy()
        {
            gameModel.OnCorrectAnswer -= OnCorrectAnswer;
            gameModel.OnWrongAnswer -= OnWrongAnswer;
        }

        private async Task SubmitQuestionResult(bool wasCorrect)
        {
        }

        /// <summary>
        /// Only one question id is remembered in PlayerPrefs. With 5 stored, asking for 5 returns
        /// true, while asking for 7 stores 7 and returns false, so a later check for 5 also returns
        /// false. Each check that returns false also marks the id as submitted.
        /// </summary>
        private bool WasQuestionAlreadySubmitted(int questionId)
        {
            var lastSubmittedQuestionIdKey = "questionsStats.lastSubmittedQuestionId";
            var wasSubmitted = PlayerPrefs.GetInt(lastSubmittedQuestionIdKey, -1) == questionId;
            if (wasSubmitted)
            {
                return true;
            }
            else
            {
                PlayerPrefs.SetInt(lastSubmittedQuestionIdKey, questionId);
                return false;
            }
        }
        
        private void GetCorrectnessPercentageFromFirestore(int questionId, string region, Action<int> onSuccess, Action<string> onError)
        {
        }
    }
}
