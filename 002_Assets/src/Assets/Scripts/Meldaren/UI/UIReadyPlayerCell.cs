/*
 * Shows one player's entry on a ready screen. Init takes a Player, fills in the name, loads that
 * player's character prefab asynchronously through Addressables under geniusRect, and hides the
 * connection icons. Callers then drive the cell through OnReadyStateChanged for the connected
 * icon, ConnectingSpinnerVisibility for a looping rotation tween, PlayerStatus for localized
 * status text, and the font-size pair for matching name sizes across cells. The loaded instance
 * and the pending handle are shared state that DestroyGenius releases, both before each new spawn
 * and in OnDestroy.
 */
using UnityEngine;
using TMPro;
using Meldaren.Data;
using Meldaren.Controllers;
using Meldaren.Models;
using DG.Tweening;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class UIReadyPlayerCell : MonoBehaviour, IListCell
    {
        public GeniusesCatalogue GeniusCatalogue;
        public TMP_Text PlayerName;
        public RectTransform RemoteConnectingSpinnerRect;
        public Image RemoteConnectingSpinner;
        public Image RemoteConnectedIcon;
        
        /// <summary>
        /// Reads the Player stored by Init, so it is only meaningful after Init has run.
        /// </summary>
        public int GetPlayerId { get => playerData.UserId; }
        
        private Player playerData;
        private Tween spinner;
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private float geniusRootBaseScale;
        private GameObject genius;
        [SerializeField] private TMP_Text playerStaus;
        private UIGenius uiGenius;
        private AsyncOperationHandle<GameObject> geniusHandle;

        public void Init(object data)
        {
            this.playerData = (Player)data;
            
            // The name starts hidden at alpha 0 with a size cap of 68. SetPlayerNameFontSize later
            // sets the cap and reveals the name, so a group of cells can show one shared size.
            PlayerName.fontSizeMax = 68;
            PlayerName.alpha = 0;
            PlayerName.text = playerData.Name;

            SpawnGenius(playerData.CharacterName);
            
            RemoteConnectingSpinner.enabled = false;
            RemoteConnectedIcon.enabled = false;
        }

        public System.Type GetDataType()
        {
            return typeof(Player);
        }

        public void OnReadyStateChanged(bool isReady)
        {
            RemoteConnectedIcon.enabled = isReady;
        }

        /// <summary>
        /// Returns the size TextMeshPro actually rendered, which can be below fontSizeMax when
        /// auto-sizing is on. A caller can gather these from all cells and pass one value back to
        /// SetPlayerNameFontSize.
        /// </summary>
        public float GetPlayerNameFontSize()
        {
            return PlayerName.fontSize;
        }

        public void SetPlayerNameFontSize(float fontSize)
        {
            PlayerName.fontSizeMax = fontSize;
            PlayerName.alpha = 1;
        }

        public void ConnectingSpinnerVisibility(bool isVisible)
        {
            if (isVisible)
            {
                if (spinner != null)
                {
                    spinner.Kill();
                }

                RemoteConnectingSpinner.enabled = true;
                // Any earlier tween is killed first, so only one loop runs. A relative rotation of
                // -360 degrees with FastBeyond360 turns one full clockwise circle every 2 seconds,
                // and SetLoops(-1) repeats it until the tween is killed.
                spinner = RemoteConnectingSpinnerRect.DOLocalRotate(new Vector3(0, 0, -360), 2f, RotateMode.FastBeyond360).SetRelative().SetEase(Ease.Linear).SetLoops(-1);
            }
            else
            {
                RemoteConnectingSpinner.enabled = false;
                if (spinner != null)
                {
                    spinner.Kill();
                }
            }
        }
        
        private void SpawnGenius(CharacterData.CharacterName Id)
        {
            DestroyGenius();
            // Any previous instance or pending load is released first. The prefab path comes from
            // the catalogue for this character, and the instance is parented to geniusRect.
            geniusHandle = Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(Id), geniusRect);
            geniusHandle.Completed += (handle) => {
                // Unity's overloaded null check is true if the cell was destroyed while the load
                // ran. In that case the new instance is released instead of being shown.
                if (this == null)
                {
                    Addressables.ReleaseInstance(handle.Result);
                    return;
                }
                geniusRect.gameObject.SetActive(true);
                genius = handle.Result;
                genius.transform.localPosition = Vector3.zero;
                // The final scale is the catalogue's per-character factor times this cell's base
                // scale. For example, 1.2 times 0.5 gives 0.6, and Porcupino then gets 0.9 of
                // that, which is 0.54.
                genius.transform.localScale = Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale;
                if (Id == CharacterData.CharacterName.Porcupino)
                {
                    genius.transform.localScale = genius.transform.localScale * 0.9f;
                }
                
                uiGenius = genius.GetComponent<UIGenius>();

                if (uiGenius == null)
                {
                    Debug.LogError("UIGenius component missing on prefab");
                    return;
                }
                
                uiGenius.AnimateSelected();
                
            };
        }

        
        
        public void DestroyGenius()
        {
            // A still-pending load is released through its handle. A finished load is released
            // through its instance below. References are cleared, so a repeated call only hides
            // the root again.
            if (geniusHandle.IsValid() && !geniusHandle.IsDone)
            {
                Addressables.Release(geniusHandle);
            }
            geniusRect.gameObject.SetActive(false);
            
            if (genius != null)
            {
                Addressables.ReleaseInstance(genius);
                genius = null;
            }

            uiGenius = null;
        }

        public void PlayerStatus(string term)
        {
            // A null or empty term clears the text. Any other term is looked up through I2
            // Localization.
            playerStaus.text = string.IsNullOrEmpty(term) ? string.Empty : I2.Loc.LocalizationManager.GetTranslation(term);
        }
        
        private void OnDestroy()
        {
            // Releases the loaded character and stops the spinner tween, so neither outlives the
            // cell.
            DestroyGenius();
            if (spinner != null)
            {
                spinner.Kill();
            }
        }
    }
}
