/*
 * Toggle-style setup option that shows a frame while on and raises OnTapped only when tapped while
 * off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{
    public class UIGameSetupButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private GameObject selectedFrame;
        public Action OnTapped;
        private bool isOn;

        /// <summary>
        /// Callers set the state; a tap does not flip it by itself.
        /// </summary>
        public void SetState(bool isOn)
        {
            selectedFrame.SetActive(isOn);
            this.isOn = isOn;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if(!isOn)
                OnTapped?.Invoke();
        }
    }
}
