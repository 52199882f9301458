// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient, to the origins that
// MELDAREN_HOSTS maps (see HostMap.cs); a request is yielded in a coroutine through its async operation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseCookies = false, UseProxy = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation operation;

        private UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        private readonly string url;
        private readonly string method;

        // Seconds before the request gives up; 0 waits as long as it takes.
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            // The body always goes out as application/x-www-form-urlencoded, whereas Unity takes
            // the content type from the form's headers, which give multipart/form-data once the
            // form holds binary fields.
            byte[] body = formData != null ? formData.data : Array.Empty<byte>();
            request.uploadHandler = new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        // Posts the string as url-encoded form data.
        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            if (!string.IsNullOrEmpty(form))
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form)) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            var request = new UnityWebRequest(uri, "PUT") { downloadHandler = new DownloadHandlerBuffer() };
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? ""));
            return request;
        }

        // Like Unity's, a delete request has neither upload nor download handler until the caller sets them.
        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        internal static UnityWebRequest Create(string uri, string method, DownloadHandler handler)
        {
            return new UnityWebRequest(uri, method) { downloadHandler = handler };
        }

        public void SetRequestHeader(string name, string value)
        {
            // No checks here, whereas Unity throws for a null or empty name and for header changes
            // after SendWebRequest.
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            lock (responseHeaders)
                return responseHeaders.TryGetValue(name, out string value) ? value : null;
        }

        // Starts the request on a worker thread; the returned operation is done once the whole answer is in.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; create a new one");
            operation = new UnityWebRequestAsyncOperation();
            Task.Run(Run);
            return operation;
        }

        private async Task Run()
        {
            try
            {
                Uri target = HostMap.Resolve(url);
                if (target == null)
                {
                    Fail(Result.ConnectionError, "Cannot resolve destination host");
                }
                else if (target.IsFile)
                {
                    ReadFile(target.LocalPath);
                }
                else
                {
                    await SendHttp(target);
                }
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, e.Message);
            }
            operation.Finish();
        }

        private void ReadFile(string path)
        {
            if (!File.Exists(path))
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            responseCode = 200;
            Receive(bytes);
        }

        private async Task SendHttp(Uri target)
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler != null)
            {
                var content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                string contentType = uploadHandler.contentType ?? "application/octet-stream";
                if (requestHeaders.TryGetValue("Content-Type", out string setType))
                    contentType = setType;
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                message.Content = content;
            }
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    continue;
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            using var timeoutCancel = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token);
            if (timeout > 0)
                timeoutCancel.CancelAfter(TimeSpan.FromSeconds(timeout));

            HttpResponseMessage response;
            byte[] body;
            try
            {
                response = await Client.SendAsync(message, timeoutCancel.Token);
                body = await response.Content.ReadAsByteArrayAsync(timeoutCancel.Token);
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, cancel.IsCancellationRequested ? "Request aborted" : "Request timeout");
                return;
            }
            catch (HttpRequestException)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
                return;
            }

            using (response)
            {
                lock (responseHeaders)
                {
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                }
                responseCode = (long)response.StatusCode;
                if (responseCode >= 400)
                {
                    downloadHandler?.Receive(body);
                    Fail(Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}");
                    return;
                }
                Receive(body);
            }
        }

        private void Receive(byte[] body)
        {
            if (downloadHandler == null)
            {
                result = Result.Success;
                return;
            }
            string problem = downloadHandler.Receive(body);
            if (problem != null)
                Fail(Result.DataProcessingError, problem);
            else
                result = Result.Success;
        }

        private void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }

        public void Dispose()
        {
            if (operation != null && !operation.isDone)
                cancel.Cancel();
        }
    }

    // The operation a coroutine yields while a UnityWebRequest is under way.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }

        internal void Finish()
        {
            // progress is set only here, once the whole answer is in, whereas Unity's rises while
            // the transfer proceeds.
            progress = 1f;
            Complete();
        }
    }
}
