// Stand-in for Unity's UnityEngine.ImageConversion: Texture2D.LoadImage decodes PNG/JPEG bytes for real
// (StbImageSharp); EncodeToPNG and EncodeToJPG write the texture's pixels as a PNG or JPEG file (StbImageWriteSharp).
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // Replaces the texture's size and pixels with the decoded image; false when the bytes are no image.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            DecodedImage image = DecodedImage.Decode(data);
            if (image == null)
                return false;
            image.CopyTo(tex);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(TopDownRgba(tex), tex.width, tex.height, ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(TopDownRgba(tex), tex.width, tex.height, ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        // The texture keeps its rows bottom-up; image files hold them top-down.
        private static byte[] TopDownRgba(Texture2D tex)
        {
            int width = tex.width, height = tex.height;
            Color32[] pixels = tex.GetPixels32();
            var raw = new byte[width * height * 4];
            int o = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw[o++] = c.r;
                    raw[o++] = c.g;
                    raw[o++] = c.b;
                    raw[o++] = c.a;
                }
            }
            return raw;
        }
    }
}
