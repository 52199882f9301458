/*
 * An enum of question ordering modes; RANDOM is 0 and therefore the default.
 */
namespace Meldaren.Data
{
    public class QuestionSorting
    {
        public enum SortingType
        {
            RANDOM,
            SEQUENTIAL
        }
    }
}
