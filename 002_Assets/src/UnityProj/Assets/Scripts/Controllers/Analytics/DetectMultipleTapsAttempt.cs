/*
 * Spots bursts of repeated presses at nearly the same spot and logs each burst once to product
 * metrics, together with the UI elements under it. Nothing runs until ModelsInitializer's
 * completion event supplies ProductMetrics. A press joins the burst when it comes within
 * timeThreshold seconds and distanceThreshold of the previous one. Otherwise the count restarts at
 * 1. A burst of at least minTaps is reported once presses stop for inactivityThreshold seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Meldaren.Models.Analytics;
using Meldaren.Models;

namespace Meldaren.Controllers.Analytics
{
    public class DetectMultipleTapsAttempt : MonoBehaviour
    {
        /// <summary>
        /// Positions are pixels divided by Screen.dpi, so distances and distanceThreshold are in
        /// inches.
        /// </summary>
        public int minTaps = 5;
        public float timeThreshold = 1.0f;
        public float distanceThreshold = 50.0f;
        public float inactivityThreshold = 0.5f;
        private int tapCount = 0;
        private float lastTapTime = 0f;
        private Vector2 lastTapPosition = Vector2.zero;
        /// <summary>
        /// Set after a report so the inactivity check fires once per burst; reaching minTaps in a
        /// new run clears it.
        /// </summary>
        private bool multipleReported = false;
        private bool areModelsInitialized = false;
        private ProductMetrics productMetrics;

        void Awake()
        {
            // If the event fired before this subscription, Update stays idle.
            ModelsInitializer.OnModelsInitializationComplete += OnModelsInitializationComplete;
        }

        void OnDestroy()
        {
            ModelsInitializer.OnModelsInitializationComplete -= OnModelsInitializationComplete;
        }

        private void OnModelsInitializationComplete()
        {
            productMetrics = AnalyticsController.Instance.AnalyticModel.ProductMetrics;
            areModelsInitialized = true;
        }

        void Update()
        {
            if(areModelsInitialized == false)
            {
                return;
            }
            if (Input.touchCount > 0)
            {
                // Only the first touch is read, and only on the frame it begins.
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    Vector2 touchPosition = touch.position / Screen.dpi;

                    // With the defaults, a press 0.4 s after the last one and within 50 of its
                    // spot makes tapCount 2, while one 1.2 s later restarts at 1.
                    if (tapCount > 0 && Time.time - lastTapTime <= timeThreshold &&
                        Vector2.Distance(touchPosition, lastTapPosition) <= distanceThreshold)
                    {
                        tapCount++;
                        if (tapCount >= minTaps)
                        {
                            multipleReported = false;
                        }
                    }
                    else
                    {
                        tapCount = 1;
                        // tapCount was just set to 1, so this fires only when minTaps is 1 or
                        // lower; other bursts report through the inactivity check.
                        if (!multipleReported && tapCount >= minTaps)
                        {
                            ReportMultipleTaps(tapCount);
                            multipleReported = true;
                            tapCount = 0;
                        }
                    }

                    lastTapTime = Time.time;
                    lastTapPosition = touchPosition;
                    // Returning keeps the mouse branch from counting the same press again, since
                    // Unity can raise mouse input for touches.
                    return;
                }
            }
            if (Input.GetMouseButtonDown(0))
            {
                Vector2 mousePosition = Input.mousePosition / Screen.dpi;

                if (tapCount > 0 && Time.time - lastTapTime <= timeThreshold &&
                    Vector2.Distance(mousePosition, lastTapPosition) <= distanceThreshold)
                {
                    tapCount++;
                    if (tapCount >= minTaps)
                    {
                        multipleReported = false;
                    }
                }
                else
                {
                    tapCount = 1;
                    if (!multipleReported && tapCount >= minTaps)
                    {
                        ReportMultipleTaps(tapCount);
                        multipleReported = true;
                        tapCount = 0;
                    }
                }

                lastTapTime = Time.time;
                lastTapPosition = mousePosition;
                return;
            }
            // Runs on frames without a new press and reports a counted burst once the last press
            // is older than inactivityThreshold.
            if (!multipleReported && tapCount >= minTaps && (Time.time - lastTapTime) > inactivityThreshold)
            {
                ReportMultipleTaps(tapCount);
                multipleReported = true;
                tapCount = 0;
            }
        }

        private void ReportMultipleTaps(int tapCount)
        {
            float screenCenterX = Screen.width / 2f;
            float screenCenterY = Screen.height / 2f;

            // Offset from screen centre as a percentage of half the screen: on a 1080-pixel-wide
            // screen, x 810 gives (810 - 540) / 540 * 100 = 50.
            float percentX = ((lastTapPosition.x * Screen.dpi - screenCenterX) / screenCenterX) * 100;
            float percentY = ((lastTapPosition.y * Screen.dpi - screenCenterY) / screenCenterY) * 100;

            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                position = lastTapPosition * Screen.dpi
            };

            System.Collections.Generic.List<RaycastResult> results = new System.Collections.Generic.List<RaycastResult>();
            // Names of the hit objects are joined with " > " in result order, or set to "None"
            // when nothing is hit.
            EventSystem.current.RaycastAll(pointerData, results);

            string elementsHierarchy = "";
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    elementsHierarchy += (" > " + result.gameObject.name);
                }
            }
            else
            {
                elementsHierarchy = "None";
            }

            Vector2 tapPercent = new Vector2(percentX, percentY);

            productMetrics.LogUnresponsiveInteractionDetected(
                interactedElement: elementsHierarchy,
                sequenceCount: tapCount,
                tapPosition: lastTapPosition * Screen.dpi,
                tapCoordinateWithinScreen: tapPercent
            );
        }
    }
}
