/*
 * Has the same shape as Item, except that its data payload deserializes into a MultiPackData pack.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Meldaren.Data
{
    public class MultiPackItem
    {
        [JsonProperty("Id")] public string Id;
        [JsonProperty("ItemType")] public string ItemType;
        [JsonProperty("Prices")] public List<Price> Prices;
        [JsonProperty("data")] public MultiPackData Data;
    }
}
