using System.Net.Http;
using System.Reflection;
using System.Text;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using Newtonsoft.Json.Linq;
using UIToolkit.UI;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // The account jobs behind registration (J24–J28): region, my profile, players and teams, league table, support.
    // Each goes through the views' public button methods and checks what the screen, the models and the servers hold.
    [Collection("Host")]
    public class AccountJobTests
    {
        readonly ServersFixture servers;

        public AccountJobTests(ServersFixture servers) => this.servers = servers;

        static void Wait(Scene scene, Func<bool> condition, string what) =>
            Assert.True(PlayerLoop.RunUntil(condition, 30), what + "; shown:\n" + scene.Screen());

        static bool Shown(Scene scene, string view) => scene.View(view).IsVisible;

        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);

        // Taps the button of the alert on screen that carries the term.
        static void Answer(Scene scene, string term)
        {
            var modal = (ModalView)scene.View("ModalView");
            Wait(scene, () => modal.IsVisible, "no alert for " + term);
            var button = modal.GetComponentsInChildren<UIButton>(false).First(b => b.buttonData?.TermKey == term);
            modal.ButtonTapped(button);
            Wait(scene, () => !modal.IsVisible, "alert stays");
        }

        static string Alert(Scene scene) => ((ModalView)scene.View("ModalView")).Message.text;

        JObject Post(string path, JObject data)
        {
            using var http = new HttpClient();
            var reply = http.PostAsync(servers.Backend + path, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
            return (JObject)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["data"];
        }

        List<string> ServerPlayers(int userId) =>
            ((JArray)Post("/api/users/getChildListV2", new JObject { ["userParentId"] = userId })["childList"])
            .Select(c => (string)c["firstName"]).ToList();

        [Fact]
        public void J24_ChoosingARegionUpdatesTheCountryAndReloadsConfigAndCatalogue()
        {
            var scene = Devices.StartRegistered("region", 24001);
            var language = LocalizationManager.CurrentLanguage;
            try
            {
                var settings = scene.Get<SettingsModel>();
                bool configured = false, catalogued = false;
                scene.Get<GlobalConfigModel>().OnGlobalConfigUpdated += () => configured = true;
                scene.Get<CategoriesModel>().OnCategoriesLoaded += _ => catalogued = true;

                // The header's region button, then the German flag. The picker fills itself in a coroutine on its own
                // object before it shows: Unity's scene keeps that object active while the picker is hidden, the
                // stand-in UIView deactivates it, so it is activated here as the scene holds it.
                var regionView = scene.View("SelectRegionView");
                regionView.gameObject.SetActive(true);
                scene.View("HomeRegisteredView").GetComponentInChildren<UIHomeHeader>().RegionButtonTapped();
                Wait(scene, () => regionView.GetComponentsInChildren<UIFlagCell>(false).Length == settings.Regions.Count, "no flags");
                var flags = regionView.GetComponentsInChildren<UIFlagCell>(false);
                flags[settings.Regions.FindIndex(r => r.Language == "DE")].OnPointerClick(null);

                Wait(scene, () => !regionView.IsVisible && configured && catalogued, "region not changed");
                Assert.Equal("DE", settings.SelectedLanguage);
                Assert.Equal("DE", LocalizationManager.CurrentLanguage);
                Assert.Equal("DE", PlayerPrefs.GetString(Constants.COUNTRY_CODE));
                Assert.Equal("10", PlayerPrefs.GetString(Constants.COUNTRY_ID));
                Assert.Equal("10", scene.Get<GameRegistrationModel>().User.CountryId);
                Assert.Contains("LanguangeCode: DE", scene.Screen());
            }
            finally
            {
                LocalizationManager.CurrentLanguage = language;
                scene.Destroy();
            }
        }

        [Fact]
        public void J25_EditingMyProfileSavesItOnTheServerAndRefusesABadEmail()
        {
            var scene = Devices.StartRegistered("profile", 25001);
            try
            {
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonHamburgerTapped"));
                Wait(scene, () => Shown(scene, "HomeMenuOverlayView"), "no menu");
                Assert.Null(scene.Tap("HomeMenuOverlayView.ButtonProfileSettingsTapped"));
                Wait(scene, () => Shown(scene, "MyProfileView"), "no profile");
                Assert.Contains("firstName: Ann", scene.Screen());
                Assert.Null(scene.Tap("MyProfileView.ButtonEditTapped"));
                var edit = scene.View("EditMyProfileView");
                Wait(scene, () => edit.IsVisible, "no profile form");

                // A changed email that is no email: the hint shows, nothing is sent.
                Assert.Null(scene.Tap("EditMyProfileView.email ann.example.com"));
                Assert.Null(scene.Tap("EditMyProfileView.confirmEmail ann.example.com"));
                Assert.Null(scene.Tap("EditMyProfileView.ButtonSaveChangesTapped"));
                PlayerLoop.RunFor(0.5f);
                Assert.True(Field<GameObject>(edit, "emailHint").activeSelf);
                Assert.False(Shown(scene, "ModalView"));

                Assert.Null(scene.Tap("EditMyProfileView.firstName Anna"));
                Assert.Null(scene.Tap("EditMyProfileView.email anna@example.com"));
                Assert.Null(scene.Tap("EditMyProfileView.confirmEmail anna@example.com"));
                Assert.Null(scene.Tap("EditMyProfileView.ButtonSaveChangesTapped"));
                Wait(scene, () => Shown(scene, "ModalView"), "no answer to the save");
                Assert.Equal(Constants.TERM_PROFILE_UPDATED_DESCRIPTION, Alert(scene));
                Answer(scene, Constants.TERM_OK);
                Wait(scene, () => Shown(scene, "MyProfileView"), "not back on the profile");
                Assert.Contains("firstName: Anna", scene.Screen());
                Assert.Equal("anna@example.com", PlayerPrefs.GetString("EmailId"));

                var profiles = (JObject)Post("/test/records", new JObject())["profiles"];
                Assert.Contains(profiles.Properties(), p => (string)p.Value["firstName"] == "Anna" && (string)p.Value["email"] == "anna@example.com");
            }
            finally { scene.Destroy(); }
        }

        // Adds a player on the Players tab as a person does: add, first name, age, save; back on the tab.
        static void AddPlayer(Scene scene, string firstName)
        {
            Assert.Null(scene.Tap("PlayersView.ButtonAddNewTapped"));
            var form = (EditProfileView)scene.View("EditProfileView");
            Wait(scene, () => form.IsVisible, "no player form");
            Assert.Null(scene.Tap("EditProfileView.FirstNameInputField " + firstName));
            form.ButtonAdult.OnPointerClick(null);
            Assert.Null(scene.Tap("EditProfileView.ButtonSaveTapped"));
            Wait(scene, () => Shown(scene, "PlayersView") && Names(scene).Contains(firstName), firstName + " not added");
        }

        static List<string> Names(Scene scene) =>
            scene.View("PlayersView").GetComponentsInChildren<UIPlayerCard>(false).Select(c => Field<TMPro.TMP_Text>(c, "playerName").text).ToList();

        [Fact]
        public void J26_PlayersAreAddedEditedAndDeletedOnThePlayersTab()
        {
            var scene = Devices.StartRegistered("players", 26001);
            try
            {
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonTapMenuTapped PlayersTapped"));
                Wait(scene, () => Shown(scene, "PlayersView"), "no players tab");
                AddPlayer(scene, "Bo");
                AddPlayer(scene, "Cy");
                Assert.Equal(new[] { "Bo", "Cy" }, ServerPlayers(26001));

                // Edit Bo → Bob.
                scene.View("PlayersView").GetComponentsInChildren<UIPlayerCard>(false).First(c => Field<TMPro.TMP_Text>(c, "playerName").text == "Bo").ButtonEditTapped();
                Wait(scene, () => Shown(scene, "EditProfileView"), "no form for Bo");
                Assert.Null(scene.Tap("EditProfileView.FirstNameInputField Bob"));
                Assert.Null(scene.Tap("EditProfileView.ButtonSaveTapped"));
                Wait(scene, () => Shown(scene, "PlayersView") && Names(scene).Contains("Bob"), "Bob not saved");

                // Delete Cy, confirmed.
                scene.View("PlayersView").GetComponentsInChildren<UIPlayerCard>(false).First(c => Field<TMPro.TMP_Text>(c, "playerName").text == "Cy").ButtonEditTapped();
                Wait(scene, () => Shown(scene, "EditProfileView"), "no form for Cy");
                Assert.Null(scene.Tap("EditProfileView.ButtonDeleteTapped"));
                Answer(scene, Constants.TERM_DELETE);
                Wait(scene, () => Shown(scene, "PlayersView") && !Names(scene).Contains("Cy"), "Cy not deleted");
                Assert.Equal(new[] { "Bob" }, ServerPlayers(26001));
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J26_ATeamIsAddedOnlyWithANameOfThreeCharacters()
        {
            var scene = Devices.StartRegistered("teams", 26002);
            try
            {
                foreach (var name in new[] { "Di", "Ed" })
                    Post("/api/users/addUserV2", new JObject { ["userParentId"] = 26002, ["firstName"] = name, ["age_id"] = 3 });
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonTapMenuTapped PlayersTapped"));
                var players = scene.View("PlayersView");
                Wait(scene, () => players.IsVisible, "no players tab");
                Field<UnityEngine.UI.Toggle>(players, "teamsToggle").isOn = true;
                Assert.Null(scene.Tap("PlayersView.ButtonAddNewTapped"));
                var form = scene.View("EditTeamView");
                Wait(scene, () => form.IsVisible && form.GetComponentsInChildren<UIEditTeamPlayerCard>(false).Length == 2, "no team form with two players");
                foreach (var card in form.GetComponentsInChildren<UIEditTeamPlayerCard>(false)) card.ButtonSelectTapped();

                // Two characters: refused on the form.
                Assert.Null(scene.Tap("EditTeamView.TeamInputField Ab"));
                Assert.Null(scene.Tap("EditTeamView.ButtonSaveTapped"));
                Wait(scene, () => Shown(scene, "ModalView"), "no refusal");
                Assert.Contains(Constants.TERM_TEAM_NAME_MIN_CHARACTERS, Alert(scene));
                Assert.True(Field<GameObject>(form, "teamNameHints").activeSelf);
                Answer(scene, Constants.TERM_OK);

                Assert.Null(scene.Tap("EditTeamView.TeamInputField Quizzers"));
                Assert.Null(scene.Tap("EditTeamView.ButtonSaveTapped"));
                Wait(scene, () => players.IsVisible && players.GetComponentsInChildren<UITeamCard>(false).Length == 1, "team not shown");
                var teams = (JArray)Post("/api/user_games/getTeamInfoV3", new JObject { ["userId"] = 26002 })["data"];
                Assert.Equal("Quizzers", (string)Assert.Single(teams)["teamName"]);
                Assert.Equal(2, ((JArray)teams[0]["user_team_childs"]).Count);
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J27_TheLeagueTableShowsThePlayersStats()
        {
            var scene = Devices.StartRegistered("league", 27001);
            try
            {
                foreach (var name in new[] { "Fay", "Gus" })
                    Post("/api/users/addUserV2", new JObject { ["userParentId"] = 27001, ["firstName"] = name, ["age_id"] = 3 });
                scene.Show(scene.View("HomePlayNewGameView"), scene.View("HomeRegisteredView"));
                Assert.Null(scene.Tap("HomePlayNewGameView.ButtonLeaderboardTapped"));
                var table = (LeagueTableView)scene.View("LeagueTableView");
                Wait(scene, () => table.IsVisible && table.LeagueList.Cells.Count == 2, "no player rows");
                var rows = table.GetComponentsInChildren<UILeagueTableCell>(false);
                Assert.Equal(new[] { "Fay", "Gus" }, rows.Select(r => r.UserName.text).OrderBy(n => n));
                Assert.All(rows, r => Assert.Equal("0 / 0", r.GamesWon.text));

                // The teams tab: no team, the empty table says so.
                table.ButtonTeams.OnPointerClick(null);
                Wait(scene, () => table.NoDataOverlay.activeSelf, "no empty teams table");
                Assert.Equal(Constants.NO_TEAM_DATA, table.NoDataText.text);
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J28_ASupportRequestReachesTheServer()
        {
            var scene = Devices.StartRegistered("support", 28001);
            try
            {
                // The form's choices come from the SupportFormsData asset.
                var support = (SupportView)scene.View("SupportView");

                Assert.Null(scene.Tap("HomeRegisteredView.ButtonSupportTapped"));
                Wait(scene, () => support.IsVisible, "no support form");
                Assert.Null(scene.Tap("SupportView.FirstNameInput Ann"));
                Assert.Null(scene.Tap("SupportView.LastNameInput Example"));
                Assert.Null(scene.Tap("SupportView.EmailInput ann@example.com"));
                Assert.Null(scene.Tap("SupportView.ConfirmEmailInput ann@example.com"));
                Assert.Null(scene.Tap("SupportView.OrderNumberInput 1234"));
                support.PurchaseFromDropdown.value = 1;
                support.SelectCategoryDropdown.value = 1;
                Assert.Null(scene.Tap("SupportView.DescriptionInput The dice are missing"));
                Assert.Null(scene.Tap("SupportView.ButtonSendRequestTapped"));

                Answer(scene, Constants.TERM_OK);
                Wait(scene, () => Shown(scene, "HomeRegisteredView"), "not back home");
                var form = ((JArray)Post("/test/records", new JObject())["supportForms"]).Last(f => (int)f["user_id"] == 28001);
                Assert.Equal("ann@example.com", (string)form["emailNo"]);
                Assert.Equal("Amazon", (string)form["purchaseFrom"]);
                Assert.Equal("Registration", (string)form["category"]);
                Assert.StartsWith("The dice are missing", (string)form["description"]);
                Assert.Contains("LicenseKey:TEST-LICENCE-28001", (string)form["description"]);
            }
            finally { scene.Destroy(); }
        }
    }
}
