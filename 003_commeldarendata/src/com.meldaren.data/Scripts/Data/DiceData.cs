/*
 * Holds a dice result together with a lifecycle state enum; None is the state's default.
 */
namespace Meldaren.Data
{
    public class DiceData
    {
        public enum DiceState
        {
            None,
            Init,
            Update,
            End,
            Complete,
            Reset
        }

        public DiceState State;
        public int DiceResult;
    }
}
