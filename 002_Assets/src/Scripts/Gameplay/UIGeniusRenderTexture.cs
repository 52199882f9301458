using Meldaren.Controllers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reports its own screen rectangle to the camera renderer and shows the image only once that setup
/// has run.
/// </summary>
public class UIGeniusRenderTexture : MonoBehaviour
{
    public CameraPortionRenderer cameraRenderer;
    public RawImage Image;

    private RectTransform RectTransform => (RectTransform)transform;

    private Vector2 min;
    private Vector2 max;

    private void Awake()
    {
        // Kept transparent until Init succeeds. A failed Init leaves it transparent.
        Image.color = Color.clear;
    }


    public void Init()
    {
        Vector2[] corners = GetScreenSpaceCorners(RectTransform);
        // Null means no usable canvas or camera. The image then stays clear and the renderer is
        // not set up.
        if (corners == null)
            return;
        // GetWorldCorners orders corners bottom-left, top-left, top-right, bottom-right, so 0 and
        // 2 are the min and max corners.
        float minX = corners[0].x;
        float maxX = corners[2].x;
        float minY = corners[0].y;
        float maxY = corners[2].y;

        Debug.Log($"Corners: {minX}, {minY} and {maxX}, {maxY}");

        min = new Vector2(minX, minY);
        max = new Vector2(maxX, maxY);

        cameraRenderer.SetupCameraForPortion(this, min.x, min.y, max.x, max.y);

        Image.color = Color.white;
    }


    public void Cleanup()
    {
        Image.color = Color.clear;
        cameraRenderer?.Cleanup();
    }

    /// <summary>
    /// Only releases the renderer. The image colour is reset only by Cleanup.
    /// </summary>
    public void OnDisable()
    {
        cameraRenderer?.Cleanup();
    }

    /// <summary>
    /// Gets the screen space corners of the RectTransform, accounting for different canvas modes.
    /// </summary>
    /// <param name="rectTransform">The RectTransform of the UI element.</param>
    /// <returns>An array of 4 Vector2 corners in screen space.</returns>
    private Vector2[] GetScreenSpaceCorners(RectTransform rectTransform)
    {
        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners);

        // Determine the canvas and its render mode
        Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("No Canvas found in the RectTransform's hierarchy.");
            return null;
        }

        // Overlay canvases place world positions in screen pixels, so x and y are copied as they
        // are.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            // In ScreenSpaceOverlay mode, corners are already in screen space.
            Vector2[] screenCorners = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                screenCorners[i] = new Vector2(worldCorners[i].x, worldCorners[i].y);
            }
            return screenCorners;
        }
        else if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
        {
            // In ScreenSpaceCamera mode, convert from world space to screen space using the assigned camera.
            Camera camera = canvas.worldCamera;
            if (camera == null)
            {
                Debug.LogError("Canvas is in ScreenSpace - Camera mode but no camera is assigned.");
                return null;
            }

            Vector2[] screenCorners = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                // The z depth from WorldToScreenPoint is dropped by the Vector2 conversion.
                screenCorners[i] = camera.WorldToScreenPoint(worldCorners[i]);
            }
            return screenCorners;
        }

        Debug.LogError("Canvas is in World Space mode, which is not typical for full-screen UI.");
        return null;
    }
}
