// Stand-in for yasirkula's ImageCropper: there is no screen to crop on, so Show answers "cancelled"
// (result false, no cropped texture) on the next frame.
using System;
using UnityEngine;

public class ImageCropper : MonoBehaviour
{
    public delegate void ImageCropResult(bool result, Texture originalImage, Texture2D croppedImage);

    public class Settings
    {
        public bool ovalSelection;
        public bool autoZoomEnabled = true;
        public Color imageBackground = Color.black;
        public float selectionMinAspectRatio;
        public float selectionMaxAspectRatio;
        public bool markTextureNonReadable = true;
    }

    static ImageCropper instance;

    public static ImageCropper Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("ImageCropper").AddComponent<ImageCropper>();
            return instance;
        }
    }

    public void Show(Texture image, ImageCropResult onCrop, Settings settings = null, Action<Texture> croppedImageResizePolicy = null)
    {
        NativePickerAnswer.NextFrame(() => onCrop?.Invoke(false, image, null));
    }
}
