using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{
    public class UIHandle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Action OnSwipe;
        
        //drag threshold for a swipe to happen can alter in unity inspector
        [SerializeField] 
        private float dragThreshold = 300f;
        
        private Vector2 downPosition;

        /// <summary>
        /// Handling pointer down is what makes Unity deliver OnPointerUp to this object.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            downPosition = eventData.position;
        }

        /// <summary>
        /// Raises OnSwipe on every pointer release that started on this object.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            OnSwipe?.Invoke();
        }
    }
}
