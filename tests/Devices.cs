using Meldaren.Controllers;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // Devices for the job tests: each a new device name, its scene built by the host's Scene.
    public static class Devices
    {
        public static string NewName(string kind) => kind + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        // A device behind registration: the models initialised and the config loaded as SplashView does it, then the
        // signed-in state a registration and a login reply leave (the stored user and country, the user id and token) (the licence stand-in refuses every login), the catalog loaded, and
        // SplashView's segue to the registered home screen performed.
        public static Scene StartRegistered(string kind, int userId = 4711)
        {
            var scene = Scene.Build(NewName(kind));
            var initializer = scene.Get<ModelsInitializer>();
            initializer.InitializeModels();
            Assert.True(PlayerLoop.RunUntil(() => initializer.AllModelsInitialized, 30));
            bool configured = false;
            scene.Get<GlobalConfigModel>().OnGlobalConfigUpdated += () => configured = true;
            scene.Get<SettingsController>().CheckAppLanguage();
            Assert.True(PlayerLoop.RunUntil(() => configured, 30));

            PlayerPrefs.SetString(Constants.PERSISTENT_DATA_VERSION, "2.0");
            PlayerPrefs.SetInt("UserID", userId);
            PlayerPrefs.SetString("LicenseKey", "TEST-LICENCE-" + userId);
            PlayerPrefs.SetString("FirstName", "Ann");
            PlayerPrefs.SetString("LastName", "Example");
            PlayerPrefs.SetString("EmailId", "ann@example.com");
            PlayerPrefs.SetString("CountryCode", "UK");
            PlayerPrefs.SetString("CountryID", "1");
            var registration = scene.Get<GameRegistrationModel>();
            registration.GetStoredUserData();
            registration.AccessToken = "token-" + userId;
            scene.Get<ApiModel>().UserId = userId;
            scene.Get<ApiModel>().AccessToken = "token-" + userId;
            Assert.True(registration.IsRegistered);
            registration.OnSuccessLogin?.Invoke();

            var categories = scene.Get<CategoriesModel>();
            Assert.True(PlayerLoop.RunUntil(() => categories.Categories != null, 30), "no catalog");

            var splash = (SplashView)scene.View("SplashView");
            splash.NextViewSegue.targetView = splash.PlayNewGameView;
            splash.NextViewSegue.Perform();
            PlayerLoop.RunFor(1);
            return scene;
        }
    }
}
