using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    // An on/off button (the video player's play/pause): a tap flips IsOn and raises OnToggleSet with the new
    // state and the toggle's name; the owner then shows the state with SetState.
    public class UIToggle : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image toggleImage;
        [SerializeField] private Sprite onState;
        [SerializeField] private Sprite offState;

        public Action<bool, string> OnToggleSet;

        public bool IsOn;

        public void Init(bool isOn)
        {
            SetState(isOn);
        }

        public void SetState(bool isOn)
        {
            IsOn = isOn;
            toggleImage.sprite = isOn ? onState : offState;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            IsOn = !IsOn;
            OnToggleSet?.Invoke(IsOn, name);
        }
    }
}
