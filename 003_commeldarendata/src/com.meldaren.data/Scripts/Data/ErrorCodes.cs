/*
 * Holds the numbers that AlertData appends to an error message. For example, new AlertData(error,
 * ErrorCodes.Register) shows the error text followed by "(Error code 101)". A number is all that
 * tells two failures apart, so each constant here must keep a distinct value.
 */
namespace Meldaren.Data
{
    // The code an error alert shows, saying which call or step failed: 1xx are backend calls, 2xx reconnection,
    // other numbers come from elsewhere (Photon's return codes).
    public static class ErrorCodes
    {
        /// <summary>
        /// Backend calls are numbered 101 to 120.
        /// </summary>
        public const int Register = 101;
        public const int ApproveAuthUser = 102;
        public const int CheckLogin = 103;
        public const int DeleteAllDevice = 104;
        public const int AddUser = 105;
        public const int EditChildUser = 106;
        public const int DeleteChildUser = 107;
        public const int GetChildList = 108;
        public const int GetPlayersStats = 109;
        public const int GetTeamInfo = 110;
        public const int AddTeam = 111;
        public const int UpdateTeam = 112;
        public const int DeleteTeam = 113;
        public const int AddGame = 114;
        public const int GetQuestions = 115;
        public const int GetFinalRoundQuestions = 116;
        public const int SaveGamesDetails = 117;
        public const int SetPurchase = 118;
        public const int RedeemCode = 119;
        public const int SetSupportData = 120;

        /// <summary>
        /// Reconnection failures are numbered 201 to 208. Each says which step found nothing
        /// usable: a timeout, an exception, missing game data, or content missing for a given
        /// screen.
        /// </summary>
        public const int ReconnectTimeout = 201;
        public const int ReconnectException = 202;
        public const int ReconnectGameDataNull = 203;
        public const int ReconnectInvalidQuestionContent = 204;
        public const int ReconnectNoContentForIntro = 205;
        public const int ReconnectNoContentForQuestion = 206;
        public const int ReconnectNoContentForFinalRound = 207;
        public const int ReconnectNoContentForGoldenIntro = 208;
    }
}
