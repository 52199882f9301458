/*
 * Connects the settings screens to SettingsModel and keeps it in step with global config: while
 * this component lives, each GlobalConfigModel update makes the model reload its config data. A
 * region change also stores the returned user on GameRegistrationModel before the caller's
 * completion callback runs.
 */
using Meldaren.Data;
using Meldaren.Models;
using System;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class SettingsController : MonoBehaviour
    {
        public GameRegistrationModel GameRegistrationModel;
        public SettingsModel SettingsModel;
        public GlobalConfigModel GlobalConfigModel;

        public void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so an update raised before Start is
            // not seen here.
            GlobalConfigModel.OnGlobalConfigUpdated += OnGlobalConfigUpdated;
        }

        public string SelectedLanguage => SettingsModel.SelectedLanguage;

        private void OnGlobalConfigUpdated()
        {
            SettingsModel.SetGlobalConfigData();
        }

        public void SetAppLanguage(string countryCode) => SettingsModel.SetAppLanguage(countryCode);

        public void CheckAppLanguage() => SettingsModel.CheckAppLanguage();

        public void ChangeRegion(UserData userData, RegionConfig region, Action<UserData> OnComlete, Action OnFailed)
        {
            // On success the new user data replaces GameRegistrationModel.User first, so code run
            // from OnComlete already sees it; OnFailed is passed through untouched.
            SettingsModel.ChangeRegion(userData, region, (data) =>
            {
                GameRegistrationModel.User = data;
                OnComlete?.Invoke(data);
            }, OnFailed);
        }

        public void ShowMessage(Action<Meldaren.Models.ApiModel.GetMessageResponse> onSuccess, Action<string> onError)
        {
            SettingsModel.ShowMessage(onSuccess, onError);
        }

        public void SendSupportRequest(SupportUserData supportUserData, Action<string> OnSuccess, Action<string> OnFailed) => SettingsModel.SendSupportRequest(supportUserData, OnSuccess, OnFailed);

        public void OnDestroy()
        {
            GlobalConfigModel.OnGlobalConfigUpdated -= OnGlobalConfigUpdated;
        }
        public void ShowSoundSettings() => SettingsModel.ShowSoundSettings();
    }
}
