/*
 * A single button beside an input field: it clears the field when it has text and pastes the
 * system clipboard when it is empty, with the icon switching between clear and paste to match. The
 * field's value-changed event keeps this state current. Init must run before any tap, because
 * OnTapped uses the AudioController that Init supplies.
 */
using Meldaren.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIInputFieldContentToggle : MonoBehaviour
    {
        private AudioController audioController;

        [SerializeField] 
        private TMP_InputField inputField;

        [SerializeField] 
        private Image icon;

        [SerializeField] 
        private Sprite pasteIcon;

        [SerializeField] 
        private Sprite clearIcon;

        private bool hasCopy;

        private void OnEnable()
        {
            inputField.onValueChanged.AddListener(OnDropdownValueChange);
        }
        
        private void OnDestroy()
        {
            inputField.onValueChanged.RemoveListener(OnDropdownValueChange);
        }
        
        public void Init(AudioController audioController)
        {
            this.audioController = audioController;
            // Sets the initial icon from any text already in the field.
            SetState(!string.IsNullOrEmpty(inputField.text));
        }
        
        //Update paste/clear state based on whether text currently exists
        private void OnDropdownValueChange(string copy)
        {
            icon.sprite = !string.IsNullOrEmpty(copy) ? clearIcon : pasteIcon;
            SetState(!string.IsNullOrEmpty(copy));
        }

        private void SetState(bool hasCopy)
        {
            // hasCopy drives both the icon and what OnTapped does.
            this.hasCopy = hasCopy ? true : false;
            icon.sprite = this.hasCopy ? clearIcon : pasteIcon;
        }

        public void OnTapped()
        {
            audioController.PlaySound("Button Tap");
            if (hasCopy)
            {
                // Assigning the text raises onValueChanged, which switches the icon back to paste.
                inputField.text = string.Empty;
            }
            else
            {
                var copy = GUIUtility.systemCopyBuffer;
                // An empty clipboard leaves the field untouched.
                if (!string.IsNullOrEmpty(copy))
                {
                    inputField.text = copy;
                }
            }
        }
        
    }
}
