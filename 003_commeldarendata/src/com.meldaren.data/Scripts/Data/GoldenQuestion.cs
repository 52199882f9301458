/*
 * Maps a golden question response: a win flag from "fruitMachineWin", prize details, the question
 * itself and a token. IsGoldenQuestionLoaded and Reward have no JsonProperty, so only keys with
 * their own names map to them.
 */
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class GoldenQuestion
    {
        [JsonProperty("fruitMachineWin")]
        public bool Result;
        
        [JsonProperty("prizeDetails")]
        public PrizeDetails PrizeDetails;
        
        [JsonProperty("goldenQuestion")]
        public QuestionData GoldenQuestionData;

        [JsonProperty("goldenQuestionToken")]
        public string GoldenQuestionToken;

        public bool IsGoldenQuestionLoaded;
        public string Reward;
    }
    
    public class PrizeDetails
    {
        [JsonProperty("status")]
        public string Status;
        
        [JsonProperty("message")]
        public string Message;
        
        /// <summary>
        /// The "prizeTypeId" key fills PrizeCodeId.
        /// </summary>
        [JsonProperty("prizeTypeId")]
        public int PrizeCodeId;

        [JsonProperty("prizeImage")]
        public string PrizeImage;
    }
}
