/*
 * Maps per-category play counts from JSON: the "id", "questionPlayed" and "correct" keys fill the
 * three fields.
 */
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class CategoryPlayedData
    {
        [JsonProperty("id")]
        public int CategoryId;

        [JsonProperty("questionPlayed")]
        public int QuestionPlayed;

        [JsonProperty("correct")]
        public int CorrectAnswerCount;
    }
}
