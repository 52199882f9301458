// Stand-in for TextMeshPro's TMPro.TMP_InputField: the text, caret and selection, focus, and the events
// (onValueChanged when the text changes, onSelect when selected, onEndEdit when the edit ends, onDeselect when
// the selection leaves). No keyboard: whoever types selects the field, sets `text`, then selects elsewhere.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_text = "";
        int m_caret, m_anchor, m_focus;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnValidateInput onValidateInput { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (value == m_text) return;
            m_text = value;
            m_caret = Clamp(m_caret);
            m_anchor = Clamp(m_anchor);
            m_focus = Clamp(m_focus);
            if (notify) onValueChanged.Invoke(m_text);
        }

        int Clamp(int position) { return Math.Max(0, Math.Min(position, m_text.Length)); }

        public int caretPosition
        {
            get { return m_caret; }
            set { m_caret = Clamp(value); }
        }

        public int selectionAnchorPosition
        {
            get { return m_anchor; }
            set { m_anchor = Clamp(value); }
        }

        public int selectionFocusPosition
        {
            get { return m_focus; }
            set { m_focus = Clamp(value); }
        }

        // Selecting the field (EventSystem selection, Select(), a tap) raises onSelect and focuses it.
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_text);
            ActivateInputField();
        }

        // Losing the selection ends the edit (onEndEdit) and raises onDeselect.
        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
        }

        public void DeactivateInputField(bool preserveSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            if (!preserveSelection) m_anchor = m_focus = m_caret;
            onEndEdit.Invoke(m_text);
        }
    }
}
