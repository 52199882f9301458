/*
 * Defines reward id strings, the Rewards.Types kinds and a parser that reads the amount at the end
 * of a reward id.
 */
using System;
namespace Meldaren.Data
{
    [Serializable]
    public class Rewards
    {
        public static string REWARD_GO_TO_RING = "go_to_ring";
        public static string REWARD_ASSISTS = "assists_";
        public static string REWARD_NONE = "no_reward";
        public static string REWARD_LOSE = "lose";

        public enum Types
        {
            GoToRing = 0,
            Assists,
            YouLose,
            QuizBucks,
            Coins,
            Diamonds,
        }

        /// <summary>
        /// Takes the text after the last underscore as the amount, and falls back to 1 when that
        /// text is not an integer. Example: "assists_3" gives 3, while "go_to_ring" gives 1.
        /// </summary>
        public static int GetRewardQuantity(string rewardId)
        {
            int defaultAmount = 1;

            var splits = rewardId.Split('_');
            if(int.TryParse(splits[splits.Length-1], out int result))
            {
                return result;
            }

            return defaultAmount;

        }
    }

}
