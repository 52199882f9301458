namespace Meldaren.Data
{
    public class CategoriesSort
    {
        public enum Type
        {
            Latest,
            Price,
            Recommended = 4
        }
    }
}
