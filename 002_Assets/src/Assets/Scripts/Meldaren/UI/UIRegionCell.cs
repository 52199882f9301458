/*
 * Shows one selectable region in a list. Init takes a RegionConfig, shows its Language, and
 * colours the entry against the current language; OnLanguageUpdated keeps that colour in step
 * while the cell is enabled. A click plays a tap sound. If a game is saved, the click first asks
 * for confirmation through a modal alert. Confirming, or having no save, leads to ChangeRegion.
 * ChangeRegion either updates the region through SettingsController and then switches the app
 * language, when a CountryID preference exists, or switches the language directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;
using UnityEngine.Networking;
using Meldaren.Data;
using Meldaren.Controllers;
using Meldaren.Models;

namespace Meldaren.UI
{
    public class UIRegionCell : MonoBehaviour, IListCell, IPointerClickHandler
    {
        //Models

        public SettingsModel SettingsModel;
        public GameModel GameModel;
        public GameRegistrationModel GameRegistrationModel;

        //Controllers


        public SettingsController SettingsController;
        public GameController GameController;
        public AudioController AudioController;

        //views

        public UIHomeHeader UIHomeHeader;




        //colours

        public TMP_Text RegionText;



        public Color ActiveColor;

        public Color InactiveColor;

        private RegionConfig region;


        public void Init(object data)
        {
            region = (RegionConfig)data;
            RegionText.text = region.Language;
            // Compares against the selected language, so the active region is drawn in ActiveColor
            // from the start.
            SetButtonState(SettingsModel.SelectedLanguage);
        }

        public System.Type GetDataType()
        {
            return typeof(RegionConfig);
        }
        private void OnEnable()
        {
            // Subscribing on enable and unsubscribing on disable keeps hidden or destroyed cells
            // from reacting to language updates.
            SettingsModel.OnLanguageUpdated += SetButtonState;
        }



        private void OnDisable()
        {
            SettingsModel.OnLanguageUpdated -= SetButtonState;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            AudioController.PlaySound("Button Tap");

            if (GameModel.IsGameSaved())
            {

                AlertData alertData = new AlertData
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_CHANGING_REGION_WITH_A_SAVED_GAME,
                    ButtonTerms = new List<string> { Constants.TERM_CANCEL, Constants.TERM_CONFIRM }
                };
                
                ModalView.Instance.ShowAlert(alertData, true, (term) =>
                    {
                        // Only the confirm button proceeds, and it passes true so the saved game
                        // is deleted. Cancel does nothing.
                        if (term == Constants.TERM_CONFIRM)
                        {
                            ChangeRegion(true);
                        }
                    });
            }
            else
            {
                ChangeRegion();
            }
        }

        public void SetButtonState(string countryCode)
        {
            // The entry is active only when the passed value equals this region's Language string
            // exactly. Any other value, including null, gives InactiveColor.
            if (region.Language == countryCode)
            {

                RegionText.color = ActiveColor;
            }
            else
            {
                RegionText.color = InactiveColor;
            }
        }

        private void ChangeRegion(bool deleteSave = false)
        {
            // A stored CountryID sends the change through SettingsController for the registered
            // user. The save is deleted and the language switched only in the success callback. On
            // failure both steps are skipped and an error is logged.
            if (PlayerPrefs.HasKey("CountryID"))
            {
                SettingsController.ChangeRegion(GameRegistrationModel.User, region,
                    (data) =>
                        {
                            if (deleteSave)
                            {
                                GameController.DeleteGameSave();
                            }
                            SettingsController.SetAppLanguage(region.Language);
                        },
                    () =>
                        {
                            Debug.LogError("error to  update the region");
                        });
            }
            else
            {
                // Without a CountryID the change stays local: the save is deleted if requested,
                // then the language is switched.
                if (deleteSave)
                {
                    GameController.DeleteGameSave();
                }
                SettingsController.SetAppLanguage(region.Language);
            }
        }
    }
}
