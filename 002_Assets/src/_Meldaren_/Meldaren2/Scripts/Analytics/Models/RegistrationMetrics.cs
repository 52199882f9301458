/*
 * Gathers analytics calls for license and user registration, login, device removal, app start and
 * the buy-game link. License and user failures route through two private helpers that take an
 * event name, the license and an optional name/value pair.
 */
using static Meldaren.Models.ApiModel;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Meldaren.Models.Analytics
{
    public class RegistrationMetrics
    {
        private void Log(string message)
        {
            Debug.Log($"[Analytics.RegistrationMetrics] {message}");
        }
        
        /// <summary>
        /// When a caller gives no extra pair, metaName defaults to "meta" and metaValue to "empty",
        /// so every event still carries both fields.
        /// </summary>
        private void LogLicenseEvent(string eventName, string license, string metaName = "meta",
            string metaValue = "empty")
        {
        }
        
        private void LogUserEvent(string eventName, string license, string metaName = "meta",
            string metaValue = "empty")
        {
        }
        
        public void LogLicenseRegistrationAttempted(string license)
        {
            LogLicenseEvent("license_registration_attempted", license);
        }
        
        /// <summary>
        /// Failures override the default pair with "error" and the message, so the error text lands
        /// under the name "error" and not "meta".
        /// </summary>
        public void LogLicenseRegistrationFailed(string license, string message)
        {
            LogLicenseEvent("license_registration_failed", license, "error", message);
        }

        public void LogLicenseRegistrationSucceeded(string license)
        {
            LogLicenseEvent("license_registration_succeeded", license);
        }
        
        public void LogUserRegistrationAttempted(RegisterUserRequest data)
        {
        }
        
        public void LogUserRegistrationSucceeded(RegisterUserRequest data, int userId)
        {
        }
        
        /// <summary>
        /// The only user event routed through LogUserEvent; it takes just the license and error,
        /// not the full request.
        /// </summary>
        public void LogUserRegistrationFailed(string license, string error)
        {
            LogUserEvent("user_registration_failed", license, "error", error);
        }
        
        public void LogUserLoginSucceeded(int userId, string license, string deviceType)
        {
        }
        
        public void LogUserLoginFailed(int userId, string license, string error)
        {
        }
        
        public void LogDeleteAllDevicesAttempted(string license)
        {
        }
        
        public void LogDeleteAllDevicesSucceeded(string license)
        {
        }
        
        public void LogDeleteAllDevicesFailed(string license, string message)
        {
        }
        
        public void LogAppStarted()
        {
        }
        
        public void LogBuyGameUrlOpened()
        {
        }
    }
}
