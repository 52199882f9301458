/*
 * Carries the state of a golden question: the question itself, its timer and timestamp, the prize
 * fields and a set of progress flags.
 */
using System;
using UnityEngine;
namespace Meldaren.Data
{
    [Serializable]
    public class GoldenQuestionData
    {
        public bool GoldenSpinWinResult;
        public int WinPriceId;
        /// <summary>
        /// Returns WinPriceId only when GoldenSpinWinResult is true and 0 otherwise, so a prize id
        /// of 0 reads the same as no win.
        /// </summary>
        public int GetWinPrice
        {
            get
            {
                if(GoldenSpinWinResult)
                {
                    return WinPriceId;
                }
                return 0;
            }
        }
        public QuestionData Question;
        public int Timer;
        public long Timestamp;
        public string PrizeCode;
        public bool IsGoldenQuestionStarted;
        public bool IsGoldenQuestionFinish;
        public bool AdminApprovalRequired;
        public bool IsAnswerSelected;
        public bool IsAnswerCorrect;
        public bool IsAnswerValidated;
        public bool IsPrizeClaimed;
    }
}
