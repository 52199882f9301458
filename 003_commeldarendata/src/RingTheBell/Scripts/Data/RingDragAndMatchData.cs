/*
 * Serializable state of one drag-and-match ring round: player and host ids, the ring question,
 * drag and drop option lists, the match array, points and outcome flags. Its lists and array start
 * null.
 */
using System;
using System.Collections.Generic;
namespace Meldaren.Data
{
    [Serializable]
    public class RingDragAndMatchData : RingGameDataBase
    {
        public int PlayerId;
        public string HostPlayerId;
        public QuestionData.RingQuestionData RingData;
        public List<string> DragOptions;
        public List<string> DropOptions;
        public string[] MatchOptions;
        public int PointsToEarn;
        public bool IsAnswersSelected;
        public bool IsWinner;
        public bool IsPreQuestionBonus;
    }
}
