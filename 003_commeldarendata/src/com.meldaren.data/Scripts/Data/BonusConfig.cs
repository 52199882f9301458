using System;
using System.Collections.Generic;
using Meldaren.Data.Bonuses;
using Newtonsoft.Json;

[Serializable]
public class BonusConfigBase
{
}

namespace Meldaren.Data
{
    [Serializable]
    public class BonusConfig
    {
        // Rounds played before a bonus may be given.
        [JsonProperty("BonusFreeRounds")]
        public int BonusFreeRounds;

        // Chance (0 to 1) of a bonus after a round.
        [JsonProperty("BonusProbability")]
        public float BonusProbability;

        [JsonProperty("Probabilities")]
        public List<BonusProbability> Probabilities = new List<BonusProbability>();
    }

    [Serializable]
    public class BonusProbability
    {
        // spinToWin, pitfall, pointsgrab, quizbomb, jackpot, prequestion
        [JsonProperty("Id")]
        public string Id;

        [JsonProperty("Probability")]
        public float Probability;
    }

    [Serializable]
    public class SpinWheelConfig : BonusConfigBase
    {
        // Reward ids on the wheel: go_to_ring, assists_N, no_reward, lose
        [JsonProperty("Options")]
        public List<string> Options = new List<string>();
    }

    [Serializable]
    public class QuizBombConfig : BonusConfigBase
    {
        [JsonProperty("Rewards")]
        public List<string> Rewards = new List<string>();

        // Percent chance of winning.
        [JsonProperty("WinProbability")]
        public int WinProbability;
    }

    [Serializable]
    public class PitfallConfig : BonusConfigBase
    {
        // Seconds to answer.
        [JsonProperty("Timer")]
        public int Timer;

        // A QuestionData as JSON, used when no game is running.
        [JsonProperty("Question")]
        public string Question;
    }

    [Serializable]
    public class PointsGrabConfig : BonusConfigBase
    {
        [JsonProperty("GameTime")]
        public int GameTime;

        [JsonProperty("SpinSpeed")]
        public float SpinSpeed;

        [JsonProperty("CoinsCount")]
        public int CoinsCount;

        [JsonProperty("RareCoinProbability")]
        public float RareCoinProbability;

        [JsonProperty("CoinReward")]
        public int CoinReward;

        [JsonProperty("RareCoinReward")]
        public int RareCoinReward;

        [JsonProperty("RespawnTime")]
        public float RespawnTime;
    }

    [Serializable]
    public class BonusJackpotConfig : BonusConfigBase
    {
        [JsonProperty("Symbols")]
        public List<Symbol> Symbols = new List<Symbol>();

        [JsonProperty("JackpotSymbol")]
        public Symbol JackpotSymbol;

        // Percent chance (0 to 100) that a spin wins at all.
        [JsonProperty("WinProbability")]
        public float WinProbability;

        // Weights of the winning symbols.
        [JsonProperty("SymbolWinProbabilities")]
        public List<SymbolWinProbability> SymbolWinProbabilities = new List<SymbolWinProbability>();

        public Symbol GetRandomSymbol()
        {
            return Symbols[UnityEngine.Random.Range(0, Symbols.Count)];
        }

        [Serializable]
        public class SymbolWinProbability
        {
            [JsonProperty("Id")]
            public string Id;

            [JsonProperty("Probability")]
            public float Probability;
        }
    }
}
