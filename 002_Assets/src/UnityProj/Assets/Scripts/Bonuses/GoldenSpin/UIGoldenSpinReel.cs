/*
 * Shows one golden spin reel. Init stores the reel, fills symbolsList with its Symbols and then
 * scrolls content to the reel's normalised position; later moves come through UpdateReelPosition.
 */
using Meldaren.Data.Bonuses;
using System.Collections;
using UnityEngine;

namespace Meldaren.Bonuses
{
    public class UIGoldenSpinReel : MonoBehaviour
    {
        [SerializeField]
        private UIList symbolsList;

        [SerializeField]
        private RectTransform content;

        private GoldenSpinReel reel;

        public void Init(GoldenSpinReel reel)
        {
            this.reel = reel;
            symbolsList.Populate(new ArrayList(reel.Symbols), false);
            UpdateReelPosition(reel.NormalisedPosition);
        }

        public void UpdateReelPosition(float normalisedPosition)
        {
            float cellHeight = ((RectTransform)symbolsList.Cells[0].transform).rect.height;
            // Only the y of anchoredPosition changes; Remap receives source bounds 1 and 0 and
            // target bounds 0 and the full height of content.
            content.anchoredPosition = new Vector2(0f, normalisedPosition.Remap(1f, 0f, 0f, content.rect.height));
        }
    }
}
