using System;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    // The .manifest file ThumbnailsModel writes beside a cached thumbnail: the time stamp of the image it holds.
    [Serializable]
    public class ManifestData
    {
        [JsonProperty("version")]
        public string Version;

        [JsonProperty("timeStamp")]
        public string TimeStamp;
    }
}
