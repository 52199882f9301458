/*
 * List cell for a multi-pack entry that shows its category name at once and fetches the thumbnail
 * from a remote path in a coroutine. When a texture arrives, it is shown and the aspect fitter is
 * set to its width over height. When the cell is destroyed, the assigned texture is destroyed too.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    using Data;

    public class UIMultiPackThumbnail : MonoBehaviour, IListCell
    {
        [SerializeField] 
        private RawImage thumbnail;

        [SerializeField] 
        private AspectRatioFitter aspectRatioFitter;
        
        [SerializeField] 
        private TMP_Text categoryName;

        private MultiPackThumbnailData data;

        public void Init(object data)
        {
            this.data = (MultiPackThumbnailData) data;
            LoadThumbnail(thumbnail, this.data.Thumbnail, aspectRatioFitter);
            categoryName.text = this.data.CategoryName;
        }

        public System.Type GetDataType()
        {
            return typeof(MultiPackThumbnailData);
        }
        
        private void LoadThumbnail(RawImage thumbnail, string path, AspectRatioFitter aspectRatioFitter)
        {
            StartCoroutine(ExtenssionMethods.GetRemoteTexture(path, (Texture2D texture2D) =>
            {
                // A null result from the download leaves the image as it was.
                if (texture2D != null)
                {
                    thumbnail.texture = texture2D;
                    thumbnail.gameObject.SetActive(true);
                    var width = texture2D.width;
                    var height = texture2D.height;
                    // The float cast avoids integer division: 1920 over 1080 gives about 1.78
                    // rather than 1.
                    var aspectRatio = (float) width / height;
                    this.thumbnail.color = new Color(255, 255, 255, 255);
                    aspectRatioFitter.aspectRatio = aspectRatio;
                }
            }));
        }

        private void OnDestroy()
        {
            // Destroys whatever texture the image holds, including one assigned in the editor.
            if (thumbnail.texture != null)
            {
                Destroy(thumbnail.texture);
            }
        }
    }
}
