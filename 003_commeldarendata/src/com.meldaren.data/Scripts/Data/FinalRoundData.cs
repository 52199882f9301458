/*
 * Tracks one player's final round: ids, time, correct and incorrect tallies, the chosen question
 * and answer, and win state. TotalQuestions starts at 10 and AnimationSpeed at 1.
 */
using System;
using UnityEngine;

namespace Meldaren.Data
{
    [Serializable]
    public class FinalRoundData
    {
        public int FinalRoundId;
        public int PlayerId;
        public string HostPlayerId;
        public int TotalTime;
        public int TotalCorrectAnswer;
        public int TotalIncorrectAnswer;
        public QuestionData SelectQuestionData;
        public bool IsAnswerSelected;
        public bool IsQuestionCompleted;
        public string SelectedAnswer;
        public bool IsWinner;

        public int TotalQuestions = 10;
        public float AnimationSpeed = 1f;
    }
}
