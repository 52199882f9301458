/*
 * Nests sort Types: Latest 0, Price 1, random 2, and Recommended fixed at 4, leaving 3 unused.
 */
namespace Meldaren.Data
{
    public class CategoriesSort
    {
        public enum Type
        {
            Latest,
            Price,
            random,
            Recommended = 4
        }
    }
}
