/*
 * Synced state of a single-choice text ring: the question, the chosen answer, the answers removed
 * by the fifty-fifty assist, the points at stake and the outcome.
 */
using System;
using System.Collections.Generic;
namespace Meldaren.Data
{
    [Serializable]
    public class RingSingleChoiceTextData : RingGameDataBase
    {
        public int PlayerId;
        public string HostPlayerId;
        public QuestionData.RingQuestionData RingData;
        public string SelectedAnswer;
        public List<string> RemoveFiftyFiftyAssistAnswer = new List<string>();
        public int PointsToEarn;
        public bool IsAnswersSelected;
        public bool IsWinner;
        public bool IsPreQuestionBonus;
    }
}
