// Stand-in for TextMeshPro's TMPro.TMP_Dropdown: the options, the chosen index (kept within the options, and
// onValueChanged raised when it changes), and the list a press opens (Show): beside the template (the prefab's
// item, inactive), a clone of it for each option, active, its label (itemText's copy) the option's text, until Hide
// destroys them (a pick in the game's list calls it). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_options = new List<OptionData>();
        int m_value;
        readonly List<GameObject> m_items = new List<GameObject>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public RectTransform template { get; set; }
        public TMP_Text itemText { get; set; }

        public List<OptionData> options
        {
            get { return m_options; }
            set { m_options = value ?? new List<OptionData>(); }
        }

        public int value
        {
            get { return m_value; }
            set
            {
                if (value == m_value || m_options.Count == 0) return;
                m_value = Math.Max(0, Math.Min(value, m_options.Count - 1));
                onValueChanged.Invoke(m_value);
            }
        }

        public void OnPointerClick(PointerEventData eventData) { Show(); }

        void Show()
        {
            if (m_items.Count > 0 || template == null || !IsInteractable()) return;
            foreach (var option in m_options)
            {
                var item = Instantiate(template.gameObject, template.parent);
                item.name = "Item " + m_items.Count + ": " + option.text;
                item.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == itemText.name).text = option.text;
                item.SetActive(true);
                m_items.Add(item);
            }
        }

        public void Hide()
        {
            foreach (var item in m_items) Destroy(item);
            m_items.Clear();
        }
    }
}
