/*
 * Static helpers used across the game: a float range remap, coroutines that download a texture
 * from the storage host and pass it to a callback, a loader for images saved under the persistent
 * data path, screen-visibility checks for UI rects, a localized short date formatter and a scan
 * for superscript or subscript characters. The three download coroutines share one flow. Each
 * builds the URL by prefixing the relative path, sends with a 30-second timeout, decodes the
 * image, names the texture after the path, and reports null through the callback on any failure.
 * The compressed and resized variants then pass the result through CompressTexture or
 * ResizeAndCompress. Each coroutine only makes progress while something, such as StartCoroutine,
 * iterates it.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using DigitalRuby.Tween;
using I2.Loc;
using Meldaren.Data;
using VoxelBusters.EssentialKit.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using Random = UnityEngine.Random;

public static class ExtenssionMethods
{
    /// <summary>
    /// Linearly maps value from the range from1..to1 onto from2..to2 without clamping; for example
    /// 5 in 0..10 onto 100..200 gives 0.5 * 100 + 100 = 150. Values outside the source range
    /// extrapolate, and equal from1 and to1 divide by zero, which in float arithmetic yields
    /// infinity or NaN.
    /// </summary>
    public static float Remap(this float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
    
    #region Texture and Sprites
    
    /// <summary>
    /// Extension on the relative path: it yields until the request finishes, then calls onResult
    /// once, with the decoded texture or with null if the request failed, decoding threw, or the
    /// content came back null.
    /// </summary>
    public static IEnumerator GetRemoteTexture(this string path, Action<Texture2D> onResult)
    {
        var url = Constants.STORAGE_HOST_BASE_URL + path;

        // nonReadable false keeps the decoded pixels accessible to script, and the using block
        // disposes the request on every exit path, including the yield break in the catch.
        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url, nonReadable: false))
        {
            www.timeout = 30; // Set timeout to 30 seconds
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture = null;
                // Decoding errors are caught here so a malformed payload still reports null to the
                // caller instead of ending the coroutine with an exception.
                try
                {
                    texture = DownloadHandlerTexture.GetContent(www);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[GetRemoteTexture] Exception decoding texture from {url}: {ex.Message}");
                    onResult?.Invoke(null);
                    yield break;
                }

                if (texture != null)
                {
                    // The texture is named after its relative path, and ResizeAndCompress copies
                    // that name onto its output, so every variant hands back a texture carrying
                    // its source path.
                    texture.name = path;
                    onResult?.Invoke(texture);
                }
                else
                {
                    Debug.LogError($"[GetRemoteTexture] Got null texture from {url}");
                    onResult?.Invoke(null);
                }
            }
            else
            {
                Debug.LogError($"[GetRemoteTexture] {www.error} for {url}");
                onResult?.Invoke(null);
            }
        }
    }

    /// <summary>
    /// Same download flow as GetRemoteTexture, but a successful result is always reduced to a
    /// single mip level and compressed before the callback runs; highQuality goes straight to
    /// Texture2D.Compress.
    /// </summary>
    public static IEnumerator GetRemoteTextureCompressed(string path, Action<Texture2D> onResult, bool highQuality = true)
    {
        var url = Constants.STORAGE_HOST_BASE_URL + path;

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url, nonReadable: false))
        {
            www.timeout = 30; // Set timeout to 30 seconds
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture = null;
                try
                {
                    texture = DownloadHandlerTexture.GetContent(www);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[GetRemoteTextureCompressed] Exception decoding texture from {url}: {ex.Message}");
                    onResult?.Invoke(null);
                    yield break;
                }

                if (texture != null)
                {
                    texture.name = path;
                    
                    // Ensure we only have one mip level before compressing
                    // The WebRequest may return a texture with multiple mip levels
                    if (texture.mipmapCount > 1)
                    {
                        // Get the high-res pixel data
                        var pixels = texture.GetPixels32();
                        // Reinitialize as non-mipped
                        texture.Reinitialize(texture.width, texture.height, texture.format, false);
                        // Set pixels and apply
                        texture.SetPixels32(pixels);
                        texture.Apply();
                    }
                    
                    // Always compress the texture
                    CompressTexture(ref texture, highQuality);
                    // The callback receives the same object that was compressed in place, since
                    // CompressTexture never replaces the reference.
                    onResult?.Invoke(texture);
                }
                else
                {
                    Debug.LogError($"[GetRemoteTextureCompressed] Got null texture from {url}");
                    onResult?.Invoke(null);
                }
            }
            else
            {
                Debug.LogError($"[GetRemoteTextureCompressed] {www.error} for {url}");
                onResult?.Invoke(null);
            }
        }
    }
    
    // Get remote texture with optional resizing for large textures
    public static IEnumerator GetRemoteTextureWithResize(string path, Action<Texture2D> onResult, int maxSize = 512, bool highQuality = true)
    {
        // Textures whose width or height exceeds maxSize are replaced by a scaled copy that fits a
        // maxSize square, while smaller ones are compressed in place; with the default 512, a
        // 2048x1024 download becomes 512x256.
        var url = Constants.STORAGE_HOST_BASE_URL + path;

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url, nonReadable: false))
        {
            www.timeout = 30; // Set timeout to 30 seconds
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture = null;
                try
                {
                    texture = DownloadHandlerTexture.GetContent(www);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[GetRemoteTextureWithResize] Exception decoding texture from {url}: {ex.Message}");
                    onResult?.Invoke(null);
                    yield break;
                }

                if (texture != null)
                {
                    texture.name = path;

                    // Resize if necessary
                    if (texture.width > maxSize || texture.height > maxSize)
                    {
                        // Both limits are maxSize, so the aspect ratio is kept and the longer side
                        // becomes maxSize; only this new copy reaches the callback.
                        var resizedTexture = ResizeAndCompress(texture, maxSize, maxSize, highQuality);
                        // Destroy original texture to free memory
                        UnityEngine.Object.DestroyImmediate(texture);
                        onResult?.Invoke(resizedTexture);
                    }
                    else
                    {
                        // Just compress normally
                        CompressTexture(ref texture, highQuality);
                        onResult?.Invoke(texture);
                    }
                }
                else
                {
                    Debug.LogError($"[GetRemoteTextureWithResize] Got null texture from {url}");
                    onResult?.Invoke(null);
                }
            }
            else
            {
                Debug.LogError($"[GetRemoteTextureWithResize] {www.error} for {url}");
                onResult?.Invoke(null);
            }
        }
    }
    
    /// <summary>
    /// Reads the file synchronously from Application.persistentDataPath and decodes it, calling
    /// OnResult before returning, with the texture or with null if reading or decoding throws, for
    /// example when the file is missing.
    /// </summary>
    public static void GetLocalTexture(string fileName, Action<Texture2D> OnResult)
    {
        string path = Application.persistentDataPath + "/" + fileName;
        Debug.Log("Load Local image: " + path);
        
        try
        {
            // Load as raw texture from file
            byte[] fileData = System.IO.File.ReadAllBytes(path);
            // The 1x1 size is only a starting point, because LoadImage resizes the texture to the
            // dimensions of the decoded image.
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(fileData); // Load the image data into the texture
            texture.name = "Loaded_From_Local_Image_" + fileName;
            
            OnResult?.Invoke(texture);
        }
        catch (Exception ex)
        {
            Debug.LogError("[ExtensionMethods] Error loading local image: " + ex.Message);
            OnResult?.Invoke(null);
        }
    }

    #endregion

    #region RectTransformVisability
    /// <summary>
    /// Projects the four world-space corners through camera and counts how many fall inside the
    /// screen rectangle, so the result is between 0 and 4.
    /// </summary>
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // The bounds start at the bottom-left in pixels, matching the coordinates
        // WorldToScreenPoint returns; Rect.Contains only tests x and y.
        var screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
        var objectCorners = new Vector3[4];
        rectTransform.GetWorldCorners(objectCorners);

        var visibleCorners = 0;
        Vector3 tempScreenSpaceCorner; 
        for (var i = 0; i < objectCorners.Length; i++)
        {
            tempScreenSpaceCorner = camera.WorldToScreenPoint(objectCorners[i]); 
            if (screenBounds.Contains(tempScreenSpaceCorner))
            {
                visibleCorners++;
            }
        }
        return visibleCorners;
    }

    /// <summary>
    /// Counts as fully visible only when every corner is on screen, so a rect larger than the
    /// screen never qualifies.
    /// </summary>
    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return CountCornersVisibleFrom(rectTransform, camera) == 4; // True if all 4 corners are visible
    }
    
    /// <summary>
    /// One corner on screen is enough, so a rect that covers the whole screen with all four corners
    /// outside it returns false.
    /// </summary>
    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return CountCornersVisibleFrom(rectTransform, camera) > 0; // True if at least one corners are visible
    }
    #endregion
    #region ImageScreenShoots
    /// <summary>
    /// Returns a new texture targetWidth pixels wide with the source aspect ratio kept; for example
    /// 1920x1080 at 480 gives an aspect of about 1.778 and a height of 270. Graphics.ConvertTexture
    /// does the scaling, and the source name is carried over.
    /// </summary>
    public static Texture2D ResizedCopy(this Texture2D texture, int targetWidth)
    {
        var aspect = (float)texture.width / texture.height;
        var width = targetWidth;
        var height = Mathf.RoundToInt(targetWidth / aspect);
        var result = new Texture2D(width, height);
        Graphics.ConvertTexture(texture, result);
        result.name = texture.name;

        return result;
    }
    #endregion

    /// <summary>
    /// Formats as the day plus the abbreviated month in the current localization culture, strips a
    /// period that follows an abbreviation of up to five letters, and capitalises the first letter
    /// after each space, so "2 jul." becomes "2 Jul".
    /// </summary>
    public static string GetFormattedDate(this DateTime date)
    {
        var dateString = "";
        var culture = new System.Globalization.CultureInfo(LocalizationManager.CurrentCulture.ToString());
        try
        {
            // "d MMM" gives the day without a leading zero, followed by the culture's abbreviated
            // month name.
            dateString = date.ToString("d MMM", culture);
            
            // Remove period after day + month abbreviation
            // "2 Jul." → "2 Jul"
            // "23 Jul." → "23 Jul"
            dateString = Regex.Replace(dateString, @"(?<=\s\p{L}{1,5})\.", "");

            // Uppercases the letter that follows each whitespace, using the same culture, so a
            // month abbreviation written in lowercase starts with a capital.
            dateString = Regex.Replace(
                dateString,
                @"\s(\p{L})",
                m => " " + m.Groups[1].Value.ToUpper(culture)
            );
        }
        catch (Exception e)
        {
            // On a formatting failure the input date is discarded, and the current local date is
            // returned in the same pattern using the invariant culture.
            Debug.LogWarning("Invalid date format, returning now datetime");
            var now = DateTime.Now;
            return now.ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture);
        }
        
        
        return dateString;
    }
    
    /// <summary>
    /// Returns true at the first character that is ¹, ², ³, in the superscript block U+2070–U+207F,
    /// or in the subscript range U+2080–U+209C; an empty string returns false.
    /// </summary>
    public static bool ContainsSuperscriptOrSubscript(this string text)
    {
        foreach (char c in text)
        {
            if (c == '²' || c == '³' || c == '¹' ||     // superscript digits
                (c >= '\u2070' && c <= '\u207F'))       // any superscript unicode block
                return true;
            
            if (c >= '\u2080' && c <= '\u209C') // subscript
                return true;
        }

        return false;
    }
    
    #region Texture Compression
    
    /// <summary>
    /// Compress a texture and assign it back to the reference
    /// </summary>
    /// <param name="texture">The texture to compress (passed by reference)</param>
    /// <param name="highQuality">If true, use high quality compression (slower, better quality). If false, use fast compression</param>
    public static void CompressTexture(ref Texture2D texture, bool highQuality = true)
    {
        // Compresses in place; the ref parameter is never reassigned, so the caller's variable
        // still refers to the same object afterwards.
        texture.Compress(highQuality);
    }
    
    /// <summary>
    /// Create a resized and compressed copy of a texture
    /// </summary>
    /// <param name="original">Original texture</param>
    /// <param name="maxWidth">Maximum width</param>
    /// <param name="maxHeight">Maximum height</param>
    /// <param name="highQuality">Use high quality compression</param>
    /// <returns>New resized and compressed texture</returns>
    public static Texture2D ResizeAndCompress(Texture2D original, int maxWidth, int maxHeight, bool highQuality = true)
    {
        // The scale is the smaller of the two ratios, so the result fits both limits with the
        // aspect ratio kept; for example 1000x500 into 512x512 gives min(0.512, 1.024) = 0.512 and
        // a 512x256 copy. The ratio is not capped at 1, so a smaller source would be scaled up.
        var scale = Mathf.Min((float)maxWidth / original.width, (float)maxHeight / original.height);
        var newWidth = Mathf.RoundToInt(original.width * scale);
        var newHeight = Mathf.RoundToInt(original.height * scale);
        
        // The copy is RGB24 without mipmaps, so any alpha channel of the original is not carried
        // over.
        var resized = new Texture2D(newWidth, newHeight, TextureFormat.RGB24, false);
        var rt = RenderTexture.GetTemporary(newWidth, newHeight);
        // Blit scales the original into the temporary render texture, and ReadPixels copies from
        // whichever render texture is active, which is why rt is made active and the previous one
        // is restored afterwards.
        Graphics.Blit(original, rt);
        var previous = RenderTexture.active;
        RenderTexture.active = rt;
        resized.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        resized.Apply();
        RenderTexture.active = previous;
        // The temporary render texture is returned to the pool, while the original is left
        // untouched and stays the caller's to destroy.
        RenderTexture.ReleaseTemporary(rt);
        resized.Compress(highQuality);
        resized.name = original.name;
        
        return resized;
    }
    
    #endregion
}
