/*
 * Maps a general user data response: the inherited status string plus a data object with region
 * and version lists. Each version entry gives a device, a minimum game version and two display
 * texts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class GeneralUserDataResponse : ResponseData
    {
        [JsonProperty("data")]
        public Data ResponseData;
        
        public class Data
        {
            [JsonProperty("country")] 
            public List<Region> Regions = new List<Region>();

            /// <summary>
            /// Both lists start empty, so a missing "country" or "version" key leaves an empty
            /// list.
            /// </summary>
            [JsonProperty("version")]
            public List<VersionMessage> Version = new List<VersionMessage>();
        }

        public class VersionMessage
        {
            [JsonProperty("device")]
            public string Device;

            [JsonProperty("gameVersion")]
            public string MinimumVersion;
            
            /// <summary>
            /// The "message" key fills Title and the "heading" key fills Message, so the names
            /// cross over.
            /// </summary>
            [JsonProperty("message")]
            public string Title;
            
            [JsonProperty("heading")]
            public string Message;
            
            /// <summary>
            /// Has no JsonProperty, so only a JSON key named StoreLink fills it; otherwise it stays
            /// empty.
            /// </summary>
            public string StoreLink = "";
        }
    }
}
