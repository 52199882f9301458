// Stand-in for yasirkula's NativeGallery: there is no gallery here, so picking an image answers "cancelled"
// (a null path) on the next frame.
public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void MediaPickCallback(string path);

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        NativePickerAnswer.NextFrame(() => callback?.Invoke(null));
        // This stub always answers Granted and never asks for permission.
        return Permission.Granted;
    }
}
