/*
 * Nests the Age enum; UNKNOWN is 0, so it is the value of an unassigned Age field.
 */
namespace Meldaren.Data
{
    public class AgeLevel
    {
        public enum Age
        {
            UNKNOWN = 0,
            JUNIOR = 1,
            TEEN = 2,
            ADULT = 3
        }
    }
}
