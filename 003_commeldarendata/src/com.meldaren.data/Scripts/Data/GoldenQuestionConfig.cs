using System;
using System.Collections.Generic;
using Meldaren.Data.Bonuses;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    /// <summary>
    /// The JsonProperty names pin the JSON keys, so renaming a field here does not change what is
    /// read or written.
    /// </summary>
    [Serializable]
    public class GoldenQuestionConfig
    {
        [JsonProperty("GoldenQuestionEnabled")]
        public bool GoldenQuestionEnabled;

        [JsonProperty("IntroVideo")]
        public string IntroVideo;

        [JsonProperty("WinVideo")]
        public string WinVideo;

        [JsonProperty("ClaimUrl")]
        public string ClaimUrl;

        [JsonProperty("LogoUrl")]
        public string LogoUrl;

        // The prizes on the golden spin reels.
        [JsonProperty("Symbols")]
        public List<GoldenSpinSymbol> Symbols = new List<GoldenSpinSymbol>();
    }
}
