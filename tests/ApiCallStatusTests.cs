using System.Net;
using System.Text;
using Meldaren.Interfaces;
using Meldaren.Models;
using UnityEngine.Networking;
using Xunit;

namespace Meldaren.Tests
{
    // How ApiCallStatusHandler reads a finished request: a small HTTP listener on this machine gives the replies.
    public class ApiCallStatusTests
    {
        /// <summary>
        /// One request answered per call: the callback never calls BeginGetContext again, and the
        /// listener is disposed on return. The port is drawn from 20000 to 59999, and a port
        /// already in use makes Start throw.
        /// </summary>
        private static CallState StateOf(int code, string contentType, string body, string url = null)
        {
            using var listener = new HttpListener();
            int port = new Random().Next(20000, 60000);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            listener.BeginGetContext(result =>
            {
                var context = listener.EndGetContext(result);
                context.Response.StatusCode = code;
                context.Response.ContentType = contentType;
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }, null);

            var request = UnityWebRequest.Get(url ?? $"http://127.0.0.1:{port}/api/users/GetConfig");
            var operation = request.SendWebRequest();
            // The handler is built only once the request is done; RunUntil returns false after 10
            // seconds, and the assert stops there.
            Assert.True(UnityEngine.PlayerLoop.RunUntil(() => operation.isDone, 10));
            var handler = new ApiCallStatusHandler(request);
            handler.ProcessResponse();
            return handler.Status.State;
        }

        [Fact]
        public void RepliesMapToTheirCallState()
        {
            Assert.Equal(CallState.Success, StateOf(200, "application/json", @"{""data"":{""status"":""success"",""message"":""ok""}}"));
            // A 200 JSON reply whose data.status is "error" is a RequestError, not a Success, and
            // a charset parameter after the media type still counts as JSON.
            Assert.Equal(CallState.RequestError, StateOf(200, "application/json; charset=utf-8", @"{""data"":{""status"":""error"",""message"":""Incorrect_Redeem_Code""}}"));
            Assert.Equal(CallState.ServerError, StateOf(503, "text/plain", "down"));
            // Non-JSON replies are OtherError whether the code is 200 or 404; only the 503 maps to
            // ServerError.
            Assert.Equal(CallState.OtherError, StateOf(200, "text/html", "<html></html>"));
            Assert.Equal(CallState.OtherError, StateOf(404, "text/plain", "no route"));
        }

        [Fact]
        public void AnUnreachableHostIsANetworkError()
        {
            // The listener is started but never reached, because the request goes to a host that
            // can't be reached.
            Assert.Equal(CallState.NetworkError, StateOf(200, "application/json", "{}", "https://prod.unmapped-backend.example/api/users/GetConfig"));
        }
    }
}
