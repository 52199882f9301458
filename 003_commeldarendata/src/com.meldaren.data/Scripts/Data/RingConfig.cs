/*
 * Ring settings of the remote configuration. They hold a switch that serves standard questions in
 * place of ring games, weights for each ring type, and a video per ring colour. One config class
 * per ring type follows, each with a Question string and a TotalTime.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    [Serializable]
    public class RingConfig
    {
        // When true a standard question of the ring category is served instead of a ring game.
        [JsonProperty("OverrideNormalRingQuestions")]
        public bool OverrideNormalRingQuestions;

        /// <summary>
        /// Weights for each ring type, matched by Id.
        /// </summary>
        [JsonProperty("Probabilities")]
        public List<RingProbability> Probabilities = new List<RingProbability>();

        // Video path on the storage host, keyed by ring colour ("Red", "Blue", ...).
        [JsonProperty("Videos")]
        public Dictionary<string, string> Videos = new Dictionary<string, string>();

        /// <summary>
        /// Returns null when the key is null, when Videos is null because the JSON set it so, or
        /// when the colour is unknown. GetRingVideo("Red") returns the path stored under "Red".
        /// </summary>
        public string GetRingVideo(string key)
        {
            // The null check comes first because TryGetValue throws ArgumentNullException on a
            // null key.
            if (key != null && Videos != null && Videos.TryGetValue(key, out var video))
            {
                return video;
            }

            return null;
        }
    }

    [Serializable]
    public class RingProbability
    {
        // multipleChoiceText, singleChoiceText, multipleChoiceImage, sliderRange, dragAndOrder, dragAndMatch
        [JsonProperty("Id")]
        public string Id;

        [JsonProperty("Probability")]
        public float Probability;
    }

    /// <summary>
    /// The six ring-type configs below share this same shape: Question and TotalTime.
    /// </summary>
    [Serializable]
    public class RingMultipleChoiceTextConfig : RingConfigBase
    {
        public string Question;
        public int TotalTime;
    }

    [Serializable]
    public class RingSingleChoiceTextConfig : RingConfigBase
    {
        public string Question;
        public int TotalTime;
    }

    [Serializable]
    public class RingMultipleChoiceImagesConfig : RingConfigBase
    {
        public string Question;
        public int TotalTime;
    }

    [Serializable]
    public class RingSliderRangeConfig : RingConfigBase
    {
        public string Question;
        public int TotalTime;
    }

    [Serializable]
    public class RingDragAndOrderConfig : RingConfigBase
    {
        public string Question;
        public int TotalTime;
    }

    [Serializable]
    public class RingDragAndMatchConfig : RingConfigBase
    {
        public string Question;
        public int TotalTime;
    }
}
