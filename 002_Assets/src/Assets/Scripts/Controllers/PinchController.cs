/*
 * Turns two-finger touch drags, and optionally the mouse wheel, into OnPinchIn and OnPinchOut
 * callbacks. A pointer-down with exactly two touches records their distance and arms a pinch; each
 * drag compares the new distance with the last one and, once the change reaches the threshold,
 * fires one event and disarms until the next pointer-down.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.Controllers {
    public class PinchController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
        public Action OnPinchIn;
        public Action OnPinchOut;

        [SerializeField]
        private float threshold = 15;
        /// <summary>
        /// Distance between the two touches at the last pointer-down or drag, in screen pixels.
        /// </summary>
        private float previousDistance;
        private bool pinchStarted;
        private bool allowScroll;

        public bool AllowScroll { set { allowScroll = value; } }

        public void OnPointerDown(PointerEventData eventData) {
            if (Input.touchCount == 2) {
                previousDistance = GetDistance();
                pinchStarted = true;
            }
        }

        public void OnDrag(PointerEventData eventData) {
            if (!pinchStarted || Input.touchCount != 2) return;

            float currentDistance = GetDistance();
            float delta = currentDistance - previousDistance;

            // Change is measured from the previous drag, not the pinch start; for example 100 to
            // 118 gives 18, past the default 15, so OnPinchIn fires, while moves under 15 per drag
            // never fire.
            if (Mathf.Abs(delta) >= threshold) {
                if (delta > 0) {
                    OnPinchIn?.Invoke();
                    Debug.Log("PinchIn");
                } else {
                    OnPinchOut?.Invoke();
                    Debug.Log("PinchOut");
                }
                // One event per gesture: later drags are ignored until a new two-touch
                // pointer-down.
                pinchStarted = false;
            }

            previousDistance = currentDistance;
        }

        public void OnPointerUp(PointerEventData eventData) {
            pinchStarted = false;
        }

        private float GetDistance() {
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);
            return Vector2.Distance(t0.position, t1.position);
        }

        // Mouse scroll wheel support for Editor & Standalone builds
        void Update() {
            if (allowScroll) HandleMouseScroll();
        }

        /// <summary>
        /// Any positive wheel value maps to OnPinchIn and any negative one to OnPinchOut, once per
        /// frame.
        /// </summary>
        private void HandleMouseScroll() {
            float scroll = Input.mouseScrollDelta.y;
            if (scroll == 0) return;
            if (scroll > 0) {
                Debug.Log("ScrollIn");
                OnPinchIn?.Invoke();
            } else {
                Debug.Log("ScrollOut");
                OnPinchOut?.Invoke();
            }
        }
    }
}
