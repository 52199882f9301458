/*
 * Displays one remote image in a list. It takes the path from the list data, downloads the image
 * and sizes the cell to the image's aspect ratio, and destroys the texture along with the
 * component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UICategoryThumbnail : MonoBehaviour, IListCell
    {
        [SerializeField] private RawImage thumbnail;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;

        private string path;

        public void Init(object data)
        {
            // Any object is accepted, and its ToString result is used as the path.
            path = data.ToString();
            LoadThumbnail(thumbnail, path, aspectRatioFitter);
        }

        public Type GetDataType()
        {
            return typeof(string);
        }

        private void LoadThumbnail(RawImage thumbnail, string path, AspectRatioFitter aspectRatioFitter)
        {
            // The download runs as a coroutine on this component; a null result leaves the
            // thumbnail unchanged.
            StartCoroutine(ExtenssionMethods.GetRemoteTexture(path, (texture2D) =>
            {
                if (texture2D != null)
                {
                    thumbnail.texture = texture2D;
                    thumbnail.gameObject.SetActive(true);

                    float width = texture2D.width;
                    float height = texture2D.height;

                    // Width over height; for example, 1920 by 1080 gives about 1.78, which the
                    // fitter uses to size the image.
                    float ratio = width / height;

                    this.thumbnail.color = new Color(255, 255, 255, 255);
                    aspectRatioFitter.aspectRatio = ratio;
                }               
            }));
        }

        private void OnDestroy()
        {
            // Frees the downloaded texture along with the cell.
            if (thumbnail.texture != null)
            {
                Destroy(thumbnail.texture);
            }
        }
    }
}
