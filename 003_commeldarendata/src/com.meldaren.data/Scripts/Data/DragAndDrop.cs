/*
 * Pairs a draggable's id with the answer id it is compared against and its start position.
 */
using UnityEngine;

namespace Meldaren.Data
{
    [System.Serializable]
    public class DragAndDrop
    {
        public int Id = -1;
        [HideInInspector]
        public int AnswerId = -1;
        public Vector2 DefaultPosition;

        /// <summary>
        /// Both ids start at -1, so an untouched item reports true; e.g. Id 3 with AnswerId 3 is
        /// correct, while AnswerId 5 is not.
        /// </summary>
        public bool IsCorrect
        {
            get { return Id == AnswerId; }
        }
    }
}
