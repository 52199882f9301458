/*
 * A Unity component that stores a pack's thumbnail string and category name on a GameObject.
 */
using UnityEngine;
namespace Meldaren.Data
{
    public class MultiPackThumbnailData : MonoBehaviour
    {
        public string Thumbnail;
        public string CategoryName;
    }    
}
