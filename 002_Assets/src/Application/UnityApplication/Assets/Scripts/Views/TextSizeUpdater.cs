/*
 * Keeps a group of auto-sized texts at one common size by capping all of them at the smallest size
 * any active one has reached.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class TextSizeUpdater : MonoBehaviour
    {
        [SerializeField] private float defaultFontSize;
        [SerializeField] private List<TMP_Text> texts;

        public void UpdateFontSize()
        {
            StartCoroutine(UpdateFont());
        }

        /// <summary>
        /// Restores the cap on every text to the default.
        /// </summary>
        public void ResetFontSize()
        {
            foreach (var textItem in texts)
            {
                textItem.fontSizeMax = defaultFontSize;
            }
        }

        /// <summary>
        /// Waits for the end of the frame so auto-sizing has run, then starts from defaultFontSize.
        /// For example, with a default of 40 and active texts at 36 and 32, every text is capped at
        /// 32; an inactive text at 20 is ignored.
        /// </summary>
        private IEnumerator UpdateFont()
        {
            yield return new WaitForEndOfFrame();
            var fontSize = defaultFontSize;
            for (var index = 0; index < texts.Count; index++)
            {
                if (texts[index].fontSize < fontSize && texts[index].gameObject.activeInHierarchy)
                {
                    fontSize = texts[index].fontSize;
                }
            }

            foreach (var textItem in texts)
            {
                textItem.fontSizeMax = fontSize;
            }
        }
    }
}
