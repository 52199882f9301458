/*
 * Fetches question banks from ApiModel into GameData and persists them for recovery. LoadQuestions
 * is a coroutine that clears the question dictionaries and the saved questions directory. It then
 * requests each category in turn, waiting for one response before sending the next and stopping at
 * the first error. Each response fills the category's unanswered list and moves questions whose
 * ids GameData lists as spent into the spent list. LoadFinalRoundQuestions does the same split for
 * the final round with a single callback request, and SortSequentialQuestions reorders loaded
 * categories marked sequential.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Utilities;
using Newtonsoft.Json;

namespace Meldaren.Models
{
    public class QuestionsModel : MonoBehaviour
    {
        [SerializeField] private PersistenceForRecovery persistenceForRecovery;
        public ApiModel ApiModel;
        private ReservedQuestionsConfig ReservedQuestionsConfig => GlobalConfigModel.GlobalConfig.ReservedQuestionsConfig;

        public IEnumerator LoadQuestions(GameData gameData, UserData user, Action OnSuccess, Action<string> OnError)
        {
            gameData.UnansweredQuestions = new Dictionary<string, List<QuestionData>>();
            gameData.AnsweredQuestions = new Dictionary<string, List<QuestionData>>();
            gameData.SpentQuestionsList = new Dictionary<string, string>();
            gameData.SpentQuestions = new Dictionary<string, List<QuestionData>>();
            // Removes previously saved question content before SaveQuestionsContent writes the new
            // banks below.
            DeleteQuestionsContent();

            // Both flags are shared with the callbacks below and polled by WaitWhile, which turns
            // the callback API into sequential coroutine steps.
            var loadingQuestions = false;
            var loadFailed = false;
            foreach (var categoryData in gameData.Categories)
            {
                loadingQuestions = true;

                var requestData = new ApiModel.GetQuestionsRequest()
                {
                    Region = user.CountryCode,
                    UserId = user.UserId,
                    GameId = gameData.GameId,
                    CategoryId = categoryData.Id.ToString()
                };

                ApiModel.GetQuestions(requestData, categoryResponse =>
                {
                    // Existing keys are removed before Add because Dictionary.Add throws on a
                    // duplicate key, which would happen if two categories shared the same Category
                    // string.
                    if (gameData.UnansweredQuestions.ContainsKey(categoryData.Category))
                    {
                        gameData.UnansweredQuestions.Remove(categoryData.Category);
                    }
                    if (gameData.SpentQuestionsList.ContainsKey(categoryData.Category))
                    {
                        gameData.SpentQuestionsList.Remove(categoryData.Category);
                    }
                    if (gameData.SpentQuestions.ContainsKey(categoryData.Category))
                    {
                        gameData.SpentQuestions.Remove(categoryData.Category);
                    }
                    gameData.UnansweredQuestions.Add(categoryData.Category, new List<QuestionData>());
                    gameData.SpentQuestionsList.Add(categoryData.Category, "");
                    gameData.SpentQuestions.Add(categoryData.Category, new List<QuestionData>());
                    // The response's own list becomes the unanswered list, so the removals below
                    // also change categoryResponse.Questions.
                    gameData.UnansweredQuestions[categoryData.Category] = categoryResponse.Questions;
                    gameData.SpentQuestionsList[categoryData.Category] = categoryResponse.AskedQuestionslist;
                    persistenceForRecovery.SaveQuestionsContent(requestData.GameId, categoryData.Category, categoryResponse.Questions);

                    List<QuestionData> spentQuestions = new List<QuestionData>();
                    // Spent ids not present in this response are skipped, and a found question is
                    // moved, so it ends up in exactly one of the two lists.
                    foreach (var spentQuestionId in
                             gameData.GetSpentQuestionIds(categoryData.Category) )
                    {
                        QuestionData spentQuestion = categoryResponse.Questions.Find(q =>
                            q.QuestionMasterID == spentQuestionId);
                        if (spentQuestion != null)
                        {
                            spentQuestions.Add(spentQuestion);
                            gameData.UnansweredQuestions[categoryData.Category].Remove(spentQuestion);
                        }
                    }

                    gameData.SpentQuestions[categoryData.Category] = spentQuestions;
                    loadingQuestions = false;
                }, error =>
                {
                    Debug.LogError("Get questions not successful " + error);
                    OnError?.Invoke(error);
                    loadFailed = true;
                    loadingQuestions = false;
                });
                // The coroutine waits while the flag is set, so the next category is not requested
                // before this one's callback runs.
                yield return new WaitWhile(() => loadingQuestions);
                // After a failure OnError has already fired, so OnSuccess is never reached and the
                // remaining categories are not requested.
                if (loadFailed) yield break;
            }
            // With no categories this is invoked without any request being sent.
            OnSuccess?.Invoke();
        }

        private static void DeleteQuestionsContent()
        {
            Persistence.DeleteDirectory("QuestionsContent");
        }
        public void LoadFinalRoundQuestions(GameData gameData, UserData user, Action OnSuccess, Action<string> OnError)
        {
            ApiModel.FinalRoundRequest requestFinalRoundQuestions = new ApiModel.FinalRoundRequest()
            {
                Region = user.CountryCode,
                UserId = user.UserId,
                GameId = gameData.GameId
            };
            Debug.Log(JsonConvert.SerializeObject(requestFinalRoundQuestions));

            ApiModel.FinalRound(requestFinalRoundQuestions, response =>
            {
                gameData.UnansweredFinalRoundQuestions = new List<QuestionData>();
                gameData.UnansweredFinalRoundQuestions = response.Questions;
            
                var spentQuestions = new List<QuestionData>();
                // Ids are comma separated with empty entries dropped, so "12,,40" yields 12 and
                // 40. Each matched question moves from unanswered to spent.
                foreach (var idString in response.SpentQuestionsList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                {
                    if (int.TryParse(idString, out var id))
                    {
                        var question = gameData.UnansweredFinalRoundQuestions.Find(q => q.QuestionMasterID == id);
                        if (question != null)
                        {
                            spentQuestions.Add(question);
                            gameData.UnansweredFinalRoundQuestions.Remove(question);
                        }
                    }
                    else
                    {
                        // A bad id is reported but the loop continues and OnSuccess is still
                        // invoked afterwards, so a caller can receive both OnError and OnSuccess.
                        Debug.LogError("Unable to parse questionId in spentQuestionIds " + idString);
                        OnError?.Invoke("Unable to parse questionId in spentQuestionIds");
                    }
                }
                gameData.SpentFinalRoundQuestions = spentQuestions;
                // Persists both lists after the split so recovery sees the same partition.
                persistenceForRecovery.SaveFinalRoundQuestionsBank(gameData.GameId, gameData.UnansweredFinalRoundQuestions, gameData.SpentFinalRoundQuestions);
                OnSuccess?.Invoke();
            }, error =>
            {
                Debug.LogError(error);
                OnError?.Invoke(error);
            });
        }
        /// <summary>
        /// Takes each category whose CategorySequence is "sequential" and whose questions are
        /// loaded, and replaces its unanswered list with a new one ordered by CreatedDate, newest
        /// first. OrderByDescending keeps ties in their original order, and categories with no
        /// loaded entry are skipped.
        /// </summary>
        public void SortSequentialQuestions(GameData gameData)
        {
            List<CategoryData> list = gameData.Categories.FindAll(x => x.CategorySequence == "sequential");
            for (int count = 0; count < list.Count; count++)
            {
                if (gameData.UnansweredQuestions.ContainsKey(list[count].Category))
                {
                    var ascend = gameData.UnansweredQuestions[list[count].Category].OrderByDescending(x => x.CreatedDate)
                        .ToList();
                    gameData.UnansweredQuestions[list[count].Category] = ascend;
                }
            }
        }
    }
}
