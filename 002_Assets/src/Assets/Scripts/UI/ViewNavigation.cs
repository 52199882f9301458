using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    // Keyboard / TV-remote focus of a form view: while the view has focus one of its selectables is selected,
    // and ending an edit moves the selection on to the next one.
    public class ViewNavigation : MonoBehaviour
    {
        // The view's selectables in navigation order.
        [SerializeField] private List<Selectable> selectables = new List<Selectable>();

        private GameObject lastSelectable;
        private bool hasFocus;

        // The view takes focus: selects the one selected last, else the first selectable that can be used.
        public void OnFocus()
        {
            hasFocus = true;

            GameObject target = lastSelectable;
            if (target == null)
            {
                Selectable first = NextSelectable(-1);
                target = first != null ? first.gameObject : null;
            }

            Select(target);
        }

        // The view gives up focus; with keepLastSelectable it selects the same object again on OnFocus.
        public void OnLostFocus(bool keepLastSelectable = false)
        {
            hasFocus = false;

            if (!keepLastSelectable)
            {
                lastSelectable = null;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null &&
                IndexOf(eventSystem.currentSelectedGameObject) != -1)
            {
                eventSystem.SetSelectedGameObject(null);
            }
        }

        // Moves the selection to the selectable after the last selected one; after the last one nothing is selected.
        public void SetNextSelectableObject()
        {
            if (!hasFocus)
            {
                return;
            }

            GameObject current = lastSelectable;
            if (current == null && EventSystem.current != null)
            {
                current = EventSystem.current.currentSelectedGameObject;
            }

            Selectable next = NextSelectable(current != null ? IndexOf(current) : -1);
            Select(next != null ? next.gameObject : null);
        }

        public void SetLastSelectableObject(GameObject lastSelectable)
        {
            this.lastSelectable = lastSelectable;
        }

        private void Select(GameObject target)
        {
            lastSelectable = target;

            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(target);
            }
        }

        private Selectable NextSelectable(int index)
        {
            for (int i = index + 1; i < selectables.Count; i++)
            {
                Selectable selectable = selectables[i];
                if (selectable != null && selectable.gameObject.activeInHierarchy && selectable.IsInteractable())
                {
                    return selectable;
                }
            }

            return null;
        }

        private int IndexOf(GameObject target)
        {
            return selectables.FindIndex(selectable => selectable != null && selectable.gameObject == target);
        }
    }
}
