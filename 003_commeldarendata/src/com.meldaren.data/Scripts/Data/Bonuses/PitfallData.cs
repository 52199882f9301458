/*
 * Synced state of the pitfall bonus: the player, the question, the time limit, timer progress, the
 * chosen answer and the outcome.
 */
using System;

namespace Meldaren.Data.Bonuses
{
    [Serializable]
    public class PitfallData : BonusGameData
    {
        public int PlayerId;
        public QuestionData QuestionData;
        public int TotalTime;
        // Share of the time gone, from 0 to 1.
        public float Timer;
        public bool IsAnswerSelected;
        public string SelectedAnswer;
        public bool IsWinner;
    }
}
