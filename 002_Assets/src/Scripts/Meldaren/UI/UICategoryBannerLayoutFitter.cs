/*
 * Fits the category banner text inside the root width. After a frame it checks whether the text
 * plus 455 overflows the root. If it does, the content size fitter is switched off and TMP
 * auto-sizing shrinks the text into a fixed width. If not, the fitter is kept on with a fixed font
 * size. Reset returns the banner to the fitter-driven 150-size state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UICategoryBannerLayoutFitter : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rootRect;

        [SerializeField]
        private TMP_Text text;

        [SerializeField]
        private ContentSizeFitter contentSizeFitter;

        [SerializeField]
        private RectTransform categoryRect;

        [SerializeField]
        private RectTransform categoryTextRect;

        public void FixLayout(bool isFinalRound)
        {
            StartCoroutine(Fix(isFinalRound));
        }

        public void Reset()
        {
            contentSizeFitter.enabled = true;
            text.enableAutoSizing = false;
            text.fontSize = 150;
        }

        private System.Collections.IEnumerator Fix(bool isFinalRound)
        {
            // Waiting for the end of the frame lets the layout size the text rect for the current
            // text before it is measured.
            yield return new WaitForEndOfFrame();

            // Example: with a root width of 1200 and text width of 800, 1200 < 1255, so the text
            // rect is set to 745 wide.
            if (rootRect.rect.width < categoryTextRect.rect.width + 455)
            {
                Debug.Log("REDUCE SIZE");
                contentSizeFitter.enabled = false;
                text.enableAutoSizing = true;
                categoryTextRect.sizeDelta = new Vector2(rootRect.rect.width - 455, categoryTextRect.sizeDelta.y);

                Debug.Log(rootRect.rect.width - 455);
            }
            else
            {
                contentSizeFitter.enabled = true;
                text.enableAutoSizing = false;
                text.fontSize = isFinalRound ? 184 : 150;
            }

            // A second frame wait lets the new size or font apply before the category rect is
            // rebuilt.
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(categoryRect);
        }
    }
}
