/*
 * Holds a player's registration data and runs licence checks, registration, login, device
 * clearing, profile edits and inventory fetches against the server through ApiModel. UI code fills
 * the User record through the setters, and each setter raises OnUserDataUpdated. RegisterUser then
 * sends that record and, on success, saves most of it to PlayerPrefs. Later, LoginUser and
 * ShowMyProfile rebuild User from those PlayerPrefs keys. Results come back only through the
 * public Action fields, so listeners must subscribe before the request methods are called. Init
 * must run first, because every method except PersistentDataVersion and ClearDataForUpgrade reads
 * or writes User.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using Meldaren.Data;
using Meldaren.Controllers;

namespace Meldaren.Models
{
    /// <summary>
    /// Unity component that owns one UserData instance at a time; ResetUserData swaps in a new one,
    /// so code holding a reference from an earlier OnUserDataUpdated call keeps the old object.
    /// </summary>
    public class GameRegistrationModel : MonoBehaviour, IModel
    {
        // Licensedata
        public string LicenseKey = string.Empty;

        // Login
        public string AccessToken = string.Empty;
        /// <summary>
        /// Not assigned in this class, so it must be set from outside before any request method
        /// runs; every server call goes through it.
        /// </summary>
        public ApiModel ApiModel;

        //Action
        public Action OnLicenseSet;
        /// <summary>
        /// Every method that raises these events uses ?.Invoke, except DeleteAllDevices, which
        /// calls OnAllDevicesRemoved.Invoke directly.
        /// </summary>
        public Action<AlertData> OnLicenseSetError;
        public Action<UserData> OnUserDataUpdated;
        public Action<ApiModel.RegisterUserResponse> OnUserRegistered;
        public Action<AlertData> OnRegistrationFailed;
        /// <summary>
        /// Raised only when the register error text matches one exact server message; any other
        /// register error goes to OnRegistrationFailed.
        /// </summary>
        public Action<AlertData> OnDeviceLimitReached;
        public Action<AlertData> OnAllDevicesRemoved;
        public Action<string> OnDeleteDevicesFailed;
        public Action OnSuccessLogin;
        public Action<String> OnLoginFailed;
        public Action<bool> OnUserInventoryUpdated;
        public Action OnShowMyProfile;

        /// <summary>
        /// Set only by GetStoredUserData and cleared by ResetUserData; RegisterUser saves the new
        /// id to PlayerPrefs but leaves this field unchanged.
        /// </summary>
        public int UserId = 0;
        public UserData User;
        public UserInventory UserInventory;

        /// <summary>
        /// Written only by SetAndValidateDateOfBirth, so they describe the last validation run, not
        /// the current DobDay, DobMonth and DobYear strings.
        /// </summary>
        private bool isDateOfBirthValid = false;
        private bool validDay = true;
        private bool validMonth = true;
        private bool validYear = true;

        public bool IsDateOfBirthValid => isDateOfBirthValid;
        public bool IsValidDay => validDay;
        public bool IsValidMonth => validMonth;
        public bool IsValidYear => validYear;
        /// <summary>
        /// True only when a licence is on User and UserId is non-zero; after a fresh registration
        /// this stays false until GetStoredUserData loads the saved UserID.
        /// </summary>
        public bool IsRegistered => !string.IsNullOrEmpty(User.Licence) && UserId != 0;

        /// <summary>
        /// Reads the PlaceOfPurchase key that RegisterUser saves; if that key is missing or holds
        /// any other value, the result is false.
        /// </summary>
        public bool HavePurchasedOnAmazon
        {
            get
            {
                if (PlayerPrefs.HasKey("PlaceOfPurchase"))
                {
                    if (PlayerPrefs.GetString("PlaceOfPurchase") == Constants.AMAZON)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Creates the empty User record that every setter writes into and reports completion at
        /// once; OnInitFailed is never called.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            User = new UserData();
            if (OnInitCompleted != null)
            {
                OnInitCompleted(this);
            }
        }

        /// <summary>
        /// Runs only when the version marker is missing or empty, as on a first run or with data
        /// saved before the marker existed. It then wipes every PlayerPrefs key, including the
        /// saved registration, and writes the marker so later runs skip the wipe.
        /// </summary>
        public void PersistentDataVersion()
        {
            // deletes old persistent data on update
            if (PlayerPrefs.GetString(Constants.PERSISTENT_DATA_VERSION, string.Empty) == string.Empty)
            {
                PlayerPrefs.DeleteAll();
                Debug.Log("Wiped persistent data");
                PlayerPrefs.SetString(Constants.PERSISTENT_DATA_VERSION, "2.0");
                Debug.Log("New persistent data version: 2.0");
            }
        }

        /// <summary>
        /// Analytics logs the attempt before any check, so rejected keys are counted too.
        /// </summary>
        public void SetLicenseKey(string license)
        {
            AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogLicenseRegistrationAttempted(license);

            // A null or empty key, or any key containing a space, is rejected locally with no
            // server call; for example, "AB 12" fails here.
            if (String.IsNullOrEmpty(license) || license.Contains(" "))
            {
                var alert = new AlertData()
                {
                    TitleTerm = Constants.TERM_ERROR,
                    MessageTerm = Constants.TERM_INVALID_LICENCE_KEY,
                    ButtonTerms = new List<string> { Constants.TERM_OK },
                };
                OnLicenseSetError?.Invoke(alert);

                AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogLicenseRegistrationFailed(license, alert.MessageTerm);
                return;
            }
            else
            {
                ApiModel.CheckLicenceRequest requestData = new ApiModel.CheckLicenceRequest();
                requestData.Licence = license;

                ApiModel.CheckLicence(requestData, (response) =>
                {
                    // The key is stored on both the model and User only after the server accepts
                    // it, so a rejected key never reaches RegisterUser.
                    LicenseKey = license;
                    User.Licence = LicenseKey;
                    OnLicenseSet?.Invoke();

                    AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogLicenseRegistrationSucceeded(license);
                },
                (error) =>
                {
                    // Shows the same alert as the local rejection, while analytics records the
                    // server's error text instead of the message term.
                    var alert = new AlertData()
                    {
                        TitleTerm = Constants.TERM_ERROR,
                        MessageTerm = Constants.TERM_INVALID_LICENCE_KEY,
                        ButtonTerms = new List<string> { Constants.TERM_OK },
                    };
                    OnLicenseSetError?.Invoke(alert);

                    AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogLicenseRegistrationFailed(license, error);
                }
                );
            }
        }

        /// <summary>
        /// This setter and the others below it each write one User field and raise
        /// OnUserDataUpdated with the same shared User instance.
        /// </summary>
        public void SetUserFirstName(string firstName)
        {
            User.FirstName = firstName;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetUserLastName(string lastName)
        {
            User.LastName = lastName;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetUserEmail(string email)
        {
            User.Email = email;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetRegion(RegionConfig region)
        {
            // The region's Language goes into CountryCode, and its numeric Id is stored as a
            // string in CountryId.
            User.CountryCode = region.Language;
            User.CountryId = region.Id.ToString();
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetPlaceOfPurchase(string placeOfPurchase)
        {
            User.PlaceOfPurchase = placeOfPurchase;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetWhereDidYouFindUs(string whereDidYouFindUs)
        {
            User.WhereDidYouFindUs = whereDidYouFindUs;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetPostcode(string postcode)
        {
            User.Postcode = postcode;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetPhoneNumber(string phoneNumber)
        {
            User.PhoneNumber = phoneNumber;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetAllowMarketing(bool isAllowMarketing)
        {
            // Stored as 1 or 0 because RegisterUser saves it with PlayerPrefs.SetInt and
            // GetStoredUserData reads it back as an int.
            User.Marketing = isAllowMarketing ? 1 : 0;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetAllowMarketingSms(bool isAllowMarketing)
        {
            User.MarketingSms = isAllowMarketing ? 1 : 0;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetFirebaseToken(string token)
        {
            User.FirebaseToken = token;
            OnUserDataUpdated?.Invoke(User);
        }

        /// <summary>
        /// Stores the raw text without checking it; SetAndValidateDateOfBirth later turns the three
        /// parts into User.DOB.
        /// </summary>
        public void SetDateOfBirthDay(string day)
        {
            User.DobDay = day;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetDateOfBirthMonth(string month)
        {
            User.DobMonth = month;
            OnUserDataUpdated?.Invoke(User);
        }

        public void SetDateOfBirthYear(string year)
        {
            User.DobYear = year;
            OnUserDataUpdated?.Invoke(User);
        }

        /// <summary>
        /// Each flag is reset first, so results from an earlier call cannot carry over. If
        /// validation fails, User.DOB keeps its previous value.
        /// </summary>
        public void SetAndValidateDateOfBirth()
        {
            validDay = true;
            validMonth = true;
            validYear = true;
            isDateOfBirthValid = false;

            int day, month, year;

            bool parsedDay = int.TryParse(User.DobDay, out day);
            bool parsedMonth = int.TryParse(User.DobMonth, out month);
            bool parsedYear = int.TryParse(User.DobYear, out year);

            // Range checks come before building a DateTime; text that does not parse, such as
            // "abc", fails here.
            validDay = parsedDay && day >= 1 && day <= 31;
            validMonth = parsedMonth && month >= 1 && month <= 12;
            // The upper bound is the current year on the device clock, so a year like 1899 or next
            // year fails.
            validYear = parsedYear && year >= 1900 && year <= DateTime.Now.Year;


            if (validDay && validMonth && validYear)
            {
                try
                {
                    // The range checks allow impossible dates such as 31/02/2000, and the
                    // constructor throws for those. A valid date such as day 5, month 3, year 1990
                    // is stored as "05/03/1990".
                    DateTime date = new DateTime(year, month, day);
                    User.DOB = date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    isDateOfBirthValid = true;
                }
                catch
                {
                    isDateOfBirthValid = false;
                    // Continuing the example, DaysInMonth(2000, 2) is 29 and 31 > 29, so only the
                    // day is flagged. Month and year stay valid so the UI can highlight just the
                    // day field.
                    if (day > DateTime.DaysInMonth(year, month))
                        validDay = false;
                }
            }
        }

        /// <summary>
        /// Always overwrites the device id and app version with the running device's values, so any
        /// stored DeviceToken or Version is replaced. DeviceType is always "Windows".
        /// </summary>
        private void GetDeviceDetails()
        {
            User.DeviceToken = SystemInfo.deviceUniqueIdentifier;
            User.Version = Application.version;
            User.DeviceType = "Windows";
        }

        /// <summary>
        /// Sends whatever User holds, so the device fields are only filled if GetDeviceDetails ran
        /// earlier through GetStoredUserData or LoginFailed.
        /// </summary>
        public void RegisterUser()
        {
            var requestData = new ApiModel.RegisterUserRequest();

            requestData.Licence = User.Licence;
            requestData.FirstName = User.FirstName;
            requestData.LastName = User.LastName;
            requestData.Email = User.Email;
            requestData.CountryCode = User.CountryCode;
            requestData.CountryId = User.CountryId;
            requestData.DeviceToken = User.DeviceToken;
            requestData.DeviceType = User.DeviceType;
            requestData.Version = User.Version;
            requestData.Postcode = User.Postcode;
            requestData.Telephone = User.PhoneNumber;
            requestData.Marketing = User.Marketing;
            requestData.MarketingSms = User.MarketingSms;
            requestData.DOB = User.DOB;
            requestData.PlaceOfPurchase = User.PlaceOfPurchase;
            requestData.WhereDidYouFindUs = User.WhereDidYouFindUs;
            requestData.FirebaseToken = User.FirebaseToken;

            AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogUserRegistrationAttempted(requestData);

            Debug.Log("Register request sent for device type " + requestData.DeviceType + ", version " + requestData.Version);

            ApiModel.RegisterUser(requestData, (response) =>
            {

                // The approve request is started without waiting for it. If it fails,
                // OnRegistrationFailed fires even though OnUserRegistered fires below regardless.
                if (response.ResponseData.EmailAuth != string.Empty)
                {
                    var approveUserRequest = new ApiModel.ApprovePlayerRequest();
                    approveUserRequest.PlayerId = response.ResponseData.UserId;

                    ApiModel.ApprovePlayer(approveUserRequest, (approvePlayerResponse) =>
                    {
                        Debug.Log("Approve player: " + approvePlayerResponse.Status);
                    },
                    (error) =>
                    {
                        OnRegistrationFailed?.Invoke(new AlertData(error, ErrorCodes.ApproveAuthUser));
                        Debug.LogError(error);
                    });
                }

                // These keys are what GetStoredUserData and ClearDataForUpgrade read back. DobDay,
                // DobMonth, DobYear, WhereDidYouFindUs and FirebaseToken are not saved, and
                // PlaceOfPurchase is saved but GetStoredUserData does not read it.
                PlayerPrefs.SetInt("UserID", response.ResponseData.UserId);
                PlayerPrefs.SetString("EmailId", User.Email);
                PlayerPrefs.SetString("FirstName", User.FirstName);
                PlayerPrefs.SetString("LastName", User.LastName);
                PlayerPrefs.SetString("LicenseKey", User.Licence);
                PlayerPrefs.SetString("DeviceToken", User.DeviceToken);
                PlayerPrefs.SetString("Version", User.Version);
                PlayerPrefs.SetString("CountryCode", User.CountryCode);
                PlayerPrefs.SetString("CountryID", User.CountryId);
                PlayerPrefs.SetString("PostCode", User.Postcode);
                PlayerPrefs.SetString("PhoneNumber", User.PhoneNumber);
                PlayerPrefs.SetInt("Marketing", User.Marketing);
                PlayerPrefs.SetInt("MarketingSms", User.MarketingSms);
                PlayerPrefs.SetString("PlaceOfPurchase", User.PlaceOfPurchase);
                // Saving "false" clears the force-register flag once a registration succeeds.
                PlayerPrefs.SetString(Constants.FORCE_REGISTER, "false");
                PlayerPrefs.SetString("DateOfBirth", User.DOB);
                PlayerPrefs.Save();

                AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogUserRegistrationSucceeded(requestData, response.ResponseData.UserId);

                OnUserRegistered?.Invoke(response);
            },
            (error) =>
            {
                // Compared by exact text, so any change in the server's wording sends this case to
                // the generic failure branch below.
                if (error == "You have already reached maximum device list")
                {
                    var alert = new AlertData()
                    {
                        TitleTerm = "License Information",
                        MessageTerm = "License Information message",
                        ButtonTerms = new List<string> { Constants.TERM_CANCEL, Constants.TERM_CONFIRM }
                    };

                    AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogUserRegistrationFailed(requestData.Licence, "DeviceLimitReached");
                    OnDeviceLimitReached?.Invoke(alert);
                }
                else
                {
                    OnRegistrationFailed?.Invoke(new AlertData(error, ErrorCodes.Register));

                    AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogUserRegistrationFailed(requestData.Licence, error);
                }
            });
        }

        /// <summary>
        /// Uses the licence currently on User, which SetLicenseKey or GetStoredUserData must have
        /// set; success and failure are reported through OnAllDevicesRemoved and
        /// OnDeleteDevicesFailed.
        /// </summary>
        public void DeleteAllDevices()
        {
            var requestData = new ApiModel.DeleteAllDeviceRequest();
            requestData.License = User.Licence;

            AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogDeleteAllDevicesAttempted(User.Licence);

            ApiModel.DeleteAllDevice(requestData, (response) =>
            {
                Debug.Log(JsonConvert.SerializeObject(response));

                var alert = new AlertData()
                {
                    TitleTerm = "License Information",
                    MessageTerm = "All devices removed",
                    ButtonTerms = new List<string> { Constants.TERM_OK }
                };

                AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogDeleteAllDevicesSucceeded(User.Licence);

                OnAllDevicesRemoved.Invoke(alert);
            },
            (error) =>
            {
                Debug.LogError(error);

                AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogDeleteAllDevicesFailed(User.Licence, error);

                OnDeleteDevicesFailed?.Invoke(error);
            });
        }

        /// <summary>
        /// Missing keys come back as PlayerPrefs defaults, empty strings and 0. So after a wipe
        /// User.Licence is empty, UserId is 0, and IsRegistered is false.
        /// </summary>
        public void GetStoredUserData()
        {
            User.Licence = PlayerPrefs.GetString("LicenseKey");
            User.UserId = PlayerPrefs.GetInt("UserID");
            User.Email = PlayerPrefs.GetString("EmailId");
            User.FirstName = PlayerPrefs.GetString("FirstName");
            User.LastName = PlayerPrefs.GetString("LastName");
            User.DeviceToken = PlayerPrefs.GetString("DeviceToken");
            User.Version = PlayerPrefs.GetString("Version");
            User.CountryCode = PlayerPrefs.GetString("CountryCode");
            User.CountryId = PlayerPrefs.GetString("CountryID");
            User.Postcode = PlayerPrefs.GetString("PostCode");
            User.PhoneNumber = PlayerPrefs.GetString("PhoneNumber");
            User.Marketing = PlayerPrefs.GetInt("Marketing");
            User.MarketingSms = PlayerPrefs.GetInt("MarketingSms");
            User.DOB = PlayerPrefs.GetString("DateOfBirth");

            // Runs after the reads, so the current device id and version replace the DeviceToken
            // and Version just loaded.
            GetDeviceDetails();

            // Copies the loaded values onto the model fields so IsRegistered and LicenseKey match
            // the stored record.
            LicenseKey = User.Licence;
            UserId = User.UserId;
        }

        public void LoginUser()
        {
            GetStoredUserData();

            var requestData = new ApiModel.LoginRequest();
            requestData.Licence = User.Licence;
            requestData.UserId = User.UserId;
            requestData.DeviceToken = User.DeviceToken;
            requestData.Version = User.Version;

            // Without a stored licence, no request is sent and the same failure path as a server
            // error runs.
            if (!String.IsNullOrEmpty(requestData.Licence))
            {
                ApiModel.Login(requestData, (response) =>
                {
                    Debug.Log("Login successful for user " + requestData.UserId + " " + response.ResponseData.Country);

                    // AccessToken is set only here; a failed login leaves any earlier token in
                    // place.
                    AccessToken = response.ResponseData.AccessToken;

                    OnSuccessLogin?.Invoke();

                    AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogUserLoginSucceeded(requestData.UserId, requestData.Licence, User.DeviceType);

                },
                (error) =>
                {
                    LoginFailed(error);
                    AnalyticsController.Instance.AnalyticModel.RegistrationMetrics.LogUserLoginFailed(requestData.UserId, requestData.Licence, error);
                });
            }
            else
            {
                LoginFailed("Empty or null licence");
            }
        }

        /// <summary>
        /// Logs, resets, refills the device details, then notifies. The order matters: listeners
        /// get a blank User that already has device details, ready for RegisterUser.
        /// </summary>
        private void LoginFailed(string error)
        {
            Debug.Log("[GameRegistrationModel] Login failed: " + error);
            ResetUserData();
            GetDeviceDetails();
            OnLoginFailed?.Invoke(error);
        }

        /// <summary>
        /// Replaces User instead of clearing it, so earlier references to the old record keep their
        /// values.
        /// </summary>
        private void ResetUserData()
        {
            User = new UserData();
            LicenseKey = string.Empty;
            UserId = 0;
        }

        /// <summary>
        /// Needs User.UserId, which only GetStoredUserData fills. On success, UserInventory is
        /// replaced before both callbacks run, and OnUserInventoryUpdated always gets true.
        /// </summary>
        public void GetUserInventory(Action OnSuccess, Action<string> OnFailed)
        {
            var requestData = new ApiModel.GetUserInventoryRequest();
            requestData.UserId = User.UserId;

            ApiModel.GetUserInventory(requestData, (response) =>
            {
                UserInventory = response.userInventory;
                OnSuccess?.Invoke();

                OnUserInventoryUpdated?.Invoke(true);
            },
            (error) =>
            {
                Debug.LogError(error);
                OnFailed?.Invoke(error);
            });
        }

        /// <summary>
        /// Same request as GetUserInventory, but the caller's flag is passed to
        /// OnUserInventoryUpdated, and failures are only logged with no callback.
        /// </summary>
        public void UpdateUserInventory(bool isUpdateCategory)
        {
            var requestData = new ApiModel.GetUserInventoryRequest();
            requestData.UserId = User.UserId;

            ApiModel.GetUserInventory(requestData, (response) =>
            {
                UserInventory = response.userInventory;
                OnUserInventoryUpdated?.Invoke(isUpdateCategory);
            },
            (error) =>
            {
                Debug.LogError(error);
            });
        }

        /// <summary>
        /// Reloads User from PlayerPrefs before raising the event, so the profile shows the saved
        /// values and any unsaved edits on User are lost.
        /// </summary>
        public void ShowMyProfile()
        {
            GetStoredUserData();
            OnShowMyProfile?.Invoke();
        }

        public void ClearDataForUpgrade()
        {
            Debug.Log("[GameRegistrationModel] Clearing data for upgrade.");
            // clears old data but keeps version, licence and region settings
            string persistentDataVersion = PlayerPrefs.GetString(Constants.PERSISTENT_DATA_VERSION, string.Empty);
            // Values are read before DeleteAll because nothing else keeps them; UserID, names,
            // email and the rest are not kept, so the user counts as unregistered afterwards.
            string version = PlayerPrefs.GetString("Version", string.Empty);
            string licenseKey = PlayerPrefs.GetString("LicenseKey", string.Empty);
            string countryCode = PlayerPrefs.GetString("CountryCode", string.Empty);
            string isForceRegisterLive = PlayerPrefs.GetString(Constants.FORCE_REGISTER, "false");
            int forceRegionSelection = PlayerPrefs.GetInt(Constants.FORCE_REGION_SELECTION, 0);
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();

            // resets data
            PlayerPrefs.SetString("Version", version);
            // Version and force-region selection are always written back, using the defaults if
            // they were missing. The other strings are written back only when non-empty, and
            // FORCE_REGISTER defaults to "false", so it is always restored as well.
            if (!String.IsNullOrEmpty(persistentDataVersion)) PlayerPrefs.SetString(Constants.PERSISTENT_DATA_VERSION, persistentDataVersion);
            if (!String.IsNullOrEmpty(licenseKey)) PlayerPrefs.SetString("LicenseKey", licenseKey);
            if (!String.IsNullOrEmpty(countryCode)) PlayerPrefs.SetString("CountryCode", countryCode);
            if (!String.IsNullOrEmpty(isForceRegisterLive)) PlayerPrefs.SetString(Constants.FORCE_REGISTER, isForceRegisterLive);
            PlayerPrefs.SetInt(Constants.FORCE_REGION_SELECTION, forceRegionSelection);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Sends the name, email, DOB and device id now on User; only after the server accepts them
        /// does it copy four of them into PlayerPrefs, so a failed edit leaves the saved profile
        /// unchanged.
        /// </summary>
        public void EditProfile(Action OnSuccess, Action<string> OnFailed)
        {
            var requestData = new ApiModel.EditProfileRequest();
            requestData.FirstName = User.FirstName;
            requestData.LastName = User.LastName;
            requestData.Email = User.Email;
            requestData.DOB = User.DOB;
            requestData.DeviceToken = User.DeviceToken;

            ApiModel.EditProfile(requestData, (response) =>
            {
                PlayerPrefs.SetString("FirstName", User.FirstName);
                PlayerPrefs.SetString("LastName", User.LastName);
                PlayerPrefs.SetString("EmailId", User.Email);
                PlayerPrefs.SetString("DateOfBirth", User.DOB);

                OnSuccess?.Invoke();
            },
            (error) =>
            {
                Debug.LogError(error);
                OnFailed?.Invoke(error);
            });
        }
    }
}
