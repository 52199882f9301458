// The scene, built in code: what Unity's "Main" scene holds for the game, found by reflection over the game assembly.
// One GameObject named after its class for each model (IModel), controller (…Controller), view (UIView) and singleton
// (a static Instance of its own type) of the game, plus ModelsInitializer and the behaviours models and controllers
// name in their fields; classes marked as tests or developer tools are left out. Fields are filled as the scene
// fills them (see Fill), the objects activated (Awake, OnEnable), and every view but SplashView hidden.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Meldaren.Data;
using Meldaren.Models;
using Photon.Pun;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Meldaren.Host
{
    public class Scene
    {
        public static readonly Assembly Game = typeof(IModel).Assembly;

        // Classes the code marks as tests or developer tools: not in the player's scene.
        static readonly Regex DeveloperOnly = new Regex(@"Test(?=[A-Z_.]|$)|Debug|Developer|SROptions|Cheat");

        // Scene references whose name does not follow the class name (field name, "View.field" or "DeclaringClass.field" → object name).
        // SplashView's PlayNewGameView is the registered home: HomeRegisteredView opens the inbox when it comes from "SplashView".
        static readonly Dictionary<string, string> Wiring = new Dictionary<string, string>
        {
            ["PlayNewGameView"] = "HomeRegisteredView",
            ["VirtualBoardView"] = "SelectRemoteQuestionView",  // SegueToVirtualBoardView: ReconnectView's state "SelectRemoteQuestionView" takes it
            ["SelectRingCategory"] = "SelectRingQuestionView",  // SegueToSelectRingCategory: the ring categories (J10)
            ["SelectRingQuestionView.SegueNext"] = "QuestionIntroView",  // a ring category chosen → its intro, which starts the ring game
            ["GoldenQuestionWinView.segueClaimPrizeForm"] = "ClaimPrizeFormOverlay",  // a prize that needs approval: its form
            ["SpinTheWheelView"] = "BonusSpinWheelView",  // SegueToSpinTheWheelView: the spin-the-wheel bonus (J11)
            ["GrabBucksView"] = "BonusPointsGrabView",  // SegueToGrabBucksView: the points-grab bonus
            ["HomeView"] = "HomeRegisteredView",  // segueToHomeView: the home of the registered screens (tabs, setup)
            ["MessagesView"] = "MessageView",     // HomeBaseView.segueToMessagesView: the one message screen
            ["JoinGameView"] = "SelectRemotePlayerView",  // segueToJoinGameView: after joining a room, J3 (segueToJoinGameOverlay is the code form)
            ["RegisterGameView.SegueBack"] = "HomeUnregisteredView",  // the registration form closes back to the unregistered home
            ["HomeUnregisteredView.segueToJoinGameOverlay"] = "UnregisteredJoinGameOverlayView",  // its join: the code form with the agreement toggle
            ["IntroQuestionView"] = "QuestionIntroView",  // ReconnectView.SegueToIntroQuestionView, cast to QuestionIntroView there
            ["AddNewPlayer"] = "EditProfileView",  // SegueToAddNewPlayer: the player form (EditTeamView, PlayersView, SelectPlayersView)
            ["AddNewTeam"] = "EditTeamView",  // SelectTeamsView.SegueToAddNewTeam: the team form
            ["SelectPlayersView.SegueNext"] = "SelectCategoriesView",  // J4: players chosen → categories
            ["SelectTeamsView.SegueNext"] = "SelectCategoriesView",
            ["SelectQuestionView.SegueNext"] = "QuestionIntroView",  // J6: a category chosen → its intro
            ["SelectRemoteQuestionView.SegueNext"] = "QuestionIntroView",  // J7: the virtual board's category chosen → its intro
            ["Leaderboasrd"] = "LeaderboardView",  // SeguetoLeaderboasrdView (the code's spelling): the round's end, J12
            ["SettingsView.segueToSoundSettings"] = "SoundSettingsOverlayView",  // a game view's sound button: the overlay it hides and listens to
            ["SelectRemoteQuestionView.SegueBack"] = "SelectQuestionView",  // the virtual board's back: the category choice, also when the leaderboard opened it
        };

        // Segues that open over the view performing them, which stays shown and listening beneath (besides overlays:
        // …Overlay, …OverlayView, …PopupView), by "View.field" or by target: the bonus games the question intro waits for
        // (it handles their end; a bonus view hides it by hand; a ring game replaces it, else, left beneath, it would take
        // the final round's answer for its own), the inbox and message the home opens on its messages' events, and the
        // pop-ups whose answer the game view beneath handles.
        static readonly HashSet<string> OpensOver = new HashSet<string>
        {
            "QuestionIntroView.SegueToSpinTheWheelView", "QuestionIntroView.SegueToJackpotView", "QuestionIntroView.SegueToQuizBombView",
            "QuestionIntroView.SegueToPitfallView", "QuestionIntroView.SegueToGrabBucksView",
            "HomeRegisteredView.segueToInboxView", "HomeRegisteredView.segueToMessagesView",
            "HomeUnregisteredView.segueToInboxView", "HomeUnregisteredView.segueToMessagesView",
            "SelectBoardTypeView", "TimesUpView", "RollADiceView",
            "LicenseKeyPopup",  // the licence overlay's help pop-up: it closes back to the overlay
        };

        // The homes: the screens opened from a home cover it, and it appears again once they are gone (the game's
        // screens go back to it by dismissing themselves).
        static readonly string[] Homes = { "HomeRegisteredView", "HomeUnregisteredView", "HomePlayNewGameView" };

        static UISegue.Presentation Presentation(Component holder, string field, UIView target)
        {
            var source = holder.GetComponentInParent<UIView>(true)?.name;
            if (OpensOver.Contains(source + "." + field)
                || target != null && (Regex.IsMatch(target.name, "(Overlay|OverlayView|PopupView)$") || OpensOver.Contains(target.name)))
                return UISegue.Presentation.Over;
            return Homes.Contains(source) ? UISegue.Presentation.Cover : UISegue.Presentation.Replace;
        }

        // Lists a widget's prefab holds, by "Class.field" (wherever the class sits): that many parts, each a child
        // carrying the component the list names (or a blank sprite).
        static readonly Dictionary<string, int> Parts = new Dictionary<string, int>
        {
            ["UIUserFooter.PlayersPictures"] = 6,  // a picture for each player of a team (up to six)
            ["UIUserFooter.PlayerPictureMasks"] = 6,
            ["UIDice.Results"] = 7,  // the die's faces: none yet, then 1 … 6
            ["UINewTurnOverlay.players"] = 6,  // the turn overlay's pictures of a team's players
            ["RollADiceView.diceResults"] = 7,
            ["UIAssists.separators"] = 2,  // between the three badges
            ["RingMultipleChoiceTextView.answerButtons"] = 6,  // a button for each option (the ring questions give six)
            ["RingMultipleChoiceImagesView.answerButtons"] = 8,  // eight pictures (the view reveals buttons 0 … 7)
            ["UIDragAndOrder.DragOptions"] = 4,  // four options to put in order
            ["UIDragAndMatch.DragOptions"] = 4,  // four options, each matched to one of four places
            ["UIDragAndMatch.DropArea"] = 4,
            ["UIDragAndMatchAnswersAnimation.roots"] = 4,  // the four matches the view reveals
            ["UIDragAndMatchAnswersAnimation.items"] = 4,
            ["UIDragAndMatchAnswersAnimation.labels"] = 4,
            ["UIRings.Rings"] = 6,  // a slot for each of the six rings
            ["UIRingsWonAnimation.rings"] = 6,
            ["BonusJackpotView.reels"] = 3,  // the jackpot's three reels
            ["UIJackpotSymbolReward.symbols"] = 3,  // a jackpot reward: its symbol three times, as on the reels
            ["LeaderboardView.PlayerPodiums"] = 6,  // a podium for each player (up to six)
            ["WinningView.Podiums"] = 3,  // the first three
            ["NewGameSetupView.statesLayouts"] = 4,  // a layout for each setup step (GameSetup.State)
            ["FinalRoundQuestionView.answerButtons"] = 2,  // the final round's two answers
            ["FinalRoundQuestionView.correctAnswers"] = 10,  // a mark for each question of a final round (ten at most)
            ["SelectRemoteQuestionView.BoardStartsPos"] = 6,  // where each player's piece waits before its first move
        };

        static readonly object[] AnswerNames = { "A", "B", "C", "D" };  // the answers' letters the questions name
        static readonly object[] Geniuses = Enum.GetValues(typeof(CharacterData.CharacterName)).Cast<object>()
            .Where(id => (CharacterData.CharacterName)id != CharacterData.CharacterName.Unselected).ToArray();
        static readonly string[] RingColours = { Constants.RING_GREEN, Constants.RING_ORANGE, Constants.RING_BLUE,
            Constants.RING_PURPLE, Constants.RING_RED, Constants.RING_YELLOW };  // the colours of categories 0 … 5 (GameModel)

        // The virtual board's buttons, in the order of BoardData's spaces: the space's kind (VirtualBoardData.BoardType)
        // and its colour, which picks the game's category of that colour (Constants.COLOR_*, as the game colours its six
        // categories); a ring space's ring colour is that colour's name (Constants.RING_*).
        static readonly string[][] BoardButtons = new[]
        {
            "pink Green", "pink Orange", "RINGGREEN Green", "pink Blue", "RANDOM",
            "red_white Purple", "red_white Red", "RINGORANGE Orange", "red_white Yellow", "RESETPOSITIONBONUS",
            "rainbow Green", "rainbow Orange", "RINGBLUE Blue", "rainbow Blue", "RANDOM",
            "orange_black Purple", "orange_black Red", "RINGPURPLE Purple", "orange_black Yellow", "RESETPOSITIONBONUS",
            "yellow_purple_green Green", "yellow_purple_green Orange", "RINGRED Red", "yellow_purple_green Blue", "RANDOM",
            "blue_red_black Purple", "blue_red_black Red", "RINGYELLOW Yellow", "blue_red_black Yellow", "RESETPOSITIONBONUS",
        }.Select(space => space.Split(' ')).ToArray();

        static Color32 CategoryColour(string colour) => colour == null ? default : (Color32)typeof(Constants).GetField("COLOR_" + colour.ToUpperInvariant()).GetValue(null);

        // The values a prefab gives its parts, by "Class.field" (a list of Parts or ObjectLists, or one listed only
        // here: as many parts as values) and the member each sets ("a.b" through a field; none: the value is the part).
        static readonly (string List, string Member, object[] Values)[] PartValues =
        {
            ("QuestionView.Answers", "ButtonName", AnswerNames),
            ("ControllerView.answerButtons", "ButtonName", AnswerNames),
            ("GoldenQuestionView.answers", "ButtonName", AnswerNames),
            ("FinalRoundQuestionView.answerButtons", "ButtonName", new object[] { "A", "B" }),
            ("BonusPitfallView.answerButtons", "Answer", new object[] { "A", "B" }),
            ("RingSingleChoiceTextView.answerButtons", "ButtonName", new object[] { "0", "1", "2", "3" }),  // the option's index
            ("UIDragAndOrder.DropArea", "dragAndDrop.Id", new object[] { 0, 1, 2, 3 }),  // the place in the order
            ("UIAssists.assists", "Type", new object[] { Constants.ASSIST_EXTRA_TIME, Constants.ASSIST_SKIP, Constants.ASSIST_HALFHALF }),
            ("SelectRingQuestionView.CategoryButtons", "Color", RingColours),
            ("SelectQuestionView.CategoryButtons", "isActive", Enumerable.Repeat((object)true, 6).ToArray()),  // the six category buttons, in the game's category order, saved active
            ("SelectRemoteQuestionView.CategoryButtons", "IsVirtualBoardButton", Enumerable.Repeat((object)true, 6).ToArray()),  // the board's six, in that order
            ("ChooseCharacterView.geniusButtons", "Id", Geniuses),
            ("GeniusesView.geniuses", "Id", Geniuses),
            ("UISpinWheel.PieceColorCodes", null, RingColours.Select(colour => (object)(Color)CategoryColour(colour)).ToArray()),  // the slices' colours
            ("SelectRemoteQuestionView.VirtualBoardCategoryButtons", "Type", BoardButtons.Select(s => (object)Enum.Parse<VirtualBoardData.BoardType>(s[0])).ToArray()),
            ("SelectRemoteQuestionView.VirtualBoardCategoryButtons", "color", BoardButtons.Select(s => (object)CategoryColour(s.ElementAtOrDefault(1))).ToArray()),
            ("SelectRemoteQuestionView.VirtualBoardCategoryButtons", "ringColor", BoardButtons.Select(s => (object)(s[0].StartsWith("RING") ? s[1] : "")).ToArray()),
        };

        // What the prefab sets on the widget a field holds, by "Class.field": a property and its value (of the widget, or
        // else of a component beside it: the text a LinkOpener sits on; a GameObject's: its text, a hint's).
        static readonly (string Field, string Member, object Value)[] Settings =
        {
            ("RegisterGameView.linkOpener", "text", "I have read and accept the <link=\"UserAgreement\">User Agreement</link>"),  // its link opens the agreement, the rest ticks the box
            ("LicenseKeyPopup.linkOpener", "text", "Still can't find it? Visit our <link=\"Help\">Help Centre</link>"),  // its link opens the help page
            ("UnregisteredJoinGameOverlayView.linkOpener", "text", "I have read and accept the <link=\"UserAgreement\">User Agreement</link>"),  // as the registration's
            ("UnregisteredJoinGameOverlayView.errorHint", "text", "Please accept the User Agreement"),  // shown while the join is refused
            ("RegisterGameView.AllowMarketingToggleEmail", "isOn", true),  // on, as the view sets marketing (and resets the toggle)
            ("UIGameDurationSlider.slider", "maxValue", 2f),  // a step for each game length (StandardGameConfig.RingOptions)
            ("UIGameDurationSlider.slider", "wholeNumbers", true),
            ("UITurnTimerSlider.slider", "maxValue", 2f),  // slow, normal, fast (TurnTime.Type)
            ("UITurnTimerSlider.slider", "wholeNumbers", true),
        };

        // The method of its class a slider's onValueChanged calls in the prefab, by "Class.field" (passed the value if it takes one).
        static readonly Dictionary<string, string> SliderCalls = new Dictionary<string, string>
        {
            ["UISliderRange.slider"] = "OnSliderValueChanged",  // the ring's slider moved: its value to the ring game
            ["SoundSettingsView.musicSlider"] = "SetMusicVolume",  // the home's sound sliders: each sets its volume
            ["SoundSettingsView.sfxSlider"] = "SetSFXVolume",
            ["SoundSettingsView.chatSlider"] = "SetVoiceChatVolume",
        };

        // The method of its view a button's onClick calls in the prefab, where the field holds the button's GameObject, by "View.field".
        static readonly Dictionary<string, string> ButtonCalls = new Dictionary<string, string>
        {
            ["WinningView.HomeButton"] = "ButtonNextTapped",  // home: asked to confirm, then the save deleted and the game left
        };

        // The list item a dropdown's prefab holds as its template (TMP_Dropdown.template) where a UIDropdownSelector takes
        // the items' picks, by "View.field": the selector's field. The item (UIDropdownItem, inactive) has its label, and
        // names its dropdown and that selector; a press on the dropdown clones it for each option.
        static readonly Dictionary<string, string> DropdownItems = new Dictionary<string, string>
        {
            ["SelectCategoriesView.filterDropdown"] = "filterDropdownSelector",  // the categories' groups
            ["SelectCategoriesView.sortByDropdown"] = "sortByDropdownSelector",  // their sorts
            ["ShopView.filterDropdown"] = "filterDropdownSelector",
            ["ShopView.sortByDropdown"] = "sortByDropdownSelector",
        };

        static int PartCount(string list) => Parts.TryGetValue(list, out int count) ? count : PartValues.FirstOrDefault(v => v.List == list).Values?.Length ?? 0;

        void AddParts(Component component, string field, System.Collections.IList list, int count)
        {
            var type = list.GetType().GetGenericArguments()[0];
            for (int i = 0; i < count; i++)
                list.Add(type == typeof(GameObject) ? Child(component, field + i)
                    : type == typeof(Sprite) ? Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)
                    : typeof(Component).IsAssignableFrom(type) ? NewChild(component, field + i, type, 0)
                    : Activator.CreateInstance(type));  // a value, set below
            SetPartValues(component.GetType().Name + "." + field, list);
        }

        static void SetPartValues(string listName, System.Collections.IList list)
        {
            foreach (var (_, member, values) in PartValues.Where(v => v.List == listName))
                for (int i = 0; i < list.Count && i < values.Length; i++)
                {
                    if (member == null) { list[i] = values[i]; continue; }
                    object target = list[i];
                    var path = member.Split('.');
                    foreach (var name in path.Take(path.Length - 1))
                        target = AllFields(target.GetType()).First(f => f.Name == name).GetValue(target);
                    AllFields(target.GetType()).First(f => f.Name == path[^1]).SetValue(target, values[i]);
                }
        }

        // Components the scene puts beside a class on its object, which the code finds there.
        static readonly Dictionary<string, Type[]> Beside = new Dictionary<string, Type[]>
        {
            ["RpcDispatcher"] = new[] { typeof(PhotonView) },  // PUN runs an RPC on the components of its PhotonView's object
            ["VoiceModel"] = new[] { typeof(Photon.Voice.Unity.Recorder), typeof(Photon.Voice.Unity.WebRtcAudioDsp) },  // GetComponent<WebRtcAudioDsp>()
            ["HomeRegisteredView"] = new[] { typeof(UDVP.BuildString) },  // GetComponentInChildren<BuildString>()
            ["UICustomTextFormat"] = new[] { typeof(TextMeshProUGUI) },  // GetComponent<TMP_Text>(): the text it formats
            ["TextParticle"] = new[] { typeof(TextMeshProUGUI) },  // GetComponent<TMP_Text>(): the text its letters fly from
            ["UIGenius"] = new[] { typeof(SkinnedMeshRenderer) },  // GetComponentInChildren<SkinnedMeshRenderer>(): the genius's model
        };

        // The ends the views' animations hold, by "View.field" (an Animator, whose default state plays when it is
        // enabled, or a PlayableDirector's timeline): the clip's or timeline's length in seconds, and the view's method
        // that the animation event or signal at its end calls.
        static readonly Dictionary<string, (float length, string method)> AnimationEnds = new Dictionary<string, (float, string)>
        {
            ["HomeUnregisteredView.animator"] = (4f, "OnAnimationCompleted"),  // the lights come on: buttons set, then the saved game rejoined
            ["BonusQuizBombView.winTimeline"] = (3f, "OnEndAnimationCompleted"),  // the bomb's reward or loss shown, then the bonus completes
            ["BonusQuizBombView.loseTimeline"] = (3f, "OnEndAnimationCompleted"),
            ["BonusPitfallView.winTimeline"] = (3f, "OnAnimationCompleted"),  // the fall or the reward shown, then the bonus completes
            ["BonusPitfallView.loseTimeline"] = (3f, "OnAnimationCompleted"),
        };

        // What the addressable prefabs hold besides their class, by the key's folder or stem.
        static readonly Dictionary<string, Action<GameObject>> AddressablePrefabs = new Dictionary<string, Action<GameObject>>
        {
            ["Genius"] = genius =>  // Genius/<Id>.prefab: the genius's model, its material (UIGenius tints it) and animator
            {
                var model = new GameObject("Model");
                model.transform.SetParent(genius.transform, false);
                model.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material((Shader)null);
                genius.GetComponent<Meldaren.UI.UIGenius>().Animator = model.AddComponent<Animator>();
            },
            ["GoldenQuestionButton"] = button =>  // GoldenQuestionButton.prefab: its label, a text with its typewriter
            {
                var label = new GameObject("Label");
                label.transform.SetParent(button.transform, false);
                var golden = button.GetComponent<Meldaren.UI.UIGoldenQuestionButton>();
                AllFields(golden.GetType()).First(f => f.Name == "text").SetValue(golden, label.AddComponent<TextMeshProUGUI>());
                AllFields(golden.GetType()).First(f => f.Name == "label").SetValue(golden, label.AddComponent<Febucci.TextAnimatorForUnity.TypewriterComponent>());
            },
        };

        // Fields that hold a component of the object itself (its own RectTransform), by "Class.field".
        static readonly HashSet<string> OwnComponents = new HashSet<string>
        {
            "UISelectVirtualBoardCategoryButton.Rect",  // a space's cell, whose button the board finds on it
        };

        // Parts whose fields the prefab links to the widgets of the same name on the view they sit on, by class.
        static readonly HashSet<string> ViewLinked = new HashSet<string>
        {
            "SupportViewErrorHints",  // the hints read the support form's own inputs and dropdowns
        };

        // The cell prefabs the scene's lists hold (UIList.Prototypes), by "View.field" (or "Class.field" of a part): each
        // an inactive child of the list, its fields filled as the scene fills them.
        static readonly Dictionary<string, Type[]> ListCells = new Dictionary<string, Type[]>
        {
            ["SelectRegionView.flags"] = new[] { typeof(Meldaren.UI.UIFlagCell) },
            ["PlayersView.list"] = new[] { typeof(Meldaren.UI.UIPlayerCard), typeof(Meldaren.UI.UITeamCard) },
            ["EditTeamView.PlayersList"] = new[] { typeof(Meldaren.UI.UIEditTeamPlayerCard) },
            ["LeagueTableView.LeagueList"] = new[] { typeof(Meldaren.UI.UILeagueTableCell) },
            ["PurchaseCategoryView.thumbnailList"] = new[] { typeof(Meldaren.UI.UICategoryThumbnail) },
            ["PurchaseCategoryView.multiPackThumbnailList"] = new[] { typeof(Meldaren.UI.UIMultiPackThumbnail) },
            ["PurchaseCategoryView.multiPackCategoriesListLeft"] = new[] { typeof(Meldaren.UI.UIMultiPackCategory) },
            ["PurchaseCategoryView.multiPackCategoriesListRight"] = new[] { typeof(Meldaren.UI.UIMultiPackCategory) },
            ["SelectPlayersView.PlayersList"] = new[] { typeof(Meldaren.UI.UIPlayerCardCell) },
            ["SelectTeamsView.TeamsList"] = new[] { typeof(Meldaren.UI.UITeamCardCell) },
            ["SelectRemotePlayerView.Players"] = new[] { typeof(Meldaren.UI.UIRemotePlayerCell) },
            ["PlayGameView.Players"] = new[] { typeof(Meldaren.UI.UIReadyPlayerCell) },
            ["SelectRemoteQuestionView.Players"] = new[] { typeof(Meldaren.UI.UIUserBoard) },  // the players' pieces on the virtual board
            ["BonusJackpotView.rewardSymbols"] = new[] { typeof(Meldaren.UI.UIJackpotSymbolReward) },  // the jackpot's rewards (a reel's symbols take UIReelSymbol)
            ["UISliderRange.ScaleMeterList"] = new[] { typeof(Meldaren.UI.UIScaleMeter) },  // the slider ring's scale marks
        };

        // Prefabs a GameObject field names, by "Class.field", which the code clones with Instantiate: an object carrying
        // the first component (its fields filled as the scene fills them) and a child for each further one, kept under
        // the inactive "Prefabs" object.
        static readonly Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]>
        {
            ["BonusPointsGrabView.UISlot"] = new[] { typeof(Meldaren.UI.UISlot) },  // a coin slot of points grab
            ["UISpinWheel.Piece"] = new[] { typeof(Image) },  // a slice of the wheel, filled and coloured per option
            ["UISpinWheel.Content"] = new[] { typeof(RectTransform), typeof(TextMeshProUGUI) },  // an option's label: its first child's text
        };

        // Lists of objects the scene holds under a view, by "View.field": that many children (the six podiums of a lobby).
        static readonly Dictionary<string, int> ObjectLists = new Dictionary<string, int>
        {
            ["PlayGameView.EmptyPodiums"] = 6,
            ["SelectRemotePlayerView.EmptyPodiums"] = 6,
            ["SelectQuestionView.animatedButtons"] = 6,
        };

        // The player build's version (Unity's bundle version): these sources are the game's 3.5.39 (the messages and
        // upgrades of a version-3 game depend on it).
        const string Version = "3.5.39";

        public readonly Dictionary<Type, Component> Objects = new Dictionary<Type, Component>();
        public readonly List<UIView> Views = new List<UIView>();
        readonly List<GameObject> roots = new List<GameObject>();

        // Builds the scene for a device: MELDAREN_DEVICE is set before anything of Unity's stand-in is touched.
        public static Scene Build(string device = "tv")
        {
            Environment.SetEnvironmentVariable("MELDAREN_DEVICE", device);
            Application.version = Version;
            var scene = new Scene();
            scene.Create();
            return scene;
        }

        public T Get<T>() where T : Component => Objects.TryGetValue(typeof(T), out var c) ? (T)c : null;

        public UIView View(string name) => Views.FirstOrDefault(v => string.Equals(v.name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerable<UIView> VisibleViews => Views.Where(v => v != null && v.IsVisible);

        void Create()
        {
            Assets.Clear();
            var types = Game.GetTypes()
                .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .Where(t => Kind(t) < 4 && !DeveloperOnly.IsMatch(t.FullName))
                .OrderBy(t => Kind(t)).ThenBy(t => t.FullName, StringComparer.Ordinal).ToList();
            types.AddRange(Shared(types));

            CallRuntimeInitializers(before: true);
            foreach (var prefab in AddressablePrefabs)
                UnityEngine.AddressableAssets.Addressables.Register(prefab.Key, prefab.Value);
            roots.Add(new GameObject("EventSystem", typeof(EventSystem)));

            // Objects first, inactive, so that every field can point at any of them before Awake runs.
            foreach (var type in types)
            {
                var go = new GameObject(type.Name);
                go.SetActive(false);
                if (typeof(UIView).IsAssignableFrom(type)) { go.AddComponent<RectTransform>(); go.AddComponent<Canvas>(); }  // a view is a canvas of the screen
                roots.Add(go);
                Objects[type] = Add(go, type);
                foreach (var beside in Beside.TryGetValue(type.Name, out var extra) ? extra : Type.EmptyTypes)
                    Add(go, beside);
                if (typeof(MonoBehaviourPun).IsAssignableFrom(type) && !typeof(MonoBehaviourPunCallbacks).IsAssignableFrom(type))
                    Add(go, typeof(PhotonView));  // a model that sends its own RPCs (photonView.RPC) carries its PhotonView
                if (Objects[type] is UIView view) Views.Add(view);
            }
            foreach (var component in Objects.Values.ToList())
                Fill(component, 0);
            foreach (var cells in ListCells)
                AddCells(cells.Key, cells.Value);
            foreach (var objects in ObjectLists)
                AddObjects(objects.Key, objects.Value);
            GiveListsTheirCells();
            foreach (var item in DropdownItems)
                AddDropdownItem(item.Key, item.Value);
            foreach (var end in AnimationEnds)
                HookAnimationEnd(end.Key, end.Value.length, end.Value.method);

            var initializer = Objects.Values.OfType<ModelsInitializer>().FirstOrDefault();
            if (initializer != null)
                initializer.Models = Objects.Values.Where(c => c is IModel).Select(c => c.gameObject).ToList();

            // Awake/OnEnable of everything, then the views the player does not see yet are hidden (their objects stay
            // active, as the framework keeps them).
            foreach (var component in Objects.Values)
                component.gameObject.SetActive(true);
            foreach (var view in Views)
                if (view.name != "SplashView") view.SetVisible(false);

            CallRuntimeInitializers(before: false);
        }

        void AddObjects(string viewField, int count)
        {
            var parts = viewField.Split('.');
            var view = View(parts[0]);
            var list = view == null ? null : SerializedFields(view.GetType()).FirstOrDefault(f => f.Name == parts[1])?.GetValue(view) as System.Collections.IList;
            var type = list?.GetType().GetGenericArguments().FirstOrDefault();
            for (int i = 0; type != null && i < count; i++)  // a child each, carrying the component a list of components names
                list.Add(type == typeof(GameObject) ? Child(view, parts[1] + i) : NewChild(view, parts[1] + i, type, 0));
            if (list != null) SetPartValues(viewField, list);
        }

        void AddDropdownItem(string viewField, string selectorField)
        {
            var parts = viewField.Split('.');
            var view = View(parts[0]);
            var dropdown = (TMP_Dropdown)SerializedFields(view.GetType()).First(f => f.Name == parts[1]).GetValue(view);
            var go = Child(dropdown, "Item");
            go.SetActive(false);
            var item = go.AddComponent<Meldaren.UI.UIDropdownItem>();
            var label = Child(item, "Item Label").AddComponent<TextMeshProUGUI>();
            foreach (var (field, value) in new (string, object)[] { ("dropdown", dropdown), ("label", label),
                         ("dropdownSelector", SerializedFields(view.GetType()).First(f => f.Name == selectorField).GetValue(view)) })
                AllFields(item.GetType()).First(f => f.Name == field).SetValue(item, value);
            dropdown.template = go.GetComponent<RectTransform>();
            dropdown.itemText = label;
        }

        void HookAnimationEnd(string viewField, float length, string method)
        {
            var parts = viewField.Split('.');
            var view = View(parts[0]);
            var end = (Action)Delegate.CreateDelegate(typeof(Action), view, method);
            switch (SerializedFields(view.GetType()).First(f => f.Name == parts[1]).GetValue(view))
            {
                case Animator animator: animator.defaultClipLength = length; animator.defaultClipEnd += end; break;
                case UnityEngine.Playables.PlayableDirector timeline: timeline.duration = length; timeline.endSignal += end; break;
            }
        }

        void AddCells(string viewField, Type[] cells)
        {
            var parts = viewField.Split('.');
            var holder = (Component)View(parts[0]) ?? roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(c => c.GetType().Name == parts[0]);
            var list = holder == null ? null : SerializedFields(holder.GetType()).FirstOrDefault(f => f.Name == parts[1])?.GetValue(holder) as UIList;
            if (list == null) return;
            foreach (var type in cells)
            {
                var cell = NewChild(list, type.Name, type, 0);
                cell.gameObject.SetActive(false);
                list.Prototypes.Add((MonoBehaviour)cell);
            }
        }

        // The other lists (not in ListCells): their Prototypes are prefabs, one cell of each list-cell class (IListCell)
        // of the game, made once, inactive; each list takes the first whose data type fits its items (UIList.GetPrototype).
        void GiveListsTheirCells()
        {
            var lists = roots.SelectMany(r => r.GetComponentsInChildren<UIList>(true)).Where(l => l.Prototypes.Count == 0).ToList();
            if (lists.Count == 0) return;
            var holder = PrefabHolder;
            var cells = Game.GetTypes()
                .Where(t => typeof(IListCell).IsAssignableFrom(t) && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !DeveloperOnly.IsMatch(t.FullName))
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .Select(t => (MonoBehaviour)NewChild(holder, t.Name, t, 0)).ToList();
            foreach (var list in lists) list.Prototypes.AddRange(cells);
        }

        GameObject Prefab(string name, Type[] components)
        {
            var prefab = NewChild(PrefabHolder, name, components[0], 0).gameObject;
            foreach (var type in components.Skip(1))
                NewChild(prefab.transform, type.Name, type, 0);
            return prefab;
        }

        RectTransform prefabHolder;

        RectTransform PrefabHolder
        {
            get
            {
                if (prefabHolder != null) return prefabHolder;
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                roots.Add(prefabs);
                return prefabHolder = prefabs.AddComponent<RectTransform>();
            }
        }

        // 0 model, 1 controller, 2 singleton, 3 view, 4 not in the scene.
        static int Kind(Type t)
        {
            if (typeof(IModel).IsAssignableFrom(t) || t == typeof(ModelsInitializer)) return 0;
            if (t.Name.EndsWith("Controller")) return 1;
            if (typeof(UIView).IsAssignableFrom(t)) return 3;
            var instance = (MemberInfo)t.GetField("Instance", BindingFlags.Public | BindingFlags.Static)
                           ?? t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
            if (instance is FieldInfo f && f.FieldType == t || instance is PropertyInfo p && p.PropertyType == t) return 2;
            return 4;
        }

        // The game's other behaviours that models and controllers name in their fields (RpcDispatcher, QuestionsModel …):
        // objects the scene holds once, beside them; not one a class holds in several fields (VideoModel's video players):
        // each of those is its own.
        static IEnumerable<Type> Shared(List<Type> types) => types
            .Where(t => !typeof(UIView).IsAssignableFrom(t))
            .SelectMany(t => SerializedFields(t).GroupBy(f => f.FieldType).Where(g => g.Count() == 1).Select(g => g.Key))
            .Where(ft => ft.Assembly == Game && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && !types.Contains(ft)
                         && !DeveloperOnly.IsMatch(ft.FullName))
            .Distinct().OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();

        // AddComponent with the components a [RequireComponent] asks for.
        static Component Add(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) go.AddComponent(t);
            return go.GetComponent(type) ?? go.AddComponent(type);
        }

        // Fills the fields Unity serializes (public or [SerializeField]) as a scene would: a component field gets the
        // one the scene puts beside it (Beside), else the scene object of that type, else a new child carrying a
        // component of that type; a GameObject field gets a child.
        void Fill(Component component, int depth)
        {
            foreach (var field in SerializedFields(component.GetType()))
            {
                var type = field.FieldType;
                bool set = IsSet(field.GetValue(component));  // by the class itself: then only its list's parts are added
                object value = set ? field.GetValue(component) as System.Collections.IList : Empty(type, 0);
                if (set || value != null) { }
                else if (type == typeof(GameObject))
                    value = Prefabs.TryGetValue(component.GetType().Name + "." + field.Name, out var prefab)
                        ? Prefab(field.Name, prefab) : Child(component, field.Name);
                else if (ViewLinked.Contains(component.GetType().Name) && component.GetComponentInParent<UIView>(true) is UIView view
                         && SerializedFields(view.GetType()).FirstOrDefault(f => f.Name == field.Name && f.FieldType == type) is FieldInfo linked)
                    value = linked.GetValue(view);
                else if (OwnComponents.Contains(component.GetType().Name + "." + field.Name))
                    value = component.GetComponent(type) ?? component.gameObject.AddComponent(type);
                else if (typeof(Component).IsAssignableFrom(type))
                    value = (Beside.Values.Any(b => b.Contains(type)) ? component.GetComponent(type) : null)
                            ?? SceneObject(type, field.Name, out bool inScene)
                            ?? (inScene ? null : NewChild(component, field.Name, type, depth));

                if (value != null && !set) field.SetValue(component, value);
                if (value is System.Collections.IList parts && parts.Count == 0 && PartCount(component.GetType().Name + "." + field.Name) is int count && count > 0)
                    AddParts(component, field.Name, parts, count);
                foreach (var (_, member, setting) in Settings.Where(x => x.Field == component.GetType().Name + "." + field.Name))
                {
                    var widget = value is GameObject hint ? hint.AddComponent<TextMeshProUGUI>()
                        : value.GetType().GetProperty(member) != null ? value : ((Component)value).GetComponents<Component>().First(c => c.GetType().GetProperty(member) != null);
                    widget.GetType().GetProperty(member).SetValue(widget, setting);
                }
                if (SliderCalls.TryGetValue(component.GetType().Name + "." + field.Name, out var call) && component.GetType().GetMethod(call) is MethodInfo method)
                    ((Slider)value).onValueChanged.AddListener(v => method.Invoke(component, method.GetParameters().Length == 0 ? null : new object[] { v }));  // the slider's value where the method takes one
                if (ButtonCalls.TryGetValue(component.GetType().Name + "." + field.Name, out var tapped) && component.GetType().GetMethod(tapped) is MethodInfo handler)
                    ((GameObject)value).AddComponent<Button>().onClick.AddListener(() => handler.Invoke(component, null));
                if (value is UISegue segue)
                {
                    segue.targetView = Wiring.TryGetValue(component.name + "." + field.Name, out var wired)
                                       || Wiring.TryGetValue(field.DeclaringType.Name + "." + field.Name, out wired) ? View(wired) : SegueTarget(field.Name);
                    segue.presentation = Presentation(component, field.Name, segue.targetView);
                }
            }
        }

        static bool IsSet(object value) => value is Object o ? o != null : value != null;

        // What Unity's serializer never leaves null: "" for a string, an empty list or array, a new object of the
        // game's (or Unity's) [Serializable] classes; and the assets the scene names: a ScriptableObject (see Load)
        // or a new AudioMixer. Else null.
        static readonly Dictionary<Type, ScriptableObject> Assets = new Dictionary<Type, ScriptableObject>();

        // An asset: a new instance, filled from its data file when the game ships one (Assets/<name>.asset.json in the
        // build output, named as CreateAssetMenu names the asset) as Unity reads a serialized asset.
        static ScriptableObject Load(Type type)
        {
            var asset = ScriptableObject.CreateInstance(type);
            var file = Path.Combine(AppContext.BaseDirectory, "Assets", (type.GetCustomAttribute<CreateAssetMenuAttribute>()?.fileName ?? type.Name) + ".asset.json");
            if (File.Exists(file)) Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(file), asset, AssetSettings);
            if (asset is BoardData board) Join(board);
            return asset;
        }

        // A sprite the asset names ({"name": …}) is a blank placeholder; the other fields are read as Unity reads them.
        static readonly Newtonsoft.Json.JsonSerializerSettings AssetSettings = new Newtonsoft.Json.JsonSerializerSettings
        {
            Converters = { new BlankArt() }, ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace
        };

        class BlankArt : Newtonsoft.Json.JsonConverter<Sprite>
        {
            public override bool CanWrite => false;
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, Sprite value, Newtonsoft.Json.JsonSerializer serializer) => throw new NotSupportedException();
            public override Sprite ReadJson(Newtonsoft.Json.JsonReader reader, Type type, Sprite existing, bool hasExisting, Newtonsoft.Json.JsonSerializer serializer)
            {
                var art = Newtonsoft.Json.Linq.JToken.Load(reader);
                if (art.Type == Newtonsoft.Json.Linq.JTokenType.Null) return null;
                var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                sprite.name = (string)art["name"];
                return sprite;
            }
        }

        // The board's spaces are assets that reference each other; its file writes a reference to a space as
        // {"Index": n}, here the board's space of that Index.
        static void Join(BoardData board)
        {
            BoardSpace Space(BoardSpace reference) => reference == null ? null : board.BoardSpaces.Find(s => s.Index == reference.Index);
            board.DefaultSpace = Space(board.DefaultSpace);
            foreach (var space in board.BoardSpaces) space.Connections = space.Connections.ConvertAll(Space);
        }

        static object Empty(Type type, int depth)
        {
            object value = null;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(UnityEngine.Audio.AudioMixer)) return new UnityEngine.Audio.AudioMixer();
            if (depth > 4) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                if (Assets.TryGetValue(type, out var asset)) return asset;  // one asset, whichever fields name it
                value = Assets[type] = Load(type);
            }
            else if ((type.Assembly == Game || type.Assembly == typeof(Object).Assembly) && type.IsClass && type.IsSerializable
                     && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
                     && type.GetConstructor(Type.EmptyTypes) != null)
                value = Activator.CreateInstance(type);
            if (value != null)
                foreach (var field in SerializedFields(type))
                    if (!IsSet(field.GetValue(value)) && Empty(field.FieldType, depth + 1) is object inner) field.SetValue(value, inner);
            return value;
        }

        // An asset's data file (<Type>.asset.json beside its class, in the game assembly), read into it as Unity loads a
        // serialized asset; the art it names (a sprite) is a blank placeholder.
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly)
                        yield return f;
        }

        // The scene object for a field: the one its name picks (XView for X too), else the one of exactly its type,
        // else the only one of its type. Null when none exists (a child is made) or when several fit and the name
        // picks none (a reference the code sets at run time: BackView, targetView …).
        Component SceneObject(Type type, string fieldName, out bool found)
        {
            var candidates = Objects.Values.Where(type.IsInstanceOfType).ToList();
            found = candidates.Count > 0;
            var names = new[] { fieldName, fieldName + "View" }.Select(n => Wiring.TryGetValue(n, out var wired) ? wired : n);
            return names.Select(n => candidates.FirstOrDefault(c => string.Equals(c.name, n, StringComparison.OrdinalIgnoreCase)))
                        .FirstOrDefault(c => c != null)
                   ?? (Objects.TryGetValue(type, out var exact) ? exact : null)
                   ?? (candidates.Count == 1 ? candidates[0] : null);
        }

        // segueToX / SegueToXView / SeguetoX → the view XView (or X), else the one view named X… or …XView
        // (segueToJoinGameOverlay → JoinGameOverlayView, SegueToQuizBombView → BonusQuizBombView); the others
        // (SegueBack, NextViewSegue …) get their target at run time.
        UIView SegueTarget(string fieldName)
        {
            var m = Regex.Match(fieldName, "^segue_?to_?(.+?)(View)?$", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            var x = m.Groups[1].Value;
            if (SceneObject(typeof(UIView), x, out _) is UIView view) return view;
            var near = Views.Where(v => v.name.StartsWith(x, StringComparison.OrdinalIgnoreCase)
                                        || v.name.EndsWith(x + "View", StringComparison.OrdinalIgnoreCase)).ToList();
            return near.Count == 1 ? near[0] : null;
        }

        Component NewChild(Component parent, string name, Type type, int depth)
        {
            if (type.IsAbstract || type.IsGenericTypeDefinition || type == typeof(Component) || depth > 3) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                var go = Child(parent, name);
                return type == typeof(RectTransform) ? go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>() : go.transform;
            }
            var child = Add(Child(parent, name), type);
            foreach (var beside in Beside.TryGetValue(type.Name, out var extra) ? extra : Type.EmptyTypes)
                Add(child.gameObject, beside);
            if (type.Assembly == Game) Fill(child, depth + 1);
            return child;
        }

        // Under a view (a RectTransform on a canvas) every object is a RectTransform, as in Unity's UI.
        static GameObject Child(Component parent, string name)
        {
            var go = new GameObject(name);
            if (parent.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // [RuntimeInitializeOnLoadMethod] statics: Unity calls them around the first scene load.
        static void CallRuntimeInitializers(bool before)
        {
            foreach (var method in Game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute == null || (attribute.loadType != RuntimeInitializeLoadType.AfterSceneLoad) != before) continue;
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        // Shows a view by a UISegue from the source (or from no view): the source hidden, the view activated,
        // ViewWillAppear(source), ViewAppeared.
        public void Show(UIView view, UIView source = null)
        {
            var holder = source != null ? source.gameObject : new GameObject("Segue");
            var segue = holder.AddComponent<UISegue>();
            segue.targetView = view;
            segue.Perform();
            Object.DestroyImmediate(source != null ? segue : (Object)holder);
        }

        // A tap on a shown view, one line. "View.Method args" calls the view's public method as its button would.
        // "View.a.b …" follows fields (public or not) from the view, then acts on what it reaches: "… text" types into
        // an input field, "… N" picks a dropdown's N-th option and "… 0.5" sets a slider (each raising its change
        // event), "…" alone presses a widget (pointer down, up, click, as Unity's event system sends them), "… N" on a
        // list or UIList takes its N-th member or cell, and after it "field …" follows a field of that member's
        // components and "Method args" calls that method on it; a last name that is a public method calls it there;
        // "… words" on a text presses on those words of it. Returns what went wrong, or null.
        public string Tap(string line)
        {
            var m = Regex.Match(line.Trim(), @"^(\w+)((?:\.\w+)+)\s*(.*)$");
            if (!m.Success) return "say View.Method args or View.field text";
            var view = View(m.Groups[1].Value);
            if (view == null) return "no view " + m.Groups[1].Value;
            if (!view.IsVisible) return view.name + " is not shown";
            var path = m.Groups[2].Value.Substring(1).Split('.');
            object target = view;
            for (int i = 0; i < path.Length; i++)
            {
                var field = AllFields(target.GetType()).OrderBy(f => f.Name != path[i]).FirstOrDefault(f => string.Equals(f.Name, path[i], StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    return i == path.Length - 1 ? Call(view, target, path[i], m.Groups[3].Value) : $"no field {path[i]} on {target.GetType().Name}";
                target = field.GetValue(target);
                if (!IsSet(target)) return path[i] + " is not set";
            }
            return Act(view, target, m.Groups[3].Value);
        }

        string Act(UIView view, object target, string rest)
        {
            var words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string next = words.Length > 1 ? words[1] : "";
            int index = words.Length > 0 && int.TryParse(words[0], out int n) ? n : -1;
            switch (target)
            {
                case TMP_InputField tmp:
                    tmp.onSelect.Invoke(tmp.text); tmp.text = rest; tmp.onEndEdit.Invoke(rest); tmp.onDeselect.Invoke(rest);
                    return null;
                case InputField input:
                    input.text = rest; input.onEndEdit.Invoke(rest);
                    return null;
                case TMP_Dropdown dropdown when index >= 0 && index < dropdown.options.Count:
                    dropdown.value = index;
                    return null;
                case Slider slider when float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value):
                    slider.value = value;
                    return null;
                case UIList list when index >= 0 && index < list.Cells.Count:
                    return Act(view, list.Cells[index], next);
                case System.Collections.IList list when index >= 0 && index < list.Count:
                    return Act(view, list[index], next);
                case Component component when words.Length > 1 && words[0] == "onto":
                    return Drag(component.gameObject, Find(view, next));
                case Component component when rest.Length == 0:
                    return Press(component.gameObject);
                case GameObject go when rest.Length == 0:
                    return Press(go);
            }
            if (words.Length == 0) return "can't press a " + target.GetType().Name;
            // A member's field (of one of its object's components) to follow, or its public method to call.
            var holders = target is Component c ? c.GetComponents<Component>() : target is GameObject g ? g.GetComponents<Component>() : new[] { target };
            foreach (var holder in holders)
            {
                var field = AllFields(holder.GetType()).OrderBy(f => f.Name != words[0]).FirstOrDefault(f => string.Equals(f.Name, words[0], StringComparison.OrdinalIgnoreCase));
                if (field != null) return IsSet(field.GetValue(holder)) ? Act(view, field.GetValue(holder), next) : words[0] + " is not set";
                if (holder.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Any(x => string.Equals(x.Name, words[0], StringComparison.OrdinalIgnoreCase)))
                    return Call(view, holder, words[0], next);
            }
            // "… words" on a text: a press on those words where the text lays them out (a link there takes it).
            if (target is Component shown && shown.GetComponent<TMP_Text>() is TMP_Text text && WordsAt(text, rest) is Vector3 point)
                return Press(shown.gameObject, point);
            return $"can't do \"{rest}\" on {target.GetType().Name}";
        }

        // The middle of the first letter of the words in the text's layout (its tags left out), in world space; else null.
        static Vector3? WordsAt(TMP_Text text, string words)
        {
            int i = Regex.Replace(text.text, "<[^<>]*>", "").IndexOf(words, StringComparison.Ordinal);
            if (i < 0 || i >= text.textInfo.characterInfo.Length) return null;
            var letter = text.textInfo.characterInfo[i];
            return text.transform.TransformPoint((letter.topLeft + letter.bottomRight) / 2f);
        }

        // A press as Unity's event system sends it: pointer down, up and click, each to the components of the nearest
        // object (this one or above) that handles it, at a point if given. Only an active object can be pressed.
        static string Press(GameObject go, Vector3 position = default)
        {
            if (!go.activeInHierarchy) return go.name + " is not shown";
            var data = new PointerEventData(EventSystem.current) { position = position };
            int handled = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data)) + Send<IPointerUpHandler>(go, h => h.OnPointerUp(data))
                          + Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            return handled > 0 ? null : "nothing on " + go.name + " takes a press";
        }

        // A drag as the event system sends it: begin on the dragged object, drop on the target, end on the dragged one.
        static string Drag(GameObject drag, GameObject drop)
        {
            if (drop == null || !drop.activeInHierarchy) return "nothing shown to drop onto";
            var data = new PointerEventData(EventSystem.current) { pointerDrag = drag };
            if (Send<IBeginDragHandler>(drag, h => h.OnBeginDrag(data)) == 0) return "nothing on " + drag.name + " takes a drag";
            Send<IDropHandler>(drop, h => h.OnDrop(data));
            Send<IEndDragHandler>(drag, h => h.OnEndDrag(data));
            return null;
        }

        // The object that a path of fields from the view, and a list index after it, reaches ("a.b N").
        static GameObject Find(object target, string path)
        {
            var words = path.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (var name in words[0].Split('.'))
                target = target == null ? null : AllFields(target.GetType()).FirstOrDefault(f => f.Name == name)?.GetValue(target);
            if (words.Length > 1 && target is System.Collections.IList list && int.TryParse(words[1], out int i) && i < list.Count) target = list[i];
            return (target as Component)?.gameObject ?? target as GameObject;
        }

        static int Send<T>(GameObject go, Action<T> handle)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<Component>().OfType<T>().ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) handle(h);
                return handlers.Count;
            }
            return 0;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // A public method called as a button calls it: a string parameter takes the rest of the line, a component
        // parameter the shown one with that text.
        static string Call(UIView view, object target, string member, string rest)
        {
            var args = rest.Length == 0 ? new string[0] : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (var method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                         .Where(x => string.Equals(x.Name, member, StringComparison.OrdinalIgnoreCase)))
            {
                var parameters = method.GetParameters();
                var values = parameters.Length == 1 && (parameters[0].ParameterType == typeof(string) || typeof(Component).IsAssignableFrom(parameters[0].ParameterType))
                    ? new[] { rest } : args;
                if (parameters.Length != values.Length) continue;
                var converted = parameters.Select((p, i) => typeof(Component).IsAssignableFrom(p.ParameterType) ? Shown(view, p.ParameterType, values[i]) : Convert(values[i], p.ParameterType)).ToArray();
                if (converted.Contains(null)) return $"no {parameters[0].ParameterType.Name} showing \"{rest}\" on {view.name}";
                try { method.Invoke(target, converted); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return null;
            }
            return $"no public {member} with {args.Length} argument(s) on {target.GetType().Name}";
        }

        // "ModalView.ButtonTapped Yes": the button passed is the shown one (active, under the view) whose text or name is that.
        static Component Shown(UIView view, Type type, string text) => view.GetComponentsInChildren<Component>(false)
            .Where(type.IsInstanceOfType).FirstOrDefault(c => c.name == text || c.GetComponentsInChildren<Component>(false)
                .Any(t => (t is TMP_Text tmp ? tmp.text : t is Text ui ? ui.text : null) == text));

        static object Convert(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        // The visible views and the texts they show (active TMP_Text/Text under each).
        public string Screen()
        {
            var s = new StringBuilder();
            foreach (var view in VisibleViews)
            {
                s.AppendLine("[" + view.name + "]");
                foreach (var text in view.GetComponentsInChildren<Component>(false))
                {
                    var shown = text is TMP_Text tmp ? tmp.text : text is Text t ? t.text : null;
                    if (!string.IsNullOrWhiteSpace(shown)) s.AppendLine("  " + text.name + ": " + shown);
                }
            }
            return s.ToString();
        }

        // Removes what this scene made (tests build one scene after another in one process).
        public void Destroy()
        {
            // The device goes away: its Photon connection (static, shared by the scenes of one process) closes first.
            if (PhotonNetwork.IsConnected)
            {
                PhotonNetwork.Disconnect();
                PlayerLoop.RunUntil(() => PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.Disconnected, 10);
            }
            foreach (var go in roots)
                if (go != null) Object.DestroyImmediate(go);
        }
    }
}
