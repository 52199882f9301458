/*
 * Shows an on/off icon and reports taps without flipping itself. A click invokes OnTapped with the
 * opposite of the stored state, and the icon changes only when a caller answers with SetState.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Meldaren.UI
{
    public class UIRandomSelectionToggle : MonoBehaviour, IPointerClickHandler
    {
        public System.Action<bool> OnTapped;

        [SerializeField] private Image icon;
        [SerializeField] private Sprite onState;
        [SerializeField] private Sprite offState;

        private bool isOn;


        public void SetState(bool isOn)
        {
            icon.sprite = isOn ? onState : offState;

            this.isOn = isOn;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnTapped?.Invoke(!isOn);
        }
    }
}
