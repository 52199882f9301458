// Stand-in for Unity's UnityEngine.AudioClip and AudioType: a named clip that knows its length, read from the
// header of the downloaded WAV or MP3 bytes; no samples are decoded.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        MPEG = 13,
        WAV = 20
    }

    public class AudioClip : Object
    {
        private AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        // Seconds; 0 when the bytes gave no length.
        internal float length { get; }

        internal static AudioClip FromBytes(string name, byte[] bytes, AudioType type)
        {
            float length = type == AudioType.WAV ? WavLength(bytes) : Mp3Length(bytes);
            return new AudioClip(name, length);
        }

        // RIFF/WAVE: the "fmt " chunk gives the byte rate, the "data" chunk the size of the samples.
        private static float WavLength(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 12 || ReadTag(bytes, 0) != "RIFF" || ReadTag(bytes, 8) != "WAVE")
                return 0f;
            int byteRate = 0;
            int position = 12;
            while (position + 8 <= bytes.Length)
            {
                string tag = ReadTag(bytes, position);
                int size = BitConverter.ToInt32(bytes, position + 4);
                if (size < 0)
                    break;
                if (tag == "fmt " && position + 16 <= bytes.Length)
                    byteRate = BitConverter.ToInt32(bytes, position + 16);
                else if (tag == "data")
                    return byteRate > 0 ? (float)Math.Min(size, bytes.Length - position - 8) / byteRate : 0f;
                position += 8 + size + (size & 1);
            }
            return 0f;
        }

        private static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        private static readonly int[] Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };

        // MP3: the bytes after any ID3v2 tag divided by the bit rate of the first frame (constant bit rate).
        private static float Mp3Length(byte[] bytes)
        {
            if (bytes == null)
                return 0f;
            int position = 0;
            if (bytes.Length >= 10 && ReadTag(bytes, 0).StartsWith("ID3", StringComparison.Ordinal))
                position = 10 + (bytes[6] << 21 | bytes[7] << 14 | bytes[8] << 7 | bytes[9]);
            for (; position + 4 <= bytes.Length; position++)
            {
                if (bytes[position] != 0xFF || (bytes[position + 1] & 0xE0) != 0xE0)
                    continue;
                int version = bytes[position + 1] >> 3 & 3; // 3 = MPEG-1, 2 = MPEG-2, 0 = MPEG-2.5
                int layer = bytes[position + 1] >> 1 & 3;   // 1 = Layer III
                int rateIndex = bytes[position + 2] >> 4;
                if (version == 1 || layer != 1)
                    continue;
                int kbps = version == 3 ? Mpeg1Layer3Kbps[rateIndex] : Mpeg2Layer3Kbps[rateIndex];
                if (kbps == 0)
                    continue;
                return (bytes.Length - position) * 8f / (kbps * 1000f);
            }
            return 0f;
        }

        private static string ReadTag(byte[] bytes, int position)
        {
            return position + 4 <= bytes.Length ? System.Text.Encoding.ASCII.GetString(bytes, position, 4) : "";
        }
    }
}
