using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // The start, as the host does it: the scene built from the game assembly, SplashView shown, the player loop run
    // against the stand-in servers (ServersFixture). Each test is a new device.
    [Collection("Host")]
    public class HostTests
    {
        [Fact]
        public void NewDeviceReachesTheRegistrationScreenWithTheLicenceRefused()
        {
            var scene = Scene.Build(Devices.NewName("new"));
            try
            {
                var registration = scene.Get<GameRegistrationModel>();
                string loginError = null;
                registration.OnLoginFailed += error => loginError = error;

                // Splash video (3 s), every model initialised against the servers, the global config, login refused.
                scene.Show(scene.View("SplashView"));
                var registerView = scene.View("RegisterGameView");
                Assert.True(PlayerLoop.RunUntil(() => registerView.IsVisible, 60), "shown:\n" + scene.Screen());
                Assert.False(scene.View("SplashView").IsVisible);
                Assert.True(scene.Get<ModelsInitializer>().AllModelsInitialized);
                Assert.Equal(6, GlobalConfigModel.GlobalConfig.TurnTimesConfig.NormalTurnTimes.Count);  // the GetConfig reply read
                Assert.NotNull(loginError);
                Assert.False(registration.IsRegistered);

                // The user's way to the licence overlay: close the registration form (empty, so no discard alert), then
                // the unregistered home's register button. A licence typed in and sent: the licence stand-in refuses it.
                AlertData refused = null;
                registration.OnLicenseSetError += alert => refused = alert;
                Assert.Null(scene.Tap("RegisterGameView.ButtonCloseTapped"));
                var home = scene.View("HomeUnregisteredView");
                Assert.True(PlayerLoop.RunUntil(() => home.IsVisible, 10), "shown:\n" + scene.Screen());
                Assert.Null(scene.Tap("HomeUnregisteredView.ButtonRegisterGameTapped"));
                Assert.True(scene.View("RegisterGameOverlayView").IsVisible, "shown:\n" + scene.Screen());
                Assert.Null(scene.Tap("RegisterGameOverlayView.inputField ABCD-EFGH-1234"));
                Assert.Null(scene.Tap("RegisterGameOverlayView.ButtonRegisterGameTapped"));
                Assert.True(PlayerLoop.RunUntil(() => refused != null, 30));
                Assert.Equal(Constants.TERM_INVALID_LICENCE_KEY, refused.MessageTerm);
                Assert.True(scene.View("ModalView").IsVisible, "shown:\n" + scene.Screen());
                Assert.Equal("", registration.LicenseKey);
            }
            finally { scene.Destroy(); }
        }
    }
}
