/*
 * Keeps a TMP_Dropdown's selected index in PlayerPrefs under playerPrefsKey. Awake subscribes the
 * saver, Start restores the stored index (0 if none), and every change is written and flushed
 * immediately.
 */
using UnityEngine;
using TMPro;

namespace Meldaren.UI
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class UIPersistenceDropbox : MonoBehaviour
    {
        [SerializeField]
        private string playerPrefsKey;

        private TMP_Dropdown dropdown;

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);
        }

        private void Start()
        {
            int savedValue = PlayerPrefs.GetInt(playerPrefsKey, 0);
            dropdown.value = savedValue;
        }

        private void OnValueChanged(int value)
        {
            PlayerPrefs.SetInt(playerPrefsKey, value);
            PlayerPrefs.Save();
        }
    }
}
