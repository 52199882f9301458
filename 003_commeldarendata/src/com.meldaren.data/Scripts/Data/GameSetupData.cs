/*
 * Collects choices made before a game starts: game type, player mode, ring target, room name,
 * timer, bonus toggle, players, teams and categories. TurnTimeType defaults to Normal and RoomName
 * to an empty string.
 */
using System.Collections.Generic;

namespace Meldaren.Data
{
    public class GameSetupData
    {
        public int GameId;
        
        public Players.Type PlayersType;

        public Game.Type GameType;

        public int TargetedRings;

        public string RoomName = "";

        public TurnTime.Type TurnTimeType = TurnTime.Type.Normal;

        public bool IsBonusesActive = true;

        /// <summary>
        /// Players holds PlayerData while SelectedPlayers holds Player, two separate types.
        /// </summary>
        public List<PlayerData> Players;
        
        public List<TeamInfoData> Teams;

        public List<Player> SelectedPlayers;

        public List<CategoryData> Categories;
    }
}
