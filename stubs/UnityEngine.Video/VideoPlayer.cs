// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip, VideoSource, VideoAudioOutputMode): nothing is
// decoded or drawn. Prepare fetches a URL source (through the same host map as UnityWebRequest) or takes the clip,
// reads length, size and audio tracks from an MP4 header when there is one (a clip, or a file without one, is a
// 3 s, 1280x720 video with no audio), then raises prepareCompleted, or errorReceived when the fetch fails.
// Play advances time on the player loop's clock and raises loopPointReached at the end (again and again when
// isLooping).
using System;
using UnityEngine.Networking;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    /// <summary>
    /// Only None and AudioSource exist here; Unity's VideoAudioOutputMode also has Direct and
    /// APIOnly.
    /// </summary>
    public enum VideoAudioOutputMode
    {
        None,
        AudioSource
    }

    public class VideoClip : Object
    {
        private VideoClip()
        {
        }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        internal const double DefaultLength = 3.0;
        internal const uint DefaultWidth = 1280;
        internal const uint DefaultHeight = 720;

        private bool preparing;
        private bool prepared;
        private bool playing;
        private bool playWhenPrepared;
        private int generation;
        private double position;
        private AudioSource targetAudioSource;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }

        public bool isPlaying => playing;
        public double length { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public ushort audioTrackCount { get; private set; }

        public double time
        {
            get => position;
            set => position = Math.Clamp(value, 0, Math.Max(length, 0));
        }

        /// <summary>
        /// The trackIndex is ignored and the source is only stored, so no sound ever reaches it.
        /// Unity routes the given audio track to that AudioSource when audioOutputMode is
        /// AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            targetAudioSource = source;
        }

        public void Prepare()
        {
            if (prepared || preparing)
                return;
            preparing = true;
            int started = ++generation;
            if (source == VideoSource.VideoClip)
            {
                PlayerLoop.Post(() =>
                {
                    if (started != generation)
                        return;
                    if (clip == null)
                        Fail("No video clip to play");
                    else
                        Prepared(0, 0, 0, 0);
                });
                return;
            }

            UnityWebRequest request = UnityWebRequest.Get(url);
            UnityWebRequestAsyncOperation operation = request.SendWebRequest();
            void WaitForDownload()
            {
                if (started != generation)
                    return;
                if (!operation.isDone)
                {
                    PlayerLoop.Post(WaitForDownload);
                    return;
                }
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Fail($"Cannot read file {url}: {request.error}");
                    return;
                }
                Mp4Header header = Mp4Header.Read(request.downloadHandler.data);
                Prepared(header.length, header.width, header.height, header.audioTracks);
            }
            PlayerLoop.Post(WaitForDownload);
        }

        public void Play()
        {
            if (!prepared)
            {
                playWhenPrepared = true;
                Prepare();
                return;
            }
            if (playing)
                return;
            playing = true;
            int started = ++generation;
            PlayerLoop.Post(() => Advance(started));
        }

        public void Pause()
        {
            playWhenPrepared = false;
            if (!playing)
                return;
            playing = false;
            generation++;
        }

        // Stops and lets go of the prepared video; time goes back to 0.
        public void Stop()
        {
            playWhenPrepared = false;
            playing = false;
            prepared = false;
            preparing = false;
            position = 0;
            generation++;
        }

        private void Prepared(double videoLength, uint videoWidth, uint videoHeight, ushort audioTracks)
        {
            preparing = false;
            prepared = true;
            length = videoLength > 0 ? videoLength : DefaultLength;
            width = videoWidth > 0 ? videoWidth : DefaultWidth;
            height = videoHeight > 0 ? videoHeight : DefaultHeight;
            audioTrackCount = audioTracks;
            prepareCompleted?.Invoke(this);
            if (playWhenPrepared)
            {
                playWhenPrepared = false;
                Play();
            }
        }

        private void Fail(string message)
        {
            preparing = false;
            playWhenPrepared = false;
            errorReceived?.Invoke(this, message);
        }

        // One frame of playback.
        private void Advance(int started)
        {
            if (started != generation || !playing)
                return;
            if (this == null)
            {
                playing = false;
                return;
            }
            position += Time.deltaTime;
            if (position >= length)
            {
                if (isLooping)
                {
                    position = length > 0 ? position % length : 0;
                }
                else
                {
                    playing = false;
                    position = 0;
                    generation++;
                }
                loopPointReached?.Invoke(this);
                if (!playing)
                    return;
            }
            PlayerLoop.Post(() => Advance(started));
        }
    }

    // Length, picture size and number of audio tracks from the boxes of an MP4 (ISO base media) file.
    internal struct Mp4Header
    {
        public double length;
        public uint width;
        public uint height;
        public ushort audioTracks;

        public static Mp4Header Read(byte[] bytes)
        {
            var header = new Mp4Header();
            if (bytes != null)
                ReadBoxes(bytes, 0, bytes.Length, ref header);
            return header;
        }

        private static void ReadBoxes(byte[] bytes, int start, int end, ref Mp4Header header)
        {
            int position = start;
            while (position + 8 <= end)
            {
                long size = ReadUInt(bytes, position);
                string type = System.Text.Encoding.ASCII.GetString(bytes, position + 4, 4);
                int headerSize = 8;
                if (size == 1 && position + 16 <= end)
                {
                    size = (long)ReadUInt(bytes, position + 8) << 32 | ReadUInt(bytes, position + 12);
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = end - position;
                }
                if (size < headerSize || position + size > end)
                    return;
                int body = position + headerSize;
                int boxEnd = (int)(position + size);

                switch (type)
                {
                    case "moov":
                    case "trak":
                    case "mdia":
                        ReadBoxes(bytes, body, boxEnd, ref header);
                        break;
                    case "mvhd":
                        bool wide = bytes[body] == 1;
                        int timescaleAt = body + (wide ? 20 : 12);
                        if (timescaleAt + (wide ? 12 : 8) <= boxEnd)
                        {
                            uint timescale = ReadUInt(bytes, timescaleAt);
                            double duration = wide
                                ? (double)((ulong)ReadUInt(bytes, timescaleAt + 4) << 32 | ReadUInt(bytes, timescaleAt + 8))
                                : ReadUInt(bytes, timescaleAt + 4);
                            if (timescale > 0)
                                header.length = duration / timescale;
                        }
                        break;
                    case "tkhd":
                        // Width and height (16.16 fixed point) are the last 8 bytes of the box.
                        if (boxEnd - 8 >= body && header.width == 0)
                        {
                            header.width = ReadUInt(bytes, boxEnd - 8) >> 16;
                            header.height = ReadUInt(bytes, boxEnd - 4) >> 16;
                        }
                        break;
                    case "hdlr":
                        if (body + 12 <= boxEnd && System.Text.Encoding.ASCII.GetString(bytes, body + 8, 4) == "soun")
                            header.audioTracks++;
                        break;
                }
                position = boxEnd;
            }
        }

        private static uint ReadUInt(byte[] bytes, int at)
        {
            return (uint)(bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3]);
        }
    }
}
