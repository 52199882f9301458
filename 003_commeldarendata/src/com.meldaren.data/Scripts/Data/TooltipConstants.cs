/*
 * Names the localization terms as string constants, so tooltip code refers to each term by name
 * rather than repeating the literal, with a title term followed by its tip term.
 */
namespace Meldaren.Data
{
    // I2 terms of the tooltips PopupOverlayView.ShowTooltip shows: a title term and its tip term.
    public static class TooltipConstants
    {
        /// <summary>
        /// Each value is "TOOLTIP_" followed by the constant's own name; a title's tip need not
        /// share its stem, as plural ASSISTS goes with singular ASSIST_TIP. Being const, these
        /// strings are compiled into every caller, so changing a value takes a rebuild of the code
        /// that uses it.
        /// </summary>
        public const string ASSISTS = "TOOLTIP_ASSISTS";
        public const string ASSIST_TIP = "TOOLTIP_ASSIST_TIP";
        public const string JOIN_GAME = "TOOLTIP_JOIN_GAME";
        public const string JOIN_GAME_TIP = "TOOLTIP_JOIN_GAME_TIP";
        public const string STANDARD_GAME = "TOOLTIP_STANDARD_GAME";
        public const string STANDARD_GAME_TIP = "TOOLTIP_STANDARD_GAME_TIP";
        public const string POINTS_GAME = "TOOLTIP_POINTS_GAME";
        public const string POINTS_GAME_TIP = "TOOLTIP_POINTS_GAME_TIP";
        public const string REDEEM_CODE = "TOOLTIP_REDEEM_CODE";
        public const string REDEEM_CODE_TIP = "TOOLTIP_REDEEM_CODE_TIP";
        public const string CORE_CATEGORIES = "TOOLTIP_CORE_CATEGORIES";
        public const string CORE_CATEGORIES_TIP = "TOOLTIP_CORE_CATEGORIES_TIP";
        public const string LOAD_STORED_SETUP = "TOOLTIP_LOAD_STORED_SETUP";
        public const string LOAD_STORED_SETUP_TIP = "TOOLTIP_LOAD_STORED_SETUP_TIP";
        public const string PLAYERS = "TOOLTIP_PLAYERS";
        public const string PLAYERS_TIP = "TOOLTIP_PLAYERS_TIP";
        public const string TURN_TIME = "TOOLTIP_TURN_TIME";
        public const string TURN_TIME_TIP = "TOOLTIP_TURN_TIME_TIP";
        public const string CANT_FIND_REDEEM_CODE = "TOOLTIP_CANT_FIND_REDEEM_CODE";
        public const string CANT_FIND_REDEEM_CODE_TIP = "TOOLTIP_CANT_FIND_REDEEM_CODE_TIP";
        /// <summary>
        /// GAME_DURATION is the one title with two tips, one for the standard game and one for the
        /// points game.
        /// </summary>
        public const string GAME_DURATION = "TOOLTIP_GAME_DURATION";
        public const string GAME_DURATION_STANDARD_TIP = "TOOLTIP_GAME_DURATION_STANDARD_TIP";
        public const string GAME_DURATION_POINTS_TIP = "TOOLTIP_GAME_DURATION_POINTS_TIP";
        public const string BONUSES = "TOOLTIP_BONUSES";
        public const string BONUSES_TIP = "TOOLTIP_BONUSES_TIP";
        public const string CANT_FIND_JOIN_GAME = "TOOLTIP_CANT_FIND_JOIN_GAME";
        public const string CANT_FIND_JOIN_GAME_TIP = "TOOLTIP_CANT_FIND_JOIN_GAME_TIP";
        /// <summary>
        /// CHOOSE_AGE pairs with AGE_TIP, not with a CHOOSE_AGE_TIP.
        /// </summary>
        public const string CHOOSE_AGE = "TOOLTIP_CHOOSE_AGE";
        public const string AGE_TIP = "TOOLTIP_AGE_TIP";
        public const string EXTRA_QUESTION_TIME = "TOOLTIP_EXTRA_QUESTION_TIME";
        public const string EXTRA_QUESTION_TIME_TIP = "TOOLTIP_EXTRA_QUESTION_TIME_TIP";
    }
}
