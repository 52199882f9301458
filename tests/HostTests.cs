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
        // A new device from the start, as the host starts it: SplashView shown, then the registration form the refused
        // login leads to.
        internal static Scene StartNew(string kind)
        {
            // Each device gets a new name, so no saved state from an earlier test is picked up and
            // the device starts unregistered.
            var scene = Scene.Build(Devices.NewName(kind));
            scene.Show(scene.View("SplashView"));
            // The 60 seconds cover the splash video, the models' initialisation against the
            // servers, and the refused login that leads to the registration form.
            Devices.Shown(scene, "RegisterGameView", 60);
            return scene;
        }

        [Fact]
        public void NewDeviceReachesTheRegistrationScreenWithTheLicenceRefused()
        {
            var scene = Scene.Build(Devices.NewName("new"));
            try
            {
                var registration = scene.Get<GameRegistrationModel>();
                string loginError = null;
                // Subscribed before SplashView is shown, because the login is refused during the
                // start and the error would otherwise be raised unheard.
                registration.OnLoginFailed += error => loginError = error;

                // Splash video (3 s), every model initialised against the servers, the global config, login refused.
                scene.Show(scene.View("SplashView"));
                var registerView = scene.View("RegisterGameView");
                // The failure message carries the screen dump, so a timeout shows which view was
                // up instead.
                Assert.True(PlayerLoop.RunUntil(() => registerView.IsVisible, 60), "shown:\n" + scene.Screen());
                Assert.False(scene.View("SplashView").IsVisible);
                Assert.True(scene.Get<ModelsInitializer>().AllModelsInitialized);
                Assert.Equal(6, GlobalConfigModel.GlobalConfig.TurnTimesConfig.NormalTurnTimes.Count);  // the GetConfig reply read
                Assert.NotNull(loginError);
                Assert.False(registration.IsRegistered);

                // The user's way to the licence overlay: close the registration form (empty, so no discard alert), then
                // the unregistered home's register button. A licence typed in and sent: the licence stand-in refuses it.
                AlertData refused = null;
                // Subscribed before the licence is sent, so a refusal that arrives on any later
                // frame is still caught.
                registration.OnLicenseSetError += alert => refused = alert;
                Assert.Null(scene.Tap("RegisterGameView.ButtonCloseTapped"));
                var home = scene.View("HomeUnregisteredView");
                Assert.True(PlayerLoop.RunUntil(() => home.IsVisible, 10), "shown:\n" + scene.Screen());
                Assert.Null(scene.Tap("HomeUnregisteredView.ButtonRegisterGameTapped"));
                Assert.True(scene.View("RegisterGameOverlayView").IsVisible, "shown:\n" + scene.Screen());
                // Its help pop-up opens over it, the pop-up's link opens the help page, and it closes back to the overlay.
                Devices.Tap(scene, "RegisterGameOverlayView.ButtonCantFindLicenseKeyTapped");
                PlayerLoop.RunFor(1);  // its card image loaded, it grows in
                // Only URLs opened inside this block are recorded, so the check below means
                // exactly one page was opened: the help URL.
                using (var opened = new HomeJobTests.OpenedUrls())
                {
                    Devices.Tap(scene, "LicenseKeyPopup.linkOpener Help Centre");
                    Assert.Equal(new[] { scene.Get<SettingsModel>().GetHelpUrl() }, opened.Urls);
                }
                Assert.True(scene.View("RegisterGameOverlayView").IsVisible);
                Devices.Tap(scene, "LicenseKeyPopup.ButtonCloseTapped");
                Devices.Until(scene, () => !scene.View("LicenseKeyPopup").IsVisible, "the help pop-up closed");
                Assert.True(scene.View("RegisterGameOverlayView").IsVisible);
                Assert.Null(scene.Tap("RegisterGameOverlayView.inputField ABCD-EFGH-1234"));
                Assert.Null(scene.Tap("RegisterGameOverlayView.ButtonRegisterGameTapped"));
                Assert.True(PlayerLoop.RunUntil(() => refused != null, 30));
                Assert.Equal(Constants.TERM_INVALID_LICENCE_KEY, refused.MessageTerm);
                Assert.True(scene.View("ModalView").IsVisible, "shown:\n" + scene.Screen());
                // After the refusal the model keeps no licence key: the typed key is not stored.
                Assert.Equal("", registration.LicenseKey);
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void TheRegistrationFormCompletedByTapsIsSentAndRefusedAtRegister()
        {
            var scene = StartNew("form");
            // Read before the try, so the finally block restores it even when an assertion fails.
            // The language is process-wide and would otherwise carry into the next test of the
            // "Host" collection.
            var language = I2.Loc.LocalizationManager.CurrentLanguage;
            try
            {
                var registration = scene.Get<GameRegistrationModel>();
                AlertData refused = null;
                registration.OnRegistrationFailed += alert => refused = alert;

                // Sent incomplete: nothing is sent, the hints show.
                Devices.Tap(scene, "RegisterGameView.ButtonCompleteRegistrationTapped");
                // No LoadingView means the incomplete form sent nothing.
                Assert.False(scene.View("LoadingView").IsVisible);
                Assert.True(Devices.Field<GameObject>(scene.View("RegisterGameView"), "placeOfPurchaseHint").activeSelf);

                // The marketing toggle shows on, as the form holds it; the agreement's link opens the agreement over the
                // form, its PDF loaded from the storage stand-in.
                var marketing = scene.Get<RegisterGameView>().AllowMarketingToggleEmail;
                // The toggle and the model start in agreement: on, and Marketing 1.
                Assert.Equal((true, 1), (marketing.isOn, registration.User.Marketing));
                var pdf = Devices.Field<Paroxe.PdfRenderer.PDFViewer>(scene.View("UserAgreementOverlay"), "pdfViewer");
                Paroxe.PdfRenderer.PDFDocument agreement = null;
                // Subscribed before the link is tapped, so a document that loads on a later frame
                // is still seen.
                pdf.OnDocumentLoaded += (viewer, document) => agreement = document;
                Devices.Tap(scene, "RegisterGameView.linkOpener User Agreement");
                Devices.Until(scene, () => agreement != null && scene.View("UserAgreementOverlay").IsVisible, "the agreement's PDF");
                Devices.Tap(scene, "UserAgreementOverlay.ButtonCloseTapped");

                // The form filled, marketing turned off, the agreement ticked by its text beside the link.
                foreach (var tap in new[] { "FirstNameInput Ann", "LastNameInput Example", "EmailInput ann@example.com",
                             "ConfirmEmailInput ann@example.com", "PhoneInput 0123456", "PostcodeInput ab1 2cd", "RegionDropdown 9",
                             "PlaceOfPurchaseDropdown 3", "WhereDidYouFindUsDropdown 2", "AllowMarketingToggleEmail", "linkOpener I have read",
                             "ButtonCompleteRegistrationTapped" })
                    Devices.Tap(scene, "RegisterGameView." + tap);
                Assert.True(PlayerLoop.RunUntil(() => refused != null, 30), "shown:\n" + scene.Screen());
                var user = registration.User;
                // The postcode was typed as "ab1 2cd" and is held as "AB1 2CD", so the form
                // upper-cases it.
                Assert.Equal(("Ann", "Example", "ann@example.com", "0123456", "AB1 2CD"), (user.FirstName, user.LastName, user.Email, user.PhoneNumber, user.Postcode));
                // These values are derived from the dropdown indices tapped above. Region 9 gives
                // country DE with id 10, place of purchase 3 gives "Shop", and where-found 2 gives
                // "Social media".
                Assert.Equal(("DE", "10", "Shop", "Social media"), (user.CountryCode, user.CountryId, user.PlaceOfPurchase, user.WhereDidYouFindUs));
                // The single tap on the toggle turns it from on to off, and Marketing follows from
                // 1 to 0.
                Assert.Equal((false, 0), (marketing.isOn, user.Marketing));
                // Contains, not Equal: the term only has to hold the 403 status of the refusal.
                Assert.Contains("403", refused.MessageTerm);  // the licence stand-in's refusal at users/register
                Devices.Shown(scene, "ModalView");
                Assert.True(scene.View("RegisterGameView").IsVisible);
                Assert.False(registration.IsRegistered);
            }
            finally
            {
                I2.Loc.LocalizationManager.CurrentLanguage = language;  // one per process
                scene.Destroy();
            }
        }
    }
}
