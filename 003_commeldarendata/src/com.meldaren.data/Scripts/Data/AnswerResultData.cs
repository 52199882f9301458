/*
 * Bundles the outcome of one answer: a byte-array player value, points earned, correctness and
 * whether the turn timer runs. All four are set once through the constructor.
 */
namespace Meldaren.Data
{
    public class AnswerResultData
    {
        public byte[] CurrentPlayer;
        public int EarnedPoints;
        public bool IsCorrectAnswer;
        public bool IsTurnTimerRunning;

        public AnswerResultData(byte[] currentPlayer, int earnedPoints, bool isCorrectAnswer, bool isTurnTimerRunning)
        {
            // The array is stored by reference, so later changes the caller makes to it show
            // through this field.
            this.CurrentPlayer = currentPlayer;
            this.EarnedPoints = earnedPoints;
            this.IsCorrectAnswer = isCorrectAnswer;
            this.IsTurnTimerRunning = isTurnTimerRunning;
        }
    }
}
