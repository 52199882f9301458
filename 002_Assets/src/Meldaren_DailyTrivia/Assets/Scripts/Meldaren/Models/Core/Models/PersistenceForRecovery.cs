/*
 * Saves the question state of a game as ID lists and question banks in JSON files, and rebuilds
 * that state from them later. Each file sits in QuestionsContent and carries the game's id: ID
 * lists are named game-{id}-Ids-{list}.json and banks are named
 * game-{id}-CategoryBank-{name}.json. The caller stores banks through SaveQuestionsContent and
 * SaveFinalRoundQuestionsBank, and IDs through SaveQuestionsIds. To restore, it runs
 * IsQuestionContentDataValid and then RestoreQuestionsContentFromSavedFiles, which reads the IDs
 * and looks each one up in its bank. All reads and writes go through Persistence.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models
{
    public class PersistenceForRecovery : MonoBehaviour
    {
        /// <summary>
        /// Source and target of every saved list; reads and file paths use its current
        /// GameData.GameId.
        /// </summary>
        [SerializeField]
        private GameModel gameModel;

        /// <summary>
        /// Writes six files, one per list, and the overload is chosen by field type. Category maps
        /// of questions store IDs per category, the two final-round lists store a flat ID list, and
        /// SpentQuestionsList is copied as it is. For GameId 7, SpentQuestions goes to
        /// QuestionsContent/game-7-Ids-SpentQuestions.json.
        /// </summary>
        public void SaveQuestionsIds()
        {
            SaveIdsList(gameModel.GameData.UnansweredQuestions, "UnansweredQuestions");
            SaveIdsList(gameModel.GameData.SpentQuestions, "SpentQuestions");
            SaveIdsList(gameModel.GameData.SpentQuestionsList, "SpentQuestionsList");
            SaveIdsList(gameModel.GameData.AnsweredQuestions, "AnsweredQuestions");
            SaveIdsList(gameModel.GameData.UnansweredFinalRoundQuestions, "UnansweredFinalRoundQuestions");
            SaveIdsList(gameModel.GameData.SpentFinalRoundQuestions, "SpentFinalRoundQuestions");

        }


        /// <summary>
        /// Copies each category key and its string unchanged, so this file holds the stored values
        /// rather than IDs taken from QuestionData.
        /// </summary>
        private void SaveIdsList(Dictionary<string, string> categoryAndQuestionsRawIds, string listName)
        {
            Dictionary<string, string> idsDictionary = new Dictionary<string, string>();
            foreach (var pair in categoryAndQuestionsRawIds)
            {
                string category = pair.Key;
                string questionRow = pair.Value;

                idsDictionary.Add(category, questionRow);
            }

            string folder = "QuestionsContent";
            string filePath = $"{folder}/game-{gameModel.GameData.GameId}-Ids-{listName}.json";
            string data = JsonConvert.SerializeObject(idsDictionary);
            Persistence.SaveFile(filePath, data);
        }

        private void SaveIdsList(List<QuestionData> questions, string listName)
        {
            // A null list writes nothing, so a file from an earlier save for the same game and
            // list stays in place.
            if(questions is null) return;

            // Only QuestionMasterID is kept; the full question content is expected in the
            // final-round bank files.
            List<int> ids = questions.Select(q => q.QuestionMasterID).ToList();

            string folder = "QuestionsContent";
            string filePath = $"{folder}/game-{gameModel.GameData.GameId}-Ids-{listName}.json";
            string data = JsonConvert.SerializeObject(ids);
            Persistence.SaveFile(filePath, data);
        }

        private void SaveIdsList(Dictionary<string, List<QuestionData>> categoriesWithQuestions, string listName)
        {
            Dictionary<string, List<int>> idsDictionary = new Dictionary<string, List<int>>();
            foreach (var pair in categoriesWithQuestions)
            {
                string category = pair.Key;
                // A category holding questions 12 and 40 is saved as that category name mapped to
                // [12, 40].
                List<int> ids = pair.Value.Select(q => q.QuestionMasterID).ToList();
                
                idsDictionary.Add(category, ids);
            }

            string folder = "QuestionsContent";
            string filePath = $"{folder}/game-{gameModel.GameData.GameId}-Ids-{listName}.json";
            string data = JsonConvert.SerializeObject(idsDictionary);
            Persistence.SaveFile(filePath, data);
        }


        /// <summary>
        /// Expects IsQuestionContentDataValid to have passed first, because the category lists
        /// deserialise their ID files without a null check. The final-round lists come back empty
        /// when their ID file is empty or unreadable. The existing GameData lists are replaced, not
        /// merged.
        /// </summary>
        public void RestoreQuestionsContentFromSavedFiles()
        {
            Log("It will restore questions content");
            
            gameModel.GameData.UnansweredQuestions = LoadQuestionContentFromIdsList("UnansweredQuestions");
            gameModel.GameData.SpentQuestions = LoadQuestionContentFromIdsList("SpentQuestions");
            gameModel.GameData.AnsweredQuestions = LoadQuestionContentFromIdsList("AnsweredQuestions");
            gameModel.GameData.UnansweredFinalRoundQuestions = LoadFinalQuestionsContentFromIdsList("UnansweredFinalRoundQuestions");
            gameModel.GameData.SpentFinalRoundQuestions = LoadFinalQuestionsContentFromIdsList("SpentFinalRoundQuestions");
            
            gameModel.GameData.SpentQuestionsList = LoadSpentQuestionIdsListFromFile();

            LogNullLists();
            LogListSize();
            
            Log("Questions content restored to lists");
        }
        
        private void LogListSize()
        {
            Log($"UnansweredQuestions has {CountQuestionsItems(gameModel.GameData.UnansweredQuestions)} questions");
            Log($"SpentQuestions has {CountQuestionsItems(gameModel.GameData.SpentQuestions)} questions");
            Log($"AnsweredQuestions has {CountQuestionsItems(gameModel.GameData.AnsweredQuestions)} questions");
            Log($"UnansweredFinalRoundQuestions has {gameModel.GameData.UnansweredFinalRoundQuestions.Count} questions");
            Log($"SpentFinalRoundQuestions has {gameModel.GameData.SpentFinalRoundQuestions.Count} questions");
        }
        private void LogNullLists()
        {
            if (gameModel.GameData.UnansweredQuestions is null) Log("UnansweredQuestions is null");
            if (gameModel.GameData.SpentQuestions is null) Log("SpentQuestions is null");
            if (gameModel.GameData.AnsweredQuestions is null) Log("AnsweredQuestions is null");
            if (gameModel.GameData.UnansweredFinalRoundQuestions is null) Log("UnansweredFinalRoundQuestions is null");
            if (gameModel.GameData.SpentFinalRoundQuestions is null) Log("SpentFinalRoundQuestions is null");
            if (gameModel.GameData.SpentQuestionsList is null) Log("SpentQuestionsList is null");
        }

        /// <summary>
        /// Flattens every category's list and counts all the questions, so two categories holding 2
        /// and 3 questions give 5.
        /// </summary>
        public int CountQuestionsItems(Dictionary<string, List<QuestionData>> questionsWithCategory)
        {
            return questionsWithCategory.SelectMany(pair => pair.Value).Count();
        }

        /// <summary>
        /// Order and repeats follow the ID file, and each id is looked up in the final-round bank
        /// named after the same list. For example, ids [12, 40] against a bank holding only 12
        /// return that one question and log 40 as missing.
        /// </summary>
        private List<QuestionData> LoadFinalQuestionsContentFromIdsList(string listName)
        {
            List<QuestionData> questions = new List<QuestionData>();

            var jsonData = GetJsonDataInIdsFile(listName);
            if(!string.IsNullOrEmpty(jsonData))
            {
                List<int> ids = JsonConvert.DeserializeObject<List<int>>(jsonData);

                List<QuestionData> allQuestions = GetAllFinalRoundQuestions(listName);

                foreach (int id in ids)
                {
                    QuestionData question = allQuestions.FirstOrDefault(x => x.QuestionMasterID == id);
                    if(question is not null) questions.Add(question);
                    else Log($"Question content not found for id: {id} in {listName}");
                }
            }

            return questions;
        }

        /// <summary>
        /// Each category reads its own bank file. A missing or empty bank gives an empty list, so
        /// all of that category's IDs are logged as not found; the category key is still kept, with
        /// an empty list.
        /// </summary>
        private Dictionary<string, List<QuestionData>> LoadQuestionContentFromIdsList(string listName)
        {
            Dictionary<string, List<int>> idsDictionary = JsonConvert.DeserializeObject<Dictionary<string, List<int>>>(GetJsonDataInIdsFile(listName));
            Dictionary<string, List<QuestionData>> questionsWithCategory = new Dictionary<string, List<QuestionData>>();

            foreach (var pair in idsDictionary)
            {
                string category = pair.Key;
                List<int> ids = pair.Value;

                List<QuestionData> allCategoryQuestions = GetAllQuestionsInCategory(category);

                List<QuestionData> questions = new List<QuestionData>();
                foreach (int id in ids)
                {
                    QuestionData question = allCategoryQuestions.FirstOrDefault(x => x.QuestionMasterID == id);
                    if(question is not null) questions.Add(question);
                    else Log($"Question content not found for id: {id} in {category} of {listName}");
                }
                questionsWithCategory.Add(category, questions);
            }

            return questionsWithCategory;
        }

        private Dictionary<string, string> LoadSpentQuestionIdsListFromFile()
        {
            // Reads back the string map saved from SpentQuestionsList without looking anything up
            // in a bank.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(GetJsonDataInIdsFile("SpentQuestionsList"));
        }

        private string GetJsonDataInIdsFile(string listName)
        {
            string folder = "QuestionsContent";
            string filePath = $"{folder}/game-{gameModel.GameData.GameId}-Ids-{listName}.json";
            return Persistence.LoadFile(filePath);
        }

        private List<QuestionData> GetAllQuestionsInCategory(string category)
        {
            List<QuestionData> questions = new List<QuestionData>();
            
            string folder = "QuestionsContent";
            // The category is encoded the same way as in SaveQuestionsContent, so saving and
            // loading name the same file.
            string path = $"{folder}/game-{gameModel.GameData.GameId}-CategoryBank-{Persistence.EncodeForFilename(category)}.json";
            string jsonContent = Persistence.LoadFile(path);
            if (!string.IsNullOrEmpty(jsonContent))
            {
                questions = JsonConvert.DeserializeObject<List<QuestionData>>(jsonContent);
            }
            return questions;
        }

        private List<QuestionData> GetAllFinalRoundQuestions(string listName)
        {
            List<QuestionData> questions = new List<QuestionData>();
            
            string folder = "QuestionsContent";
            // Final-round banks use the list name as it stands, matching the literal names written
            // by SaveFinalRoundQuestionsBank.
            string path = $"{folder}/game-{gameModel.GameData.GameId}-CategoryBank-{listName}.json";
            string jsonContent = Persistence.LoadFile(path);
            if (!string.IsNullOrEmpty(jsonContent))
            {
                questions = JsonConvert.DeserializeObject<List<QuestionData>>(jsonContent);
            }
            return questions;
        }

        /// <summary>
        /// The gameId is passed in here, while loading uses gameModel.GameData.GameId; the two must
        /// match or the restore will not find this bank.
        /// </summary>
        public void SaveQuestionsContent(int gameId, string category, List<QuestionData> questions)
        {
            string folder = "QuestionsContent";
            string path = $"{folder}/game-{gameId}-CategoryBank-{Persistence.EncodeForFilename(category)}.json";
            string jsonContent = JsonConvert.SerializeObject(questions);
            Persistence.SaveFile(path, jsonContent);
        }

        /// <summary>
        /// Checks only that the files exist, not what they contain, and returns false at the first
        /// missing one. Category bank files are not checked here; a missing one shows up later as
        /// questions not found.
        /// </summary>
        public bool IsQuestionContentDataValid(GameData gameData)
        {
            string folder = "QuestionsContent";

            List<string> idFiles = new List<string>
            {
                "UnansweredQuestions",
                "SpentQuestions",
                "SpentQuestionsList",
                "AnsweredQuestions",
                "UnansweredFinalRoundQuestions",
                "SpentFinalRoundQuestions"
            };

            foreach (var listName in idFiles)
            {
                string path = $"{folder}/game-{gameData.GameId}-Ids-{listName}.json";
                if (!Persistence.Exists(path))
                {
                    Log("Validation Failed: Missing ID file required for recovery: " + path);
                    return false;
                }
            }

            List<string> finalRoundBankFiles = new List<string>
            {
                "UnansweredFinalRoundQuestions",
                "SpentFinalRoundQuestions"
            };

            foreach (var fileName in finalRoundBankFiles)
            {
                string path = $"{folder}/game-{gameData.GameId}-CategoryBank-{fileName}.json";
                if (!Persistence.Exists(path))
                {
                    Log("Validation Failed: Missing Final Round bank file required for recovery: " + path);
                    return false;
                }
            }

            return true;
        }
        
        private void Log(string message)
        {
            Debug.Log($"[Recovery] {message}".Colored(Color.white));
        }

        /// <summary>
        /// Writes both final-round banks under the fixed names that GetAllFinalRoundQuestions and
        /// the validation rebuild when they look for them.
        /// </summary>
        public void SaveFinalRoundQuestionsBank(int gameId, 
            List<QuestionData> unansweredFinalRoundQuestions, 
            List<QuestionData> spentFinalRoundQuestions)
        {
            string folder = "QuestionsContent";
            string path = $"{folder}/game-{gameId}-CategoryBank-UnansweredFinalRoundQuestions.json";
            string jsonContent = JsonConvert.SerializeObject(unansweredFinalRoundQuestions);
            Persistence.SaveFile(path, jsonContent);
            
             path = $"{folder}/game-{gameId}-CategoryBank-SpentFinalRoundQuestions.json";
             jsonContent = JsonConvert.SerializeObject(spentFinalRoundQuestions);
            Persistence.SaveFile(path, jsonContent);
        }

        /// <summary>
        /// The path is relative to the persistent data path, like every other Persistence call.
        /// </summary>
        public void Delete(string path) {
            Persistence.DeleteFile(path);
        }
    }
}
