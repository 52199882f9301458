/*
 * Holds golden spin reels plus started and revealed flags; the revealed flag starts false.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data.Bonuses;

namespace Meldaren.Data
{
    [Serializable]
    public class GoldenSpinGameData
    {
        public List<GoldenSpinReel> Reels;
        public bool SpinStarted;
        public bool IsResultRevealed = false;
    }
}
