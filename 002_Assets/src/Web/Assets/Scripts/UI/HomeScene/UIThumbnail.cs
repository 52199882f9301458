using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    // A tile of the ways-to-play gallery: its picture, and a frame while it is the one shown large.
    public class UIThumbnail : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image image;
        [SerializeField] private GameObject selectedFrame;

        public Action<UIThumbnail> OnTapped;

        public Sprite Sprite => image.sprite;

        public void SetState(bool isSelected)
        {
            selectedFrame.SetActive(isSelected);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnTapped?.Invoke(this);
        }
    }
}
