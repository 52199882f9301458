namespace Meldaren.Data
{
    public class VirtualBoardData
    {
        // The kinds of space on the virtual board: the category colours, the ring spaces,
        // the random-category space and the reset-position bonus.
        public enum BoardType
        {
            pink,
            red_white,
            rainbow,
            orange_black,
            yellow_purple_green,
            blue_red_black,
            RINGRED,
            RINGBLUE,
            RINGGREEN,
            RINGYELLOW,
            RINGORANGE,
            RINGPURPLE,
            RANDOM,
            RESETPOSITIONBONUS
        }
    }
}
