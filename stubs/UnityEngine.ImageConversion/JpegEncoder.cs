// Stand-in for Unity's JPEG writing behind ImageConversion.EncodeToJPG: a baseline JPEG (JFIF, YCbCr 4:4:4,
// quantisation tables scaled by the quality as the IJG tools do, the example Huffman tables of the JPEG standard).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    internal static class JpegEncoder
    {
        private static readonly byte[] LumaQuant =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
            14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
            49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly byte[] ChromaQuant =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99,
            24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        // One DC and one AC table serve all three components.
        private static readonly byte[] DcBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] AcBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 125 };

        // The symbols with codes shorter than 16 bits; the other 125 symbols follow in ascending order.
        private static readonly byte[] AcShortValues =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
            0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
            0x24, 0x33, 0x62, 0x72, 0x82
        };

        public static byte[] Encode(int width, int height, Color32[] pixels, int quality)
        {
            int[] zigzag = ZigzagOrder();
            byte[] lumaTable = ScaleQuant(LumaQuant, quality);
            byte[] chromaTable = ScaleQuant(ChromaQuant, quality);
            byte[] acValues = AcValues();
            (int[] dcCode, int[] dcSize) = BuildCodes(DcBits, DcValues);
            (int[] acCode, int[] acSize) = BuildCodes(AcBits, acValues);

            using var output = new MemoryStream();
            WriteMarker(output, 0xD8);
            WriteSegment(output, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });

            var dqt = new List<byte> { 0 };
            for (int k = 0; k < 64; k++) dqt.Add(lumaTable[zigzag[k]]);
            dqt.Add(1);
            for (int k = 0; k < 64; k++) dqt.Add(chromaTable[zigzag[k]]);
            WriteSegment(output, 0xDB, dqt.ToArray());

            WriteSegment(output, 0xC0, new byte[]
            {
                8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1
            });

            var dht = new List<byte> { 0x00 };
            dht.AddRange(DcBits);
            dht.AddRange(DcValues);
            dht.Add(0x10);
            dht.AddRange(AcBits);
            dht.AddRange(acValues);
            WriteSegment(output, 0xC4, dht.ToArray());

            WriteSegment(output, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });

            var bits = new BitWriter(output);
            var previousDc = new int[3];
            var block = new float[3][] { new float[64], new float[64], new float[64] };
            for (int by = 0; by < height; by += 8)
            {
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int y = 0; y < 8; y++)
                    {
                        int row = Math.Min(by + y, height - 1);
                        int sourceRow = (height - 1 - row) * width;
                        for (int x = 0; x < 8; x++)
                        {
                            Color32 c = pixels[sourceRow + Math.Min(bx + x, width - 1)];
                            block[0][y * 8 + x] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b - 128f;
                            block[1][y * 8 + x] = -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b;
                            block[2][y * 8 + x] = 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b;
                        }
                    }
                    for (int component = 0; component < 3; component++)
                    {
                        int[] coefficients = Transform(block[component], component == 0 ? lumaTable : chromaTable, zigzag);
                        WriteBlock(bits, coefficients, ref previousDc[component], dcCode, dcSize, acCode, acSize);
                    }
                }
            }
            bits.Flush();
            WriteMarker(output, 0xD9);
            return output.ToArray();
        }

        private static byte[] ScaleQuant(byte[] table, int quality)
        {
            quality = Math.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var scaled = new byte[64];
            for (int i = 0; i < 64; i++)
                scaled[i] = (byte)Math.Clamp((table[i] * scale + 50) / 100, 1, 255);
            return scaled;
        }

        private static int[] ZigzagOrder()
        {
            var order = new int[64];
            int k = 0;
            for (int sum = 0; sum < 15; sum++)
            {
                for (int i = 0; i <= sum; i++)
                {
                    int row = sum % 2 == 0 ? sum - i : i;
                    int col = sum - row;
                    if (row < 8 && col < 8)
                        order[k++] = row * 8 + col;
                }
            }
            return order;
        }

        private static byte[] AcValues()
        {
            var values = new List<byte>(AcShortValues);
            var symbols = new List<byte> { 0x00, 0xF0 };
            for (int run = 0; run < 16; run++)
                for (int size = 1; size <= 10; size++)
                    symbols.Add((byte)(run << 4 | size));
            symbols.Sort();
            foreach (byte symbol in symbols)
                if (!values.Contains(symbol))
                    values.Add(symbol);
            return values.ToArray();
        }

        // Canonical Huffman codes from the count of codes of each length.
        private static (int[] code, int[] size) BuildCodes(byte[] bitCounts, byte[] values)
        {
            var code = new int[256];
            var size = new int[256];
            int next = 0, index = 0;
            for (int length = 1; length <= 16; length++)
            {
                for (int i = 0; i < bitCounts[length - 1]; i++)
                {
                    code[values[index]] = next++;
                    size[values[index]] = length;
                    index++;
                }
                next <<= 1;
            }
            return (code, size);
        }

        // Forward DCT of an 8x8 block, quantised, in zigzag order.
        private static int[] Transform(float[] samples, byte[] quant, int[] zigzag)
        {
            var result = new int[64];
            for (int k = 0; k < 64; k++)
            {
                int index = zigzag[k];
                int v = index / 8, u = index % 8;
                double sum = 0;
                for (int y = 0; y < 8; y++)
                {
                    double cy = Math.Cos((2 * y + 1) * v * Math.PI / 16);
                    for (int x = 0; x < 8; x++)
                        sum += samples[y * 8 + x] * cy * Math.Cos((2 * x + 1) * u * Math.PI / 16);
                }
                double cu = u == 0 ? 1 / Math.Sqrt(2) : 1;
                double cv = v == 0 ? 1 / Math.Sqrt(2) : 1;
                result[k] = (int)Math.Round(0.25 * cu * cv * sum / quant[index]);
            }
            return result;
        }

        private static void WriteBlock(BitWriter bits, int[] coefficients, ref int previousDc,
            int[] dcCode, int[] dcSize, int[] acCode, int[] acSize)
        {
            int diff = coefficients[0] - previousDc;
            previousDc = coefficients[0];
            int category = Category(diff);
            bits.Write(dcCode[category], dcSize[category]);
            bits.Write(Amplitude(diff, category), category);

            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int value = coefficients[k];
                if (value == 0)
                {
                    run++;
                    continue;
                }
                while (run > 15)
                {
                    bits.Write(acCode[0xF0], acSize[0xF0]);
                    run -= 16;
                }
                int size = Category(value);
                int symbol = run << 4 | size;
                bits.Write(acCode[symbol], acSize[symbol]);
                bits.Write(Amplitude(value, size), size);
                run = 0;
            }
            if (run > 0)
                bits.Write(acCode[0x00], acSize[0x00]);
        }

        private static int Category(int value)
        {
            int magnitude = Math.Abs(value), category = 0;
            while (magnitude > 0)
            {
                category++;
                magnitude >>= 1;
            }
            return category;
        }

        private static int Amplitude(int value, int category)
        {
            return value >= 0 ? value : value + (1 << category) - 1;
        }

        private static void WriteMarker(Stream stream, byte marker)
        {
            stream.WriteByte(0xFF);
            stream.WriteByte(marker);
        }

        private static void WriteSegment(Stream stream, byte marker, byte[] payload)
        {
            WriteMarker(stream, marker);
            int length = payload.Length + 2;
            stream.WriteByte((byte)(length >> 8));
            stream.WriteByte((byte)length);
            stream.Write(payload, 0, payload.Length);
        }

        private sealed class BitWriter
        {
            private readonly Stream stream;
            private int buffer;
            private int count;

            public BitWriter(Stream stream)
            {
                this.stream = stream;
            }

            public void Write(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    buffer = buffer << 1 | (value >> i & 1);
                    if (++count == 8)
                        Emit();
                }
            }

            // Pads the last byte with one-bits.
            public void Flush()
            {
                while (count != 0)
                    Write(1, 1);
            }

            private void Emit()
            {
                stream.WriteByte((byte)buffer);
                if (buffer == 0xFF)
                    stream.WriteByte(0);
                buffer = 0;
                count = 0;
            }
        }
    }
}
