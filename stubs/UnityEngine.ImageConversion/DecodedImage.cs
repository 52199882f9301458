// Stand-in for Unity's image decoding (used by ImageConversion.LoadImage and DownloadHandlerTexture): PNG and
// JPEG bytes decoded with StbImageSharp into RGBA pixels, rows bottom-up as Texture2D keeps them.
using System;
using StbImageSharp;

namespace UnityEngine
{
    internal sealed class DecodedImage
    {
        public int width;
        public int height;
        public Color32[] pixels;

        // The decoded image, or null when the bytes are not an image that can be read.
        public static DecodedImage Decode(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            ImageResult result;
            try
            {
                result = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }
            if (result == null || result.Width <= 0 || result.Height <= 0)
                return null;

            var image = new DecodedImage { width = result.Width, height = result.Height };
            image.pixels = new Color32[result.Width * result.Height];
            for (int y = 0; y < result.Height; y++)
            {
                int sourceRow = (result.Height - 1 - y) * result.Width * 4;
                for (int x = 0; x < result.Width; x++)
                {
                    int i = sourceRow + x * 4;
                    image.pixels[y * result.Width + x] = new Color32(result.Data[i], result.Data[i + 1], result.Data[i + 2], result.Data[i + 3]);
                }
            }
            return image;
        }

        public Texture2D ToTexture()
        {
            var texture = new Texture2D(width, height);
            CopyTo(texture);
            return texture;
        }

        public void CopyTo(Texture2D texture)
        {
            texture.Reinitialize(width, height);
            texture.SetPixels32(pixels);
            texture.Apply();
        }
    }
}
