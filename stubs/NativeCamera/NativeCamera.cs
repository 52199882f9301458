// Stand-in for yasirkula's NativeCamera: there is no camera here, so taking a picture answers "cancelled" (a
// null path) on the next frame; LoadImageAtPath reads an image file into a texture (null if it can't).
using System.Collections;
using System.IO;
using UnityEngine;

public static class NativeCamera
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public enum PreferredCamera { Default = -1, Rear = 0, Front = 1 }

    public delegate void CameraCallback(string path);

    public static Permission TakePicture(CameraCallback callback, int maxSize = -1, bool saveAsJPEG = true,
        PreferredCamera preferredCamera = PreferredCamera.Default)
    {
        NativePickerAnswer.NextFrame(() => callback?.Invoke(null));
        return Permission.Granted;
    }

    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true,
        bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return null;
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipmaps);
        return texture.LoadImage(File.ReadAllBytes(imagePath)) ? texture : null;
    }
}

// Runs a device picker's answer on the next frame, as the device would after its screen closes.
internal sealed class NativePickerAnswer : MonoBehaviour
{
    internal static void NextFrame(System.Action answer)
    {
        var go = new GameObject("[NativePicker]");
        go.AddComponent<NativePickerAnswer>().StartCoroutine(Answer(go, answer));
    }

    static IEnumerator Answer(GameObject go, System.Action answer)
    {
        yield return null;
        Destroy(go);
        answer();
    }
}
