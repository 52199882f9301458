// Stand-in for Unity's old UnityEngine.WWW: a GET that a coroutine yields until it is done, then its body as a
// texture; and EscapeURL.
using System.Collections;
using System.Net;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : IEnumerator
    {
        private readonly UnityWebRequest request;
        private readonly UnityWebRequestAsyncOperation operation;

        public WWW(string url)
        {
            request = UnityWebRequestTexture.GetTexture(url, false);
            operation = request.SendWebRequest();
        }

        // The body decoded as an image, or null when the download or the decoding failed.
        public Texture2D texture =>
            operation.isDone && request.result == UnityWebRequest.Result.Success ? DownloadHandlerTexture.GetContent(request) : null;

        // Form-url-encodes the text (UTF-8, space as '+').
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        // A coroutine that yields this waits while the download runs.
        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return !operation.isDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}
