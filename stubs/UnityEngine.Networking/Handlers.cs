// Stand-in for Unity's UnityEngine.Networking upload and download handlers: the bytes a UnityWebRequest sends
// (UploadHandlerRaw) and receives (DownloadHandlerBuffer, DownloadHandlerTexture, DownloadHandlerAudioClip).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler
    {
        internal byte[] data;
        /// <summary>
        /// Internal here, so callers cannot set it as they can Unity's public
        /// UploadHandler.contentType; a raw handler left at null is sent by the request as
        /// application/octet-stream.
        /// </summary>
        internal string contentType;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public abstract class DownloadHandler
    {
        private volatile byte[] received;

        public byte[] data => received;

        // The body as UTF-8 text; "" before anything arrived.
        public string text => received == null ? "" : Encoding.UTF8.GetString(received);

        // Takes the whole body on the request's worker thread; returns what went wrong processing it, or null.
        internal string Receive(byte[] body)
        {
            string problem = Process(body);
            received = body;
            return problem;
        }

        internal virtual string Process(byte[] body)
        {
            return null;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    // Decodes the PNG or JPEG body into pixels; GetContent makes the Texture2D on the caller's thread.
    public class DownloadHandlerTexture : DownloadHandler
    {
        private DecodedImage image;
        private Texture2D texture;

        internal override string Process(byte[] body)
        {
            image = DecodedImage.Decode(body);
            return image == null ? "Failed to decode texture data" : null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerTexture handler))
                throw new InvalidOperationException("The request has no DownloadHandlerTexture");
            if (handler.texture == null && handler.image != null)
                handler.texture = handler.image.ToTexture();
            return handler.texture;
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string url;
        private readonly AudioType audioType;
        private AudioClip clip;

        internal DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            this.url = url;
            this.audioType = audioType;
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAudioClip handler))
                throw new InvalidOperationException("The request has no DownloadHandlerAudioClip");
            if (handler.clip == null && handler.data != null)
                handler.clip = AudioClip.FromBytes(System.IO.Path.GetFileNameWithoutExtension(new Uri(handler.url).AbsolutePath), handler.data, handler.audioType);
            return handler.clip;
        }
    }

    public static class UnityWebRequestTexture
    {
        /// <summary>
        /// The nonReadable argument is ignored here, whereas in Unity true makes the downloaded
        /// texture unreadable from script.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return UnityWebRequest.Create(uri, "GET", new DownloadHandlerTexture());
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return UnityWebRequest.Create(uri, "GET", new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
