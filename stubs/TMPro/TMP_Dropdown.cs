// Stand-in for TextMeshPro's TMPro.TMP_Dropdown: the options, the chosen index (kept within the options, and
// onValueChanged raised when it changes) Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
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

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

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

        // The list is only ever open on screen, and nothing is drawn here: there is no list to close.
        public void Hide() { }
    }
}
