/*
 * Nests the board Type enum with Physical, Virtual and None members.
 */
namespace Meldaren.Data
{
    public class Board
    {
        public enum Type
        {
            Physical,
            Virtual,
            None
        }
    }
}
