namespace Meldaren.Data
{
    // What happened to an instructions or intro video, for ProductMetrics.
    public enum VideoAction
    {
        Preparing,
        Played,
        Paused,
        Stopped,
        Completed
    }
}
