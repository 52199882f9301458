/*
 * Tracks the on-screen keyboard and works out positions that keep an input field in view. While
 * enabled it listens to MobileInput's keyboard event and turns it into OnKeyboardShow or
 * OnKeyboardHide. Views call GetTargetYPos and ScrollToInputCenter with their own RectTransforms.
 * The first returns an offset that centers the field in the space above the keyboard; the second
 * scrolls a ScrollRect so the field sits in the middle of the viewport.
 */
using System;
using UMI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.Models
{
    public class MobileInputModel : MonoBehaviour, IModel
    {
        public Action OnKeyboardHide;
        public Action<int> OnKeyboardShow;

        private int lastValidHeight;
        private const float MAX_RATIO = 0.7f;
        private const float MIN_RATIO = 0.35f;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable stops a disabled or destroyed
            // object from receiving the static event.
            MobileInput.OnKeyboardAction += OnKeyboardAction;
        }

        private void OnDisable()
        {
            MobileInput.OnKeyboardAction -= OnKeyboardAction;
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                Debug.Log("App is in background");
            }
            else
            {
                Debug.Log("App is back from background");
            }
        }

        private void OnKeyboardAction(bool isShow, int height)
        {
            // Visibility is read from TouchScreenKeyboard.visible, and listeners of OnKeyboardShow
            // receive 0 as the height.
            if (TouchScreenKeyboard.visible)
            {
                int s = 0;

                OnKeyboardShow?.Invoke(s);
            }
            else
            {
                Debug.Log("Keyboard hide");
                OnKeyboardHide?.Invoke();
            }
        }

        private float GetInputCenterYFromScreenBottom(RectTransform target, Canvas canvas, RectTransform parent)
        {
            // Get world corners
            Vector3[] corners = new Vector3[4];
            target.GetWorldCorners(corners);

            // Get top and bottom corners
            Vector3 topCenterWorld = corners[1]; // corner 1 is TopLeft
            Vector3 bottomCenterWorld = corners[0]; // corner 0 is BottomLeft
            // The left corners are enough because only their y values are used, and the left and
            // right edges share them.
            Vector3 topCenter =  RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, topCenterWorld);
            Vector3 bottomCenter = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, bottomCenterWorld);
            
            // Get vertical center between edges of target
            float inputCenterY = (topCenter.y + bottomCenter.y) / 2f;

            // Get parent top position
            float parentTopY = parent.anchoredPosition.y * canvas.scaleFactor;
            
            // Convert to distance from bottom
            float yPostToScreenBottom = inputCenterY - parentTopY;

            return yPostToScreenBottom;
        }
        
        public float GetTargetYPos(RectTransform inputField, Canvas canvas, int keyboardHeight, RectTransform parent)
        {
            float yPosToKeyboardTop = GetInputCenterYFromScreenBottom(inputField, canvas, parent);

            float keyboardTopY  = keyboardHeight;
            float screenTopY = Screen.height;

            // Aims the input's center at the midpoint between the keyboard top and the screen top,
            // less where the center is now, in screen pixels. For example, keyboardHeight 800,
            // Screen.height 2400 and an input center of 1000 give 800 + 800 - 1000 = 600 pixels,
            // which a scale factor of 2 turns into 300 canvas units.
            float targetY = keyboardTopY + (screenTopY - keyboardTopY) / 2f - yPosToKeyboardTop;

            // Convert to canvas space
            float scaleFactor = canvas.scaleFactor;
            float result =  targetY / scaleFactor;

            return result;
        }
        
        public void ScrollToInputCenter(ScrollRect scrollRect, RectTransform inputField) {

            // Forces a layout pass so the content and viewport sizes are current before they are
            // measured.
            Canvas.ForceUpdateCanvases();
            
            RectTransform content = scrollRect.content;
    
            // Convert input position to content space

            Vector2 localPointInContent;
            // A null camera fits a Screen Space Overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(content, RectTransformUtility.WorldToScreenPoint(null, inputField.position), null, out localPointInContent);

            float contentHeight = content.rect.height;
            float viewportHeight = scrollRect.viewport.rect.height;

            // Calculate normalized position
            float normalized = Mathf.Clamp01((-localPointInContent.y - viewportHeight / 2f) / (contentHeight - viewportHeight));
            // Takes the field's offset from the content origin minus half the viewport, divides it
            // by the scrollable range, clamps the result to 0 to 1 and flips it, because 1 means
            // the top. For example, content 3000, viewport 1000 and a point at y -1500 give (1500
            // - 500) / 2000 = 0.5.
            scrollRect.verticalNormalizedPosition = 1f - normalized;
        }
    }
}
