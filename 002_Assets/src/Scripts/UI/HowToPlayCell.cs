/*
 * Shows one how-to-play entry as a list cell. Init stores the config, puts its name in the label
 * and starts a coroutine that fetches its image into the icon. A pointer click hands the entry's
 * id and video URL to whoever subscribed to OnTapped.
 */
using System;
using Meldaren.Data;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class HowToPlayCell : MonoBehaviour, IPointerClickHandler, IListCell
    {
        /// <summary>
        /// Receives the id and the video URL, and is raised only when the entry has a non-empty
        /// video.
        /// </summary>
        public Action<string, string> OnTapped;
        
        [SerializeField] RawImage icon;
        [SerializeField] TMP_Text label;

        HowToPlayConfig data;

        public void Init(object data)
        {
            // The cast throws if anything other than a HowToPlayConfig is passed; if Name or Image
            // is empty, the label or icon keeps what it already showed.
            this.data = (HowToPlayConfig)data;
            
            if (!string.IsNullOrEmpty(this.data.Name))
            {
                label.text = this.data.Name;
            }

            if (!string.IsNullOrEmpty(this.data.Image))
            {
                StartCoroutine(this.data.Image.GetRemoteTexture((texture2D) => {

                    if (texture2D != null)
                    {
                        icon.texture = texture2D;
                    }

                }));
            }
        }

        public Type GetDataType()
        {
            return typeof(HowToPlayConfig);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!string.IsNullOrEmpty(data.Video))
            {
                OnTapped?.Invoke(data.Id, data.Video);
            }
        }

        public string GetId()
        {
            return data.Id;
        }

        public string GetUrl()
        {
            return data.Video;
        }
    }
}
