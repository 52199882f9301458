/*
 * Maps a player profile from JSON, where both id and user_id arrive as strings. It also carries
 * client-only fields that JSON ignores: a loaded picture texture, stats, a display name, the
 * chosen character and an assist count. On each new instance CharacterName starts as Unselected
 * and AssistAmount starts at 1.
 */
using Newtonsoft.Json;
using UnityEngine;
namespace Meldaren.Data
{
    public class PlayerData
    {
        [JsonProperty("id")] public string PlayerId;

        [JsonProperty("user_id")] public string ParentId;

        [JsonProperty("firstName")] public string FirstName;

        [JsonProperty("lastName")] public string LastName;

        [JsonProperty("age")] public AgeLevel.Age Age;

        [JsonProperty("profilePic")] public string ProfilePicturePath;
        
        [JsonProperty("status")] public int Status;
        
        [JsonIgnore]
        public Texture2D ProfilePicture;

        [JsonProperty("AddExtraTime")]
        public bool AddExtraTime;

        [JsonIgnore]
        public PlayerStatsData PlayerStatsData;

        [JsonIgnore]
        public string DisplayName;

        [JsonIgnore]
        public CharacterData.CharacterName CharacterName = CharacterData.CharacterName.Unselected;

        [JsonIgnore] 
        public int AssistAmount = 1;
    }
}
