using UnityEngine;

namespace Meldaren.Data
{
    // A thumbnail held in ThumbnailsModel's memory cache: the file name and its loaded image.
    public class ThumbnailData
    {
        public string Name;
        public Texture2D Image;
    }
}
