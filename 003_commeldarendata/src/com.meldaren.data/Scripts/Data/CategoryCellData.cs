/*
 * Describes one category cell by name, image, price and progress, and nests a CellState enum.
 */
using UnityEngine;

namespace Meldaren.Data
{
    public class CategoryCellData
    {
        /// <summary>
        /// Values are fixed from 0 to 6, with Unknown as the default; the class itself holds no
        /// CellState field.
        /// </summary>
        public enum CellState
        {
            Unknown = 0,
            Selected = 1,
            Locked = 2,
            Owned = 3,
            Completed = 4,
            DisabledAdultsOnly = 5,
            DisabledAdultsAndTeenOnly = 6
        }

        public string CategoryName;

        public Sprite CategoryImage;

        public float Price;

        public float Progress;
    }
}
