/*
 * Nests the Boost Type enum; None is last, so its value is 5.
 */
namespace Meldaren.Data
{
    public class Boost
    {
        public enum Type
        {
            Safe,
            Spin,
            Skill,
            Point,
            PreQuestion,
            None
        }
    }
}
