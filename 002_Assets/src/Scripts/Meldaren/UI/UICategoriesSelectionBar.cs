/*
 * Sets each category cell's look from the number of categories picked so far and the number picked
 * on the previous call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.UI
{
    public class UICategoriesSelectionBar : MonoBehaviour
    {
        [SerializeField]
        private List<UICategorySelectionCell> CategorySelectionCells;

        private int count = 0;

        public void UpdateBar(int categoriesCount)
        {
            foreach (UICategorySelectionCell cell in CategorySelectionCells)
            {
                // Example: going from 2 to 3 makes cells 1–2 Picked, cell 3 JustPicked and cell 4
                // or above Unpicked. Going from 3 to 2 makes cell 2 LastPicked. An unchanged count
                // marks its own cell as Picked.
                if (categoriesCount < cell.Index)
                {
                    cell.SetAsUnpicked();
                }
                else if (categoriesCount == cell.Index && categoriesCount > count)
                {
                    cell.SetAsJustPicked();
                }
                else if (categoriesCount == cell.Index && categoriesCount < count)
                {
                    cell.SetAsLastPicked();
                }
                else
                {
                    cell.SetAsPicked();
                }
            }

            count = categoriesCount;
        }
    }
}
