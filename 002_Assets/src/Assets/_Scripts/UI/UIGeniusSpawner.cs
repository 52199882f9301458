/*
 * Spawns a character model from Addressables inside geniusRect and animates it when it becomes the
 * focused choice. Init places, scales and idles the model, then fires its callback; the other
 * methods call into its UIGenius and so need that load to have finished. A tap plays a sound and
 * hands the Id to GeniusesInfoController. SetSelected and SetUnselected tween the container's
 * scale and depth, and DestroyGenius resets the container before releasing the instance.
 */
using System;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class UIGeniusSpawner : MonoBehaviour, IPointerClickHandler
    {
        public GeniusesCatalogue GeniusCatalogue;
        public GeniusesInfoController GeniusesInfoController;
        public AudioController AudioController;
        public CharacterData.CharacterName Id;
        
        [SerializeField]
        private RectTransform geniusRect;
        [SerializeField]
        private Vector3 selectedScale;
        [SerializeField]
        private float geniusRootBaseScale;

        private GameObject genius;
        private UIGenius uiGenius;

        public void Init(Action onAddressableLoaded)
        {
            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(Id), geniusRect, false, true).Completed += (
                (handle => {
                    this.genius = handle.Result;
                    this.genius.transform.localPosition = Vector3.zero;
                    // The model's scale is the catalogue factor times geniusRootBaseScale; the
                    // container's own scale is changed separately by the selection tweens.
                    this.genius.transform.localScale = Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale;
                    this.uiGenius = this.genius.GetComponent<UIGenius>();
                    // Clears any tint left on the shared material before the idle animation
                    // starts.
                    this.uiGenius.SetDefaultColor();
                    this.uiGenius.AnimateIdle();
                    onAddressableLoaded?.Invoke();
                })
            );
        }

        public void DestroyGenius() {
            if (this.genius != null) {
                this.SetDefault();
                Addressables.ReleaseInstance(genius);
                genius = null;
            }

        }

        public void SetDefault() {
            // Snaps the scale to 1 and the depth to 0 at once, keeping x and y.
            geniusRect.localScale = Vector3.one;
            geniusRect.localPosition = new Vector3(geniusRect.localPosition.x, geniusRect.localPosition.y, 0);
            uiGenius.AnimateIdle();
        }

        public void SetSelected() 
        {
            // Over half a second, grows to selectedScale and moves to local z -650, overshooting
            // slightly with the OutBack ease.
            geniusRect.DOScale(selectedScale, 0.5f).SetEase(Ease.OutBack);
            geniusRect.DOLocalMoveZ(-650 , 0.5f).SetEase(Ease.OutBack);
            
            uiGenius.AnimateSelected();
        }

        public void SetUnselected()
        {
            // The scale returns with the default ease, while the depth uses OutBack.
            geniusRect.DOScale(Vector3.one, 0.5f);
            geniusRect.DOLocalMoveZ(0, 0.5f).SetEase(Ease.OutBack);
            
            uiGenius.AnimateIdle();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            AudioController.PlaySound("Button Tap");
            // The selection state is not changed here; GeniusesInfoController receives the Id.
            GeniusesInfoController.GeniusTapped(Id);
        }

        public void AnimateDarkColor() {
            uiGenius.AnimateDarkColor();
        }

        public void AnimateDefaultColor() {
               uiGenius.AnimateDefaultColor();
        }
    }
}
