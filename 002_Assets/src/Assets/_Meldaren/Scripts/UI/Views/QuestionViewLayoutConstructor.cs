/*
 * Sizes the question view's image section and top area from the current screen aspect ratio, then
 * insets the screen rect with side margins. Awake turns off the parent vertical layout, and Start
 * runs UpdateLayout, which turns it back on only after every size and margin has been set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Meldaren.UI {
    public class QuestionViewLayoutConstructor : MonoBehaviour {

        /// <summary>
        /// The height of this transform is read once and drives both the image width and the top
        /// area height.
        /// </summary>
        [SerializeField] private RectTransform imageSectionRectTransform;
        [SerializeField] private LayoutElement imageSectionLayoutElement;
        [SerializeField] private LayoutElement topLayoutElement;
        [SerializeField] private VerticalLayoutGroup parentVerticalLayout;
        [SerializeField] private RectTransform screenRect;

        [SerializeField] private float tabletRatio = 1.75f;
        [SerializeField] private float phoneRatio = 1.5f;
    

        public IEnumerator UpdateLayout() {
            // Waits one second before reading sizeDelta, so the height used is whatever the
            // section has after that delay.
            yield return new WaitForSeconds(1.0f);

            float imageSizeY = imageSectionRectTransform.sizeDelta.y;
            
            float screenRatio = (float) Screen.width / (float) Screen.height;
            float targetRatio = screenRatio.Remap(1.33f, 2.16f, tabletRatio, phoneRatio);
            float margin = screenRatio.Remap(1.79f, 2.16f, 0, 238);
            // Clamping keeps the margin within 0 to 238 whatever Remap returns.
            margin = Mathf.Clamp(margin, 0, 238);

            imageSectionLayoutElement.preferredWidth = imageSizeY * targetRatio;

            // For example, a height of 400 with a target ratio of 1.5 gives a preferred width of
            // 600, and a top height of 600 / 1.833, or about 327.3.
            float bottomHeight = imageSizeY*targetRatio/1.833f;

            topLayoutElement.preferredHeight = bottomHeight;

            yield return new WaitForEndOfFrame();

            screenRect.offsetMin = new Vector2(margin, 0);
            screenRect.offsetMax = new Vector2(-margin, 0);

            parentVerticalLayout.enabled = true;
        }

        private void Awake() {
            parentVerticalLayout.enabled = false;
        }

        private void Start() {
            StartCoroutine(nameof(UpdateLayout));
        }
    }
} 
