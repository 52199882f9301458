using System.Net.Http;
using System.Text;
using I2.Loc;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Meldaren.Tests.Devices;

namespace Meldaren.Tests
{
    // The account jobs behind registration (J24–J26, J28): region, my profile, players and teams, support. Each by
    // taps, then what the screen, the models and the servers hold. (J27's league table is on HomePlayNewGameView,
    // which nothing in this version reaches.)
    [Collection("Host")]
    public class AccountJobTests
    {
        readonly ServersFixture servers;

        public AccountJobTests(ServersFixture servers) => this.servers = servers;

        /// <summary>
        /// The message text of the modal view the scene is showing.
        /// </summary>
        static string Alert(Scene scene) => ((ModalView)Shown(scene, "ModalView")).Message.text;

        /// <summary>
        /// Blocks on the reply and returns only its "data" member, so a path whose reply has no
        /// "data" gives null.
        /// </summary>
        JObject Post(string path, JObject data)
        {
            using var http = new HttpClient();
            var reply = http.PostAsync(servers.Backend + path, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).Result;
            return (JObject)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["data"];
        }

        /// <summary>
        /// First names in the order the server lists them.
        /// </summary>
        List<string> ServerPlayers(int userId) =>
            ((JArray)Post("/api/users/getChildListV2", new JObject { ["userParentId"] = userId })["childList"])
            .Select(c => (string)c["firstName"]).ToList();

        [Fact]
        public void J24_ChoosingARegionUpdatesTheCountryAndReloadsConfigAndCatalogue()
        {
            // The user id given here is also the id the server is queried with below, so each test
            // reads back only its own records.
            var scene = StartRegistered("region", 24001);
            // The current language belongs to the whole process, so it is put back in the finally
            // block for the tests that follow.
            var language = LocalizationManager.CurrentLanguage;
            try
            {
                var settings = scene.Get<SettingsModel>();
                // Both handlers are attached before the tap, so the reloads the region change
                // starts cannot finish unseen.
                bool configured = false, catalogued = false;
                scene.Get<GlobalConfigModel>().OnGlobalConfigUpdated += () => configured = true;
                scene.Get<CategoriesModel>().OnCategoriesLoaded += _ => catalogued = true;

                // The header's region button, then the German flag.
                Tap(scene, "HomeRegisteredView.homeHeader.RegionButtonTapped");
                var picker = Shown(scene, "SelectRegionView");
                // The flag is tapped by index only once every region has its cell; FindIndex gives
                // -1 if no region has the language "DE".
                Until(scene, () => picker.GetComponentsInChildren<UIFlagCell>(false).Length == settings.Regions.Count, "the flags");
                Tap(scene, "SelectRegionView.flags " + settings.Regions.FindIndex(r => r.Language == "DE"));

                // The picker closing is not enough: the config and catalogue reloads must both
                // have reported back.
                Until(scene, () => !picker.IsVisible && configured && catalogued, "the region changed");
                Assert.Equal("DE", settings.SelectedLanguage);
                Assert.Equal("DE", LocalizationManager.CurrentLanguage);
                Assert.Equal("DE", PlayerPrefs.GetString(Constants.COUNTRY_CODE));
                Assert.Equal("10", PlayerPrefs.GetString(Constants.COUNTRY_ID));
                Assert.Equal("10", scene.Get<GameRegistrationModel>().User.CountryId);
                Assert.Contains("LanguangeCode: DE", scene.Screen());
            }
            finally
            {
                LocalizationManager.CurrentLanguage = language;  // one per process
                End(scene);
            }
        }

        [Fact]
        public void J25_EditingMyProfileSavesItOnTheServerAndRefusesABadEmail()
        {
            var scene = StartRegistered("profile", 25001);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonHamburgerTapped");
                Shown(scene, "HomeMenuOverlayView");
                Tap(scene, "HomeMenuOverlayView.ButtonProfileSettingsTapped");
                Shown(scene, "MyProfileView");
                Assert.Contains("firstName: Ann", scene.Screen());
                Tap(scene, "MyProfileView.ButtonEditTapped");
                var edit = Shown(scene, "EditMyProfileView");

                // A changed email that is no email: the hint shows, nothing is sent.
                Tap(scene, "EditMyProfileView.email ann.example.com");
                Tap(scene, "EditMyProfileView.confirmEmail ann.example.com");
                Tap(scene, "EditMyProfileView.ButtonSaveChangesTapped");
                // Half a second lets any request and any alert come through, so the absent modal
                // shows that nothing was sent rather than that it was not yet shown.
                PlayerLoop.RunFor(0.5f);
                Assert.True(Field<GameObject>(edit, "emailHint").activeSelf);
                Assert.False(scene.View("ModalView").IsVisible);

                Tap(scene, "EditMyProfileView.firstName Anna");
                Tap(scene, "EditMyProfileView.email anna@example.com");
                Tap(scene, "EditMyProfileView.confirmEmail anna@example.com");
                Tap(scene, "EditMyProfileView.ButtonSaveChangesTapped");
                Assert.Equal(Constants.TERM_PROFILE_UPDATED_DESCRIPTION, Alert(scene));
                Answer(scene, Constants.TERM_OK);
                Shown(scene, "MyProfileView");
                Assert.Contains("firstName: Anna", scene.Screen());
                Assert.Equal("anna@example.com", PlayerPrefs.GetString("EmailId"));

                var profiles = (JObject)Post("/test/records", new JObject())["profiles"];
                Assert.Contains(profiles.Properties(), p => (string)p.Value["firstName"] == "Anna" && (string)p.Value["email"] == "anna@example.com");

                // A name typed, then Home with the changes discarded: the profile keeps the saved name.
                Until(scene, () => !scene.View("ModalView").IsVisible, "the alert closed");
                Tap(scene, "MyProfileView.ButtonEditTapped");
                Shown(scene, "EditMyProfileView");
                Tap(scene, "EditMyProfileView.firstName Bea");
                Tap(scene, "EditMyProfileView.ButtonHomeTapped");
                Assert.Equal(Constants.TERM_DISCARD_MY_PROFILE_DESCRIPTION, Alert(scene));
                Answer(scene, Constants.TERM_OK);
                Shown(scene, "HomeRegisteredView");
                Assert.Equal("Anna", scene.Get<GameRegistrationModel>().User.FirstName);
            }
            finally { End(scene); }
        }

        // A player added on the form the view opened, as a person does: first name, age, save; back on that view.
        static void AddPlayer(Scene scene, string add, string firstName)
        {
            // The view that opened the form, e.g. "EditTeamView.ButtonAddPlayerTapped" gives
            // "EditTeamView".
            var back = add.Split('.')[0];
            Tap(scene, add);
            Shown(scene, "EditProfileView");
            Tap(scene, "EditProfileView.FirstNameInputField " + firstName);
            Tap(scene, "EditProfileView.ButtonAdult");
            Tap(scene, "EditProfileView.ButtonSaveTapped");
            // The colon and newline bound the whole name, so "Bo" does not match a line holding
            // "Bob".
            Until(scene, () => scene.View(back).IsVisible && scene.Screen().Contains(": " + firstName + "\n"), firstName + " added on " + back);
        }

        static List<string> Names(Scene scene) => scene.View("PlayersView").GetComponentsInChildren<UIPlayerCard>(false)
            .Select(c => Field<TMPro.TMP_Text>(c, "playerName").text).ToList();

        [Fact]
        public void J26_PlayersAreAddedEditedAndDeletedThroughTheirCards()
        {
            var scene = StartRegistered("players", 26001);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonTapMenuTapped PlayersTapped");
                Shown(scene, "PlayersView");
                AddPlayer(scene, "PlayersView.ButtonAddNewTapped", "Bo");
                AddPlayer(scene, "PlayersView.ButtonAddNewTapped", "Cy");
                // Players are expected on the server in the order they were added.
                Assert.Equal(new[] { "Bo", "Cy" }, ServerPlayers(26001));

                // Bo's card edited: Bob.
                Tap(scene, "PlayersView.list " + Names(scene).IndexOf("Bo") + " ButtonEditTapped");
                Shown(scene, "EditProfileView");
                Tap(scene, "EditProfileView.FirstNameInputField Bob");
                Tap(scene, "EditProfileView.ButtonSaveTapped");
                Until(scene, () => scene.View("PlayersView").IsVisible && Names(scene).Contains("Bob"), "Bob saved");

                // Cy's card: deleted, confirmed.
                Tap(scene, "PlayersView.list " + Names(scene).IndexOf("Cy") + " ButtonEditTapped");
                Shown(scene, "EditProfileView");
                Tap(scene, "EditProfileView.ButtonDeleteTapped");
                Answer(scene, Constants.TERM_DELETE);
                Until(scene, () => scene.View("PlayersView").IsVisible && Names(scene).SequenceEqual(new[] { "Bob" }), "Cy deleted");
                Assert.Equal(new[] { "Bob" }, ServerPlayers(26001));
            }
            finally { End(scene); }
        }

        [Fact]
        public void J26_ATeamOfPlayersAddedOnItsFormIsSavedOnlyWithANameOfThreeCharacters()
        {
            var scene = StartRegistered("teams", 26002);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonTapMenuTapped PlayersTapped");
                var players = Shown(scene, "PlayersView");
                Tap(scene, "PlayersView.teamsToggle");
                Tap(scene, "PlayersView.ButtonAddNewTapped");
                var form = (EditTeamView)Shown(scene, "EditTeamView");
                AddPlayer(scene, "EditTeamView.ButtonAddPlayerTapped", "Di");
                AddPlayer(scene, "EditTeamView.ButtonAddPlayerTapped", "Ed");
                // Both cells must exist before cells 0 and 1 are selected.
                Until(scene, () => form.PlayersList.Cells.Count == 2, "the team form's two players");
                Tap(scene, "EditTeamView.PlayersList 0 ButtonSelectTapped");
                Tap(scene, "EditTeamView.PlayersList 1 ButtonSelectTapped");

                // Two characters: refused on the form.
                Tap(scene, "EditTeamView.TeamInputField Ab");
                Tap(scene, "EditTeamView.ButtonSaveTapped");
                Assert.Contains(Constants.TERM_TEAM_NAME_MIN_CHARACTERS, Alert(scene));
                Assert.True(Field<GameObject>(form, "teamNameHints").activeSelf);
                Answer(scene, Constants.TERM_OK);

                Tap(scene, "EditTeamView.TeamInputField Quizzers");
                Tap(scene, "EditTeamView.ButtonSaveTapped");
                Until(scene, () => players.IsVisible && players.GetComponentsInChildren<UITeamCard>(false).Length == 1, "the team shown");
                Assert.Contains("teamName: Quizzers", scene.Screen());
                // The teams sit in a second "data" member inside the one Post returns.
                var teams = (JArray)Post("/api/user_games/getTeamInfoV3", new JObject { ["userId"] = 26002 })["data"];
                Assert.Equal("Quizzers", (string)Assert.Single(teams)["teamName"]);
                // Both selected players belong to the saved team.
                Assert.Equal(2, ((JArray)teams[0]["user_team_childs"]).Count);
            }
            finally { End(scene); }
        }

        [Fact]
        public void J28_ASupportRequestCompletedWithItsDropdownsReachesTheServer()
        {
            var scene = StartRegistered("support", 28001);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonSupportTapped");
                Shown(scene, "SupportView");
                var hints = Field<SupportViewErrorHints>(scene.View("SupportView"), "supportViewErrorHints");
                // The names of the hint objects that are active, read from every public GameObject
                // field of the hints.
                string[] Hinted() => typeof(SupportViewErrorHints).GetFields().Where(f => f.FieldType == typeof(GameObject)
                    && ((GameObject)f.GetValue(hints)).activeSelf).Select(f => f.Name).ToArray();

                // Refused sends mark only what is missing or wrong: the order number, then a confirm email that differs.
                foreach (var tap in new[] { "FirstNameInput Ann", "LastNameInput Example", "EmailInput ann@example.com",
                             "ConfirmEmailInput ann@example.com", "PurchaseFromDropdown 3", "SelectCategoryDropdown 2",
                             "DescriptionInput The dice are missing", "ButtonSendRequestTapped" })
                    Tap(scene, "SupportView." + tap);
                // Every field but the order number is filled, so that hint alone shows.
                Assert.Equal(new[] { "HintOrderNumberInput" }, Hinted());
                foreach (var tap in new[] { "OrderNumberInput 1234", "ConfirmEmailInput ann@example.org", "ButtonSendRequestTapped" })
                    Tap(scene, "SupportView." + tap);
                // A confirm email that differs marks both email fields, not only the confirmation.
                Assert.Equal(new[] { "HintEmailInput", "HintConfirmEmailInput" }, Hinted());

                Tap(scene, "SupportView.ConfirmEmailInput ann@example.com");
                Tap(scene, "SupportView.ButtonSendRequestTapped");
                Answer(scene, Constants.TERM_OK);
                Shown(scene, "HomeRegisteredView");

                // The last form from this user, so an earlier send by the same user cannot pass
                // the checks.
                var form = ((JArray)Post("/test/records", new JObject())["supportForms"]).Last(f => (int)f["user_id"] == 28001);
                Assert.Equal("ann@example.com", (string)form["emailNo"]);
                // The dropdowns reach the server as their labels, not their indexes.
                Assert.Equal("Shop", (string)form["purchaseFrom"]);
                Assert.Equal("Missing pieces", (string)form["category"]);
                // StartsWith because the client appends more to the typed description, including
                // the licence key checked next.
                Assert.StartsWith("The dice are missing", (string)form["description"]);
                Assert.Contains("LicenseKey:TEST-LICENCE-28001", (string)form["description"]);
            }
            finally { End(scene); }
        }
    }
}
