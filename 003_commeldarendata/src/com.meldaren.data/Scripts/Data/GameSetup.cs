/*
 * Nests setup states; Count is 4, the number of states before it.
 */
namespace Meldaren.Data
{
    public class GameSetup
    {
        public enum State
        {
            GameType,
            PlayersType,
            GameTimer,
            Other,
            Count
        }
    }
}
