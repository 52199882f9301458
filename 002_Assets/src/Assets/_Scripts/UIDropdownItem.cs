/*
 * Styles one row of a TextMeshPro dropdown when it starts. The row matching the dropdown's current
 * value is highlighted or hidden, and the row for the first option can be hidden too. The row
 * registers with an optional selector, unregisters on destroy, and reports taps through OnTapped
 * with its label text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{
    public class UIDropdownItem : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] TMP_Dropdown dropdown;
        [SerializeField] TMP_Text label;
        [SerializeField] TMP_FontAsset defaultFont, highlightedFont;
        [SerializeField] Color defaultColor, highlightedColor;
        [SerializeField] UIDropdownSelector dropdownSelector;
        [SerializeField] bool hideFirstElement = true;
        [SerializeField] bool hideHighlightedElement;
        public Action<string> OnTapped;

        public string GetName => label.text;

        /// <summary>
        /// The first-option check runs after the highlight check, so a current value that is also
        /// the first option still ends up hidden. Deactivating the object does not end this method,
        /// so hidden rows are still registered with the selector.
        /// </summary>
        void Start()
        {
            if (label.text == GetDropdownOption)
            {
                if (hideHighlightedElement)
                    gameObject.SetActive(false);
                else
                    SetHighlighted();
            }
            else
            {
                SetDefault();
            }

            if (hideFirstElement && label.text == dropdown.options[0].text)
            {
                gameObject.SetActive(false);
            }

            if (dropdownSelector != null)
                dropdownSelector.AddItem(this);
        }

        private void OnDestroy()
        {
            if (dropdownSelector != null)
                dropdownSelector.RemoveItem(this);
        }

        private string GetDropdownOption => dropdown.options[dropdown.value].text;

        private void SetDefault()
        {
            label.font = defaultFont;
            label.color = defaultColor;
        }

        private void SetHighlighted()
        {
            label.font = highlightedFont;
            label.color = highlightedColor;
        }

        /// <summary>
        /// The label text is sent rather than an index; the selector turns it into a position.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            OnTapped?.Invoke(label.text);
        }
    }
}
