// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: a dictionary of object keys whose indexer gives null
// for a missing key instead of throwing (room custom properties and RPC arguments use it).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<object, object> kv in this) parts.Add("(" + kv.Key + ")=(" + kv.Value + ")");
            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
