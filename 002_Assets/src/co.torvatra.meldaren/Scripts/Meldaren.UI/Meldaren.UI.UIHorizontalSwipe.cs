using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{
    /// <summary>
    /// Responsible for tracking horizontal swipes
    /// </summary>
    public class UIHorizontalSwipe : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Action OnSwipe;
        
        //drag threshold for a swipe to happen can alter in unity inspector
        [SerializeField] 
        private float dragThreshold = 300f;
        
        private Vector2 downPosition;

        public void OnPointerDown(PointerEventData eventData)
        {
           downPosition = eventData.position;
        }

        /// <summary>
        /// Only a rightward drag counts: delta.x is in screen pixels and must exceed dragThreshold.
        /// With the default 300, a drag of 350 to the right fires and any leftward drag never does.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            var delta = eventData.position - downPosition;
            //also check swipe is outside of drag threshold
            if (delta.x > dragThreshold)
            {
                OnSwipe?.Invoke();
            }
        }
    }
}
