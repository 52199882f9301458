/*
 * Shows a roster of characters, each loaded by a UIGeniusSpawner, and a details panel for the one
 * the player picks. On appearing it resets selection and overlays and starts every spawner. A
 * counter tracks spawner completions. When it reaches the list size, the view waits 0.1 s,
 * initialises the render texture and fades out the preload image. Selection and unselection events
 * from GeniusesInfoModel highlight one spawner, darken or restore the others, and swap between the
 * default overlay and a panel of localized name, lifespan, bio, strengths and weaknesses. A
 * language change clears the selection. Disappearing unsubscribes and destroys every spawned
 * character.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Meldaren.LifeCycle;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Models;
using Meldaren.Data;
using Meldaren.SceneFlow;
using TMPro;

namespace Meldaren.UI
{
    public class GeniusesView : HomeBaseView
    {
        public GeniusesInfoModel GeniusesInfoModel;

        [SerializeField] private UIGeniusRenderTexture geniusRenderTexture;
        [SerializeField] private UnityEngine.UI.Image preloadedCharacters;
        [SerializeField] private GameObject defaultOverlay;
        [SerializeField] private GameObject geniusDataOverlay;
        /// <summary>
        /// Spawners shown in the roster; their count is the target that charactersLoaded must
        /// reach.
        /// </summary>
        [SerializeField] private List<UIGeniusSpawner> geniuses;
        [SerializeField] private RectTransform geniusesRect;
        [SerializeField] private UIHomeHeader homeHeader;

        [Header("Genius data fields")]
        [SerializeField] private TMP_Text geniusName;
        [SerializeField] private TMP_Text geniusLifespan;
        [SerializeField] private TMP_Text geniusBio;
        [SerializeField] private UIList strengths;
        [SerializeField] private UIList weaknesses;
        [SerializeField] private RectTransform strengthsRect;
        [SerializeField] private RectTransform weaknessesRect;
        [SerializeField] private RectTransform attributeRect;
        [SerializeField] private RectTransform leftSectionRect;
        [SerializeField] private UISegue segueToHomeRegisteredView;
        [SerializeField] private UISegue segueToHomeUnregisteredView;
        
        /// <summary>
        /// Number of spawner Init callbacks received since the last appearance; selection is
        /// ignored until it equals geniuses.Count.
        /// </summary>
        private int charactersLoaded;
        /// <summary>
        /// Current fade of the preload image; killed before any reset so an old fade cannot
        /// override the restored colour.
        /// </summary>
        private Tweener fadeInAnimation;
        /// <summary>
        /// Id of the highlighted spawner, or Unselected when none is highlighted.
        /// </summary>
        CharacterData.CharacterName selectedGenius;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            GeniusesInfoModel.OnGeniusSelected += OnGeniusSelected;
            GeniusesInfoModel.OnGeniusUnselected += OnGeniusUnselected;
            SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
            GeniusesInfoModel.SelectedGenius = CharacterData.CharacterName.Unselected;

            // Makes the preload image fully opaque again, hiding the roster until loading
            // finishes.
            ResetPreloadTexture();
            
            // Reset before starting the spawners so counts from an earlier appearance do not carry
            // over.
            charactersLoaded = 0;
           
            foreach (UIGeniusSpawner uiGeniusSpawner in geniuses)
            {
                // Each spawner reports completion through this callback. With five spawners, the
                // fifth call brings the count to 5 and starts the finishing coroutine; with an
                // empty list no callback runs and the preload image stays.
                uiGeniusSpawner.Init(() =>
                {
                    charactersLoaded++;
                    if(charactersLoaded >= geniuses.Count)
                    {
                        StartCoroutine(WaitFinishingInstantiating());
                    }
                });
            }

            Init();
            homeHeader.Init();
            
            LayoutRebuilder.ForceRebuildLayoutImmediate(geniusesRect);

            // Cleared together with the model's selection, so the first pick takes the full-update
            // branch in OnGeniusSelected.
            selectedGenius = CharacterData.CharacterName.Unselected;
        }

        private IEnumerator WaitFinishingInstantiating()
        {
            // Pauses briefly after the last load before the render texture is initialised.
            yield return new WaitForSeconds(0.1f);
            geniusRenderTexture.Init();
            OnAllCharactersLoaded();
        }

        private void ResetPreloadTexture()
        {
            Debug.Log("ResetPreloadTexture");
            if (fadeInAnimation != null)
            {
                fadeInAnimation.Kill();
            }

            // White means full alpha, so the image starts from opaque before any later fade.
            preloadedCharacters.color = Color.white;
        }
        
        private void HidePreloadTexture()
        {
            Debug.Log("HidePreloadTexture");
            ResetPreloadTexture();
            // Fades from the opaque colour just restored down to alpha 0 over 0.6 s.
            fadeInAnimation = preloadedCharacters.DOFade(0, 0.6f);
        }

        private void OnAllCharactersLoaded()
        {
            HidePreloadTexture();
        }

        private void OnLanguageUpdated(string obj)
        {
            // Closes the details panel instead of re-translating its texts, and returns every
            // spawner to its unselected default colour.
            Init();
            selectedGenius = CharacterData.CharacterName.Unselected;
            
            foreach (UIGeniusSpawner uiGenius in geniuses)
            {
                uiGenius.SetUnselected();
                uiGenius.AnimateDefaultColor();
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            GeniusesInfoModel.OnGeniusSelected -= OnGeniusSelected;
            GeniusesInfoModel.OnGeniusUnselected -= OnGeniusUnselected;
            SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;

            foreach (UIGeniusSpawner uiGenius in geniuses)
            {
                // Releases each spawner's character; the render texture is cleaned up after the
                // preload image is restored.
                uiGenius.DestroyGenius();
            }
            
            ResetPreloadTexture();
            geniusRenderTexture.Cleanup();
            
        }

        private void Init()
        {
            defaultOverlay.SetActive(true);
            geniusDataOverlay.SetActive(false);
        }

        private void OnGeniusSelected(GeniusData geniusData)
        {
            // Selections that arrive before every spawner has loaded are ignored.
            if (charactersLoaded >= geniuses.Count)
            {
                // Switching directly from one selected character to another updates only those two
                // spawners. The first pick, or picking the same one again, goes through the loop
                // that updates every spawner.
                if (selectedGenius != geniusData.Id && selectedGenius != CharacterData.CharacterName.Unselected)
                {
                    // This local shadows the field, which the lambda reaches through
                    // this.selectedGenius.
                    UIGeniusSpawner selectedGenius = geniuses.FirstOrDefault(genius => genius.Id == this.selectedGenius);
                    selectedGenius?.SetUnselected();
                    selectedGenius?.AnimateDarkColor();

                    UIGeniusSpawner uiGenius = geniuses.FirstOrDefault(genius => genius.Id == geniusData.Id);
                    uiGenius?.SetSelected();
                    uiGenius?.AnimateDefaultColor();
                }
                else
                {
                    foreach (UIGeniusSpawner currentUiGenius in geniuses)
                    {
                        if (currentUiGenius.Id == geniusData.Id)
                        {
                            currentUiGenius.SetSelected();
                            currentUiGenius.AnimateDefaultColor();
                        }
                        else
                        {
                            currentUiGenius.SetUnselected();
                            currentUiGenius.AnimateDarkColor();
                        }
                    }
                }
                
                // Recorded after the highlight changes, because the branch above compares against
                // the previous id.
                selectedGenius = geniusData.Id;
                UpdateGeniusData(geniusData);
                defaultOverlay.SetActive(false);
                geniusDataOverlay.SetActive(true);
            }
        }

        private void OnGeniusUnselected(GeniusData geniusData)
        {
            selectedGenius = CharacterData.CharacterName.Unselected;
            // Only the matching spawner is marked unselected, but every spawner returns to the
            // default colour.
            UIGeniusSpawner uiGenius = geniuses.FirstOrDefault(genius => genius.Id == geniusData.Id);
            uiGenius?.SetUnselected();
            foreach (UIGeniusSpawner currentUiGenius in geniuses)
            {
                currentUiGenius.AnimateDefaultColor();
            }

            defaultOverlay.SetActive(true);
            geniusDataOverlay.SetActive(false);
        }

        private void UpdateGeniusData(GeniusData geniusData)
        {
            // Name, lifespan and bio are stored as localization terms and translated for the
            // current language.
            geniusName.text = LocalizationManager.GetTranslation(geniusData.NameTerm);
            geniusLifespan.text = LocalizationManager.GetTranslation(geniusData.Lifespan);
            geniusBio.text = LocalizationManager.GetTranslation(geniusData.BioTerm);
            // Copies the strengths and weaknesses collections into ArrayLists for UIList.Populate.
            strengths.Populate(new ArrayList(geniusData.Strengths), false);
            weaknesses.Populate(new ArrayList(geniusData.Weaknesses), false);
            // Starts the coroutine by its method name.
            StartCoroutine("FixLayout");
        }

        private IEnumerator FixLayout()
        {
            // Waits for the end of the frame so the newly populated lists are in place before the
            // layout is rebuilt.
            yield return new WaitForEndOfFrame();
            // Rebuilds the inner lists before their containers. attributeRect is rebuilt both
            // before and after leftSectionRect.
            LayoutRebuilder.ForceRebuildLayoutImmediate(strengthsRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(weaknessesRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(attributeRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(leftSectionRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(attributeRect);
        }

        #region Button callbacks
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            // Registration status decides which home view to return to.
            if (GameRegistrationModel.IsRegistered)
            {
                segueToHomeRegisteredView.Perform();
            }
            else
            {
                segueToHomeUnregisteredView.Perform();
            }
        }

        public void ButtonSettingsTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToSoundSettingsView.Perform();
        }
        #endregion
    }
}
