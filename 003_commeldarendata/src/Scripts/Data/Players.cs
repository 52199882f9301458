/*
 * An enum of player kinds: Unknown is 0, followed by Individual and Team.
 */
namespace Meldaren.Data
{
    public class Players
    {
        public enum Type
        {
            Unknown = 0,
            Individual,
            Team,
        }
    }
}
