/*
 * Keeps a TMP_InputField's text in PlayerPrefs under playerPrefsKey, restoring it in Start (empty
 * if none) and saving with a flush on every edit and again when editing ends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Meldaren.UI
{
    [RequireComponent(typeof(TMP_InputField))]
    public class UIPersistenceTextInput : MonoBehaviour
    {
        [SerializeField]
        private string playerPrefsKey;

        private TMP_InputField inputField;

        private void Awake()
        {
            inputField = GetComponent<TMP_InputField>();
            inputField.onValueChanged.AddListener(OnValueChanged);
            inputField.onEndEdit.AddListener(OnSubmit);
        }

        private void Start()
        {
            string savedText = PlayerPrefs.GetString(playerPrefsKey, "");
            inputField.text = savedText;
        }

        /// <summary>
        /// Reads inputField.text rather than the argument, so both the change event and the
        /// end-edit event save the field's current text.
        /// </summary>
        private void OnValueChanged(string value)
        {
            PlayerPrefs.SetString(playerPrefsKey, inputField.text);
            PlayerPrefs.Save();
        }

        private void OnSubmit(string value)
        {
            OnValueChanged(value);
        }
    }
}
