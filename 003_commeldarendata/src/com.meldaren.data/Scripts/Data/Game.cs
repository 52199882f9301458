/*
 * Nests the game Type enum; Unknown is first, so it is the default.
 */
namespace Meldaren.Data
{
    public class Game
    {
        public enum Type
        {
            Unknown,
            Standard,
            Points
        }
    }
}
