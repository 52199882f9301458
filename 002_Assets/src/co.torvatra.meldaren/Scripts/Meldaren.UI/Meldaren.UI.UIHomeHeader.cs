/*
 * Home header that keeps the shop button in step with whether add-on categories exist and shows
 * the current language code. Start subscribes to the settings and categories models and OnDestroy
 * unsubscribes, so both models must be assigned before Start runs. The close button is optional
 * and appears only in a Windows standalone player.
 */
using System.Collections.Generic;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIHomeHeader : MonoBehaviour
    {
        public SettingsModel SettingsModel;

        public CategoriesModel CategoriesModel;

        public GameObject ButtonClose;
        
        public TMP_Text LanguangeCode;
        
        public GameObject ButtonShop;
        
        public void Init()
        {
            // Sets the shop button from current data; OnCategoriesLoaded repeats this when
            // categories arrive later.
            ButtonShop.SetActive(CategoriesModel.HasAddOnCategories);
        }
        
        private void Start()
        {
            SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
            CategoriesModel.OnCategoriesLoaded += OnCategoriesLoaded;
            
            if (ButtonClose != null)
            {
                ButtonClose.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
            }
        }

        private void OnDestroy()
        {
            SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
            CategoriesModel.OnCategoriesLoaded -= OnCategoriesLoaded;
        }
        
        /// <summary>
        /// Ignores the loaded dictionary and reads the model's flag instead.
        /// </summary>
        private void OnCategoriesLoaded(Dictionary<string, List<CategoryData>> obj)
        {
            ButtonShop.SetActive(CategoriesModel.HasAddOnCategories);
        }

        private void OnLanguageUpdated(string countryCode)
        {
            LanguangeCode.text = countryCode;
        }

        public void RegionButtonTapped()
        {
            SelectRegionView.Instance.Show();
        }
        
        public void OnCloseAppTapped()
        {
            Application.Quit();
        }
    }
}
