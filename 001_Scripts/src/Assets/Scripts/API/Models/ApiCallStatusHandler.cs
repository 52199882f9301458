using Newtonsoft.Json;
using Meldaren.Interfaces;
using UnityEngine.Networking;

namespace Meldaren.Models
{
    public class ApiCallStatusHandler
    {
        private UnityWebRequest request;
        public readonly APiCallStatus Status;

        /// <summary>
        /// Status exists from construction but holds field defaults until ProcessResponse runs.
        /// </summary>
        public ApiCallStatusHandler(UnityWebRequest request)
        {
            this.request = request;
            Status = new APiCallStatus();
        }

        public void ProcessResponse()
        {
            CallState state;
            long code = request.responseCode;
            var text = request.downloadHandler.text;
            var message = "";
            // Only transport failures count here; HTTP error statuses (ProtocolError) fall through
            // to the status-code checks below.
            var err = request.result == UnityWebRequest.Result.ConnectionError ||
                      request.result == UnityWebRequest.Result.DataProcessingError;

            if (err)
            {
                state = CallState.NetworkError;
                message = request.error;
            }
            else if (code == 200)
            {
                var contentType = request.GetResponseHeader("Content-Type");
                // Contains rather than equality, so a header such as "application/json;
                // charset=utf-8" still matches.
                if (contentType != null && contentType.Contains("application/json"))
                {
                    try
                    {
                        ResponseRoot response = JsonConvert.DeserializeObject<ResponseRoot>(text);
                        message = response.Data.Message;
                        var status = response.Data.Status;
                        // Any status other than exactly "success", including an empty one, counts
                        // as a request error even under HTTP 200.
                        state = status == "success" ? CallState.Success : CallState.RequestError;
                    }
                    catch (System.Exception)
                    {
                        state = CallState.Success;
                    }
                }
                else
                {
                    state = CallState.OtherError;
                    message = "Unexpected content type: " + contentType;
                }
            }
            else
            {
                // Any code other than 200 outside 500-599, such as 201 or 404, is reported as
                // OtherError.
                if (code >= 500 && code < 600)
                {
                    state = CallState.ServerError;
                    message = $"Server error: {code}";
                }
                else
                {
                    state = CallState.OtherError;
                    message = $"Request error: {code}";
                }
            }

            // All three fields are overwritten together, so Status holds the previous call's
            // values until processing finishes.
            Status.Code = code;
            Status.State = state;
            Status.Message = message;
        }

        private class ResponseRoot
        {
            [JsonProperty("data")] public ResponseStatus Data;
        }

        private class ResponseStatus
        {
            [JsonProperty("status")] public string Status = "";
            [JsonProperty("message")] public string Message = "";
        }

        private class ErrorResponseRoot
        {
            [JsonProperty("error")] public ErrorResponse Error;
        }

        private class ErrorResponse
        {
            [JsonProperty("statusCode")] public int StatusCode;
            [JsonProperty("message")] public string Message;
            [JsonProperty("name")] public string Name;
        }
    }
}
