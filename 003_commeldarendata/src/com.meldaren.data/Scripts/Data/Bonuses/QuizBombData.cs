using System;
using System.Collections.Generic;

namespace Meldaren.Data.Bonuses
{
    [Serializable]
    public class QuizBombData : BonusGameData
    {
        public int PlayerId;
        public List<string> Rewards = new List<string>();
        public int WinProbability;
        public int CountdownTimer = 3;  // the seconds the tapped bomb counts down before it goes off or pays out
        // Index of the reward won, -1 when the bomb went off.
        public int Result = -1;
        public bool IsWinner;
        public bool IsBombTapped;

        public string GetReward()
        {
            return Result >= 0 ? Rewards[Result] : string.Empty;
        }
    }
}
