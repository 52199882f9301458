using System.Text;
using Meldaren.Data;
using Newtonsoft.Json;

namespace Meldaren.Models
{
    /// <summary>
    /// JSON (Newtonsoft) forms of the data the game keeps in files and sends through Photon:
    /// the game data, a player (as UTF-8 bytes for RPCs), the reconnect data (written with type names,
    /// read back without them) and any other object.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// TypeNameHandling.All writes a $type name on every object and collection, so the
        /// reconnect JSON records the concrete types it was built from.
        /// </summary>
        private static readonly JsonSerializerSettings reconnectSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All
        };

        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        public static string Serialize(GameData gameData, bool pretty)
        {
            // Pretty only adds whitespace, so Deserialize reads either form.
            return JsonConvert.SerializeObject(gameData, pretty ? Formatting.Indented : Formatting.None);
        }

        public static GameData Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<GameData>(json);
        }

        public static byte[] SerializePlayerData(Player player)
        {
            // UTF-8 must match the decoding in DeserializePlayerData.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(player));
        }

        public static Player DeserializePlayerData(byte[] data)
        {
            // A null or empty payload gives a null player instead of a parse error, so callers
            // must handle null.
            if (data == null || data.Length == 0)
                return null;

            return JsonConvert.DeserializeObject<Player>(Encoding.UTF8.GetString(data));
        }

        public static string SerializeReconnectData(ReconnectData reconnectData)
        {
            return JsonConvert.SerializeObject(reconnectData, reconnectSettings);
        }

        public static ReconnectData DeserializeReconnectData(string json)
        {
            return JsonConvert.DeserializeObject<ReconnectData>(json);
        }
    }
}
