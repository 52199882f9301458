/*
 * Rebuilds each listed RectTransform, in list order, at the end of the frame in which UpdateLayout
 * is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UILayoutRebuilder : MonoBehaviour
    {
        [SerializeField] 
        private List<RectTransform> rects;

        public void UpdateLayout()
        {
            StartCoroutine(FixLayout());
        }

        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            foreach (var rect in rects)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
            }
        }
    }
}
