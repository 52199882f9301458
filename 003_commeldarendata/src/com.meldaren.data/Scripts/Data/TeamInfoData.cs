/*
 * Maps a team record from JSON together with its members, each of which wraps PlayerData.
 * JsonIgnore fields hold the display name, stats, chosen character and assist amount, and are set
 * only in code; the character starts Unselected and the assist amount at 1. Assist is a separate
 * type that pairs a type string with an amount.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Meldaren.Data
{
    public class TeamInfoData
    {
        [JsonProperty("user_id")]
        public int UserId;
        
        [JsonProperty("teamName")]
        public string TeamName;
        
        [JsonProperty("logoId")]
        public int LogoId;
        
        [JsonProperty("id")]
        public int Id;
        
        /// <summary>
        /// Members come from the "user_team_childs" key; each member's "user_childs" object becomes
        /// its PlayerData.
        /// </summary>
        [JsonProperty("user_team_childs")]
        public List<TeamMembersData> TeamPlayers;
        
        [JsonIgnore]
        public string DisplayName;
        
        [JsonIgnore]
        public PlayerStatsData TeamStatsData;
        
        [JsonIgnore]
        public CharacterData.CharacterName CharacterName = CharacterData.CharacterName.Unselected;
        
        [JsonIgnore]
        public int AssistAmount = 1;
    }

    public class TeamMembersData
    {
        [JsonProperty("user_team_id")]
        public int UserTeamId;
        
        [JsonProperty("user_child_id")]
        public int UserChildId;

        [JsonProperty("id")]
        public int Id;
        
        [JsonProperty("user_childs")]
        public PlayerData PlayerData;
    }

    public class Assist
    {
        public string Type;
        public int Amount;
    }
}
