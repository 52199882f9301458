/*
 * Per-region, per-platform and per-device entries of the remote configuration, plus the items of
 * the how-to-play gallery. RegionConfig and PlatformConfig carry the same two switches,
 * RateAppUseAmazonStore and EnableSaveRoundGameDetails, so each can be set both per region and per
 * platform.
 */
using System;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    [Serializable]
    public class RegionConfig
    {
        /// <summary>
        /// Numeric id of the region, separate from its Language code.
        /// </summary>
        [JsonProperty("Id")]
        public int Id;

        [JsonProperty("Name")]
        public string Name;

        // The country code, e.g. "UK"
        [JsonProperty("Language")]
        public string Language;

        [JsonProperty("UnregisteredHelpLink")]
        public string UnregisteredHelpLink;

        [JsonProperty("RateAppUseAmazonStore")]
        public bool RateAppUseAmazonStore;

        [JsonProperty("EnableSaveRoundGameDetails")]
        public bool EnableSaveRoundGameDetails;
    }

    [Serializable]
    public class PlatformConfig
    {
        // "Android", "iOS" or "Windows"
        [JsonProperty("Id")]
        public string Id;

        [JsonProperty("RateAppUseAmazonStore")]
        public bool RateAppUseAmazonStore;

        [JsonProperty("EnableSaveRoundGameDetails")]
        public bool EnableSaveRoundGameDetails;
    }

    /// <summary>
    /// Matched to the running app through Device. Heading, Message and UpdateLink make up what the
    /// gate shows.
    /// </summary>
    [Serializable]
    public class VersionGate
    {
        // "Android", "iOS" or "Windows"
        [JsonProperty("Device")]
        public string Device;

        // Lowest app version allowed to play, e.g. "3.0.0"
        [JsonProperty("GameVersionNew")]
        public string GameVersionNew;

        [JsonProperty("Heading")]
        public string Heading;

        [JsonProperty("Message")]
        public string Message;

        [JsonProperty("UpdateLink")]
        public string UpdateLink;
    }

    [Serializable]
    public class HowToPlayConfig
    {
        [JsonProperty("Id")]
        public string Id;

        [JsonProperty("Name")]
        public string Name;

        [JsonProperty("Image")]
        public string Image;

        [JsonProperty("Video")]
        public string Video;

        /// <summary>
        /// Only Video is checked, so an item with a name and an image but an empty or null video is
        /// invalid.
        /// </summary>
        [JsonIgnore]
        public bool IsValid => !string.IsNullOrEmpty(Video);
    }

    // Only named by "using static" in the region cells.
    public static class SettingsConfig
    {
    }
}
