/*
 * Keeps the dropdown items that register with it and turns a tapped item's label into that item's
 * position in Items, published through OnValueSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIDropdownSelector : MonoBehaviour
    {
        public List<UIDropdownItem> Items;
        public Action<int> OnValueSelected;

        public void AddItem(UIDropdownItem item)
        {
            Items.Add(item);
            item.OnTapped += OnDropdownValueSelected;
        }

        public void RemoveItem(UIDropdownItem item)
        {
            Items.Remove(item);
            item.OnTapped -= OnDropdownValueSelected;
        }

        /// <summary>
        /// The index follows Items order: serialized entries first, then items in registration
        /// order. With duplicate labels the first match wins, and an unknown label yields -1.
        /// </summary>
        private void OnDropdownValueSelected(string item)
        {
            int index = Items.FindIndex(i => i.GetName == item);
            OnValueSelected?.Invoke(index);
        }
    }
}
