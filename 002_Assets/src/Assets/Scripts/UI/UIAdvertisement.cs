/*
 * Shows one advert's image and text. On a tap it either opens the advert's link externally or
 * passes the link to OnSelected listeners.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIAdvertisement : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private RawImage advertImage;

        [SerializeField] private TMP_Text label;

        private AudioController audioController;
        public Action<string> OnSelected;
        private AdvertisementData data;

        public void Init(AdvertisementData data, AudioController audioController)
        {
            this.audioController = audioController;
            this.data = data;

            advertImage.texture = this.data.Texture;
            // With no texture the image is tinted black rather than showing as a plain white
            // rectangle.
            advertImage.color = this.data.Texture != null ? Color.white : Color.black;
            label.text = this.data.Text;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!string.IsNullOrEmpty(data.Link))
            {
                audioController.PlaySound("Button Tap");
                if (Uri.IsWellFormedUriString(data.Link, UriKind.Absolute) && !IsInternalLink(data.Link))
                {
                    Application.OpenURL(data.Link);
                }
                else
                {
                    OnSelected?.Invoke(data.Link);
                }
            }
        }

        private bool IsInternalLink(string link)
        {
            return link.Contains("app://");
        }
    }
}
