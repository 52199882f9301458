using Meldaren.Interfaces;

namespace Meldaren.Models
{
    /// <summary>
    /// Filled in place by ApiCallStatusHandler.ProcessResponse after a request.
    /// </summary>
    public class APiCallStatus
    {
        public long Code;
        public CallState State;
        // If request is successful, this contains the content of the "message" property embedded in "data".
        // If request is not successful, this is the reason of the error.
        public string Message;
    }
}
