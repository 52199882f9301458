using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using VoxelBusters.CoreLibrary;
using VoxelBusters.EssentialKit;

using I2.Loc;

using Meldaren.Data;
using Meldaren.Controllers;


using UnityEngine;

namespace Meldaren.Models
{
    public class SettingsModel : MonoBehaviour, IModel
    {
        public ApiModel ApiModel;
        public List<RegionConfig> Regions = new List<RegionConfig>();
        private List<Region> generalRegions = new List<Region>();
        private List<VersionGate> versionMessages = new List<VersionGate>();
        [HideInInspector] public string SelectedLanguage;

        public Action<string> OnLanguageUpdated;
        public Action<string, string> OnRegionUpdated;
        UserData tempUserData;
        public Action OnShowSoundSettings;

        public PhotonModel PhotonModel;

        public int GetRegionId(string countryCode)
        {
            var region = generalRegions.Find(r => r.Language == countryCode);
            return region.Id;
        }

        public void Init(
            Action<IModel> OnInitCompleted,
            Action<IModel, string> OnInitFailed
        )
        {
            ApiModel.GetGeneralData((data) =>
            {
                generalRegions = data.ResponseData.Regions;
                OnInitCompleted?.Invoke(this);
            },
            (error) =>
            {
                OnInitFailed?.Invoke(this, error);
            });
        }

        public void SetGlobalConfigData()
        {
            Regions = GlobalConfigModel.GlobalConfig.RegionsConfig;
            versionMessages = GlobalConfigModel.GlobalConfig.VersionGate;
        }

        public VersionGate NeedForcedUpdate()
        {
            string device = "";
#if UNITY_ANDROID
            device = "Android";
#elif UNITY_IOS
            device = "iOS";
#elif UNITY_STANDALONE_WIN
            device = "Windows";
#endif

            if (!string.IsNullOrEmpty(device))
            {
                var matchedVersionGate = versionMessages.Find(v => v.Device == device);

                if (matchedVersionGate != null)
                {
                    string appVersion = Application.version;
                    var appVersionObj = new Version(appVersion);
                    var gateVersionObj = new Version(matchedVersionGate.GameVersionNew);

                    if (appVersionObj < gateVersionObj)
                        return matchedVersionGate;
                    else
                        return null;
                }
                else
                    return null;
            }
            else
                return null;
        }

        public void CheckAppLanguage()
        {
            if (PlayerPrefs.HasKey(Constants.COUNTRY_CODE))
            {
                SetAppLanguage(PlayerPrefs.GetString(Constants.COUNTRY_CODE));
                return;
            }
            else
            {
                DetectRegion();
            }
        }

        public void SetAppLanguage(string countryCode)
        {
            Debug.Log("SetAppLanguage country code: " + countryCode);
            if (LocalizationManager.HasLanguage(countryCode))
            {
                string previousLanguage = PlayerPrefs.GetString(Constants.COUNTRY_CODE);
                LocalizationManager.CurrentLanguage = countryCode;
                PlayerPrefs.SetString(Constants.COUNTRY_CODE, countryCode);
                SelectedLanguage = countryCode;

                OnLanguageUpdated?.Invoke(countryCode);
                OnRegionUpdated?.Invoke(previousLanguage, countryCode);
            }
            else
            {
                SetDefaultLanguage();
            }
        }

        private void SetDefaultLanguage()
        {
            SetAppLanguage("UK");
        }

        public bool IsEnglishUser
        {
            get
            {
                string currentLanguage = LocalizationManager.CurrentLanguage;
                return
                    currentLanguage == "UK" ||
                    currentLanguage == "USA" ||
                    currentLanguage == "CAN" ||
                    currentLanguage == "NZ" ||
                    currentLanguage == "IND" ||
                    currentLanguage == "AUS";
            }
        }

        private void DetectRegion()
        {
            string l2 = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper();
            string r2 = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToUpper();
            string combined = r2 + "_" + l2;

            string countryCode = "UK"; // Fallback

            switch (combined)
            {
                case "CA_EN":                           // Canada - English
                case "CA_FR":                           // Canada - French
                    countryCode = "CAN";
                    break;

                case "US_EN":                           // United States - English
                    countryCode = "USA";
                    break;

                case "GB_EN":                           // United Kingdom - English
                    countryCode = "UK";
                    break;

                case "AU_EN":                           // Australia - English
                    countryCode = "AUS";
                    break;

                case "NZ_EN":                           // New Zealand - English
                case "IV_IV":
                    countryCode = "NZ";
                    break;

                case "NL_NL":                           // Netherlands - Dutch
                    countryCode = "NL";
                    break;

                case "FR_FR":                           // France - French
                    countryCode = "FR";
                    break;

                case "BE_FR":                           // Belgium - French
                case "BE_NL":                           // Belgium - Dutch
                    countryCode = "BE";
                    break;

                case "DE_DE":                           // Germany - German
                    countryCode = "DE";
                    break;

                case "IT_IT":                           // Italy - Italian
                    countryCode = "IT";
                    break;

                case "ES_ES":                           // Spain - Spanish
                    countryCode = "ES";
                    break;
            }

            SetAppLanguage(countryCode);
        }

        public void ChangeRegion(UserData userData, RegionConfig region, Action<UserData> OnComplete, Action OnFailed)
        {
            ApiModel.UpdateCountryRequest requestParams = new ApiModel.UpdateCountryRequest
            {
                CountryName = region.Name,
                CountryId = region.Id,
                UserId = userData.UserId
            };

            ApiModel.UpdateCountry(
                requestParams,
                (response) =>
                {
                    if (response.Status == "success")
                    {
                        tempUserData = userData;
                        tempUserData.CountryCode = region.Language;
                        tempUserData.CountryId = region.Id.ToString();
                        OnComplete?.Invoke(tempUserData);
                        PlayerPrefs.SetString(Constants.COUNTRY_CODE, region.Language);
                        PlayerPrefs.SetString(Constants.COUNTRY_ID, region.Id.ToString());
                        Debug.Log("Status: " + response.Status);
                    }
                    else
                    {
                        OnFailed?.Invoke();
                    }
                },
                (error) => { Debug.LogError(error); OnFailed?.Invoke(); }
            );
        }

        public void ShowMessage(Action<ApiModel.GetMessageResponse> onSuccess, Action<string> onError)
        {
            ApiModel.GetMessageRequest requestParams = new ApiModel.GetMessageRequest
            {
                RegionId = GetRegionId(SelectedLanguage)
            };

            ApiModel.GetMessage(
                requestParams,
                (response) =>
                {
                    Debug.Log(response.ResponseData.Message);
                    onSuccess?.Invoke(response);
                },
                (error) => { onError?.Invoke(error); }
            );
        }

        public void SendSupportRequest(SupportUserData supportUserData, Action<string> OnSuccess, Action<string> OnFailed)
        {
            ApiModel.SetSupportRequest requestParams = new ApiModel.SetSupportRequest
            {
                UserId = supportUserData.UserId,
                FirstName = supportUserData.FirstName,
                LastName = supportUserData.LastName,
                Email = supportUserData.Email,
                PhoneNumber = supportUserData.PhoneNumber,
                OrderNo = supportUserData.OrderNumber,
                PurchaseFrom = supportUserData.PlaceOfPurchase,
                Category = supportUserData.Category,
                Description = supportUserData.Description
            };

            ApiModel.SetSupport(
                requestParams,
                (response) =>
                {
                    OnSuccess?.Invoke(response.Message);
                },
                (error) =>
                {
                    Debug.LogError(error);
                    OnFailed?.Invoke(error);
                }
            );
        }

        public string GetHelpUrl()
        {
#if UNITY_IOS
            string helpUrl = "https://www.boardgame-support.example/pages/support";
#else
            RegionConfig region = Regions.Find(r => r.Language == SelectedLanguage);
            string helpUrl = null;

            if (region != null)
            {
                helpUrl = region.UnregisteredHelpLink;
            }

            if (string.IsNullOrEmpty(helpUrl))
            {
                helpUrl = "https://www.boardgame-support.example/pages/support";
            }
#endif

            return helpUrl;
        }

        public void ShowSoundSettings()
        {
            OnShowSoundSettings?.Invoke();
        }

        private static PlatformConfig GetPlatformConfig() =>
            GlobalConfigModel.GlobalConfig.PlatformConfig.FirstOrDefault(p => p.Id.Equals(PlatformName(), StringComparison.OrdinalIgnoreCase));

        private RegionConfig GetCurrentRegionConfig() => Regions.FirstOrDefault(r => r.Language == SelectedLanguage);

        public bool IsRateAppUsingAmazonStore()
        {
            var regionConfig = GetCurrentRegionConfig();
            if (regionConfig == null)
            {
                Debug.LogWarning($"[{nameof(SettingsModel)}] Using default setting for RateAppUseAmazonStore as region config is null");
                return false;
            }

            var platformConfig = GetPlatformConfig();
            if (platformConfig == null)
            {
                Debug.LogWarning($"[{nameof(SettingsModel)}] Using default setting for RateAppUseAmazonStore as platform config is null");
                return false;
            }

            Debug.Log($"[{nameof(SettingsModel)}] RateAppUseAmazonStore for {SelectedLanguage} is {regionConfig.RateAppUseAmazonStore}");
            Debug.Log($"[{nameof(SettingsModel)}] PlatformConfig for {PlatformName()} is {platformConfig.RateAppUseAmazonStore}");

            return regionConfig.RateAppUseAmazonStore && platformConfig.RateAppUseAmazonStore;
        }

        public bool IsEnableSaveRoundGameDetails()
        {
            var regionConfig = GetCurrentRegionConfig();
            if (regionConfig == null)
            {
                Debug.LogWarning($"[{nameof(SettingsModel)}] Using default setting for EnableSaveRoundGameDetails as region config is null");
                return false;
            }

            var platformConfig = GetPlatformConfig();
            if (platformConfig == null)
            {
                Debug.LogWarning($"[{nameof(SettingsModel)}] Using default setting for EnableSaveRoundGameDetails as platform config is null");
                return false;
            }
            Debug.Log($"[{nameof(SettingsModel)}] EnableSaveRoundGameDetails for {SelectedLanguage} is {regionConfig.EnableSaveRoundGameDetails}");
            Debug.Log($"[{nameof(SettingsModel)}] EnableSaveRoundGameDetails PlatformConfig for {PlatformName()} is {platformConfig.EnableSaveRoundGameDetails}");

            return regionConfig.EnableSaveRoundGameDetails && platformConfig.EnableSaveRoundGameDetails;
        }

        private static string PlatformName()
        {
#if UNITY_IOS
            return "iOS";
#elif UNITY_ANDROID
            return "Android";
#else
            return "Windows";
#endif
        }
    }
}
