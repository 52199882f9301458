/*
 * A region record from JSON with a display name, a language string and a numeric id.
 */
using Newtonsoft.Json;
namespace Meldaren.Data
{
    public class Region
    {
        [JsonProperty("name")]
        public string Name;

        [JsonProperty("language")]
        public string Language;

        [JsonProperty("id")]
        public int Id;
    }
}
