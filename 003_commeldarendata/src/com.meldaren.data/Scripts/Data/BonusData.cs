/*
 * Wraps a bonus round's type string, its completion flag and its game state. The constructor
 * checks the runtime type of the given BonusGameData and stores it in the one matching typed
 * field, leaving the other four null.
 */
using Meldaren.Data.Bonuses;

namespace Meldaren.Data
{
    public class BonusData
    {
        public string BonusType;
        
        public SpinWheelData SpinWheelData;
        public BonusJackpotGameData BonusJackpotGameData;
        public QuizBombData QuizBombData;
        public PitfallData PitfallData;
        public PointsGrabData PointsGrabData;
        
        public bool IsCompleted = false;

        public BonusData(string type, BonusGameData gameData, bool isCompleted = false)
        {
            BonusType = type;
            IsCompleted = isCompleted;
            // Checks run in this order and the first match wins; a null gameData, or a type
            // outside these five, leaves every typed field null. Example: a PitfallData argument
            // fills PitfallData only.
            if (gameData is SpinWheelData)
            {
                SpinWheelData = (SpinWheelData)gameData;
            }
            else if (gameData is BonusJackpotGameData)
            {
                BonusJackpotGameData = (BonusJackpotGameData)gameData;
            }
            else if (gameData is QuizBombData)
            {
                QuizBombData = (QuizBombData)gameData;
            }
            else if(gameData is PitfallData)
            {
                PitfallData = (PitfallData)gameData;
            }
            else if (gameData is PointsGrabData)
            {
                PointsGrabData = (PointsGrabData)gameData;
            }
        }
    }
}
