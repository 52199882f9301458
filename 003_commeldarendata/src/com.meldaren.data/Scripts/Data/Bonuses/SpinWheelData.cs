/*
 * Synced state of the spin-wheel bonus: the wheel's reward ids, the chosen index, the angles and
 * the progress flags.
 */
using System;
using System.Collections.Generic;

namespace Meldaren.Data.Bonuses
{
    [Serializable]
    public class SpinWheelData : BonusGameData
    {
        public int PlayerId;
        public List<string> Options = new List<string>();
        public int Result;
        public float WheelAngle;
        public float WheelStopAngle;
        public bool IsLeverPulled;
        public bool IsResultRevealed;

        public string GetReward()
        {
            // Result indexes Options, so it must be between 0 and Options.Count - 1; any other
            // value throws ArgumentOutOfRangeException.
            return Options[Result];
        }
    }
}
