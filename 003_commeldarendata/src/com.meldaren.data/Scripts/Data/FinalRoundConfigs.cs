using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    [Serializable]
    public class FinalRoundConfigs
    {
        [JsonProperty("Junior")]
        public FinalRoundAgeData Junior;

        [JsonProperty("Teen")]
        public FinalRoundAgeData Teen;

        [JsonProperty("Adult")]
        public FinalRoundAgeData Adult;
    }

    [Serializable]
    public class FinalRoundAgeData
    {
        // Seconds for the whole final round.
        [JsonProperty("Time")]
        public int Time;

        [JsonProperty("AnimationSpeed")]
        public float AnimationSpeed = 1f;

        // Questions to answer on the first, second, ... attempt; the last entry holds for later ones.
        [JsonProperty("QuestionsCounter")]
        public List<int> QuestionsCounter = new List<int>();

        // A QuestionData as JSON, used when no game is running.
        [JsonProperty("Question")]
        public string Question;
    }
}
