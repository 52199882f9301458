/*
 * Shrinks a rect's height once at startup by one cell's height and keeps its width; for example, a
 * height of 400 with a 50-high cell becomes 350.
 */
using UnityEngine;

namespace Meldaren.UI
{
    public class UIDropdownContentRect : MonoBehaviour
    {
        [SerializeField] RectTransform rect;
        [SerializeField] RectTransform cell;

        void Start()
        {
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, rect.sizeDelta.y - cell.sizeDelta.y);
        }
    }
}
