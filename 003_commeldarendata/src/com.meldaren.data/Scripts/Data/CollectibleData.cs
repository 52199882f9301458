/*
 * Maps a collectible's JSON: its collection name, its item number and how many items the
 * collection holds.
 */
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class CollectibleData
    {
        [JsonProperty("collection_name")]
        public string CollectionName;
        
        [JsonProperty("item_number")]
        public int ItemNumber;

        [JsonProperty("collection_items_count")]
        public int CollectionItemCount;
    }
}
