/*
 * Invisible click-catcher sized to the input field that moves the TMP input caret to the clicked
 * character. A click maps to a text index, and anything outside the characters puts the caret at
 * the end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Meldaren.UI
{
public class CaretMover : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] TMP_InputField input;
    [SerializeField] Camera uiCamera;

    [SerializeField] private RectTransform inputRect;
    
    RectTransform rect;

    /// <summary>
    /// The object deactivates itself on first activation and copies the input's anchored position
    /// and size.
    /// </summary>
    void Awake()
    {
        gameObject.SetActive(false);
        rect = GetComponent<RectTransform>();
        
        SetPosition();
    }

    public void SetPosition()
    {
        rect.anchoredPosition = inputRect.anchoredPosition;
        rect.sizeDelta = inputRect.sizeDelta;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Vector2 pos = eventData.position;

        // Returns -1 when the click does not land near any character.
        int index = TMP_TextUtilities.GetCursorIndexFromPosition(text, pos, uiCamera);

        input.ActivateInputField();
        input.Select();

        // For a miss, caret, selection anchor and focus all go to the end of the text. Making the
        // three values equal leaves no text selected.
        if (index == -1)
        {
            input.caretPosition = input.text.Length;
            input.selectionAnchorPosition = input.text.Length;
            input.selectionFocusPosition = input.text.Length;
        }
        else
        {
            input.caretPosition = index;
            input.selectionAnchorPosition = index;
            input.selectionFocusPosition = index;
        }
            
        
    }
}
}
