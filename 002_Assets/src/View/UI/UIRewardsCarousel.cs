/*
 * Builds and watches a scrolling reward strip. Init clones every source cell spinCount times into
 * the same parent and resets the content position. While a caller keeps IsSpinning set, Update
 * plays a click sound each time the content moves down past the next threshold.
 */
using Meldaren.Data;
using Meldaren.Controllers;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIRewardsCarousel : MonoBehaviour
    {
        public List<UICarouselCell> SourceCells;
        public AudioController AudioController;

        public bool IsSpinning;

        [SerializeField] private RectTransform content;
        private int nextSoundYPos = 0;

        private List<UICarouselCell> carouselCells = new List<UICarouselCell>();

        public void Init(int spinCount)
        {
            if (carouselCells != null)
            {
                foreach (UICarouselCell item in carouselCells)
                {
                    Destroy(item.gameObject);
                }

                carouselCells.Clear();
            }

            for (int i = 0; i < spinCount; i++)
            {
                foreach (UICarouselCell cell in SourceCells)
                {
                    UICarouselCell newCell = Instantiate(cell, cell.transform.parent);
                    // Each clone moves to the front of the sibling order. With 3 source cells and
                    // spinCount 2, the parent gets 6 clones placed before the originals.
                    newCell.transform.SetAsFirstSibling();
                    carouselCells.Add(newCell);
                }

            }

            nextSoundYPos = 0;
            content.localPosition = new Vector2(content.localPosition.x, 0);
        }

        void Update()
        {
            //play sound slightly ahead of time before sound plays to have more natural feeling
            if (IsSpinning && content.localPosition.y <= nextSoundYPos)
            {
                // Thresholds start at 0 and drop 214 units per click, so clicks fire at y 0, -214,
                // -428 and so on. A large jump within one frame is caught up at one click per
                // frame.
                PlaySound();
            }
        }


        void PlaySound()
        {
            nextSoundYPos-=214;
            AudioController.PlaySound("Wheel click");

        }

        public UICarouselCell GetRewardedItem(int index)
        {
            // The index refers to SourceCells, not the clones, so it ranges from 0 to
            // SourceCells.Count - 1.
            return SourceCells[index];
        }

    }
}
