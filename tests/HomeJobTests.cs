using System.Net.Http;
using System.Text;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // The home jobs (jobs.md §4): a device behind registration (J2 on the unregistered home), taps on the views'
    // button methods, then what the screen, the models and the servers hold.
    [Collection("Host")]
    public class HomeJobTests
    {
        readonly ServersFixture servers;
        public HomeJobTests(ServersFixture servers) { this.servers = servers; }

        // The URLs handed to Application.OpenURL while it is open (the stand-in writes "OpenURL: <url>" to Console).
        sealed class OpenedUrls : IDisposable
        {
            readonly TextWriter original = Console.Out;
            readonly StringWriter captured = new StringWriter();
            public OpenedUrls() { Console.SetOut(captured); }
            public List<string> Urls => captured.ToString().Split('\n').Select(l => l.TrimEnd('\r'))
                .Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring("OpenURL: ".Length)).ToList();
            public void Dispose() => Console.SetOut(original);
        }

        static List<UICategoryCell> Cells(Scene scene, string view) =>
            scene.View(view).GetComponentsInChildren<UICategoryCell>(false).ToList();

        // A tap on a list cell: pointer down, up, click.
        static void TapCell(UICategoryCell cell)
        {
            cell.OnPointerDown(null);
            cell.OnPointerUp(null);
            cell.OnPointerClick(null);
        }

        static string Alert(Scene scene) => scene.View("ModalView").IsVisible ? ModalView.Instance.Message.text : null;

        [Fact]
        public void J15_ShopListsCategoriesAndPacksAndALockedOneOpensItsWebStorePage()
        {
            var scene = Devices.StartRegistered("shop", userId: 5015);
            try
            {
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonTapMenuTapped ShopTapped"));
                Assert.True(PlayerLoop.RunUntil(() => Cells(scene, "ShopView").Count > 0, 10), "shown:\n" + scene.Screen());
                var names = Cells(scene, "ShopView").Select(c => c.CategoryName.text).ToList();
                Assert.Contains("Explorers", names);   // the pack
                Assert.Contains("Space", names);       // a paid category
                Assert.Contains("Sport", names);       // an add-on the user owns
                Assert.DoesNotContain("Random", names);

                var space = Cells(scene, "ShopView").Single(c => c.CategoryName.text == "Space");
                Assert.Equal(CategoryCellData.CellState.Locked, space.CurrentState);
                TapCell(space);
                var purchase = (PurchaseCategoryView)scene.View("PurchaseCategoryView");
                Assert.True(PlayerLoop.RunUntil(() => purchase.IsVisible, 10), "shown:\n" + scene.Screen());
                Assert.Equal("Space", purchase.CategoryName.text);
                Assert.Single(purchase.GetComponentsInChildren<UICategoryThumbnail>(false));
                using (var opened = new OpenedUrls())
                {
                    Assert.Null(scene.Tap("PurchaseCategoryView.ButtonPurchaseTapped"));
                    Assert.Equal(new[] { "https://shop.example/collections/space" }, opened.Urls);
                }

                // The pack: its categories on the purchase view, its own web-store page.
                Assert.Null(scene.Tap("PurchaseCategoryView.ButtonCloseTapped"));
                Assert.True(scene.View("ShopView").IsVisible, "shown:\n" + scene.Screen());
                TapCell(Cells(scene, "ShopView").Single(c => c.CategoryName.text == "Explorers"));
                Assert.True(PlayerLoop.RunUntil(() => purchase.IsVisible, 10), "shown:\n" + scene.Screen());
                Assert.StartsWith("Explorers", purchase.CategoryName.text);
                Assert.Equal(new[] { "Space", "Animals" },
                    purchase.GetComponentsInChildren<UIMultiPackCategory>(false).Select(c => c.GetComponentInChildren<TMPro.TMP_Text>().text));
                using (var opened = new OpenedUrls())
                {
                    Assert.Null(scene.Tap("PurchaseCategoryView.ButtonPurchaseTapped"));
                    Assert.Equal(new[] { "https://shop.example/collections/explorers" }, opened.Urls);
                }
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J16_ARedeemCodeGrantsItsItemOnceAndAnUnknownCodeIsRefused()
        {
            using (var http = new HttpClient())
            {
                var body = new StringContent("{\"code\":\"HOME-5016\",\"itemId\":\"category_Space\"}", Encoding.UTF8, "application/json");
                Assert.Contains("\"success\"", http.PostAsync(servers.Backend + "/test/redeemCodes", body).Result.Content.ReadAsStringAsync().Result);
            }
            var scene = Devices.StartRegistered("redeem", userId: 5016);
            try
            {
                var registration = scene.Get<GameRegistrationModel>();
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonTapMenuTapped ShopTapped"));
                Assert.True(scene.View("ShopView").IsVisible, "shown:\n" + scene.Screen());

                string Redeem(string code)
                {
                    Assert.Null(scene.Tap("ShopView.CodeInput " + code));
                    Assert.Null(scene.Tap("ShopView.ButtonEnterCodeTapped"));
                    Assert.True(PlayerLoop.RunUntil(() => Alert(scene) != null, 10), "shown:\n" + scene.Screen());
                    var message = Alert(scene);
                    Assert.Null(scene.Tap("ModalView.CloseButtonClickEvent"));
                    Assert.True(PlayerLoop.RunUntil(() => !scene.View("ModalView").IsVisible, 5));
                    return message;
                }

                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_PLEASE_PROVIDE_REDEEM_CODE), Redeem(""));
                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_INCORRECT_REDEEM_CODE), Redeem("NO-SUCH-CODE"));
                Assert.DoesNotContain("category_Space", registration.UserInventory.OwnedItems);

                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_CODE_SUCCESSFULLY_REDEEMED), Redeem("HOME-5016"));
                Assert.True(PlayerLoop.RunUntil(() => registration.UserInventory.OwnedItems.Contains("category_Space"), 10));

                Assert.Equal(LocalizationManager.GetTranslation(Constants.TERM_REDEEM_CODE_ALREADY_USED), Redeem("HOME-5016"));
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J2_BuyTheGameOpensTheConfiguredStorePage()
        {
            // The unregistered home, as the start reaches it for a new device: models and global config loaded.
            var scene = Scene.Build(Devices.NewName("buy"));
            try
            {
                var initializer = scene.Get<ModelsInitializer>();
                initializer.InitializeModels();
                Assert.True(PlayerLoop.RunUntil(() => initializer.AllModelsInitialized, 30));
                bool configured = false;
                scene.Get<GlobalConfigModel>().OnGlobalConfigUpdated += () => configured = true;
                scene.Get<SettingsController>().CheckAppLanguage();
                Assert.True(PlayerLoop.RunUntil(() => configured, 30));
                scene.Show(scene.View("HomeUnregisteredView"));

                using var opened = new OpenedUrls();
                Assert.Null(scene.Tap("HomeUnregisteredView.ButtonBuyGameTapped"));
                Assert.True(PlayerLoop.RunUntil(() => opened.Urls.Count > 0, 5));
                Assert.Equal(new[] { "https://www.boardquiz.example/buy" }, opened.Urls);
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J22_InboxListsTheStoredMessagesMarksThemReadAndDeletesOne()
        {
            // The default messages of a version-3 game: the home adds them to inbox.json for a registered user.
            var version = Application.version;
            Application.version = "3.5.39";
            Scene scene = null;
            try
            {
                scene = Devices.StartRegistered("inbox", userId: 5022);
                var messages = scene.Get<MessagesModel>();
                var inboxFile = Path.Combine(Application.persistentDataPath, "inbox.json");
                Assert.True(PlayerLoop.RunUntil(() => messages.GetMessages().Count == 2, 10), "inbox: " + messages.GetMessages().Count);
                Assert.True(messages.HasUnreadMessage);

                Assert.Null(scene.Tap("HomeRegisteredView.ButtonInboxTapped"));
                var inbox = scene.View("InboxView");
                Assert.True(inbox.IsVisible, "shown:\n" + scene.Screen());
                var cells = inbox.GetComponentsInChildren<UIMessageCell>(false);
                Assert.Equal(2, cells.Length);
                Assert.Contains("DEFAULT_MESSAGE_REGISTERED_ALL_TITLE", scene.Screen());

                Assert.Null(scene.Tap("InboxView.ButtonMarkAllReadTapped"));
                Assert.False(messages.HasUnreadMessage);
                Assert.DoesNotContain("\"Read\":false", File.ReadAllText(inboxFile));

                // A message tapped in the list is the selected one and the inbox closes; the home's segue to
                // MessageView is shown here by the test (the home that hears the tap is hidden behind the inbox).
                cells[0].OnPointerClick(null);
                var selected = messages.SelectedMessage;
                Assert.NotNull(selected);
                Assert.False(inbox.IsVisible);
                scene.Show(scene.View("MessageView"));
                Assert.Contains(selected.MessageTitle, scene.Screen());
                Assert.Null(scene.Tap("MessageView.ButtonDeleteMessageTapped"));
                Assert.DoesNotContain(messages.GetMessages(), m => m.Id == selected.Id);
                Assert.DoesNotContain(selected.Id, File.ReadAllText(inboxFile));
                Assert.Single(messages.GetMessages());
            }
            finally { scene?.Destroy(); Application.version = version; }
        }

        [Fact]
        public void J23_SoundSettingsSetTheVolumesAndANewStartOfTheDeviceKeepsThem()
        {
            var scene = Devices.StartRegistered("sound", userId: 5023);
            var device = SystemInfo.deviceUniqueIdentifier;
            try
            {
                // The settings button of a home tab (the menu overlay's path hides the home that would answer it).
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonTapMenuTapped ShopTapped"));
                Assert.Null(scene.Tap("ShopView.ButtonSettingsTapped"));
                Assert.True(scene.View("SoundSettingsView").IsVisible, "shown:\n" + scene.Screen());

                Assert.Null(scene.Tap("SoundSettingsView.SetMusicVolume 0.25"));
                Assert.Null(scene.Tap("SoundSettingsView.SetSFXVolume 0.5"));
                Assert.Null(scene.Tap("SoundSettingsView.SetVoiceChatVolume 0.75"));
                var audio = scene.Get<AudioModel>();
                Assert.Equal((0.25f, 0.5f, 0.75f), (audio.MusicVolume, audio.SFXVolume, audio.VoiceChatVolume));
            }
            finally { scene.Destroy(); }

            // The same device started again: the models read the volumes back.
            scene = Scene.Build(device);
            try
            {
                var initializer = scene.Get<ModelsInitializer>();
                initializer.InitializeModels();
                Assert.True(PlayerLoop.RunUntil(() => initializer.AllModelsInitialized, 30));
                var audio = scene.Get<AudioModel>();
                Assert.Equal((0.25f, 0.5f, 0.75f), (audio.MusicVolume, audio.SFXVolume, audio.VoiceChatVolume));
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J29_RulesLoadTheInstructionsPdfAndAnInstructionVideo()
        {
            var scene = Devices.StartRegistered("rules", userId: 5029);
            try
            {
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonHowToPlayTapped"));
                var rules = scene.View("RulesView");
                Assert.True(rules.IsVisible, "shown:\n" + scene.Screen());

                // The quick-start guide: the instructions PDF from the storage host.
                var pdf = rules.GetComponentInChildren<Paroxe.PdfRenderer.PDFViewer>(true);
                bool? loaded = null;
                pdf.OnDocumentLoaded += (_, _) => loaded = true;
                pdf.OnDocumentLoadFailed += _ => loaded = false;
                Assert.Null(scene.Tap("RulesView.ButtonQuickStartGuideTapped"));
                Assert.True(PlayerLoop.RunUntil(() => loaded != null, 10));
                Assert.True(loaded);
                Assert.True(pdf.gameObject.activeSelf);
                Assert.False(scene.View("ModalView").IsVisible);
                Assert.Null(scene.Tap("RulesView.ButtonCloseTapped"));

                // The videos: the how-to-play overlay lists the config's videos.
                Assert.Null(scene.Tap("RulesView.ButtonHowToPlayVideoTapped"));
                var overlay = scene.View("HowToPlayOverlayView");
                Assert.True(overlay.IsVisible, "shown:\n" + scene.Screen());
                var cells = overlay.GetComponentsInChildren<HowToPlayCell>(false);
                Assert.Equal(new[] { "howToPlay", "rings" }, cells.Select(c => c.GetId()));

                // A tapped video closes the overlay and loads from the storage host into the instruction player.
                // (VideoPlayerView waits for it in a coroutine on its own object, which is inactive while hidden.)
                var video = scene.Get<VideoModel>();
                cells[1].OnPointerClick(null);
                Assert.False(overlay.IsVisible);
                Assert.True(rules.IsVisible);
                Assert.True(PlayerLoop.RunUntil(() => video.InstructionsVideoState == VideoModel.VideoState.Loaded, 10));
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J30_InfoTabsShowAGeniusAndTheWaysToPlay()
        {
            var scene = Devices.StartRegistered("info", userId: 5030);
            try
            {
                Assert.Null(scene.Tap("HomeRegisteredView.ButtonTapMenuTapped GeniusesTapped"));
                var geniuses = scene.View("GeniusesView");
                Assert.True(geniuses.IsVisible, "shown:\n" + scene.Screen());

                // The geniuses' data is the GeniusesCatalogue asset; the 3D genius on the screen (UIGeniusSpawner,
                // a prefab) hands its tap to GeniusesInfoController.GeniusTapped.
                var info = scene.Get<GeniusesInfoController>();
                info.GeniusTapped(CharacterData.CharacterName.CatBoy);
                Assert.Contains("Cat Boy", scene.Screen());
                Assert.Equal(new[] { "Animals", "Nature", "Music" }, geniuses.GetComponentsInChildren<UIAttribute>(false).Select(a => a.GetComponentInChildren<TMPro.TMP_Text>().text));
                info.GeniusTapped(CharacterData.CharacterName.CatBoy);
                Assert.Equal(CharacterData.CharacterName.Unselected, scene.Get<GeniusesInfoModel>().SelectedGenius);

                Assert.Null(scene.Tap("GeniusesView.ButtonTapMenuTapped WaysToPlayTapped"));
                Assert.True(scene.View("WaysToPlayView").IsVisible, "shown:\n" + scene.Screen());
                var from = "WaysToPlayView";
                foreach (var way in new[] { "TV", "Table", "Remote", "Travel" })
                {
                    Assert.Null(scene.Tap($"{from}.Button{way}PlayTapped"));
                    from = way + "PlayView";
                    Assert.True(scene.View(from).IsVisible, way + " shown:\n" + scene.Screen());
                }
                Assert.Null(scene.Tap(from + ".ButtonHomeTapped"));
                Assert.True(scene.View("HomeRegisteredView").IsVisible, "shown:\n" + scene.Screen());
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void J31_HomePromosShowTheConfiguredTilesAndFollowTheirLinks()
        {
            var scene = Devices.StartRegistered("promos", userId: 5031);
            try
            {
                // One tile of the config names an in-app link (the seed's tiles are all web links).
                var layout = GlobalConfigModel.GlobalConfig.HomeViewConfig.RegisterLayout;
                var webLink = layout.ButtonRight.Link;
                layout.ButtonRight.Link = "app://shopView";

                // What the splash does after login: the promos load; the home shows them.
                var ads = scene.Get<AdvertisementModel>();
                bool loaded = false;
                ads.OnAdvertisementsLoaded += _ => loaded = true;
                scene.Get<AdvertisementController>().LoadAdvertisements();
                Assert.True(PlayerLoop.RunUntil(() => loaded, 10));
                Assert.NotNull(ads.AdvertisementsData.Banner.Texture);
                var content = scene.View("HomeRegisteredView").GetComponentInChildren<UIHomeContent>();
                Assert.Equal(new[] { "Banner", "ButtonLeft", "ButtonMiddle", "ButtonRight" },
                    new[] { content.Banner, content.ButtonLeft, content.ButtonMiddle, content.ButtonRight }
                        .Select(tile => tile.GetComponentInChildren<TMPro.TMP_Text>().text));

                using (var opened = new OpenedUrls())
                {
                    content.Banner.OnPointerClick(null);
                    Assert.Equal(new[] { "https://www.boardquiz.example/banner" }, opened.Urls);
                }
                content.ButtonRight.OnPointerClick(null);
                Assert.True(scene.View("ShopView").IsVisible, "shown:\n" + scene.Screen());
                layout.ButtonRight.Link = webLink;
            }
            finally { scene.Destroy(); }
        }
    }
}
