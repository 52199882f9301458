/*
 * Fills a vertical reel of reward cells for a spin animation and plays a click each time the reel
 * scrolls past a cell. Init lays out one coloured source cell per option, then clones the whole
 * set spinCount times in front of them. Update watches the content's y position while IsSpinning
 * is set. GetRewardedItem maps an option index back to its source cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Meldaren.Controllers;

namespace Meldaren.UI
{
    public class UISpinWheelRewardCarousel : MonoBehaviour
    {
        [SerializeField]private RectTransform content;
        private List<UISpinWheelCarouselCell> carouselCells = new List<UISpinWheelCarouselCell>();

        public AudioController AudioController;
        public List<UISpinWheelCarouselCell> SourceCells;
        public bool IsSpinning;
        private int nextSoundYPos;

        public UIList spinWheelOptionsList;
        public List<Color> PieceColorCodes;

        public void Init(int spinCount, List<string> spinWheelOptions)
        {
            
            //Ensure any existing repeated cells are removed when not needed
            if (carouselCells != null)
            {
                foreach (UISpinWheelCarouselCell rewardCell in carouselCells)
                {
                    Destroy(rewardCell.gameObject);
                }
                carouselCells.Clear();
            }

            SourceCells.Clear();
            spinWheelOptionsList.Populate(new ArrayList(spinWheelOptions), false);

            for (int i = 0; i < spinWheelOptionsList.Cells.Count; ++i)
            {
                UISpinWheelCarouselCell cell = spinWheelOptionsList.Cells[i].GetComponent<UISpinWheelCarouselCell>();
                // Colours cycle through PieceColorCodes by cell index.
                cell.SetData(PieceColorCodes[i % PieceColorCodes.Count]);
                SourceCells.Add(cell);
            }

            for (int i = 0; i < spinCount; i++)
            {
                for (int j = 0; j < SourceCells.Count; j++)
                {
                    UISpinWheelCarouselCell cell = Instantiate(SourceCells[j], SourceCells[j].transform.parent);
                    // Each clone moves to the top. For options A, B, C and one spin, the sibling
                    // order is C, B, A, followed by the source cells A, B, C.
                    cell.transform.SetAsFirstSibling();
                    carouselCells.Add(cell);
                }
            }

            // Both values are reset together so the first click fires as soon as spinning starts
            // at y 0.
            nextSoundYPos = 0;
            content.localPosition = new Vector2(content.localPosition.x, 0);
        }

        private void Update()
        {
            // At most one click plays per frame, even if the content moved past more than one cell
            // height.
            if (IsSpinning == true && content.localPosition.y <= nextSoundYPos)
            {
                PlaySound();
            }
        }
        private void PlaySound()
        {
            // Each click lowers the threshold by one cell, so clicks fire at y 0, -214, -428 and
            // so on.
            nextSoundYPos -= 214; //Y pos height of a cell
            AudioController.PlaySound("Wheel click");
        }

        public UISpinWheelCarouselCell GetRewardedItem(int index)
        {
            // This returns the source cell, not one of the clones.
            return SourceCells[index];
        }
    }
}
