using UnityEngine;

/// <summary>
/// Renders a pixel rectangle of the screen through an off-centre projection into a temporary render
/// texture, shown by the given UIGeniusRenderTexture.
/// </summary>
public class CameraPortionRenderer : MonoBehaviour
{
    public Camera renderCamera;
    private UIGeniusRenderTexture geniusRenderTexture;

    private void Awake()
    {
        // Starts with the camera disabled and without a target until a portion is set up.
        Cleanup();
    }

    private void OnDisable()
    {
        Cleanup();
    }

    public void SetupCameraForPortion(UIGeniusRenderTexture geniusRenderTexture, float minX, float minY, float maxX, float maxY)
    {
        if (renderCamera == null)
        {
            Debug.LogError("Camera not assigned!");
            return;
        }

        // Ensure any previous render texture is cleaned up before creating a new one
        Cleanup();
        
        // Size is rounded and clamped to at least 1, so a zero-size or inverted rectangle still
        // gives a valid texture; minX 100.4, maxX 300 gives 200.
        int renderTextureWidth = Mathf.Max(1, Mathf.RoundToInt(maxX - minX));
        int renderTextureHeight = Mathf.Max(1, Mathf.RoundToInt(maxY - minY));
        RenderTexture tempRenderTexture = RenderTexture.GetTemporary(renderTextureWidth, renderTextureHeight, 24);
    
        renderCamera.targetTexture = tempRenderTexture;

        // Store camera properties
        float nearClip = renderCamera.nearClipPlane;
        float farClip = renderCamera.farClipPlane;
        float fov = renderCamera.fieldOfView * Mathf.Deg2Rad; // Convert FOV to radians

        // Calculate frustum dimensions at near clip plane
        float frustumHeight = 2f * nearClip * Mathf.Tan(fov / 2f);
        // Uses the screen aspect so the sub-frustum matches what the full-screen camera shows in
        // that region.
        float frustumWidth = frustumHeight * ((float)Screen.width / Screen.height); // Aspect ratio

        // Convert pixel coordinates to normalized screen space (0 to 1) for x and y
        float minXNormalized = minX / Screen.width;
        float maxXNormalized = maxX / Screen.width;
        float minYNormalized = minY / Screen.height;
        float maxYNormalized = maxY / Screen.height;

        // Map normalized screen coordinates (0 to 1) to x and y range (-0.5 to 0.5)
        float left = (minXNormalized - 0.5f) * frustumWidth;
        float right = (maxXNormalized - 0.5f) * frustumWidth;
        float bottom = (minYNormalized - 0.5f) * frustumHeight;
        float top = (maxYNormalized - 0.5f) * frustumHeight;

        // Generate the portion projection matrix
        Matrix4x4 frustumProjection = Matrix4x4.Frustum(left, right, bottom, top, nearClip, farClip);

        // Apply the portion projection matrix to the camera
        renderCamera.projectionMatrix = frustumProjection;
        renderCamera.enabled = true;

        geniusRenderTexture.Image.texture = tempRenderTexture;
        this.geniusRenderTexture = geniusRenderTexture;
    }

    public void Cleanup()
    {
        if (renderCamera == null)
            return;

        renderCamera.enabled = false;
    
        if (renderCamera.targetTexture != null)
        {
            RenderTexture oldRT = renderCamera.targetTexture;
            // The target is cleared before release so the camera never points at a released
            // texture.
            renderCamera.targetTexture = null;
            // Assumes the target texture came from GetTemporary.
            RenderTexture.ReleaseTemporary(oldRT);
        }
    }
}
