/*
 * Hides the assigned hint object whenever this UI element is clicked, through Unity's
 * pointer-click event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{
    public class DropdownHintController : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private GameObject hint;

        public void OnPointerClick(PointerEventData eventData)
        {
            hint.SetActive(false);
        }
    }
}
