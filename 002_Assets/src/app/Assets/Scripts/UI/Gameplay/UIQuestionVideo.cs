/*
 * Holds a parent rect, an aspect-ratio fitter and a raw image for a question video, and exposes a
 * MatchSize editor context-menu action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIQuestionVideo : MonoBehaviour
    {
        public RectTransform ParentRect;
        public AspectRatioFitter AspectRatioFitter;
        public RawImage Image;

        private const float maxDistortion = 0.1f;
        [ContextMenu("MatchSize")]
        public void MatchSize()
        {
            
        }
        
    }
}
