/*
 * Reloads the global configuration whenever the language setting changes and shows an error alert
 * if the reload fails. It subscribes to SettingsModel in Start and unsubscribes in OnDestroy, so
 * no handler is left behind on a destroyed object.
 */
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using Meldaren.UI;
using System.Collections.Generic;

namespace Meldaren.Controllers
{
    public class GlobalConfigController : MonoBehaviour
    {
        public GlobalConfigModel GlobalConfigModel;
        public SettingsModel SettingsModel;

        public void Start()
        {
            SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
        }
        
        private void OnLanguageUpdated(string region)
        {
            // The region string is turned into a region id by SettingsModel before the request.
            // The error string is used as the alert's message term, under an error title with a
            // single OK button.
            GlobalConfigModel.GetGlobalConfig(SettingsModel.GetRegionId(region), null, (error) =>
            {
                AlertData alert = new AlertData
                {
                    TitleTerm = Constants.TERM_ERROR,
                    MessageTerm = error,
                    ButtonTerms = new List<string> { Constants.TERM_OK }
                };

                ModalView.Instance.ShowAlert(alert, false, null);
            });
        }

        public void OnDestroy()
        {
            SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
        }
    }
}
