/*
 * A selectable board-type tab that shows its on state through a header colour and a frame. A click
 * can only turn it on; only Init or SetState turn it off.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System;

namespace Meldaren.UI
{
    public class UIBoardTypeButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Image header;

        [SerializeField]
        private GameObject selectedFrame;

        [SerializeField]
        private Color defaultColor;

        [SerializeField]
        private Color selectedColor;

        public bool IsOn;

        public Action OnToggleSet;

        public void Init(bool isOn)
        {
            this.IsOn = isOn;

            SetState(IsOn);
        }

        public void SetState(bool isOn)
        {
            IsOn = isOn;
            header.color = IsOn ? selectedColor : defaultColor;
            selectedFrame.SetActive(IsOn);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The handler runs before this button sets itself on, so anything the handler does to
            // this button's state is then overwritten with on.
            OnToggleSet?.Invoke();
            IsOn = true;
            SetState(IsOn);
        }
    }
}
