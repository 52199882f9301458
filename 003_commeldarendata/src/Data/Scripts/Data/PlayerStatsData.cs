/*
 * Maps one stats record from JSON, which can describe a single user or, through playerList, a
 * group of players. CorrectAnswersRate turns the asked and correct counts into a whole percentage.
 * GetProfilePictures gathers the pictures to show for the record. Position and DisplayName are
 * client-side fields that JSON ignores.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
namespace Meldaren.Data
{
    public class PlayerStatsData
    {
        [JsonProperty("gamePlayed")]
        public int GamePlayed;
        
        [JsonProperty("profilePic")]
        public string ProfilePicture;
        
        [JsonProperty("wins")]
        public int Wins;
        
        [JsonProperty("userName")]
        public string UserName;
        
        [JsonProperty("user_id")]
        public int UserId;
        
        [JsonProperty("questionAskedCount")]
        public int QuestionsAskedCount;

        [JsonProperty("questionCorrect")]
        public int QuestionCorrect;
        
        [JsonProperty("user_child_id")]
        public int UserChildId;

        [JsonProperty("playerList")]
        public List<PlayerData> Players;
        
        [JsonProperty("category")]
        public List<string> Category;
        
        [JsonProperty("age")] 
        public string Age;
        
        [JsonProperty("teamId")]
        public int TeamId;
        
        [JsonIgnore]
        public int Position;
        
        [JsonIgnore]
        public string DisplayName;
        
        [JsonIgnore]
        private int correctAnswersRate;

        [JsonIgnore]
        public float CorrectAnswersRate {
            get
            {
                // Zero questions asked gives 0 instead of dividing by zero.
                if(this.QuestionsAskedCount > 0)
                {
                    // Multiplying by 1.0f first forces float division, so 1 correct of 3 gives 33
                    // rather than an integer 0. Example: 7 of 9 is 77.78, which rounds to 78.
                    return Mathf.RoundToInt(this.QuestionCorrect *1.0f / this.QuestionsAskedCount *100);
                }
                return 0;
            }
        }

        public List<string> GetProfilePictures()
        {
            var result = new List<string>();

            // Without a player list, the record's own picture is used if it has one.
            if (this.Players == null)
            {
                if (!string.IsNullOrEmpty(this.ProfilePicture)) 
                {
                    result.Add(this.ProfilePicture);
                }
                return result;
            }

            // With a player list, only the players' pictures are used and the record's own picture
            // is ignored. Empty paths are skipped, so the result can be empty.
            foreach (var player in this.Players)
            {
                if (!string.IsNullOrEmpty(player.ProfilePicturePath))
                {
                    result.Add(player.ProfilePicturePath);
                }
            }
            
            return result;
        }
    }
}
