/*
 * Shows a region's flag in a list and switches the app to that region's language when tapped. Init
 * stores the RegionConfig and starts a coroutine that loads the flag material from Addressables by
 * the region's language. The handle is kept so that OnDestroy can release it. When a saved game
 * exists, a tap warns first, and only after the user confirms does it change the region and then
 * delete the save. Changing region logs the language change; a registered user with a stored
 * CountryID goes through SettingsController.ChangeRegion, and everyone else has the language set
 * directly.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections;
using static Meldaren.Data.SettingsConfig;

namespace Meldaren.UI
{
    public class UIFlagCell : MonoBehaviour, IListCell, IPointerClickHandler
    {
        public GameModel GameModel;
        public GameRegistrationModel GameRegistrationModel;
        public SettingsController SettingsController;
        public GameController GameController;
        public AudioController AudioController;
        public FlagsCatalogue FlagsCatalogue;
        public RectTransform Rect;

        [SerializeField]
        private Image selectedFrame;
        [SerializeField]
        private RawImage flag;

        private RegionConfig region;
        /// <summary>
        /// Held until OnDestroy so the loaded material stays valid while the cell displays it.
        /// </summary>
        public AsyncOperationHandle<Material> Handle;

        public void Init(object data)
        {
            region = (RegionConfig) data;
            // The frame starts hidden; SetButtonState turns it on for the matching language.
            selectedFrame.enabled = false;
            StartCoroutine(LoadMaterial());
        }

        private IEnumerator LoadMaterial()
        {
            Handle = Addressables.LoadAssetAsync<Material>(FlagsCatalogue.GetFlagPath(region.Language));

            // Yielding the handle suspends the coroutine until the load finishes, whether it
            // succeeds or fails.
            yield return Handle;

            if (Handle.Status == AsyncOperationStatus.Succeeded)
            {
                Material mat = Handle.Result;
                
                if (mat != null)
                {
                    flag.material = mat;
                }
                else
                {
                    Debug.LogError("Loaded asset is null.");
                }
            }
            else
            {
                Debug.LogError($"Failed to load Addressable asset. Error: {Handle.OperationException}");
            }
        }

        public System.Type GetDataType()
        {
            return typeof(RegionConfig);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            this.AudioController.PlaySound("Button Tap");

            if (GameModel.IsGameSaved())
            {
                var alert = new AlertData
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_CHANGING_REGION_WITH_A_SAVED_GAME,
                    ButtonTerms = new() { Constants.TERM_CANCEL, Constants.TERM_CONFIRM }
                };
                ModalView.Instance.ShowAlert(alert, true, (term) =>
                {
                    // Cancel or any other term does nothing, leaving both the region and the save
                    // as they were.
                    if (term == Constants.TERM_CONFIRM)
                    {
                        this.ChangeRegion();
                        // The save is deleted once ChangeRegion has been called, not once its
                        // callback has run.
                        this.GameController.DeleteGameSave();
                    }
                });
            }
            else
            {
                this.ChangeRegion();
            }
        }

        /// <summary>
        /// Exact string comparison between the region's Language and the code passed in.
        /// </summary>
        public void SetButtonState(string countryCode)
        {
            selectedFrame.enabled = region.Language == countryCode;
        }

        private void ChangeRegion()
        {
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogLanguageChanged(region.Language);
            // The remote update needs both a stored CountryID preference and a registered user; if
            // either is missing, only the local language changes.
            if (PlayerPrefs.HasKey("CountryID") && this.GameRegistrationModel.IsRegistered)
            {
                SettingsController.ChangeRegion(GameRegistrationModel.User, region,
                    (data) =>
                    {
                        // The language is set only on success; on error it stays unchanged and the
                        // failure is just logged.
                        this.SettingsController.SetAppLanguage(region.Language);
                    },
                    () =>
                    {
                        Debug.LogError("error to  update the region");
                    });
            }
            else
            {
                this.SettingsController.SetAppLanguage(region.Language);
            }
        }

        private void OnDestroy()
        {
            // IsValid covers the cases where Init never ran or the handle was already released.
            if (Handle.IsValid())
            {
                Addressables.Release(Handle);
            }
        }
    }
}
