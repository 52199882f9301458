/*
 * A tab button that swaps its background, label and icon between active and inactive colours, and
 * reports taps through OnSelected.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UITabButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Color ActiveTextColor;
        [SerializeField] private Color InactiveTextColor;
        [SerializeField] private Color ActiveButtonColor;
        [SerializeField] private Color InactiveButtonColor;
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text ButtonName;
        [SerializeField] private Image ButtonImage;

        public Action<bool> OnSelected;

        public void SetState(bool isOn)
        {
            if (isOn)
            {
                ButtonImage.color = ActiveButtonColor;
                ButtonName.color = ActiveTextColor;
                // The icon shares the text colour in both states.
                icon.color = ActiveTextColor;
            }
            else
            {
                ButtonImage.color = InactiveButtonColor;
                ButtonName.color = InactiveTextColor;
                icon.color = InactiveTextColor;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // This always reports true and doesn't change the button's own colours. Whoever
            // listens must call SetState.
            if (OnSelected != null)
            {
                OnSelected(true);
            }
        }
    }
}
