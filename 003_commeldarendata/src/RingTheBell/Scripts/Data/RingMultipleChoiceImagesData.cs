/*
 * Serializable state of one image multiple-choice ring round. It holds the shuffled options,
 * correct answers, the player's right and wrong picks, and options removed by the fifty-fifty
 * assist, plus points and outcome flags. All lists start empty rather than null, and
 * SelectedImagesCounter starts at 4.
 */
using System;
using System.Collections.Generic;
namespace Meldaren.Data
{
    [Serializable]
    public class RingMultipleChoiceImagesData : RingGameDataBase
    {
        public int PlayerId;
        public string HostPlayerId;
        public QuestionData.RingQuestionData RingData;
        public List<string> ShuffleOptions = new List<string>();
        public List<string> Answers = new List<string>();
        public List<string> SelectedAnswer = new List<string>();
        public List<string> SelectedWrongAnswer = new List<string>();
        public List<string> RemoveFiftyFiftyAssistAnswer = new List<string>();
        public int PointsToEarn;
        public bool IsAnswersSelected;
        public bool IsWinner;
        public bool IsPreQuestionBonus;
        public int SelectedImagesCounter = 4;
    }
}
