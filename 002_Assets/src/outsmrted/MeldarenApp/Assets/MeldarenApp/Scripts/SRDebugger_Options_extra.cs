/*
 * Builds the SRDebugger options tab for this game. A single instance is created after the first
 * scene loads and registered with SRDebugger's options registry, which shows its public properties
 * as editable fields and its public methods as buttons, grouped by the Category attribute. Most
 * setters store the value in a private field and then copy it onto the first matching scene object
 * returned by FindObjectOfType, such as BoostsModel, RingsModel or QuizBombModel. Getters return
 * the stored field, not the scene object's value. Setters that push to a scene object need that
 * object to be loaded when the panel value changes. The question-content flags are only stored
 * here and can be reached through Current.
 */
using SRDebugger;
using Meldaren;
using System.ComponentModel;

using UnityEngine;
using UnityEngine.Scripting;
using SRF;
using SRF.Service;
using Meldaren.Controllers;
using Meldaren.Models;
using UnityEngine.SceneManagement;
using Meldaren.UI;

using Newtonsoft.Json;
using Photon.Chat;
using Meldaren.Data;


/// <summary>
/// Preserve keeps Unity's code stripping from removing members that are reached only through the
/// options panel's reflection.
/// </summary>
[Preserve]
public class SROptions : INotifyPropertyChanged
{
    public enum QuestionSorting {
            NoFilter = 0,
            Audio = 1,
            Video = 2,
            Image =3
        }

    /// <summary>
    /// Slots are one-based: _1 maps to index 0 of the game's category list in SelectedCategoryInfo
    /// and ForceCategoryId, and None (0) means no slot is forced.
    /// </summary>
    public enum ForceCategorySlot {
            None = 0,
            _1 = 1,
            _2 = 2,
            _3 = 3,
            _4 = 4,
            _5 = 5,
            _6 = 6
        }
    
    private Meldaren.Data.QuestionFilter.FilterType questionFilter;
    private bool forceQuestionVideoError = false;
    private bool forceQuestionAudioError = false;
    private bool forceUseSameQuestion = false;
    /// <summary>
    /// Starts at -1, which is also the lower bound that NumberRange allows for
    /// ForceQuestionMasterId in the panel.
    /// </summary>
    private int forceQuestionMasterId = -1;
    private ForceCategorySlot forceCategorySlot = ForceCategorySlot.None;
    private bool overrideSpinTheWheel = false;
    private bool overrideJackpot = false;
    private bool overrideQuizBomb = false;
    private bool overridePitfall = false;
    private bool overridePointsGrab = false;
    private bool overridePreQuestion = false;
    private string overrideJackpotResult;
    private bool overrideBonusFrequency = false;
    /// <summary>
    /// Held as a percentage from 0 to 100 and converted to a fraction only when it is pushed to
    /// BoostsModel.
    /// </summary>
    private float bonusProbability = 0;
    private bool overrideQuizBombWinAssists = false;
    private bool overrideQuizBombLossAssists = false;
    private bool overrideQuizBombWinGoToRing = false;
    private bool overrideSpinWheelWinAssists = false;
    private bool overrideSpinWheelBadLuck = false;
    private bool overrideSpinWheelWinGoToRing = false;
    private bool overrideJackpotWin = false;
    private bool overrideJackpotLoss = false;
    private bool overrideMultipleChoiceText = false;
    private bool overrideMultipleChoiceImages = false;
    private bool overrideSingleChoiceText = false;
    private bool overrideSliderRange = false;
    private bool overrideDragAndOrder = false;
    private bool overrideDragAndMatch = false;
    /// <summary>
    /// Starts true, but ThumbnailsModel only receives a value once the setter runs, so the panel
    /// can show true before the model has been changed.
    /// </summary>
    private bool overrideUsePersistentCache = true;
    private bool bypassShufflePlayers = false;
    private bool overrideUseControllerView = false;
    /// <summary>
    /// Zero is the enum's default member; PlayMusic reads this value to choose which character's
    /// winning music to play.
    /// </summary>
    private CharacterData.CharacterName _characterName = 0;
    private bool setCategoryOutOfQuestion = false;

    /// <summary>
    /// Set once in OnStartup, so Current is null until the first scene has loaded.
    /// </summary>
    private static SROptions _current;
    public static SROptions Current
    {
        get { return _current; }
    }

    [Category("Gameplay")]
    public void ForceFinalRound()
    {
        // Expects a GameController in the loaded scene when the button is pressed.
        var gameController = Object.FindObjectOfType<GameController>();
        gameController.StartFinalRound();

        Debug.Log("Forcing final round");
    }

    [Category("Gameplay")]
    public void ForceRoundComplete()
    {
        var photonController = Object.FindObjectOfType<PhotonController>();
        // Round completion goes through PhotonController, so this check returns early when no
        // networked controller is present in the scene.
        if (photonController == null)
        {
            Debug.LogError("[SROptions] ForceRoundComplete: PhotonController not found");
            return;
        }

        Debug.Log("[SROptions] ForceRoundComplete: Forcing round completion (skips remaining players)");
        photonController.SendRoundCompleted();
    }

    [Category("Golden Question")]
    public void ForceGoldenQuestion()
    {
        var gameController = Object.FindObjectOfType<GameController>();
        // The golden question is reached by calling GameOver. With no GameController the call is
        // skipped, but the log line below still prints.
        if (gameController != null) gameController.GameOver();

        Debug.Log("Forcing golden question");
    }

    /// <summary>
    /// No backing field is used: both accessors read and write GameModel directly, so the panel
    /// shows the model's live value. NumberRange limits panel input to 1 through 6.
    /// </summary>
    [NumberRange(1, 6)]
    [Category("Config")]
    public int FinalRoundRingsRequirement {
        get { return Object.FindObjectOfType<GameModel>().FinalRoundRingsRequirement; }
        set { Object.FindObjectOfType<GameModel>().FinalRoundRingsRequirement = value; }
    }

    [Category("Question Sorting")]
    public QuestionFilter.FilterType QuestionFilterEnum {
        get { return questionFilter; }
        set { questionFilter = value; }
    }
    

    
    [Category("Question Content")]
    public bool ForceQuestionVideoError {
        get { return forceQuestionVideoError; }
        set { forceQuestionVideoError = value; }
    }


    [Category("Question Content")]
    public bool ForceQuestionAudioError {
        get { return forceQuestionAudioError; }
        set { forceQuestionAudioError = value; }
    }

    [Category("Question Content")]
    public bool ForceUseSameQuestion {
        get { return forceUseSameQuestion; }
        set { forceUseSameQuestion = value; }
    }


    [NumberRange(-1, 999999999)]
    [Category("Question Content")]
    public int ForceQuestionMasterId {
        get { return forceQuestionMasterId; }
        set { forceQuestionMasterId = value; }
    }

    [Category("Question Content")]
    public ForceCategorySlot ForceCategory {
        get { return forceCategorySlot; }
        set
        {
            forceCategorySlot = value;
            // SelectedCategoryInfo is computed from the slot and has no setter, so the panel only
            // refreshes its text when this notification is raised.
            OnPropertyChanged("SelectedCategoryInfo"); // Update UI
        }
    }

    [Category("Question Content")]
    public string SelectedCategoryInfo {
        get
        {
            if (forceCategorySlot == ForceCategorySlot.None)
                return "None";

            var gameModel = Object.FindObjectOfType<GameModel>();
            // The slot is out of range when the list is shorter than the slot number. For example,
            // slot 4 with only 3 categories returns the not-loaded text instead of indexing past
            // the end.
            if (gameModel?.GameData?.Categories == null || 
                gameModel.GameData.Categories.Count < (int)forceCategorySlot)
                return "Categories not loaded";

            // Converts the one-based slot to a zero-based index, so slot 4 reads Categories[3].
            var category = gameModel.GameData.Categories[(int)forceCategorySlot - 1];
            return $"({category.Id}) {category.Category}";
        }
    }

    
    /// <summary>
    /// Has no Category attribute. It returns -1 both for None and when categories are missing, so
    /// callers cannot tell those two cases apart.
    /// </summary>
    public int ForceCategoryId
    {
        get
        {
            if (forceCategorySlot == ForceCategorySlot.None)
                return -1;

            int slotIndex = (int)forceCategorySlot - 1;
            var gameModel = Object.FindObjectOfType<GameModel>();
            // slotIndex >= Count is the same bound as Count < slot in SelectedCategoryInfo. Here,
            // though, every read while categories are missing logs an error.
            if (gameModel?.GameData?.Categories == null || slotIndex >= gameModel.GameData.Categories.Count)
            {
                Debug.LogError($"[SROptions] Cannot find forced category slot {(int)forceCategorySlot}. Categories not loaded. Serving question as normal.");
                return -1;
            }

            return gameModel.GameData.Categories[slotIndex].Id;
        }
    }

    [Category("Question Content")]
    public void LogAllCategories()
    {
        var gameModel = Object.FindObjectOfType<GameModel>();
        // Requires at least six categories because the loop below prints exactly the first six,
        // matching slots 1 to 6. Any entries past the sixth are not listed.
        if (gameModel?.GameData?.Categories == null || gameModel.GameData.Categories.Count < 6)
        {
            Debug.Log("[SROptions] Categories not available. Start a game first.");
            return;
        }

        Debug.Log("[SROptions] Current Game Categories:");
        for (int i = 0; i < 6; i++)
        {
            var category = gameModel.GameData.Categories[i];
            // Prints i + 1 so the numbers match the ForceCategory slot names.
            Debug.Log($"  {(i + 1)}: ({category.Id}) {category.Category}");
        }
    }

    /// <summary>
    /// Each Boosts toggle follows one pattern: store the flag, then set the matching flag on
    /// BoostsModel. That assignment throws if no BoostsModel is loaded.
    /// </summary>
    [Category("Boosts")]
    public bool OverrideSpinTheWheel {
        get { return overrideSpinTheWheel; }
        set { 
            overrideSpinTheWheel = value;
            Object.FindObjectOfType<BoostsModel>().SpinTheWheelBoost = overrideSpinTheWheel;
        }
    }


    [Category("Boosts")]
    public bool OverrideJackpot {
        get { return overrideJackpot; }
        set { 
            overrideJackpot = value;
            Object.FindObjectOfType<BoostsModel>().JackpotBoost = overrideJackpot;
        }
    }


    [Category("Boosts")]
    public bool OverrideQuizBomb {
        get { return overrideQuizBomb; }
        set { 
            overrideQuizBomb = value;
            Object.FindObjectOfType<BoostsModel>().QuizBombBoost = overrideQuizBomb;
        }
    }


    [Category("Boosts")]
    public bool OverridePitfall {
        get { return overridePitfall; }
        set { 
            overridePitfall = value;
            Object.FindObjectOfType<BoostsModel>().PitfallBoost = overridePitfall;
        }
    }


    [Category("Boosts")]
    public bool OverridePointsGrab {
        get { return overridePointsGrab; }
        set { 
            overridePointsGrab = value;
            Object.FindObjectOfType<BoostsModel>().PointsGrabBoost = overridePointsGrab;
        }
    }


    [Category("Boosts")]
    public bool OverridePreQuestion {
        get { return overridePreQuestion; }
        set { 
            overridePreQuestion = value;
            Object.FindObjectOfType<BoostsModel>().PreQuestionBoost = overridePreQuestion;
        }
    }











    [Category("Boosts")]
    public string OverrideJackpotResult
    {
        get { return overrideJackpotResult; }
        set {
            overrideJackpotResult = value;
            // Any assignment, including an empty string, switches OverrideBonus on. This setter
            // never switches it off. The result string itself is kept only in this class.
            Object.FindObjectOfType<Meldaren.Bonuses.Jackpot.BonusJackpotModel>().OverrideBonus = true;
        }
    }


    /// <summary>
    /// Pairs with BonusProbabilityPercentage below. This flag goes to
    /// BoostsModel.OverrideBonusFrequency and the percentage goes to BonusProbabilityValue.
    /// </summary>
    [Category("Boosts")]
    public bool OverrideBonusProbability
    {
        get { return overrideBonusFrequency; }
        set {
            overrideBonusFrequency = value;
            Object.FindObjectOfType<BoostsModel>().OverrideBonusFrequency = overrideBonusFrequency;
        }
    }

    [NumberRange(0, 100)]
    [Increment(10)]
    [Category("Boosts")]
    public float BonusProbabilityPercentage
    {
        get { return bonusProbability; }
        set
        {
            bonusProbability = value;
            // Divides by 100f so the model receives a fraction. A panel value of 30 becomes 0.3.
            // Increment(10) steps the field by tens within the 0 to 100 range.
            Object.FindObjectOfType<BoostsModel>().BonusProbabilityValue = bonusProbability/100f;
        }
    }


    /// <summary>
    /// The Quizbomb reward flags are mirrored onto QuizBombModel. Win-assist, loss-assist and
    /// win-go-to-ring are independent, so setting one does not clear the others.
    /// </summary>
    [Category("Boosts - Quizbomb Reward")]
    public bool OverrideQuizBombWinAssist
    {
        get { return overrideQuizBombWinAssists; }
        set
        {
            overrideQuizBombWinAssists= value;
            Object.FindObjectOfType<QuizBombModel>().OverrideWinAssists = overrideQuizBombWinAssists;
        }
    }


    [Category("Boosts - Quizbomb Reward")]
    public bool OverrideQuizBombLossAssist
    {
        get { return overrideQuizBombLossAssists; }
        set
        {
            overrideQuizBombLossAssists = value;
            Object.FindObjectOfType<QuizBombModel>().OverrideLossAssists = overrideQuizBombLossAssists;
        }
    }


    [Category("Boosts - Quizbomb Reward")]
    public bool OverrideQuizBombWinGoToRing
    {
        get { return overrideQuizBombWinGoToRing; }
        set
        {
            overrideQuizBombWinGoToRing = value;
            Object.FindObjectOfType<QuizBombModel>().OverrideWinGoToRing = overrideQuizBombWinGoToRing;
        }
    }

    /// <summary>
    /// The Spinwheel reward flags work the same way against SpinWheelModel, each one independent of
    /// the others.
    /// </summary>
    [Category("Boosts - Spinwheel Reward")]
    public bool OverrideSpinWheelWinAssists
    {
        get { return overrideSpinWheelWinAssists; }
        set
        {
            overrideSpinWheelWinAssists = value;
            Object.FindObjectOfType<SpinWheelModel>().OverrideWinAssists = overrideSpinWheelWinAssists;
        }
    }


    [Category("Boosts - Spinwheel Reward")]
    public bool OverrideSpinWheelBadLuck
    {
        get { return overrideSpinWheelBadLuck; }
        set
        {
            overrideSpinWheelBadLuck = value;
            Object.FindObjectOfType<SpinWheelModel>().OverrideBadLuck = overrideSpinWheelBadLuck;
        }
    }


    [Category("Boosts - Spinwheel Reward")]
    public bool OverrideSpinWheelWinGoToRing
    {
        get { return overrideSpinWheelWinGoToRing; }
        set
        {
            overrideSpinWheelWinGoToRing = value;
            Object.FindObjectOfType<SpinWheelModel>().OverrideWinGoToRing = overrideSpinWheelWinGoToRing;
        }
    }

    /// <summary>
    /// Win and loss are separate flags on BonusJackpotModel. Turning one on does not turn the other
    /// off, so both can be set at once.
    /// </summary>
    [Category("Boosts - Jackpot Reward")]
    public bool OverrideJackpotWin
    {
        get { return overrideJackpotWin; }
        set
        {
            overrideJackpotWin = value;
            Object.FindObjectOfType<Meldaren.Bonuses.Jackpot.BonusJackpotModel>().OverrideWin = overrideJackpotWin;
        }
    }


    [Category("Boosts - Jackpot Reward")]
    public bool OverrideJackpotLoss
    {
        get { return overrideJackpotLoss; }
        set
        {
            overrideJackpotLoss = value;
            Object.FindObjectOfType<Meldaren.Bonuses.Jackpot.BonusJackpotModel>().OverrideLoss = overrideJackpotLoss;
        }
    }

    /// <summary>
    /// Each ring toggle is copied to the matching flag on RingsModel, which must exist in the scene
    /// when the value changes.
    /// </summary>
    [Category("Rings")]
    public bool OverrideMultipleChoiceText
    {
        get { return overrideMultipleChoiceText; }
        set
        {
            overrideMultipleChoiceText = value;
            Object.FindObjectOfType<RingsModel>().MultipleChoiceTextRing = overrideMultipleChoiceText;
        }
    }


    [Category("Rings")]
    public bool OverrideMultipleChoiceImages
    {
        get { return overrideMultipleChoiceImages; }
        set
        {
            overrideMultipleChoiceImages = value;
            Object.FindObjectOfType<RingsModel>().MultipleChoiceImagesRing = overrideMultipleChoiceImages;
        }
    }


    [Category("Rings")]
    public bool OverrideSingleChoiceText
    {
        get { return overrideSingleChoiceText; }
        set
        {
            overrideSingleChoiceText = value;
            Object.FindObjectOfType<RingsModel>().SingleChoiceTextRing = overrideSingleChoiceText;
        }
    }


    [Category("Rings")]
    public bool OverrideSliderRange
    {
        get { return overrideSliderRange; }
        set
        {
            overrideSliderRange = value;
            Object.FindObjectOfType<RingsModel>().SliderRangeRing = overrideSliderRange;
        }
    }


    [Category("Rings")]
    public bool OverrideDragAndOrder
    {
        get { return overrideDragAndOrder; }
        set
        {
            overrideDragAndOrder = value;
            Object.FindObjectOfType<RingsModel>().DragAndOrderRing = overrideDragAndOrder;
        }
    }


    [Category("Rings")]
    public bool OverrideDragAndMatch
    {
        get { return overrideDragAndMatch; }
        set
        {
            overrideDragAndMatch = value;
            Object.FindObjectOfType<RingsModel>().DragAndMatchRing = overrideDragAndMatch;
        }
    }


    [Category("Global Config")]
    public void GetGlobalConfig()
    {
        // Serializes the static GlobalConfig with indentation. The same text is copied to the
        // clipboard and also escaped into the mail body.
        string json = JsonConvert.SerializeObject(GlobalConfigModel.GlobalConfig, Newtonsoft.Json.Formatting.Indented);
        string recipient = null;
        var subject = MyEscapeURL("Global Config");
        var body = MyEscapeURL(json);
        GUIUtility.systemCopyBuffer = json;
        Debug.Log("Global config copied to clipboard:");
        // The null recipient concatenates as an empty string, which produces
        // "mailto:?subject=...&body=...", so the mail client asks for the address.
        Application.OpenURL("mailto:" + recipient + "?subject=" + subject + "&body=" + body);
    }

    [Category("Thumbnails")]
    public bool OverrideUsePersistentCache
    {
        get { return overrideUsePersistentCache; }
        set
        {
            overrideUsePersistentCache = value;
            Object.FindObjectOfType<ThumbnailsModel>().UsePersistentCache = overrideUsePersistentCache;
        }
    }
    

    string MyEscapeURL (string url)
    {
        return UnityEngine.WWW.EscapeURL(url).Replace("+","%20");
    }

    [Category("Set Players Data")]
    public void SetPlayersData()
    {
        // The null-conditional call makes the button do nothing when no WinningTestView is in the
        // scene.
        Object.FindObjectOfType<WinningTestView>()?.Show();
    }

    [Category("Set Players Data")]
    public bool BypassShufflePlayers
    {
        get { return bypassShufflePlayers; }
        set
        {
            bypassShufflePlayers = value;
            // The panel name and the model member differ. This value is written to
            // GameModel.BypassShufflingOfPlayersOption.
            Object.FindObjectOfType<GameModel>().BypassShufflingOfPlayersOption = bypassShufflePlayers;
        }
    }

    [Category("ControllerView")]
    public bool OverrideUseControllerView
    {
        get { return overrideUseControllerView; }
        set
        {
            overrideUseControllerView = value;
            // Writes the lowercase overrideUseControllerView member on the first QuestionView
            // found, which must be present in the scene.
            Object.FindObjectOfType<QuestionView>().overrideUseControllerView = overrideUseControllerView;
        }
    }

    [Category("Music")]
    public CharacterData.CharacterName CharacterMusic
    {
        // Stored only, with no scene object touched. The choice takes effect when PlayMusic is
        // pressed.
        get { return _characterName; }
        set
        {
            _characterName = value; 
        }
    }

    [Category("Music")]
    public void PlayMusic()
    {
        var audio = Object.FindObjectOfType<Meldaren.Controllers.AudioController>();
        // Stops every track first so the selected character's winning music plays alone.
        audio.StopAllMusic();
        audio.PlayWinningMusic(_characterName);
    }

    [Category("Messages")]
    public void CopyLastMessageToClipBoard()
    {

    }

    [Category("Messages")]
    public void ClearInbox()
    {
        // Uses a new Inbox instance, not one taken from the scene. FilePath must be set before
        // DeleteAll so the call targets inbox.json under persistentDataPath.
        Inbox inbox= new Inbox();
        inbox.FilePath = Application.persistentDataPath + "/inbox.json";
        inbox.DeleteAll();
    }

    [Category("LogoutGame")]
    public void Logout()
    {
        Object.FindObjectOfType<GameModel>().LogoutGame();
    }

    [Category("Show Rate App")]
    public void ShowRateApp()
    {
        // Expects a WinningView in the loaded scene. There is no null check, unlike
        // SetPlayersData.
        Object.FindObjectOfType<WinningView>().ShowReviewPopup();
    }

    [Category("Out Of Question")]
    public bool SetCategoryOutOfQuestion
    {
        get { return setCategoryOutOfQuestion; }
        set
        {
            setCategoryOutOfQuestion = value;
            Object.FindObjectOfType<GameModel>().SetCategoryOutOfQuestion = setCategoryOutOfQuestion;
        }
    }


    [Category("Video")]
    public void LoadGoldenQuestionIntroVideo()
    {
        // Both video buttons pass a fixed name and a fixed storage path to VideoController for the
        // golden-question clips.
        Object.FindObjectOfType<VideoController>().LoadGoldenQuestionIntroVideo("goldenQuestionIntro.video", "storage/game_setting/GoldenQuestion/Golden_Question_Intro.mp4");
    }

    [Category("Video")]
    public void LoadGoldenQuestionWinVideo()
    {
        Object.FindObjectOfType<VideoController>().LoadGoldenQuestionWinVideo("goldenQuestionWin.video", "storage/game_setting/GoldenQuestion/Golden_Question_Win.mp4");
    }

    [Category("Diagnostics")]
    public void ForceTestCrash()
    {
        Debug.Log("Initiating forced test crash...");
        // The log is written before the call because ForceCrash with FatalError takes down the
        // process, and nothing after it runs.
        UnityEngine.Diagnostics.Utils.ForceCrash(UnityEngine.Diagnostics.ForcedCrashCategory.FatalError);
    }

    /// <summary>
    /// AfterSceneLoad runs this once, after the first scene has loaded, so the FindObjectOfType
    /// lookups in this class can find scene objects from that point on.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void OnStartup()
    {
        _current = new SROptions();

        // Registering Current with InternalOptionsRegistry is what makes the properties and
        // methods of this class appear in the panel.
        SRServiceManager.GetService<SRDebugger.Internal.InternalOptionsRegistry>().AddOptionContainer(Current);
    }

    #region PropertyChanged Crap

    public event SROptionsPropertyChanged PropertyChanged;

/// <summary>
/// Raises the SRDebugger event and then the INotifyPropertyChanged event, so listeners on either
/// one hear every change. Each is checked for null because neither may have subscribers.
/// </summary>
public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, propertyName);
        }
// Raise the interface event too.
        if (InterfacePropertyChangedEventHandler != null)
        {
            InterfacePropertyChangedEventHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Backs the explicit interface event, so the public PropertyChanged can keep SRDebugger's
    /// delegate type while the class still implements INotifyPropertyChanged.
    /// </summary>
    private event PropertyChangedEventHandler InterfacePropertyChangedEventHandler;

    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add { InterfacePropertyChangedEventHandler += value; }
        remove { InterfacePropertyChangedEventHandler -= value; }
    }

    #endregion

    #region Attribute Wrappers

    /// <summary>
    /// These nested wrappers forward to the SRDebugger and System.ComponentModel attributes. Inside
    /// SROptions, names such as NumberRange and Increment resolve to them first, so the using of
    /// System.ComponentModel causes no ambiguity.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public sealed class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(string displayName) : base(displayName) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class IncrementAttribute : SRDebugger.IncrementAttribute
    {
        public IncrementAttribute(double increment) : base(increment) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : SRDebugger.NumberRangeAttribute
    {
        public NumberRangeAttribute(double min, double max) : base(min, max) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public sealed class SortAttribute : SRDebugger.SortAttribute
    {
        public SortAttribute(int priority) : base(priority) { }
    }
    #endregion
}
