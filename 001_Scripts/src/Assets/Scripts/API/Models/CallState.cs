namespace Meldaren.Interfaces
{
    // How an API call ended, as ApiCallStatusHandler reads the reply.
    public enum CallState
    {
        Success,
        RequestError,
        ServerError,
        NetworkError,
        OtherError
    }
}
