/*
 * An enum of question media filters; NoFilter comes first and is the default value 0.
 */
namespace Meldaren.Data
{
    public class QuestionFilter
    {
        public enum FilterType
        {
            NoFilter,
            Audio,
            Video,
            Image
        }
    }
}
