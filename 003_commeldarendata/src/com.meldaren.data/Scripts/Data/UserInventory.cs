using System.Collections.Generic;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    // What the signed-in user owns: P.data of users/GetUserInventory. Named like the Catalog it points into.
    public class UserInventory
    {
        // Item.Id of each catalog item (category) the user owns.
        [JsonProperty("OwnedItems")]
        public List<string> OwnedItems = new List<string>();

        // MultiPackItem.Id of each multi-pack the user owns.
        [JsonProperty("OwnedPackages")]
        public List<string> OwnedPackages = new List<string>();

        // A live subscription unlocks every category and pack.
        [JsonProperty("IsSubscriptionActive")]
        public bool IsSubscriptionActive;
    }
}
