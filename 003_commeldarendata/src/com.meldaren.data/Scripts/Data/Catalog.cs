/*
 * Maps a JSON catalog into lists of currencies, items and packages.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class Catalog
    {
        [JsonProperty("Currencies")]
        public List<Currency> Currencies = new List<Currency>();
        
        [JsonProperty("Items")]
        public List<Item> Items = new List<Item>();
        
        /// <summary>
        /// The JSON key here is lowercase "package", unlike the other two; each list starts empty,
        /// so a key absent from the JSON leaves an empty list.
        /// </summary>
        [JsonProperty("package")]
        public List<MultiPackItem> Packages = new List<MultiPackItem>();
    }
}
