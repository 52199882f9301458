/*
 * Collects the string keys under which shared game state is stored and read by name. This state
 * includes the host, turn player, timers, current question, player lists and reconnect data. The
 * fields are public static and not readonly, so any code can reassign a key for every reader.
 */
namespace Meldaren.Data
{
    public static class PhotonData
    {
        public static string hostStateKey = "HostState";
        public static string hostKey = "Host";
        public static string turnPlayerId = "TurnPlayerId";
        public static string finalRoundTimer = "FinalRoundTimer";
        public static string compressedGameData = "CompressedGameData";
        public static string reconnectGameData = "ReconnectGameData";
        public static string remotePlayers = "RemotePlayers";
        public static string onlinePlayers = "OnlinePlayers";
        public static string selectedPlayers = "SelectedPlayers";
        public static string currentQuestion = "CurrentQuestion";
        public static string goldenQuestionTimer = "GoldenQuestionTimer";
        public static string goldenQuestionConfig = "GoldenQuestionConfig";
    }
}
