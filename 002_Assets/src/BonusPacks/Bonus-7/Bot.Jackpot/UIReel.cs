/*
 * Displays one reel. Init fills a UIList with the reel's symbols and applies the starting
 * position. UpdateReelPosition moves the content by passing the normalised position to Remap with
 * ranges 1..0 and 0..content height.
 */
using System.Collections;
using Meldaren.Data.Bonuses;
using UnityEngine;

namespace Meldaren.Bonuses.Jackpot
{
    public class UIReel : MonoBehaviour
    {
        public UIList SymbolsList;
        public RectTransform Content;
        private Reel reel;

        public void Init(Reel reel)
        {
            this.reel = reel;

            SymbolsList.Populate(new ArrayList(reel.Symbols), false);   
            UpdateReelPosition(reel.NormalisedPosition);
        }

        public void UpdateReelPosition(float normalisedPosition)
        {
            var height = (SymbolsList.Cells[0].transform as RectTransform).rect.height;

            Content.anchoredPosition = new Vector2(0, ExtenssionMethods.Remap(normalisedPosition, 1, 0, 0, Content.rect.height));
        }
    }
}
