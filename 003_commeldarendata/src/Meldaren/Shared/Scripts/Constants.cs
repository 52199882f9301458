/*
 * Gathers the game's shared text values, sound and music names, colours and a few numeric limits
 * as fields of one static class that has no methods or logic of its own. Most members are strings
 * whose values are passed to other code, and that code decides whether each one is displayed as it
 * is or used to look something up. Members declared const are fixed at compile time. The public
 * static fields without readonly can be reassigned by any code while the game runs, so they behave
 * as process-wide shared state. UnityEngine is imported for the Color32 type used by the colour
 * fields.
 */
using UnityEngine;

/// <summary>
/// Because the class is static it cannot be instantiated. Every member is reached as
/// Constants.NAME, and the static field initialisers run once, before the class is first used in
/// the running process.
/// </summary>
public static class Constants
{
    /// <summary>
    /// static readonly lets the value be set once, during class initialisation, and blocks any
    /// later reassignment. The value ends with a slash, so a relative path without a leading slash
    /// can be appended directly, e.g. base + "img/a.png" leaves exactly one separator between the
    /// two parts.
    /// </summary>
    public static readonly string STORAGE_HOST_BASE_URL = "https://storage.boardquiz.example/";

    /// <summary>
    /// This is a mutable static flag that starts at false. It is neither const nor readonly, so any
    /// code can set it, and every reader sees the new value for the rest of the process.
    /// </summary>
    public static bool FORCEUPDATE_POPUP = false;

    /// <summary>
    /// Each const string is copied into every call site at compile time. A changed value therefore
    /// only takes effect in code recompiled against it. Consts can also be used as switch case
    /// labels, which static fields cannot.
    /// </summary>
    public const string USER_ID = "UserID";

    public const string EMAIL = "EmailId";

    public const string FIRST_NAME = "FirstName";

    public const string LAST_NAME = "LastName";

    public const string LICENSE_KEY = "LicenseKey";

    public const string DEVICE_TOKEN = "DeviceToken";

    public const string VERSION = "Version";

    public const string COUNTRY_CODE = "CountryCode";

    public const string COUNTRY_ID = "CountryID";

    public const string PHONE_NUMBER = "PhoneNumber";

    public const string POST_CODE = "PostCode";

    public const string MARKETING = "Marketing";

    public const string MARKETING_SMS = "MarketingSms";

    public const string PLACE_OF_PURCHASE = "PlaceOfPurchase";

    public const string DOB = "DateOfBirth";

    /// <summary>
    /// A plain public static string like this one is read at run time and can be reassigned. A
    /// reassignment changes what every later reader gets, and a field of this kind cannot serve as
    /// a switch case label.
    /// </summary>
    public static string TERM_ERROR = "Error";
    
    public static string TERM_UPDATE = "UPDATE";

    public static string TERM_WARNING = "Warning";

    public static string PLAYER = "Player";
    
    public static string TEAM = "Team";

    /// <summary>
    /// The value ends with three separate period characters, not a single ellipsis character. Any
    /// string meant to equal it must use the same three periods.
    /// </summary>
    public static string FINAL_ROUND = "FINAL ROUND...";
    
    public static string TERM_PLEASE_WAIT = "PLEASE WAIT";

    public static string TERM_BUY = "BUY";

    public static string NO_QUESTIONS_POPUP = "NO_QUESTIONS_POPUP";
    
    /// <summary>
    /// Unlike most values nearby, this one is lowercase with an underscore. Comparing strings with
    /// == is ordinal and case-sensitive, so "Win_Rate" would not match it.
    /// </summary>
    public static string WIN_RATE = "win_rate";

    /// <summary>
    /// This web address is a const, unlike the static readonly storage base address above. It can
    /// therefore be used anywhere a compile-time constant is required, such as an attribute
    /// argument.
    /// </summary>
    public const string SUPPORT_PAGE_URL = "https://www.boardquiz.example/pages/support";

    public static string PURCHASING_UNAVAILABLE = "Purchasing unavailable";

    public static string PURCHASING_UNAVAILABLE_MESSAGE = "Purchasing unavailable message";

    public const string LICENSE_INFORMATION_TITLE = "License Information";

    public const string LICENSE_INFORMATION_MESSAGE = "License Information message";

    public const string ALL_DEVICES_REMOVED = "All devices removed";

    public static string FORCE_INSTRUTIONS = "ForceInstructions";

    public static string FORCE_REGION_SELECTION = "ForceRegionSelection";

    public static string FORCE_REGISTER = "ForceRegister";

    public static string PERSISTENT_DATA_VERSION = "PersistentDataVersion";

    public static string GAME_SETUP = "GameSetup";

    public static string TERM_RANDOM_SELECTION_ERROR = "Random_Selection_Error";

    /// <summary>
    /// This holds the same text, "Points", as POINTS in the Prefs region. They are separate fields,
    /// so reassigning this static one leaves the const POINTS unchanged.
    /// </summary>
    public static string TERM_POINTS = "Points";

    public static string TERM_ALL_CATEGORIES = "All categories";

    public static string PLEASE_ENTER_JOIN_CODE = "Please enter join code";

    public static string REMOTE_PLAYER_DISCONNECTED = "Remote Player Disconnected";

    public static string HOST_LOAD_FIRST = "Please make sure game host load the game first on the host device";

    public static string CHECK_GAME_CODE = "Check game code";

    public static string TERM_INVALID_LICENCE_KEY = "An invalid license key";

    public static string TERM_WRONG_LICENSE_FORMAT = "License format error";

    public static string TERM_EMAIL_FORMAT = "Wrong email format";

    public static string TERM_SELECT_CHARACTERS_TO_PLAYERS = "Choose characters to players";

    public static string TERM_SELECT_CHARACTERS_TO_TEAMS = "Choose characters to teams";

    public static string TERM_DELETE_PLAYER = "Do you want to delete the player?";

    public static string TERM_DELETE_TEAM = "Do you want to delete the team?";

    public const string SELECT_TEAMS_TO_CONTROL = "Select_Team";
    
    public const string SELECT_PLAYERS_TO_CONTROL = "Select_Player";

    public const string CATEGORIES_YOU_OWN = "CATEGORIES YOU OWN";

    public const string SAVED_GAME = "SavedGame";

    public const string PLAYED_ROOM_ID = "PlayedRoomId";

    public const string RING_QUESTION = "RING QUESTION";

    public const string MULTIPACK = "MULTIPACK";

    public static string TERM_MICROPHONE_PERMISSION = "You won't be able to use voice chat without microphone access";

    public static string TERM_MAIN_DEVICE_LOST_TITLE = "Main Device Left Title";

    public static string TERM_MAIN_DEVICE_LOST_DESCRIPTION = "Main Device Left Description";

    public static string TERM_HOST_DEVICE_QUIT_TITLE = "Host device has quit";

    public static string TERM_HOST_DEVICE_QUIT_DESCRIPTION = "Host device has closed the game";

    public static string TERM_REMOTE_PLAYER_CONNECTED_TITLE = "Remote Player";

    public static string TERM_REMOTE_PLAYER_CONNECTED_DECRIPTION = "Remote Player Connected";

    public static string TERM_REMOTE_PLAYER_CONNECTED = "Player Connected";

    public static string TERM_REMOTE_PLAYER_DISCONNECTED = "Player Disconnected";

    public static string TERM_ALL_DEVICES_CONNECTED_TITLE = "All devices connected title";

    public static string TERM_ALL_DEVICES_CONNECTED_DESCRIPTION = "All devices connected description";

    public static string TERM_PLEASE_PROVIDE_REDEEM_CODE = "Please provide redeem code";

    public static string TERM_CODE_SUCCESSFULLY_REDEEMED = "Code Successfully Redeemed";

    public static string TERM_CODE_REDEMPTION = "Code Redemption";

    public static string TERM_INCORRECT_REDEEM_CODE = "Incorrect_Redeem_Code";

    public static string TERM_REDEEM_CODE_ALREADY_USED = "Redeem_Code_Already_Used";

    /// <summary>
    /// The 6 appears only inside the message text. No field in this class holds or checks a player
    /// count, so if the rule this text describes changes, the string has to be edited by hand.
    /// </summary>
    public static string TERM_YOU_CAN_ONLY_ADD_MAX_PLAYERS = "you can only add max 6 players";

    /// <summary>
    /// As with the message above, the 4 exists only as part of the text and is not a number
    /// anything here can read or compare.
    /// </summary>
    public static string TERM_MAXIMUM_PLAYERS_IN_TEAM = "you can only add max 4 players";

    public static string TERM_NEED_ONE_PLAYER_IN_TEAM = "you need to add at least one player to select team";

    public static string TERM_NEED_TWO_PLAYER_IN_TEAM = "you need to add at least two player to the team";

    public static string TERM_YOU_CAN_ONLY_ADD_MAX_CATEGORIES = "you can only add max 6 categories";

    public static string TERM_ARE_YOU_SURE_YOU_WANT_TO_QUIT = "Are you sure you want to quit";

    public static string TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME = "Are you sure you want to quit the game and move to home";

    public static string TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_GAME_SETUP = "Discard_Game_Setup";

    public static string TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_PLAYER_SETUP = "Discard_Player_Setup";

    public static string TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_TEAM_SETUP = "Discard_Team_Setup";

    public static string TERM_GAME_STARTED_BY_HOST = "Game Started by host";

    public static string TERM_UNKNOWN_ERROR = "UNKNOWN_ERROR";

    public static string TERM_UNKNOWN_ERROR_DESCRIPTION = "UNKNOWN_ERROR_DESCRIPTION";

    public static string TERM_GAME_PAUSED = "Game Paused";

    public static string TERM_GAME_PAUSED_BY_HOST = "Game Paused by host";

    /// <summary>
    /// The minimum of 2 lives only in this message. FIRST_NAME_CHARACTERS_LIMIT below holds 17,
    /// which is a separate number, and neither field refers to the other.
    /// </summary>
    public static string TERM_FIRST_NAME_MIN_CHARACTERS = "First name must have at least 2 characters";

    public static string TERM_LAST_NAME_MIN_CHARACTERS = "Last name must have at least 3 characters";

    public static string TERM_TEAM_NAME_MIN_CHARACTERS = "Team name must have at least 3 characters";

    public static string TERM_NEW_GAME_WARNING = "By starting a new game, your previous saved game will be overwritten. Do you wish to continue?";

    public static string TERM_REMOTEPLAYER_NOT_SELECTED_AVATAR = "Select players to control";

    public static string TERM_CHANGING_REGION_WITH_A_SAVED_GAME = "Changing region with a saved game will cause data to be lost!";

    public static string TERM_LOCALLY_SAVED_DATA_IS_NOT_PROPER = "Locally saved data is not proper or not available so game can not be rejoined";

    public static string TERM_UNABLE_TO_JOIN_GAME = "Unable to join game";

    public static string TERM_PLEASE_MAKE_SURE_THE_GAME_HOST_HAS_OPENED_THE_GAME_BEFORE_CONNECTING = "Please make sure the game host has opened the game before connecting.";

    public static string TERM_CHOOSE_AVATAR_TITLE = "Choose Avatar";

    public static string TERM_CHOOSE_AVATAR_DESCRIPTION = "You want to take a fresh photo or select photo from the gallery?";

    public static string TERM_DISCARD_REGISTRATION_TITLE = "Discard Registration";

    public static string TERM_DISCARD_REGISTRATION_DESCRIPTION = "Are you sure you want to discard the registration";

    public static string TERM_DISCARD_SUPPORT_TITLE = "Discard Support Form";

    public static string TERM_DISCARD_SUPPPORT_DESCRIPTION = "Are you sure you want to discard the support form";

    public static string TERM_DISCARD_MY_PROFILE_TITLE = "DISCARD_MY_PROFILE_TITLE";

    public static string TERM_DISCARD_MY_PROFILE_DESCRIPTION = "DISCARD_MY_PROFILE_DESCRIPTION";

    public static string TERM_ADVANCE_TO_ANY_RING = "Advance to any ring!";

    public static string TERM_CANT_USE_QB = "You can not use quizbucks while game is in progress";

    public static string TERM_LEAVE_GAME = "Leave Game";

    public static string TERM_WANT_TO_LEAVE_THE_GAME = "Are you sure you want to leave the game? You wont be able to come back to the game after leaving";

    public static string TERM_NO_INTERNET_CONNECTION = "No internet connection";

    public static string TERM_VISIT_SUPPORT_CENTRE = "VISIT SUPPORT CENTRE";

    public static string TERM_VIEW_INSTRUCTIONS = "VIEW INSTRUCTIONS";
 
    public static string TERM_HELP_CENTRE = "HELP CENTRE";

    public static string TERM_HURRY_NOT_MUCH_TIME = "HURRY! NOT MUCH TIME LEFT!";

    public static string ERROR_UNABLE_TO_LOAD_INSTRUCTIONS = "ERROR_UNABLE_TO_LOAD_INSTRUCTIONS";

    public static string TERM_ROLL_THE_DICE_DESCRIPTION_INDIVIDUAL = "ROLL_THE_DICE_DESCRIPTION_INDIVIDUAL";

    public static string TERM_ROLL_THE_DICE_DESCRIPTION_TEAM = "ROLL_THE_DICE_DESCRIPTION_TEAM";

    /// <summary>
    /// The hour range is fixed inside the message text. Changing it means editing the string
    /// itself, since no numeric field feeds into it.
    /// </summary>
    public static string TERM_SERVER_OUTAGE = "We're currently experiencing high traffic and working hard to resolve the issue. Please try again in 1-2 hours. Thanks for your patience!";
    
    public static string TERM_QUIT_APP = "Quit";
    
    public static string TERM_ON = "On";
    
    public static string TERM_OFF = "Off";
    
    public static string AMAZON = "Amazon";
    
    /// <summary>
    /// The value ends in an underscore. If a suffix such as "1" is appended, the result is
    /// "CORRECT_ANSWER_1", with the separator already in place.
    /// </summary>
    public static string CORRECT_ANSWER = "CORRECT_ANSWER_";
    
    public static string WRONG_ANSWER = "WRONG_ANSWER_";

    public static string TERM_PROFILE_UPDATED_TITLE = "PROFILE_UPDATED_TITLE";

    public static string TERM_PROFILE_UPDATED_DESCRIPTION = "PROFILE_UPDATED_DESCRIPTION";

    public static string TERM_VIDEO_UNAVAILABLE = "Unable to load video file.";

    public static string TERM_CODE_COPIED_TITLE = "Code copied";

    public static string TERM_CODE_COPIED_DESCRIPTION = "The join code is now copied in your clipboard";
    
    public static string TERM_DELETE_PLAYER_TITLE = "Delete Player";

    public static string TERM_UPLOAD_PLAYER_PICTURE = "Upload Player Picture";

    public static string TERM_CHOOSE_PLAYER_PICTURE = "Do you want to upload new picture from Library or Camera";

    public static string TERM_DELETE_TEAM_TITLE = "Delete Team";

    public static string TERM_QUESTION_AUDIO_NOT_LOADED = "Unable to load question audio file.";

    public static string TERM_QUESTION_VIDEO_NOT_LOADED = "Unable to load question video file.";

    public static string CATEGORY_NOT_AVAILABLE_ERROR = "CATEGORY_NOT_AVAILABLE_ERROR";

    public static string QUESTION_ERROR = "QUESTION_ERROR";

    public static string QUESTION_ERROR_DESCRIPTION = "QUESTION_ERROR_DESCRIPTION";

    /// <summary>
    /// The button terms from here on begin with "Button " including a trailing space. That space is
    /// part of each value, and == treats it as significant.
    /// </summary>
    public static string TERM_OK = "Button Ok";

    public static string TERM_CANCEL = "Button Cancel";

    public static string TERM_CONFIRM = "Button Confirm";

    public static string TERM_DELETE = "Button Delete";

    public static string TERM_ALLOW = "Button Allow";

    public static string TERM_DENY = "Button Deny";

    public static string TERM_START_SCREEN = "Button Start Screen";

    public static string TERM_WAIT = "Button Wait";

    public static string TERM_TRY_AGAIN = "Button Try Again";

    public static string TERM_CAMERA = "Button Camera";

    public static string TERM_GALLERY = "Button Gallery";

    public static string TERM_LIBRARY = "Button Library";

    public static string TERM_LOW_MEMORY_TITLE = "Low memory";

    public static string TERM_LOW_MEMORY_MESSAGE = "Low memory_message";

    public static string TERM_RESTRICTED_BY_INTERNET_PROVIDER = "TERM_RESTRICTED_BY_INTERNET_PROVIDER";

    public static string TERM_GAME_IN_PROGRESS_TITLE = "Game in progress";

    public static string TERM_GAME_IN_PROGRESS_MESSAGE = "NotCompleteGamePopup";

    public static string TERM_GAME_IN_PROGRESS_CLOSE = "Okay, I will close the other game first";

    public static string TERM_GAME_IN_PROGRESS_CONTINUE = "Continue with new game anyway";

    /// <summary>
    /// The value is spelled "IT S", with a space and no apostrophe. Any string meant to equal it
    /// needs exactly the same spelling and case.
    /// </summary>
    public static string TERM_ITS_YOUR_TURN_INDIVIDUAL = "IT S YOUR TURN_INDIVIDUAL";

    public static string TERM_ITS_YOUR_TURN_TEAM = "IT S YOUR TURN_TEAM";

    public static string TERM_OUT_OF_TIME_INDIVIDUAL = "OUT_OF_TIME_INDIVIDUAL";

    public static string TERM_OUT_OF_TIME_TEAM = "OUT_OF_TIME_TEAM";

    public static string TERM_WON_RING_INDIVIDUAL = "WON_RING_INDIVIDUAL";

    public static string TERM_WON_RING_TEAM = "WON_RING_TEAM";

    public static string TERM_NOT_YOUR_TURN_INDIVIDUAL = "NOT_YOUR_TURN_INDIVIDUAL";

    public static string TERM_NOT_YOUR_TURN_TEAM = "NOT_YOUR_TURN_TEAM";

    public static string TERM_CHOOSE_YOUR_RING_QUESTION_INDIVIDUAL = "CHOOSE YOUR RING QUESTION_INDIVIDUAL";

    public static string TERM_CHOOSE_YOUR_RING_QUESTION_TEAM = "CHOOSE YOUR RING QUESTION_TEAM";

    public static string TERM_WON_ASSISTS_INDIVIDUAL = "WON_ASSISTS_INDIVIDUAL";

    public static string TERM_WON_ASSISTS_TEAM = "WON_ASSISTS_TEAM";

    public static string TERM_GOLDEN_QUESTION_REWARD = "Golden_Question_Reward";

    public static string TERM_GOLDEN_QUESTION_TO_WIN = "Golden_Question_To_Win";

    public static string TERM_VOUCHER_CODE = "VOUCHER CODE";

    public static string TERM_VOUCHER_CODE_DESCRIPTION = "Voucher_code_description";

    public static string TERM_GO_TO_WEBSITE = "GO TO WEBSITE";

    public static string TERM_STORAGE_FULL_TITLE = "STORAGE_FULL_TITLE";

    public static string TERM_STORAGE_FULL_MESSAGE = "STORAGE_FULL_MESSAGE";

    public static string ADD_NEW_PLAYER = "ADD NEW PLAYER";

    public static string ADD_NEW_TEAM = "ADD NEW TEAM";

    public static string BAD_LUCK = "Bad luck";

    public static string CONGRATULATIONS = "Congratulations!";

    public static string RINGS = "Rings";

    /// <summary>
    /// The ring names are capitalised words and are separate from the Color32 values further down.
    /// Nothing in this class links "Purple" to COLOR_PURPLE or RING_COLOR_PURPLE.
    /// </summary>
    public static string RING_PURPLE = "Purple";

    public static string RING_YELLOW = "Yellow";

    public static string RING_ORANGE = "Orange";

    public static string RING_BLUE = "Blue";

    public static string RING_RED = "Red";

    public static string RING_GREEN = "Green";

    /// <summary>
    /// These three assist names differ from the VALIDATION_ASSIST values in the DataSchema region,
    /// e.g. "Skip" versus "SKIP". An ordinal == comparison treats them as different strings.
    /// </summary>
    public static string ASSIST_HALFHALF = "HalfHALF";

    public static string ASSIST_SKIP = "Skip";

    public static string ASSIST_EXTRA_TIME = "ExtraTime";

    public static string PLEASE_SELECT = "Please select";

    public static string ADD_ON_CATEGORIES = "Add-on Categories";

    public static string NO_TEAM_DATA = "NO TEAM DATA";

    public static string NO_PLAYER_DATA = "NO PLAYER DATA";

    public static string NO_FILTER = "No Filter";

    public static string ON_SALE = "ON_SALE";

    /// <summary>
    /// Color32 stores red, green, blue and alpha as bytes from 0 to 255, and alpha 255 means fully
    /// opaque. Converting to Unity's float Color divides each byte by 255, so 249 becomes about
    /// 0.976 and 11 about 0.043.
    /// </summary>
    public static Color32 COLOR_YELLOW = new Color32(249, 181, 11, 255);

    public static Color32 COLOR_ORANGE = new Color32(255, 105, 0, 255);

    public static Color32 COLOR_RED = new Color32(244, 15, 37, 255);

    public static Color32 COLOR_PURPLE = new Color32(211, 41, 163, 255);

    public static Color32 COLOR_BLUE = new Color32(7, 198, 229, 255);

    public static Color32 COLOR_GREEN = new Color32(118, 221, 27, 255);

    /// <summary>
    /// The two greys differ only in brightness. 50 per channel converts to about 0.196 and 179 to
    /// about 0.702, and because all three channels are equal within each grey, no hue is added.
    /// </summary>
    public static Color32 COLOR_GREY = new Color32(50, 50, 50, 255);

    public static Color32 COLOR_LIGHT_GREY = new Color32(179, 179, 179, 255);

    /// <summary>
    /// Each RING_COLOR field starts with the same bytes as the matching COLOR field above; for
    /// example, both yellows are (249, 181, 11, 255). They are separate mutable static fields, so
    /// assigning one leaves the other unchanged.
    /// </summary>
    public static Color32 RING_COLOR_YELLOW = new Color32(249, 181, 11, 255);

    public static Color32 RING_COLOR_ORANGE = new Color32(255, 105, 0, 255);

    public static Color32 RING_COLOR_RED = new Color32(244, 15, 37, 255);

    public static Color32 RING_COLOR_PURPLE = new Color32(211, 41, 163, 255);

    public static Color32 RING_COLOR_BLUE = new Color32(7, 198, 229, 255);

    public static Color32 RING_COLOR_GREEN = new Color32(118, 221, 27, 255);
    
    public static string TAG_CHILDFRIENDLY = "Child Friendly";
    
    public static string NEXT_QUESTION = "NEXT QUESTION";

    public static string NEXT_PLAYERS_TURN = "NEXT PLAYER S TURN";

    #region PostRoundMessages-CASE-TIE
    
    /// <summary>
    /// Each post-round array holds three entries at indices 0 to 2, and each entry's value ends in
    /// its own number from 1 to 3. An index drawn from 0 up to Length, exclusive, stays in range,
    /// while index 3 would throw IndexOutOfRangeException.
    /// </summary>
    public static string[] Post_Round_Message_CaseTie = new string[]
    {
        "PostRoundMessage-CaseTie-1",
        "PostRoundMessage-CaseTie-2",
        "PostRoundMessage-CaseTie-3"
    };

    /// <summary>
    /// The field is static and not readonly, so both the array reference and its individual
    /// elements can be replaced at run time. Code that copied the old reference keeps seeing the
    /// old array after the field is reassigned.
    /// </summary>
    public static string[] Post_Round_Message_CaseTie_Win_LargeMargin = new string[]
    {
        "PostRoundMessage-CaseWinLargeMargin-1",
        "PostRoundMessage-CaseWinLargeMargin-2",
        "PostRoundMessage-CaseWinLargeMargin-3"
    };

    /// <summary>
    /// The field name and the values inside it are independent. Renaming the field does not change
    /// the strings any reader receives, and editing a value does not rename the field.
    /// </summary>
    public static string[] Post_Round_Message_CaseTie_Win_SlimMargin = new string[]
    {
        "PostRoundMessage-CaseWinningSlimMargin-1",
        "PostRoundMessage-CaseWinningSlimMargin-2",
        "PostRoundMessage-CaseWinningSlimMargin-3"
    };

    /// <summary>
    /// This array's name drops the CaseTie part shared by the three arrays above, but it is
    /// declared the same way and also holds three entries.
    /// </summary>
    public static string[] Post_Round_Message_Case_FallingBehind = new string[]
{
        "PostRoundMessage-CaseFallingBehind-1",
        "PostRoundMessage-CaseFallingBehind-2",
        "PostRoundMessage-CaseFallingBehind-3"
};
    #endregion

    #region SoundFX
    /// <summary>
    /// The sound names in this region mix static fields and consts. Their values keep their exact
    /// spaces and capitalisation, which an ordinal comparison treats as significant.
    /// </summary>
    public static string SFX_STARTED_LISTENING = "Started listening";

    public static string SFX_STOPPED_LISTENING = "Stopped listening";

    public static string SFX_ANSWER_VALIDATION_ERROR = "Answer validation error";

    /// <summary>
    /// This field is a const while its static neighbours are not, so it is the only one among them
    /// that can be used as a switch case label.
    /// </summary>
    public const string SFX_UNREGISTERED_FLICKER = "Unregistered flicker";

    public static string SFX_RING_QUESTION_TITLE_IN = "RingQuestionTitleIn";

    public static string SFX_RING_QUESTION_TEXT_IN = "RingQuestionTextIn";

    public static string SFX_RING_QUESTION_CHOICES_IN = "RingQuestionChoicesIn";

    public static string SFX_RING_QUESTION_CHOICE_TAPPED = "RingQuestionChoiceTapped";

    public static string SFX_RING_QUESTION_LOCKED_IN = "RingQuestionLockedIn";

    public static string SFX_RING_QUESTION_ANSWER_REVEAL = "RingQuestionAnswerReveal";

    public static string SFX_MAIN_QUESTION_CHOICE_TAPPED = "MainQuestionChoiceTapped";

    public static string SFX_MAIN_QUESTION_ASSIST_TAPPED = "MainQuestionAssistTapped";

    public static string SFX_MAIN_QUESTION_ASSIST_IN = "MainQuestionAssistIn";

    public static string SFX_MAIN_QUESTION_MEDIA_IN = "MainQuestionMediaIn";

    public static string SFX_MAIN_QUESTION_TEXT_IN = "MainQuestionTextIn";

    public static string SFX_MAIN_QUESTION_CHOICES_IN = "MainQuestionChoicesIn";

    public static string SFX_FINAL_ROUND_QUESTION_INTRO = "FinalRoundQuestionIntro";

    public static string SFX_FINAL_ROUND_QUESTION_TEXT_IN = "FinalRoundQuestionTextIn";

    public static string SFX_FINAL_ROUND_QUESTION_CHOICE_TAPPED = "FinalRoundQuestionChoiceTapped";

    public static string SFX_FINAL_ROUND_QUESTION_CORRECT_ANSWER = "FinalRoundQuestionCorrectAnswer";

    public static string SFX_FINAL_ROUND_QUESTION_WRONG_ANSWER = "FinalRoundQuestionWrongAnswer";

    public static string SFX_QUIZBOMB_TITLE_IN = "QuizBombTitleIn";

    public static string SFX_QUIZBOMB_AWAITING = "QuizBombAwaiting";

    public static string SFX_QUIZBOMB_SKIP = "QuizBombSkip";

    public static string SFX_JACKPOT_TITLE_IN = "JackpotTitleIn";

    public static string SFX_JACKPOT_SPIN_BUTTON_TAPPED = "JackpotSpinButtonTapped";

    public static string SFX_JACKPOT_SPIN_BUTTON_FLASH = "JackpotSpinButtonFlash";

    public static string SFX_QUESTION_SELECT_PLAYER_ICON_IN = "QuestionSelectPlayerIconIn";

    public static string SFX_QUESTION_SELECT_PLAYER_NAME_IN = "QuestionSelectPlayerNameIn";

    public static string SFX_QUESTION_SELECT_PLAYER_NAME_MOVE = "QuestionSelectPlayerNameMove";

    public static string SFX_QUESTION_SELECT_CATEGORY_IN = "QuestionSelectCategoryIn";

    public static string SFX_QUESTION_SELECT_ARROW_FLASH = "QuestionSelectArrowFlash";

    public static string SFX_PLAY_NEW_GAME_BUTTON_TAPPED = "PlayNewGameButtonTapped";

    public static string SFX_NEXT_BUTTON_TAPPED = "NextButtonTapped";

    public static string SFX_BACK_BUTTON_TAPPED = "BackButtonTapped";

    public static string SFX_CATEGORY_BUTTON_TAPPED = "CategoryButtonTapped";

    public static string SFX_PLAY_GAME_BUTTON_TAPPED = "PlayGameButtonTapped";

    public static string SFX_MODAL_VIEW_SHOWN = "ModalViewShown";

    public static string TURN_SOUND_ON = "TURN_SOUND_ON";

    public static string GET_READY_FOR_THE_GOLDEN_QUESTION = "GET READY FOR THE GOLDEN QUESTION";

    public static string GOLDEN_QUESTION_PRICES = "Golden_Question_Prices";

    public static string CLAIM_PRIZE_FAILED = "Claim prize failed";

    public static string CLAIM_PRIZE_POPUP_HEADER = "Claim_Prize_Popup_Header";

    public static string CLAIM_PRIZE_POPUP_BODY = "Claim_Prize_Popup_Body";

    public static string CLAIM_PRIZE_EXIT = "Claim_Prize_Exit";

    public const string SFX_GENIUS_BOARD_MOVE = "Genius board move";

    public const string SFX_SELECTANSWER = "SelectAnswer";

    public const string SFX_MAIN_QUESTION_CORRECT_ANSWER = "MainQuestionCorrectAnswer";

    public const string SFX_MAIN_QUESTION_WRONG_ANSWER = "MainQuestionWrongAnswer";

    public const string SFX_BUTTONTAP = "Button Tap";

    /// <summary>
    /// The value includes a trailing part after the last underscore. That part belongs to the
    /// string and must be kept in anything meant to equal it.
    /// </summary>
    public const string SFX_QUESTIONSELECTIONSCREEN = "Question selection screen - UI popup_r8b";

    public const string SFX_BUYQUESTIONPACK = "Buy Question Pack_r8b";

    public const string SFX_SELECTQUESTIONCATEGORY = "Select Question Category_r8b";

    public const string SFX_DICEROLL = "Dice";

    /// <summary>
    /// The value ends with a space after "50-50". With ordinal equality, "Lifeline 50-50" without
    /// that space is a different string.
    /// </summary>
    public const string SFX_LIFELINE5050 = "Lifeline 50-50 ";

    public const string SFX_LIFELINEEXTRA30 = "Lifeline Extra 30";

    public const string SFX_LIFELINESKIPQUESTION = "Lifeline Skip Question";

    public const string SFX_OUTOFTIME = "Out of time";

    public const string SFX_SLIDE_MENU_IN = "Slide menu in";

    public const string SFX_SLIDE_MENU_OUT = "Slide menu out";

    public const string SFX_TREASURE_CHEST_OPEN = "Treasure chest open";

    public const string SFX_REGISTRATION_SUCCESS = "Registration success";

    public const string SFX_REGISTRATION_FORM_NOT_COMPLETE = "Registration form not complete";

    /// <summary>
    /// The value has two spaces between "Prize" and "Wheel", and both are part of the string.
    /// </summary>
    public const string SFX_FORTUNE_PRIZE_WHEEL = "Fortune Prize  Wheel";

    public const string SFX_WHEEL_OF_FORTUNE_WIN = "Wheel of fortune - win";

    public const string SFX_WHEEL_OF_FORTUNE_UNLUCKY = "Wheel of fortune - unlucky";

    public const string SFX_WHEEL_CLICK = "Wheel click";

    public const string SFX_BONUS_POPUP = "Bonus popup";

    public const string SFX_WINNER_ANNOUNCEMENT = "Winner announcement";

    public const string SFX_ANSWER_POPUP = "Answer popup";

    public const string SFX_SCORE_GAIN = "Score Gain";

    public const string SFX_WIN_RING_POPUP = "Win Ring Popup";

    public const string SFX_RING_WRONG_ANSWER = "Ring Wrong Answer";

    public const string SFX_RING_CORRECT_ANSWER = "Ring Correct Answer";

    public const string SFX_JACKPOT_SPIN = "Jackpot spin";

    public const string SFX_JACKPOT_WIN = "Jackpot win";

    public const string SFX_JACKPOT_JACKPOT = "Jackpot Jackpot";

    public const string SFX_QUIZBOMB_LOSE = "QuizBomb lose";

    public const string SFX_QUIZBOMB_WIN = "QuizBomb win";

    public const string SFX_QUIZBOMB_TICK = "QuizBomb tick";

    public const string SFX_PITFALL_WIN = "Pitfall win";

    public const string SFX_PITFALL_FALLING = "Pitfall falling";

    public const string SFX_PITFALL_LOSE = "Pitfall lose";

    public const string SFX_GRABBUCKS_COIN = "GrabBucks coin";

    public const string SFX_GRABBUCKS_RARE_COIN = "GrabBucks rare coin";

    public const string SFX_GRAB_ITEM = "Grab item";

    public const string SFX_DROP_ITEM = "Drop item";

    public const string SFX_PROGRESS_BAR = "Progress bar";

    public const string SFX_SLIDER_VALUE_POPUP = "Slider value popup";

    public const string SFX_PITFALL_WIN_TEXT = "PitfallWinText";

    public const string SFX_PITFALL_LOSE_TEXT = "PitfallLoseText";

    public const string SFX_WHEEL_TITLE_IN = "WheelTitleIn";

    public const string SFX_WHEEL_HANDLE_PULL = "WheelHandlePull";

    public const string SFX_WHEEL_SPINNING = "WheelSpinning";

    public const string SFX_PLAYERS_BUTTONS = "Players_buttons";

    public const string SFX_INTRO_GOLDEN_QUESTION = "Intro Golden Question";

    public const string SFX_GOLDEN_QUESTION_WIN = "Golden Question Win";

    public const string SFX_GOLDEN_QUESTION_LOSE = "Golden Question Lose";
    #endregion
    
    #region MusicFX
    public const string MUSIC_UNREGISTERED_AMBIENCE = "Unregistered ambience";

    public const string MUSIC_STARTSCREEN = "StartScreenMusic";

    /// <summary>
    /// The value contains "(Louder)" in parentheses. The 30 is only text inside the name, and no
    /// timer length is defined by this class.
    /// </summary>
    public const string MUSIC_QUESTIONSCREENNORMAL = "Main Timer 30 (Louder)";

    public const string MUSIC_FINALROUNDINTRO = "Final Round Music";

    public const string MUSIC_FINALROUNDSELECTQUESTION = "Final Question Timer 60 (Louder)";

    public const string MUSIC_QUESTIONSCREENRING = "Ring Timer 60 (Louder)";

    public const string MUSIC_WINGAME = "Winner-Music-End-Game";

    public const string MUSIC_INTRO_RANDOM_QUESTION = "Intro Random Question";

    public const string MUSIC_INTRO_PUB_CATEGORY = "Intro Pub Category";

    public const string MUSIC_INTRO_BACK_TO_SCHOOL_CATEGORY = "Intro Back To School Category";

    public const string MUSIC_INTRO_IQ_CATEGORY = "Intro IQ Category";

    public const string MUSIC_INTRO_MUSIC_CATEGORY = "Intro Music Category";

    public const string MUSIC_INTRO_BOOK_CATEGORY = "Intro Book Category";

    public const string MUSIC_INTRO_NEWS_CATEGORY = "Intro News Category";

    public const string MUSIC_INTRO_RING_QUESTION = "Intro Ring Question";

    public const string MUSIC_INTRO_NEW_CATEGORY = "Intro New Category";

    public const string MUSIC_PITFALL = "PitfallMusic";

    public const string MUSIC_GRAB_POINTS = "GrabPointsMusic";

    /// <summary>
    /// This field carries the SFX prefix but sits inside the MusicFX region. Regions only group
    /// source lines and do not affect the compiled class, so its placement changes nothing at run
    /// time.
    /// </summary>
    public const string SFX_GRAB_POINTS_WIN = "GrabPointsWin";

    /// <summary>
    /// The Louder and Lower variants are distinct strings that differ by a single word inside the
    /// parentheses.
    /// </summary>
    public const string MUSIC_QUESTIONSCREENLASTFOURSECONDS = "Main Timer Ending (Louder)";

    public const string MUSIC_QUESTIONSCREENLASTFOURSECONDS_LOWER = "Main Timer Ending (Lower)";

    public const string MUSIC_RINGSCREENLASTFOURSECONDS = "Ring Timer Ending (Louder)";

    public const string MUSIC_FINALSCREENLASTFOURSECONDS = "Final Question Timer Ending (Louder)";
    
    public const string MUSIC_SELECT_QUESTION = "Select Question";
    #endregion
    
    #region Categories
    /// <summary>
    /// The category labels are uppercase, and TV_FILM_AND_BOOKS contains commas and spaces. An
    /// exact comparison needs the same case and punctuation.
    /// </summary>
    public const string PUB_QUIZ = "PUB QUIZ";
    public const string BACK_TO_SCHOOL = "BACK TO SCHOOL";
    public const string QUICK_THINKING = "QUICK THINKING";
    public const string SOUND_AND_MUSIC = "SOUND AND MUSIC";
    public const string TV_FILM_AND_BOOKS = "TV, FILM AND BOOKS";
    public const string BREAKING_NEWS = "BREAKING NEWS";
    /// <summary>
    /// OTHER and OTHER_CATEGORY_VIDEO_TAG both hold "OTHER" but are separate constants, and each
    /// can be changed without affecting the other.
    /// </summary>
    public const string OTHER = "OTHER";
    #endregion

    #region Prefs
    /// <summary>
    /// These two are static strings in a region otherwise made of consts, so unlike their
    /// neighbours they can be reassigned at run time.
    /// </summary>
    public static string PLAYER_STATUS_READY = "PLAYER_STATUS_READY";

    public static string PLAYER_STATUS_CONNECTING = "PLAYER_STATUS_CONNECTING";
    /// <summary>
    /// The volume names are camel-cased with no spaces, e.g. "MusicVolume", so any string meant to
    /// match them must use the same casing.
    /// </summary>
    public const string VOICE_CHAT_VOLUME = "VoiceChatVolume";
    public const string MUSIC_VOLUME = "MusicVolume";
    public const string SFX_VOLUME = "SFXVolume";
    public const string POINTS = "Points";
    public const string SUCCESS = "Success";
    public const string ISSUE_ADDED = "Issue added";
    #endregion

    #region Shared
    /// <summary>
    /// This int constant, 17, is inlined at compile time like the string consts. Nothing in this
    /// class compares a name length against it.
    /// </summary>
    public const int FIRST_NAME_CHARACTERS_LIMIT = 17;

    /// <summary>
    /// Last names and team names share 18, one more than the 17 for first names. They are
    /// independent constants, so changing one leaves the others as they are.
    /// </summary>
    public const int LAST_NAME_CHARACTERS_LIMIT = 18;

    public const int TEAM_NAME_CHARACTERS_LIMIT = 18;

    public const string NEW_GAME = "NewGame";

    public const string JOIN_GAME = "JoinGame";

    /// <summary>
    /// This value is lowercase, unlike most of the values around it, which matters for any
    /// case-sensitive comparison.
    /// </summary>
    public const string SEQUENTIAL = "sequential";

    public const string FINAL_ROUND_VIDEO_TAG = "FINALROUND";

    public const string RING_QUESTION_VIDEO_TAG = "RING";

    public const string RANDOM_QUESTION_VIDEO_TAG = "RANDOM";

    public const string OTHER_CATEGORY_VIDEO_TAG = "OTHER";

    /// <summary>
    /// This holds the same "ON_SALE" text as the static ON_SALE field above. This one is const and
    /// cannot be reassigned, while the other can.
    /// </summary>
    public const string TERM_ON_SALE_FILTER = "ON_SALE";

    public const string SUBSCRIPTION_PRICE = "SUBSCRIPTION_PRICE";
    
    /// <summary>
    /// Each default-message constant uses its own name as its value, so a reader receives the
    /// identifier spelled out as a string.
    /// </summary>
    public const string DEFAULT_MESSAGE_REGISTERED_PREVIOUSLY_TITLE = "DEFAULT_MESSAGE_REGISTERED_PREVIOUSLY_TITLE";

    public const string DEFAULT_MESSAGE_REGISTERED_PREVIOUSLY_BODY = "DEFAULT_MESSAGE_REGISTERED_PREVIOUSLY_BODY";

    public const string DEFAULT_MESSAGE_REGISTERED_BUTTON = "DEFAULT_MESSAGE_REGISTERED_BUTTON";

    public const string DEFAULT_MESSAGE_REGISTERED_NEWLY_TITLE = "DEFAULT_MESSAGE_REGISTERED_NEWLY_TITLE";

    public const string DEFAULT_MESSAGE_REGISTERED_NEWLY_BODY = "DEFAULT_MESSAGE_REGISTERED_NEWLY_BODY";

    public const string DEFAULT_MESSAGE_REGISTERED_NEWLY_BUTTON = "DEFAULT_MESSAGE_REGISTERED_NEWLY_BUTTON";

    public const string DEFAULT_MESSAGE_REGISTERED_ALL_TITLE = "DEFAULT_MESSAGE_REGISTERED_ALL_TITLE";

    public const string DEFAULT_MESSAGE_REGISTERED_ALL_BODY = "DEFAULT_MESSAGE_REGISTERED_ALL_BODY";

    public const string DEFAULT_MESSAGE_REGISTERED_ALL_BUTTON = "DEFAULT_MESSAGE_REGISTERED_ALL_BUTTON";

    /// <summary>
    /// The value inserts "_ALERT" into the text, so it does not match the field name; only the
    /// value is visible to code that reads it.
    /// </summary>
    public const string TURN_ON_MIC_TITLE = "TURN_ON_MIC_ALERT_TITLE";
    
    public const string TURN_ON_MIC_MESSAGE = "TURN_ON_MIC_ALERT_MESSAGE";
    #endregion
    
    #region DataSchema
    /// <summary>
    /// These validation values are uppercase. "50/50" uses a slash, unlike SFX_LIFELINE5050, which
    /// uses a hyphen and ends with a space.
    /// </summary>
    public const string VALIDATION_ASSIST_SKIP = "SKIP";

    public const string VALIDATION_ASSIST_50_50 = "50/50";

    public const string VALIDATION_ASSIST_EXTRA_TIME = "EXTRA_TIME";
    #endregion
    
    #region RollingDiceScreen
    /// <summary>
    /// As with the microphone alert, the value adds "_ALERT" and so differs from the field name.
    /// </summary>
    public const string TERM_SHORT_TEAMNAME_TITLE = "SHORT_TEAMNAME_ALERT_TITLE";

    public const string TERM_SHORT_TEAMNAME_BODY = "SHORT_TEAMNAME_ALERT_BODY";

    public const string TERM_SUGGESTED_FOR_YOU = "SUGGESTED_FOR_YOU";
    
    /// <summary>
    /// TERM_YES is a const holding only "Yes", without the "Button " prefix carried by TERM_NO and
    /// by static button terms such as TERM_OK.
    /// </summary>
    public const string TERM_YES = "Yes";

    public const string TERM_NO = "Button No";
    #endregion
}
