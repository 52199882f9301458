namespace Meldaren.Data
{
    public static class TurnTime
    {
        // Slow, Normal and Fast take their seconds from GlobalConfig.TurnTimesConfig; Manual uses the question's own time.
        public enum Type
        {
            Slow,
            Normal,
            Fast,
            Manual,
            NoLimit
        }
    }
}
