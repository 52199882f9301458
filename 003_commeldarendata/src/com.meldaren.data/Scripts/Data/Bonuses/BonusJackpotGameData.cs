/*
 * Synced state of the jackpot bonus. It holds the symbol set and the reels; each reel has its own
 * symbols plus a current and a stop position, both normalised. It also holds the result symbol and
 * two flags, one for the spin starting and one for the result being revealed.
 */
using System;
using System.Collections.Generic;

namespace Meldaren.Data.Bonuses
{
    [Serializable]
    public class Symbol
    {
        public string Id;
        public int Reward;
        public bool IsJackpot;
    }

    [Serializable]
    public class Reel
    {
        public List<Symbol> Symbols = new List<Symbol>();
        public float NormalisedPosition;
        public float NormalisedStopPosition;
    }

    [Serializable]
    public class BonusJackpotGameData : BonusGameData
    {
        public List<Symbol> Symbols = new List<Symbol>();
        public List<Reel> Reels = new List<Reel>();
        public Symbol Result;
        public bool SpinStarted;
        public bool IsResultRevealed;
    }
}
