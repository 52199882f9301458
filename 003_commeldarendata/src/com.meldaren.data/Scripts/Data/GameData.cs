/*
 * Holds the full state of one game: setup choices, players, categories, current turn values and
 * question pools keyed by category. The pools and the answered-question views are JsonIgnore, so
 * code must rebuild them after loading. Spent question ids persist as comma-separated strings in
 * SpentQuestionsList, and GetSpentQuestionIds turns them back into integers. The final-round
 * answered list is derived from the players rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    [Serializable]
    public class GameData
    {
        public int GameId;
        
        public Players.Type PlayersType;

        public Game.Type GameType;

        public int TargetedRings;

        /// <summary>
        /// Defaults to Fast here, while GameSetupData defaults to Normal.
        /// </summary>
        public TurnTime.Type TurnTimeType = TurnTime.Type.Fast;

        public bool IsBonusesActive = true;
        
        public int TurnTimer;

        public int RoundsPlayed;

        public int TimePlayed;

        /// <summary>
        /// Keyed by a category string; this map, SpentQuestions and AnsweredQuestions have no
        /// initialiser and stay null until code assigns them.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, List<QuestionData>> UnansweredQuestions;

        [JsonIgnore]
        public Dictionary<string, List<QuestionData>> SpentQuestions;

        [JsonIgnore]
        public Dictionary<string, List<QuestionData>> AnsweredQuestions;

        /// <summary>
        /// Sums list sizes over every category, so {"a": 2 items, "b": 3 items} gives 5;
        /// AnsweredQuestions must be assigned first.
        /// </summary>
        [JsonIgnore]
        public int QuestionsAnswered
        {
            get
            {
                int count = 0;
                foreach (List<QuestionData> answers in this.AnsweredQuestions.Values)
                {
                    count += answers.Count;
                }

                return count;
            }
        }

        public string DataVersion = "2";
        
        public int questionCorrectnessData = -1;

        public List<Player> Players;

        public List<CategoryAgeData> CategoryAge = new List<CategoryAgeData>();

        public List<CategoryData> Categories;

        public Ring SelectedRing;
        
        public Player CurrentPlayer;

        public CategoryData CurrentCategory;

        public QuestionData CurrentQuestion;

        public bool PreQuestionBonus;

        public bool GoToRingBonus;
        
        [JsonIgnore]
        public List<QuestionData> UnansweredFinalRoundQuestions;
        
        /// <summary>
        /// Unlike the unanswered final-round list, this one starts empty rather than null.
        /// </summary>
        [JsonIgnore]
        public List<QuestionData> SpentFinalRoundQuestions = new List<QuestionData>();

        /// <summary>
        /// Rebuilt on every read from each player's answers in Players order, keeping one question
        /// per QuestionMasterID; e.g. if two players both answered question 42, it appears once, as
        /// the first player's copy. Players must not be null.
        /// </summary>
        [JsonIgnore]
        public List<QuestionData> AnsweredFinalRoundQuestions
        {
            get
            {
                List<QuestionData> tempColl = new List<QuestionData>();
                foreach (var player in Players)
                {
                    foreach (var answeredFinalRoundQuestion in player.AnsweredFinalRoundQuestions)
                    {
                        if (tempColl.Find(q => 
                                q.QuestionMasterID == answeredFinalRoundQuestion.QuestionMasterID) == null)
                        {
                            tempColl.Add(answeredFinalRoundQuestion);
                        }
                    }
                }

                return tempColl;
            }
        }
        
        public bool IsFinalRound;

        /// <summary>
        /// Maps a category key to the comma-separated id string that GetSpentQuestionIds reads.
        /// </summary>
        public Dictionary<string, string> SpentQuestionsList = new Dictionary<string, string>();
        
        public bool IsDataSavedToServer;

        public string SessionToken;
        
        public string GoldenQuestionConfig;

        /// <summary>
        /// An absent category gives an empty list, an empty string gives [0], and otherwise each
        /// comma-separated part that int.TryParse accepts is kept in order: "12,x,,7" gives [12,
        /// 7].
        /// </summary>
        public List<int> GetSpentQuestionIds(string category)
        {
            List<string> idList = new List<string>();

            if (SpentQuestionsList != null && SpentQuestionsList.ContainsKey(category))
            {
                if (!string.IsNullOrEmpty(SpentQuestionsList[category]))
                    idList = SpentQuestionsList[category].Split(',').ToList();
                else
                {
                    string id = "0";
                    idList.Add(id);
                }
            }

            List<int> result = new List<int>();
            foreach (string id in idList)
            {
                int resultId;
                if (int.TryParse(id, out resultId))
                {
                    result.Add(resultId);
                }
            }
            return result;
        }
    }
}
