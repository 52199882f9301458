/*
 * Holds the status string that response types such as GeneralUserDataResponse inherit.
 */
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class ResponseData
    {
        [JsonProperty("status")]
        public string Status;
    }
}
