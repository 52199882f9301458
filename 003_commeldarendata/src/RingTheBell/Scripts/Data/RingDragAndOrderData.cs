/*
 * Serializable state of one drag-and-order ring round. It holds the shuffled options to drag and
 * the drop targets as an array, both null until set, plus points and outcome flags.
 */
using System;
using System.Collections.Generic;
namespace Meldaren.Data
{
    [Serializable]
    public class RingDragAndOrderData : RingGameDataBase
    {
        public int PlayerId;
        public string HostPlayerId;
        public QuestionData.RingQuestionData RingData;
        public List<string> ShuffleDragOptions;
        public string[] DropOptions;
        public int PointsToEarn;
        public bool IsAnswersSelected;
        public bool IsWinner;
        public bool IsPreQuestionBonus;
    }
}
