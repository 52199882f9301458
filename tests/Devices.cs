using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // Devices for the job tests: each a new device name, its scene built by the host's Scene, then driven by the
    // host's taps.
    public static class Devices
    {
        /// <summary>
        /// The kind plus the first 8 of a GUID's 32 hex digits, e.g. "tv-3f9a0c12", so each call
        /// gets a device of its own.
        /// </summary>
        public static string NewName(string kind) => kind + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        // A device behind registration: the models initialised and the config loaded as SplashView does it, then the
        // signed-in state a registration and a login reply leave (the stored user and country, the user id and token)
        // (the licence stand-in refuses every login), the promos and the catalog loaded, and SplashView's segue to the registered home.
        public static Scene StartRegistered(string kind, int userId = 4711, string device = null)
        {
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();  // Photon's client is one per process
            // Waits up to 10 seconds so the new scene starts with no connection left over from the
            // previous device.
            PlayerLoop.RunUntil(() => !PhotonNetwork.IsConnected, 10);
            var scene = Scene.Build(device ?? NewName(kind));
            var initializer = scene.Get<ModelsInitializer>();
            initializer.InitializeModels();
            Assert.True(PlayerLoop.RunUntil(() => initializer.AllModelsInitialized, 30));
            bool configured = false;
            // Subscribed before CheckAppLanguage so an update raised during that call still sets
            // the flag.
            scene.Get<GlobalConfigModel>().OnGlobalConfigUpdated += () => configured = true;
            scene.Get<SettingsController>().CheckAppLanguage();
            Assert.True(PlayerLoop.RunUntil(() => configured, 30));

            // The prefs are written before GetStoredUserData, and IsRegistered below checks what
            // it made of them.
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
            // The user id and token go into both models, so either one holds the signed-in state.
            registration.AccessToken = "token-" + userId;
            scene.Get<ApiModel>().UserId = userId;
            scene.Get<ApiModel>().AccessToken = "token-" + userId;
            Assert.True(registration.IsRegistered);
            // With no listener attached, the null-conditional makes this a no-op.
            registration.OnSuccessLogin?.Invoke();
            bool adverts = false;  // what SplashView.OnSuccessLogin does next: the home's promos load
            // Subscribed before LoadAdvertisements for the same reason as the config flag.
            scene.Get<AdvertisementModel>().OnAdvertisementsLoaded += _ => adverts = true;
            scene.Get<AdvertisementController>().LoadAdvertisements();
            Assert.True(PlayerLoop.RunUntil(() => adverts, 30), "no promos");

            var categories = scene.Get<CategoriesModel>();
            Assert.True(PlayerLoop.RunUntil(() => categories.Categories != null, 30), "no catalog");

            var splash = (SplashView)scene.View("SplashView");
            // The segue's target is set to the registered home before Perform.
            splash.NextViewSegue.targetView = splash.PlayNewGameView;
            splash.NextViewSegue.Perform();
            PlayerLoop.RunFor(1);
            return scene;
        }

        // The walk to a running game, by taps alone (J4, J5): Lobby, then its Play → the first turn on SelectQuestionView.
        public static Scene StartGame(bool points = false, bool bonuses = false, bool timerOff = false, params string[] players)
        {
            var scene = Lobby(points, bonuses, timerOff, players);
            Tap(scene, "PlayGameView.ButtonPlayTapped");
            Shown(scene, "SelectQuestionView", 60);
            return scene;
        }

        // The walk to the lobby: the walk to the categories (ToCategories), then six owned categories → Let's go →
        // PlayGameView, its room and game made.
        public static Scene Lobby(bool points = false, bool bonuses = false, bool timerOff = false, params string[] players)
        {
            var scene = ToCategories(points, bonuses, timerOff, players);
            // ToList collects the tap lines before any tap, because OwnedCategories reads the live
            // cells lazily. With fewer than six owned cells, fewer are tapped.
            foreach (var cell in OwnedCategories(scene).Take(6).ToList()) Tap(scene, cell);
            Tap(scene, "SelectCategoriesView.ButtonLetsGoTapped");
            var lobby = (PlayGameView)Shown(scene, "PlayGameView");
            // A visible Play button is not enough; a GameId above 0 shows the game was made, and a
            // null GameData keeps the wait going.
            Until(scene, () => lobby.ButtonPlay.activeInHierarchy && scene.Get<GameModel>().GameData?.GameId > 0, "the lobby's room and game");
            return scene;
        }

        // The walk to the categories: a registered TV of a user of its own (no players yet), New game → the first-game
        // pop-up's "just play" → standard or points, individuals, the default duration and turn timer (or the slider on slow,
        // then the timer switched off), bonuses on or off → two players added, each given a genius → SelectCategoriesView.
        public static Scene ToCategories(bool points = false, bool bonuses = false, bool timerOff = false, params string[] players)
        {
            // A user id from 10000 to 999999 gives each run's TV a user of its own, with no
            // players from earlier runs.
            var scene = StartRegistered("tv", System.Random.Shared.Next(10000, 1000000));
            Tap(scene, "HomeRegisteredView.ButtonNewGameTapped");
            Tap(scene, "FirstGameInfoPopupView.ButtonJustPlayTapped");
            Shown(scene, "NewGameSetupView");
            Tap(scene, points ? "NewGameSetupView.pointsGame" : "NewGameSetupView.standardGame");
            Tap(scene, "NewGameSetupView.ButtonNextTapped");
            Tap(scene, "NewGameSetupView.individualsGame");
            Tap(scene, "NewGameSetupView.ButtonNextTapped");
            // This third Next keeps the default duration.
            Tap(scene, "NewGameSetupView.ButtonNextTapped");
            // The slider goes to 0 (slow) before the toggle turns the timer off.
            if (timerOff) { Tap(scene, "NewGameSetupView.turnTimeSlider.slider 0"); Tap(scene, "NewGameSetupView.turnTimerToggle"); }
            // The toggle flips the value, so it is tapped only when the current setting differs
            // from the one wanted.
            if (scene.Get<GameSetupModel>().GameSetupData.IsBonusesActive != bonuses) Tap(scene, "NewGameSetupView.bonusesToggle");
            Tap(scene, "NewGameSetupView.ButtonNextTapped");
            var select = (SelectPlayersView)Shown(scene, "SelectPlayersView");
            foreach (var name in players.Length > 0 ? players : new[] { "Bea", "Carl" })
            {
                // The count is read before the add, so the wait knows when exactly one more cell
                // is listed.
                int count = select.PlayersList.Cells.Count;
                Tap(scene, "SelectPlayersView.ButtonAddNewPlayerTapped");
                Shown(scene, "EditProfileView");
                Tap(scene, "EditProfileView.FirstNameInputField " + name);
                Tap(scene, "EditProfileView.ButtonAdult");
                Tap(scene, "EditProfileView.ButtonSaveTapped");
                Until(scene, () => select.IsVisible && select.PlayersList.Cells.Count == count + 1, "player " + name + " added");
            }
            // Player i gets genius button i, so no two players get the same button.
            for (int i = 0; i < select.PlayersList.Cells.Count; i++)
            {
                Tap(scene, $"SelectPlayersView.PlayersList {i} ButtonSelectCharacterTapped");
                Shown(scene, "ChooseCharacterView");
                Tap(scene, $"ChooseCharacterView.geniusButtons {i}");
                Until(scene, () => !scene.View("ChooseCharacterView").IsVisible, "genius given");
            }
            Tap(scene, "SelectPlayersView.ButtonNextTapped");
            Shown(scene, "SelectCategoriesView");
            return scene;
        }

        // The taps on SelectCategoriesView's owned category cells (core categories first).
        static IEnumerable<string> OwnedCategories(Scene scene)
        {
            foreach (var list in new[] { "coreCategories", "categoriesList" })
            {
                var cells = Field<UIList>(scene.View("SelectCategoriesView"), list).Cells;
                for (int i = 0; i < cells.Count; i++)
                    if (cells[i].GetComponent<UICategoryCell>()?.CurrentState == CategoryCellData.CellState.Owned)
                        yield return $"SelectCategoriesView.{list} {i}";
            }
        }

        // A pick from a dropdown's list ("View.xDropdown", its items told to "View.xDropdownSelector"): a press opens the
        // list, a press on the option's item picks it, and the list closes.
        public static void Pick(Scene scene, string dropdown, int option)
        {
            // The name must be "View.field"; only the first two dot-separated parts are used.
            var parts = dropdown.Split('.');
            var items = Field<UIDropdownSelector>(scene.View(parts[0]), parts[1] + "Selector").Items;
            Tap(scene, dropdown);
            // An option index past the list's end never shows up and times out.
            Until(scene, () => items.Count > option, dropdown + "'s list");
            Tap(scene, $"{dropdown}Selector.Items {option}");
            Until(scene, () => items.Count == 0, dropdown + "'s list closed");
        }

        /// <summary>
        /// Reads an instance field by name, public or not. If the name is wrong, GetField returns
        /// null and GetValue throws.
        /// </summary>
        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        // One host tap, which must be taken.
        public static void Tap(Scene scene, string line)
        {
            // scene.Tap returns null when the tap was taken, otherwise the reason; the failure
            // message adds the screen.
            var error = scene.Tap(line);
            Assert.True(error == null, line + ": " + error + "\n" + scene.Screen());
        }

        public static void Until(Scene scene, Func<bool> condition, string what, float seconds = 30) =>
            Assert.True(PlayerLoop.RunUntil(condition, seconds), what + "; shown:\n" + scene.Screen());

        public static UIToolkit.UI.UIView Shown(Scene scene, string view, float seconds = 30)
        {
            var shown = scene.View(view);
            Until(scene, () => shown.IsVisible, view, seconds);
            return shown;
        }

        // The button of the alert on screen that carries the term.
        public static void Answer(Scene scene, string term)
        {
            Shown(scene, "ModalView");
            Tap(scene, "ModalView.ButtonTapped " + term);
        }

        // The device put away: out of its room, its scene destroyed, its tweens killed, then out of Photon.
        public static void End(Scene scene)
        {
            // The room is left while the scene, which owns the PhotonModel, still exists.
            if (PhotonNetwork.InRoom) scene.Get<PhotonModel>().LeaveRoom();
            PlayerLoop.RunUntil(() => !PhotonNetwork.InRoom, 10);
            scene.Destroy();
            // Tweens and the time scale outlive the scene, so they are reset here; some tests
            // raise the time scale to 30.
            DG.Tweening.DOTween.KillAll();
            Time.timeScale = 1;
        }
    }
}
