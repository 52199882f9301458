/*
 * A selectable button that instantiates a character model from Addressables under geniusRect and
 * darkens the model when selected. Init starts the async instantiation and calls its callback once
 * the model is placed and scaled. Until then the select methods do nothing, because genius is
 * null. A tap raises OnTapped with the button's Id only while it is not selected, and
 * DestroyGenius resets the colour and releases the instance.
 */
using System;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class UIGeniusButton : MonoBehaviour, IPointerClickHandler
    {
        public GeniusesCatalogue GeniusCatalogue;
        public CharacterData.CharacterName Id;
        public Action<CharacterData.CharacterName> OnTapped;

        [SerializeField]
        private RectTransform geniusRect;
        [SerializeField]
        private float geniusRootBaseScale;

        private GameObject genius;
        private UIGenius uiGenius;
        private bool isSelected;

        public void Init(Action onAddressableLoaded)
        {
            // With trackHandle set to true, ReleaseInstance can later free the instance by its
            // GameObject.
            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(this.Id), geniusRect, false, true).Completed += (
                handle =>
                {
                    this.genius = handle.Result;
                    this.genius.transform.SetParent(this.geniusRect);
                    this.genius.transform.localPosition = Vector3.zero;
                    // The final scale is the catalogue's per-character factor times the serialized
                    // base scale: a factor of 0.5 and a base of 2 give a uniform scale of 1.
                    this.genius.transform.localScale = Vector3.one * this.GeniusCatalogue.GetGeniusScaleFactor(this.Id) * this.geniusRootBaseScale;
                    this.uiGenius = this.genius.GetComponent<UIGenius>();
                    onAddressableLoaded?.Invoke();
                }
            );
        }

        public void DestroyGenius()
        {
            if (this.genius != null)
            {
                // Resetting before release puts the shared material back to its default tint.
                this.uiGenius.SetDefaultColor();
                Addressables.ReleaseInstance(this.genius);
                this.genius = null;
                // Also clears the selection, so a later Init starts unselected.
                this.isSelected = false;
            }
        }

        public void SetSelected()
        {
            if (this.genius != null)
            {
                this.uiGenius.SetDarkColor();
                this.isSelected = true;
            }
        }

        public void SetUnselected()
        {
            if (this.genius != null)
            {
                this.uiGenius.SetDefaultColor();
                this.isSelected = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!this.isSelected)
            {
                this.OnTapped?.Invoke(this.Id);
            }
        }
    }
}
