/*
 * Exposes the push notification model's Firebase token and, from Start, listens to login failure,
 * login success, user registration and region change events, removing the same four subscriptions
 * in OnDestroy.
 */
using Meldaren.Models;
using UnityEngine;
using static Meldaren.Models.ApiModel;

namespace Meldaren.Controllers
{
    public class PushNotificationController : MonoBehaviour
    {
        public PushNotificationModel PushNotificationModel;
        public GameRegistrationModel GameRegistrationModel;
        public SettingsModel SettingsModel;

        /// <summary>
        /// Read straight from PushNotificationModel on every access, with no caching here.
        /// </summary>
        public string FirebaseToken
        {
            get { return PushNotificationModel.FirebaseToken; }
        }

        private void Start()
        {
            GameRegistrationModel.OnLoginFailed += OnLoginFailed;
            GameRegistrationModel.OnSuccessLogin += OnSuccessLogin;
            GameRegistrationModel.OnUserRegistered += OnUserRegistered;
            // Region changes supply both the previous and the new country code.
            SettingsModel.OnRegionUpdated += OnRegionUpdated;
        }

        private void OnLoginFailed(string response)
        {
        }

        private void OnSuccessLogin()
        {
        }

        private void OnUserRegistered(RegisterUserResponse response)
        {
        }

        private void OnRegionUpdated(string prevCountryCode, string currentCountryCode)
        {
        }

        #region OnDestroy
        private void OnDestroy()
        {
            GameRegistrationModel.OnLoginFailed -= OnLoginFailed;
            GameRegistrationModel.OnSuccessLogin -= OnSuccessLogin;
            GameRegistrationModel.OnUserRegistered -= OnUserRegistered;
            SettingsModel.OnRegionUpdated -= OnRegionUpdated;
        }
        #endregion
    }
}
