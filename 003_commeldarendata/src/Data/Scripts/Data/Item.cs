/*
 * Item pairs an id and a type string with a list of prices and a CategoryData payload read from
 * the key data. Price holds up to three price strings, and each of these keys is left out when
 * writing if its value is null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Meldaren.Data
{
    public class Item
    {
        [JsonProperty("Id")] public string Id;
        [JsonProperty("ItemType")] public string ItemType;
        [JsonProperty("Prices")] public List<Price> Prices;
        [JsonProperty("data")] public CategoryData Data;
    }

    public class Price
    {
        [JsonProperty(
            "QB",
            NullValueHandling = NullValueHandling.Ignore
        )]
        public string Qb;


        [JsonProperty(
            "RM",
            NullValueHandling = NullValueHandling.Ignore
        )]
        public string Rm;

        [JsonProperty(
            "IAP",
            NullValueHandling = NullValueHandling.Ignore
        )]
        public string Iap;
    }
}
