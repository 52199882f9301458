/*
 * Tracks, per category and age id, how many questions were served and how many were answered
 * correctly.
 */
namespace Meldaren.Data
{
    public class CategoryAgeData
    {
        public int CategoryId;
        public int AgeId;
        public int CorrectAnswerCount;
        public int TotalQuestionsServed;
    }
}
