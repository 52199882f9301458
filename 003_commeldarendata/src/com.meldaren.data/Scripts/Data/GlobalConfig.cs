/*
 * Types of the remote configuration, read with Newtonsoft.Json. Each JsonProperty fixes the JSON
 * key, so renaming a C# field does not change the wire format. A list or dictionary starts empty
 * and stays empty when its key is absent; it becomes null only if the JSON sets it to null. A
 * section object with no initialiser stays null when its key is absent, so readers must check it
 * before use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    /// <summary>
    /// The remote configuration: the "data" object of the users/GetConfig reply.
    /// </summary>
    [Serializable]
    public class GlobalConfig
    {
        /// <summary>
        /// One entry per region; RegionConfig is defined beside VersionGate.
        /// </summary>
        [JsonProperty("RegionsConfig")]
        public List<RegionConfig> RegionsConfig = new List<RegionConfig>();

        /// <summary>
        /// One entry per platform id, carrying the same two switches as a region.
        /// </summary>
        [JsonProperty("PlatformConfig")]
        public List<PlatformConfig> PlatformConfig = new List<PlatformConfig>();

        /// <summary>
        /// One gate per device. A version below an entry's GameVersionNew is blocked by that
        /// entry's heading, message and link.
        /// </summary>
        [JsonProperty("VersionGate")]
        public List<VersionGate> VersionGate = new List<VersionGate>();

        [JsonProperty("HomeViewConfig")]
        public HomeViewConfig HomeViewConfig;

        [JsonProperty("RegistrationConfig")]
        public RegistrationConfig RegistrationConfig;

        /// <summary>
        /// Gallery items; an item counts as valid only when it has a video
        /// (HowToPlayConfig.IsValid).
        /// </summary>
        [JsonProperty("HowToPlayConfig")]
        public List<HowToPlayConfig> HowToPlayConfig = new List<HowToPlayConfig>();

        [JsonProperty("IntroConfig")]
        public IntroConfig IntroConfig;

        [JsonProperty("GameConfig")]
        public GameConfig GameConfig;

        [JsonProperty("GameSetupConfig")]
        public GameSetupConfig GameSetupConfig;

        [JsonProperty("InstructionConfig")]
        public InstructionConfig InstructionConfig;

        [JsonProperty("WhatsNewConfig")]
        public WhatsNewConfig WhatsNewConfig;

        [JsonProperty("ReviewConfig")]
        public ReviewConfig ReviewConfig;

        [JsonProperty("WebstoreConfig")]
        public WebstoreConfig WebstoreConfig;

        [JsonProperty("SubscriptionConfig")]
        public SubscriptionConfig SubscriptionConfig;

        [JsonProperty("StandardGameConfig")]
        public StandardGameConfig StandardGameConfig;

        [JsonProperty("PointsGameConfig")]
        public PointsGameConfig PointsGameConfig;

        [JsonProperty("TurnTimesConfig")]
        public TurnTimesConfig TurnTimesConfig;

        // Multiplier of the turn and final round time for players who get extra time.
        [JsonProperty("AddExtraTime")]
        public float AddExtraTime = 1f;

        /// <summary>
        /// One section per age group: Junior, Teen and Adult.
        /// </summary>
        [JsonProperty("FinalRoundConfigs")]
        public FinalRoundConfigs FinalRoundConfigs;

        [JsonProperty("ReservedQuestionsConfig")]
        public ReservedQuestionsConfig ReservedQuestionsConfig;

        [JsonProperty("RingsConfig")]
        public RingConfig RingsConfig;

        /// <summary>
        /// Decides whether and which bonus follows a round; the sections below configure each
        /// bonus.
        /// </summary>
        [JsonProperty("BonusesConfig")]
        public BonusConfig BonusesConfig;

        [JsonProperty("SpinWheelConfig")]
        public SpinWheelConfig SpinWheelConfig;

        /// <summary>
        /// The JSON key is "JackpotConfig" while the type is BonusJackpotConfig.
        /// </summary>
        [JsonProperty("JackpotConfig")]
        public BonusJackpotConfig JackpotConfig;

        [JsonProperty("QuizBombConfig")]
        public QuizBombConfig QuizBombConfig;

        [JsonProperty("PitfallConfig")]
        public PitfallConfig PitfallConfig;

        [JsonProperty("PointsGrabConfig")]
        public PointsGrabConfig PointsGrabConfig;

        [JsonProperty("GoldenQuestionConfig")]
        public GoldenQuestionConfig GoldenQuestionConfig;
    }

    [Serializable]
    public class HomeViewConfig
    {
        [JsonProperty("BuyGameButton")]
        public string BuyGameButton;

        [JsonProperty("BuyGameUrl")]
        public string BuyGameUrl;

        /// <summary>
        /// The home layout for registration: a banner and three buttons, each a HomeViewData.
        /// </summary>
        [JsonProperty("RegisterLayout")]
        public RegisterLayout RegisterLayout;
    }

    [Serializable]
    public class RegisterLayout
    {
        [JsonProperty("Banner")]
        public HomeViewData Banner;

        [JsonProperty("ButtonLeft")]
        public HomeViewData ButtonLeft;

        [JsonProperty("ButtonMiddle")]
        public HomeViewData ButtonMiddle;

        [JsonProperty("ButtonRight")]
        public HomeViewData ButtonRight;
    }

    /// <summary>
    /// One home screen advert: its text, the link it opens and its image (a path on the storage host).
    /// </summary>
    [Serializable]
    public class HomeViewData
    {
        [JsonProperty("Text")]
        public string Text;

        [JsonProperty("Link")]
        public string Link;

        [JsonProperty("Image")]
        public string Image;
    }

    [Serializable]
    public class RegistrationConfig
    {
        /// <summary>
        /// Fills the {1} slot of AgreementBaseUrl.
        /// </summary>
        [JsonProperty("AgreementVersion")]
        public string AgreementVersion;

        // Format with {0} = language, {1} = agreement version; a path on the storage host.
        [JsonProperty("AgreementBaseUrl")]
        public string AgreementBaseUrl;
    }

    /// <summary>
    /// IntroConfig, GameConfig and GameSetupConfig each hold a single video path.
    /// </summary>
    [Serializable]
    public class IntroConfig
    {
        [JsonProperty("Video")]
        public string Video;
    }

    [Serializable]
    public class GameConfig
    {
        [JsonProperty("Video")]
        public string Video;
    }

    [Serializable]
    public class GameSetupConfig
    {
        [JsonProperty("Video")]
        public string Video;
    }

    [Serializable]
    public class InstructionConfig
    {
        [JsonProperty("Url")]
        public string Url;
    }

    [Serializable]
    public class WhatsNewConfig
    {
        [JsonProperty("Url")]
        public string Url;
    }

    [Serializable]
    public class ReviewConfig
    {
        [JsonProperty("ReviewUrl")]
        public string ReviewUrl;
    }

    [Serializable]
    public class WebstoreConfig
    {
        [JsonProperty("WebstoreUrl")]
        public string WebstoreUrl;
    }

    [Serializable]
    public class SubscriptionConfig
    {
        [JsonProperty("Url")]
        public string Url;

        [JsonProperty("Price")]
        public string Price;

        /// <summary>
        /// The subscription switch for each platform, matched by Id.
        /// </summary>
        [JsonProperty("Platform")]
        public List<Platform> Platform = new List<Platform>();
    }

    [Serializable]
    public class Platform
    {
        // "Android", "iOS" or "Windows"
        [JsonProperty("Id")]
        public string Id;

        [JsonProperty("SubscriptionEnabled")]
        public bool SubscriptionEnabled;
    }

    [Serializable]
    public class StandardGameConfig
    {
        // Rings to collect, one entry per game length on the setup slider.
        [JsonProperty("RingOptions")]
        public List<int> RingOptions = new List<int>();
    }

    /// <summary>
    /// Indexing a key missing from RewardPoints throws KeyNotFoundException; TryGetValue avoids
    /// that.
    /// </summary>
    [Serializable]
    public class PointsGameConfig
    {
        // correctAnswerPoints, wrongAnswerDeductPoints, correctRingAnswerPoints, finalRoundCompletePoints
        [JsonProperty("RewardPoints")]
        public Dictionary<string, int> RewardPoints = new Dictionary<string, int>();
    }

    /// <summary>
    /// Three speeds, each a map from player count to seconds. The keys are strings because JSON
    /// object keys are strings, so four players read NormalTurnTimes["4"].
    /// </summary>
    [Serializable]
    public class TurnTimesConfig
    {
        // Seconds of a turn, keyed by the number of players ("1" to "6").
        [JsonProperty("SlowTurnTimes")]
        public Dictionary<string, int> SlowTurnTimes = new Dictionary<string, int>();

        /// <summary>
        /// Same keys as SlowTurnTimes.
        /// </summary>
        [JsonProperty("NormalTurnTimes")]
        public Dictionary<string, int> NormalTurnTimes = new Dictionary<string, int>();

        /// <summary>
        /// Same keys as SlowTurnTimes.
        /// </summary>
        [JsonProperty("FastTurnTimes")]
        public Dictionary<string, int> FastTurnTimes = new Dictionary<string, int>();
    }

    /// <summary>
    /// Has no members. Newtonsoft by default skips JSON members it cannot map, so the section
    /// becomes an empty object and its contents are dropped.
    /// </summary>
    [Serializable]
    public class ReservedQuestionsConfig
    {
    }
}
