/*
 * Converts a UI element's rect to screen pixels with a top-left origin, then works out how far a
 * parent panel must shift so that an input field ends above 66% of the screen height.
 * GetScreenRect projects the top-left and bottom-right corners, using the canvas camera for camera
 * and world-space canvases and no camera for overlay canvases, and then flips y.
 */
using UnityEngine;

public static class RectTransformExtension
{
    public static Rect GetScreenRect(this RectTransform rectTransform, Canvas canvas)
    {
        var corners = new Vector3[4];
        var screenCornersArray = new Vector3[2];

        rectTransform.GetWorldCorners(corners);

        if (canvas.renderMode == RenderMode.ScreenSpaceCamera ||
            canvas.renderMode == RenderMode.WorldSpace)
        {
            screenCornersArray[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[1]);
            screenCornersArray[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[3]);
        }
        else
        {
            screenCornersArray[0] = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
            screenCornersArray[1] = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
        }

        screenCornersArray[0].y = Screen.height - screenCornersArray[0].y;
        screenCornersArray[1].y = Screen.height - screenCornersArray[1].y;

        return new Rect(screenCornersArray[0], screenCornersArray[1] - screenCornersArray[0]);
    }
    
    public static Vector2 GetKeyboardHeight(RectTransform parentRectTransform, RectTransform childRectTransform, Canvas canvas)
    {
        var inputFieldScreenRect = childRectTransform.GetScreenRect(canvas);

        var targetKeyboarEnd = (Screen.height * 0.66f) / Screen.height * 100f;
        var currentInputFieldEnd = (Screen.height - (inputFieldScreenRect.y + inputFieldScreenRect.height)) / Screen.height * 100f;

        // Both values are percentages of height measured up from the bottom of the screen; a field
        // whose bottom edge sits 40% up gives a difference of 26, which is scaled by the parent
        // height / 100 into a y-only offset.
        if (targetKeyboarEnd > currentInputFieldEnd)
        {
            var diffY = targetKeyboarEnd - currentInputFieldEnd;
            var scaledValue = (parentRectTransform.rect.height / 100) * diffY;

            var size = Vector2.zero;
            size.y = scaledValue;

            return size;
        }

        return Vector2.zero;
    }
}
