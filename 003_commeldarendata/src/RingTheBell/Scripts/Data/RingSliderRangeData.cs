/*
 * Synced state of a slider-range ring: the question, the slider value, the Parts list with
 * TotalParts, the points at stake and the outcome flags.
 */
using System;
using System.Collections.Generic;
namespace Meldaren.Data
{
    [Serializable]
    public class RingSliderRangeData : RingGameDataBase
    {
        public int PlayerId;
        public string HostPlayerId;
        public QuestionData.RingQuestionData RingData;
        public List<double> Parts = new List<double>();
        public int TotalParts;
        public float SliderValue;
        public int PointsToEarn;
        public bool IsAnswersSelected;
        public bool IsWinner;
        public bool IsPreQuestionBonus;
    }
}
