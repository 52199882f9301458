/*
 * Maps a currency's singular name, plural name and symbol from JSON keys of the same names.
 */
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class Currency
    {
        [JsonProperty("NameSingular")]
        public string NameSingular;

        [JsonProperty("NamePlural")]
        public string NamePlural;
        
        [JsonProperty("Symbol")]
        public string Symbol;
    }
}
