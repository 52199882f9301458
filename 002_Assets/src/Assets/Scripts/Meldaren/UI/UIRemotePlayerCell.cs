/*
 * Shows one remote player as a pickable entry. Init takes a Player, shows the name, loads the
 * player's character prefab asynchronously through Addressables, and starts the cell in ToSelect.
 * Taps toggle between ToSelect and Selected and report the player and cell through OnSelected; a
 * caller can mark the cell Taken, which dims it and stops taps. SetState sets the alpha, raycast
 * blocking, podium sprite, select text and character tint for each state. The load callback
 * reapplies the tint because the character may arrive after the state has changed. DestroyGenius
 * releases the instance or the pending load before each spawn and on destroy.
 */
using UnityEngine;
using TMPro;
using Meldaren.Data;
using Meldaren.Controllers;
using Meldaren.Models;
using UnityEngine.EventSystems;
using DG.Tweening;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class UIRemotePlayerCell : MonoBehaviour, IListCell, IPointerClickHandler
    {
        /// <summary>
        /// Taken cells are dimmed and ignore taps. ToSelect and Selected both accept taps and
        /// differ only in podium sprite and select-text colour.
        /// </summary>
        public enum State
        {
            Taken,
            ToSelect,
            Selected
        }

        public State CurrentState = State.ToSelect;
        public GeniusesCatalogue GeniusCatalogue;
        public TMP_Text PlayerName;
        public CanvasGroup CanvasGroup;
        public TMP_Text SelectText;



        private Player playerData;


        public System.Action<Player, UIRemotePlayerCell> OnSelected;


        public int GetPlayerId { get => playerData.UserId; }
        [SerializeField] private Image podium;
        [SerializeField] private Sprite defaultPodium;
        [SerializeField] private Sprite selectedPodium;
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private float geniusRootBaseScale;
        private GameObject genius;
        private UIGenius uiGenius;
        private AsyncOperationHandle<GameObject> geniusHandle;

        public float GetPlayerNameFontSize()
        {
            return PlayerName.fontSize;
        }

        public void SetPlayerNameFontSize(float fontSize)
        {
            PlayerName.fontSizeMax = fontSize;
            PlayerName.alpha = 1;
        }

        /// <summary>
        /// PlayerName is enabled in every state. The character tint is applied here only if the
        /// instance has loaded; otherwise the load callback applies it from CurrentState.
        /// </summary>
        public void SetState(State state)
        {
            if (state == State.Taken)
            {
                PlayerName.enabled = true;
                // Half alpha dims the cell. Turning blocksRaycasts off makes the CanvasGroup stop
                // receiving pointer clicks.
                CanvasGroup.alpha = 0.5f;
                CanvasGroup.blocksRaycasts = false;
                podium.sprite = defaultPodium;
                SelectText.enabled = false;
                if (uiGenius != null)
                {
                    uiGenius.SetDarkColor();
                }
            }
            else if (state == State.ToSelect)
            {
                PlayerName.enabled = true;
                CanvasGroup.alpha = 1;
                podium.sprite = defaultPodium;
                CanvasGroup.blocksRaycasts = true;
                SelectText.enabled = true;
                SelectText.color = Constants.COLOR_LIGHT_GREY;
                if (uiGenius != null)
                {
                    uiGenius.SetDefaultColor();
                }
                
            }
            else if (state == State.Selected)
            {
                PlayerName.enabled = true;
                CanvasGroup.alpha = 1;
                podium.sprite = selectedPodium;
                CanvasGroup.blocksRaycasts = true;
                SelectText.enabled = true;
                SelectText.color = Color.white;
                if (uiGenius != null)
                {
                    uiGenius.SetDefaultColor();
                }
            }

            CurrentState = state;
        }

        public void Init(object data)
        {
            this.playerData = (Player)data;
            PlayerName.text = playerData.Name;

            SpawnGenius(playerData.CharacterName);

            // Init always resets to ToSelect, so a reused cell loses any earlier Selected or Taken
            // state.
            CurrentState = State.ToSelect;
            SetState(CurrentState);

            
        }

        public System.Type GetDataType()
        {
            return typeof(Player);
        }

       

        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Any tap that arrives flips between ToSelect and Selected. A Taken cell gets no taps
            // while blocksRaycasts is false, but if one did arrive it would move to ToSelect.
            if (CurrentState == State.ToSelect)
            {
                CurrentState = State.Selected;
                SetState(CurrentState);
            }
            else
            {
                CurrentState = State.ToSelect;
                SetState(CurrentState);
            }
            
            // Listeners receive the cell after its state is updated. They can read CurrentState
            // from the passed cell to tell whether this tap selected or deselected it.
            OnSelected?.Invoke(this.playerData, this);
        }

        /// <summary>
        /// Stops taps without changing CurrentState or the visuals. A later SetState to ToSelect or
        /// Selected turns raycasts back on.
        /// </summary>
        public void BlockClickEvent()
        {
            CanvasGroup.blocksRaycasts = false;
        }
        
        
        private void SpawnGenius(CharacterData.CharacterName Id)
        {
            DestroyGenius();
            // Releases any earlier character first. The instance is created under geniusRect from
            // the catalogue path for this character.
            geniusHandle = Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(Id), geniusRect);
            geniusHandle.Completed += (handle) => {
                // Unity's overloaded null check is true if the cell was destroyed during the load.
                // In that case the new instance is released rather than kept.
                if (this == null)
                {
                    Addressables.ReleaseInstance(handle.Result);
                    return;
                }
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                // The scale is the catalogue factor times geniusRootBaseScale, and Porcupino is
                // reduced further to 0.85 of that. For example, 1.0 times 0.5 gives 0.5, then
                // 0.425.
                genius.transform.localScale = Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale;
                if (Id == CharacterData.CharacterName.Porcupino)
                {
                    genius.transform.localScale = genius.transform.localScale * 0.85f;
                }
                
                uiGenius = genius.GetComponent<UIGenius>();

                if (uiGenius == null)
                {
                    Debug.LogError("UIGenius component missing on prefab");
                    return;
                }
                
                uiGenius.AnimateSelected();

                // Applies the tint for whatever state was set while the prefab was loading, so a
                // cell marked Taken early still ends up dark.
                if (CurrentState == State.Taken)
                {
                    uiGenius.SetDarkColor();
                }
                else
                {
                    uiGenius.SetDefaultColor();
                }
            };
        }
        
        public void DestroyGenius()
        {
            // A pending load is released through its handle, and a completed one through its
            // instance below. Both references are cleared, so a second call releases nothing.
            if (geniusHandle.IsValid() && !geniusHandle.IsDone)
            {
                Addressables.Release(geniusHandle);
            }
            
            if (genius != null)
            {
                Addressables.ReleaseInstance(this.genius.gameObject);
                genius = null;
            }

            uiGenius = null;
        }

        private void OnDestroy()
        {
            // Releasing here keeps the Addressables instance and handle from outliving the cell.
            DestroyGenius();
        }

    }
}
