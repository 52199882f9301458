using System.Net.Http;
using System.Text;
using I2.Loc;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using UnityEngine;
using Xunit;
using static Meldaren.Tests.Devices;

namespace Meldaren.Tests
{
    // The home jobs (jobs.md §4), by taps: a device behind registration (J2 on the unregistered home from the start),
    // then what the screen, the models and the servers hold.
    [Collection("Host")]
    public class HomeJobTests
    {
        readonly ServersFixture servers;
        public HomeJobTests(ServersFixture servers) { this.servers = servers; }

        // The URLs handed to Application.OpenURL while it is open (the stand-in writes "OpenURL: <url>" to Console).
        internal sealed class OpenedUrls : IDisposable
        {
            readonly TextWriter original = Console.Out;
            readonly StringWriter captured = new StringWriter();
            public OpenedUrls() { Console.SetOut(captured); }
            /// <summary>
            /// Parsed again from everything captured on each read; "\r" is trimmed for CRLF lines,
            /// e.g. "OpenURL: x\r" gives "x".
            /// </summary>
            public List<string> Urls => captured.ToString().Split('\n').Select(l => l.TrimEnd('\r'))
                .Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring("OpenURL: ".Length)).ToList();
            /// <summary>
            /// Must run, or later output stays captured; the using in Opened makes sure it does.
            /// </summary>
            public void Dispose() => Console.SetOut(original);
        }

        // The URLs the taps open (one each).
        static List<string> Opened(Scene scene, params string[] taps)
        {
            using var opened = new OpenedUrls();
            foreach (var tap in taps) Tap(scene, tap);
            // No assert here. Too few URLs after 5 seconds show up in the caller's comparison, and
            // Urls is read before the using restores Console.
            PlayerLoop.RunUntil(() => opened.Urls.Count >= taps.Length, 5);
            return opened.Urls;
        }

        /// <summary>
        /// Waits for the modal, then returns its message.
        /// </summary>
        static string Alert(Scene scene) => ((ModalView)Shown(scene, "ModalView")).Message.text;

        [Fact]
        public void J15_ShopListsCategoriesAndPacksAndALockedOneOpensItsWebStorePage()
        {
            // Each test has its own user id, so owned items and messages don't mix between tests.
            var scene = StartRegistered("shop", 5015);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonTapMenuTapped ShopTapped");
                var shop = (ShopView)Shown(scene, "ShopView");
                Until(scene, () => shop.Categories.Cells.Count > 0, "the shop's cells");
                List<string> Shop() => shop.Categories.Cells.Select(c => c.GetComponent<UICategoryCell>().CategoryName.text).ToList();
                var names = Shop();
                Assert.Contains("Explorers", names);   // the pack
                Assert.Contains("Space", names);       // a paid category
                Assert.Contains("Sport", names);       // an add-on the user owns
                Assert.DoesNotContain("Random", names);
                // Space isn't owned by this user, so its cell is Locked.
                Assert.Equal(CategoryCellData.CellState.Locked, shop.Categories.Cells[names.IndexOf("Space")].GetComponent<UICategoryCell>().CurrentState);

                // The sort's list leaves out Price and random (Latest hidden); Recommended keeps the order.
                Assert.Equal(new[] { "Latest", "Recommended" }, Field<TMPro.TMP_Dropdown>(shop, "sortByDropdown").options.Select(o => o.text));
                // The list has two options, so 1 is Recommended.
                Pick(scene, "ShopView.sortByDropdown", 1);
                Until(scene, () => Shop().SequenceEqual(names), "the shop as recommended");

                // Indexes from names are still valid because Recommended kept the order.
                Tap(scene, "ShopView.Categories " + names.IndexOf("Space"));
                var purchase = (PurchaseCategoryView)Shown(scene, "PurchaseCategoryView");
                Assert.Equal("Space", purchase.CategoryName.text);
                Assert.Equal(new[] { "https://shop.example/collections/space" }, Opened(scene, "PurchaseCategoryView.ButtonPurchaseTapped"));

                // The pack: its categories on the purchase view, its own web-store page.
                Tap(scene, "PurchaseCategoryView.ButtonCloseTapped");
                Shown(scene, "ShopView");
                Tap(scene, "ShopView.Categories " + names.IndexOf("Explorers"));
                // StartsWith, since the pack's title may carry more text after its name.
                Until(scene, () => purchase.IsVisible && purchase.CategoryName.text.StartsWith("Explorers"), "the pack");
                Assert.Equal(new[] { "Space", "Animals" },
                    purchase.GetComponentsInChildren<UIMultiPackCategory>(false).Select(c => c.GetComponentInChildren<TMPro.TMP_Text>().text));
                Assert.Equal(new[] { "https://shop.example/collections/explorers" }, Opened(scene, "PurchaseCategoryView.ButtonPurchaseTapped"));

                // The filter's list (All categories, Core, Everyone, Family): a group picked lists its categories alone,
                // in the group's order, after the pack that holds one of them.
                Tap(scene, "PurchaseCategoryView.ButtonCloseTapped");
                Shown(scene, "ShopView");
                // Option 3 of (All categories, Core, Everyone, Family) is Family. That is one
                // lower than on SelectCategoriesView, which also lists CATEGORIES YOU OWN.
                Pick(scene, "ShopView.filterDropdown", 3);
                Until(scene, () => Shop().SequenceEqual(new[] { "Explorers", "Animals", "Music", "Film and TV" }), "the Family group");
            }
            finally { End(scene); }
        }

        [Fact]
        public void J16_ARedeemCodeGrantsItsItemOnceAndAnUnknownCodeIsRefused()
        {
            // The code is made on the backend before the device starts, and the reply must report
            // success.
            using (var http = new HttpClient())
            {
                var body = new StringContent("{\"code\":\"HOME-5016\",\"itemId\":\"category_Space\"}", Encoding.UTF8, "application/json");
                Assert.Contains("\"success\"", http.PostAsync(servers.Backend + "/test/redeemCodes", body).Result.Content.ReadAsStringAsync().Result);
            }
            var scene = StartRegistered("redeem", 5016);
            try
            {
                var registration = scene.Get<GameRegistrationModel>();
                Tap(scene, "HomeRegisteredView.ButtonTapMenuTapped ShopTapped");
                Shown(scene, "ShopView");

                string Redeem(string code)
                {
                    Tap(scene, "ShopView.CodeInput " + code);
                    Tap(scene, "ShopView.ButtonEnterCodeTapped");
                    var message = Alert(scene);
                    Answer(scene, Constants.TERM_OK);
                    // Waits for the alert to close, so the next Redeem can't read this message.
                    Until(scene, () => !scene.View("ModalView").IsVisible, "the alert closed");
                    return message;
                }

                // In order: an empty code, an unknown code, then the real code twice. Only the
                // first use grants the item.
                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_PLEASE_PROVIDE_REDEEM_CODE), Redeem(""));
                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_INCORRECT_REDEEM_CODE), Redeem("NO-SUCH-CODE"));
                Assert.DoesNotContain("category_Space", registration.UserInventory.OwnedItems);
                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_CODE_SUCCESSFULLY_REDEEMED), Redeem("HOME-5016"));
                // Ownership is waited for, since it may be set after the alert shows.
                Until(scene, () => registration.UserInventory.OwnedItems.Contains("category_Space"), "the item owned");
                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_REDEEM_CODE_ALREADY_USED), Redeem("HOME-5016"));
            }
            finally { End(scene); }
        }

        [Fact]
        public void J2_BuyTheGameOpensTheConfiguredStorePage()
        {
            // A new device from the start: the empty registration form closed, the unregistered home.
            var scene = HostTests.StartNew("buy");
            try
            {
                Tap(scene, "RegisterGameView.ButtonCloseTapped");
                Shown(scene, "HomeUnregisteredView");
                Assert.Equal(new[] { "https://www.boardquiz.example/buy" }, Opened(scene, "HomeUnregisteredView.ButtonBuyGameTapped"));
            }
            finally { End(scene); }
        }

        [Fact]
        public void J22_InboxListsTheStoredMessagesMarksThemReadOpensOneAndDeletesIt()
        {
            // The default messages of a version-3 game: the home adds them to inbox.json for a registered user.
            var scene = StartRegistered("inbox", 5022);
            try
            {
                var messages = scene.Get<MessagesModel>();
                var inboxFile = Path.Combine(Application.persistentDataPath, "inbox.json");
                Tap(scene, "HomeRegisteredView.ButtonInboxTapped");
                var inbox = Shown(scene, "InboxView");
                Until(scene, () => inbox.GetComponentsInChildren<UIMessageCell>(false).Length == 2, "two messages");
                Assert.Contains("DEFAULT_MESSAGE_REGISTERED_ALL_TITLE", scene.Screen());
                Assert.True(messages.HasUnreadMessage);

                Tap(scene, "InboxView.ButtonMarkAllReadTapped");
                // Asserted straight after the tap, with no wait, both in the model and in
                // inbox.json.
                Assert.False(messages.HasUnreadMessage);
                Assert.DoesNotContain("\"Read\":false", File.ReadAllText(inboxFile));

                // A message tapped in the list: the home opens it; its delete returns to the inbox.
                Tap(scene, "InboxView.messagesList 0");
                Shown(scene, "MessageView");
                // Kept before the delete, so its id can be looked for afterwards.
                var selected = messages.SelectedMessage;
                Assert.Contains(selected.MessageTitle, scene.Screen());
                Tap(scene, "MessageView.ButtonDeleteMessageTapped");
                Shown(scene, "InboxView");
                Until(scene, () => inbox.GetComponentsInChildren<UIMessageCell>(false).Length == 1, "one message left");
                Assert.DoesNotContain(messages.GetMessages(), m => m.Id == selected.Id);
                Assert.DoesNotContain(selected.Id, File.ReadAllText(inboxFile));
            }
            finally { End(scene); }
        }

        [Fact]
        public void J23_SoundSettingsSetTheVolumesAndANewStartOfTheDeviceKeepsThem()
        {
            // In a game: the sound button opens the overlay over the lobby, its slider sets the volume, its close shows
            // the lobby again and play goes on.
            var scene = Lobby();
            // Read once Lobby has built its scene, then passed to both later starts so all three
            // use the same device.
            var device = SystemInfo.deviceUniqueIdentifier;
            try
            {
                Tap(scene, "PlayGameView.ShowSoundSettings");
                Shown(scene, "SoundSettingsOverlayView");
                Assert.True(scene.View("PlayGameView").IsVisible);
                Tap(scene, "SoundSettingsOverlayView.musicSlider 0.25");
                // The volume lands in the model and in PlayerPrefs at once.
                Assert.Equal((0.25f, 0.25f), (scene.Get<AudioModel>().MusicVolume, PlayerPrefs.GetFloat("MusicVolume")));
                Tap(scene, "SoundSettingsOverlayView.ButtonCloseTapped");
                Until(scene, () => !scene.View("SoundSettingsOverlayView").IsVisible && scene.View("PlayGameView").IsVisible, "the lobby again");
                Tap(scene, "PlayGameView.ButtonPlayTapped");
                Shown(scene, "SelectQuestionView", 60);
            }
            finally { End(scene); }

            // On the home: the sound settings' sliders.
            scene = StartRegistered("sound", 5023, device);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonHamburgerTapped");
                Shown(scene, "HomeMenuOverlayView");
                Tap(scene, "HomeMenuOverlayView.ButtonSoundSettingsTapped");
                Shown(scene, "SoundSettingsView");
                Tap(scene, "SoundSettingsView.sfxSlider 0.5");
                Tap(scene, "SoundSettingsView.chatSlider 0.75");
                var audio = scene.Get<AudioModel>();
                // Music at 0.25 comes from the slider in the game; only the other two were set
                // here.
                Assert.Equal((0.25f, 0.5f, 0.75f), (audio.MusicVolume, audio.SFXVolume, audio.VoiceChatVolume));
            }
            finally { End(scene); }

            // The same device started again: the models read the volumes back.
            scene = Scene.Build(device);
            try
            {
                scene.Show(scene.View("SplashView"));
                Until(scene, () => scene.Get<ModelsInitializer>().AllModelsInitialized, "models initialised", 60);
                var audio = scene.Get<AudioModel>();
                Assert.Equal((0.25f, 0.5f, 0.75f), (audio.MusicVolume, audio.SFXVolume, audio.VoiceChatVolume));
            }
            finally { End(scene); }
        }

        [Fact]
        public void J29_RulesShowTheInstructionsPdfAndAHowToPlayVideoThatClosesAtItsEnd()
        {
            var scene = StartRegistered("rules", 5029);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonHowToPlayTapped");
                var rules = (RulesView)Shown(scene, "RulesView");

                // The quick-start guide: the instructions PDF from the storage host (a failed load alerts and closes it).
                Tap(scene, "RulesView.ButtonQuickStartGuideTapped");
                // LoadingView hides whether the load worked or not; a visible modal would be the
                // failure alert.
                Until(scene, () => !scene.View("LoadingView").IsVisible, "the PDF loaded");
                Assert.False(scene.View("ModalView").IsVisible, scene.Screen());
                Assert.True(Field<Paroxe.PdfRenderer.PDFViewer>(rules, "PDFViewer").gameObject.activeSelf);
                Tap(scene, "RulesView.ButtonCloseTapped");

                // The videos: the how-to-play overlay lists the config's videos; one tapped plays and closes at its end.
                Tap(scene, "RulesView.ButtonHowToPlayVideoTapped");
                var overlay = Shown(scene, "HowToPlayOverlayView");
                // The ids must be in the config's order.
                Assert.Equal(new[] { "howToPlay", "rings" }, overlay.GetComponentsInChildren<HowToPlayCell>(false).Select(c => c.GetId()));
                Tap(scene, "HowToPlayOverlayView.uiList 0");
                var player = Shown(scene, "VideoPlayerView");
                // The video view closes by itself at the end, with no tap.
                Until(scene, () => !player.IsVisible, "the video closed at its end");
                Assert.True(rules.IsVisible);
            }
            finally { End(scene); }
        }

        [Fact]
        public void J30_InfoTabsShowEachGeniusOfTheCatalogueAndTheWaysToPlay()
        {
            var scene = StartRegistered("info", 5030);
            try
            {
                Tap(scene, "HomeRegisteredView.ButtonTapMenuTapped GeniusesTapped");
                var view = Shown(scene, "GeniusesView");
                var geniuses = Field<List<UIGeniusSpawner>>(view, "geniuses");
                var catalogue = geniuses[0].GeniusCatalogue.Geniuses;
                // Compared sorted, since the spawners and the catalogue may list the geniuses in
                // different orders.
                Assert.Equal(catalogue.Select(g => g.Id).OrderBy(id => id), geniuses.Select(g => g.Id).OrderBy(id => id));
                Until(scene, () => Field<UnityEngine.UI.Image>(view, "preloadedCharacters").color.a == 0, "the geniuses shown");
                for (int i = 0; i < geniuses.Count; i++)
                {
                    // Looked up by id for the same reason.
                    var genius = catalogue.Single(g => g.Id == geniuses[i].Id);
                    Tap(scene, "GeniusesView.geniuses " + i);
                    // The name label is compared with the raw term.
                    Until(scene, () => Field<TMPro.TMP_Text>(view, "geniusName").text == genius.NameTerm, genius.NameTerm);
                    Assert.Contains(genius.Strengths[0], scene.Screen());
                }

                Tap(scene, "GeniusesView.ButtonTapMenuTapped WaysToPlayTapped");
                // Each way's view is opened from the previous one: WaysToPlayView, then
                // TVPlayView, TablePlayView, RemotePlayView, TravelPlayView.
                var from = Shown(scene, "WaysToPlayView").name;
                foreach (var way in new[] { "TV", "Table", "Remote", "Travel" })
                {
                    Tap(scene, $"{from}.Button{way}PlayTapped");
                    from = Shown(scene, way + "PlayView").name;
                }
                Tap(scene, from + ".ButtonHomeTapped");
                Shown(scene, "HomeRegisteredView");
            }
            finally { End(scene); }
        }

        [Fact]
        public void J31_HomePromosShowTheConfiguredTilesAndFollowTheirLinks()
        {
            var scene = StartRegistered("promos", 5031);
            try
            {
                var tiles = new[] { "Banner", "ButtonLeft", "ButtonMiddle", "ButtonRight" };
                // Each tile's label must be on screen before it is tapped.
                Until(scene, () => tiles.All(t => scene.Screen().Contains("label: " + t)), "the promos");
                // One URL per tile, in tap order, each ending in the tile name lower-cased, e.g.
                // ButtonLeft gives "buttonleft".
                Assert.Equal(tiles.Select(t => "https://www.boardquiz.example/" + t.ToLowerInvariant()),
                    Opened(scene, tiles.Select(t => "HomeRegisteredView.homeContent." + t).ToArray()));
            }
            finally { End(scene); }
        }
    }
}
