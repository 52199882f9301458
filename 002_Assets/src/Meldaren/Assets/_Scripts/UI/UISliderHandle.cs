/*
 * Swaps the slider handle to a mute sprite when the value is exactly 0 and back otherwise. It
 * listens only while enabled, so the listener is never added twice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UISliderHandle: MonoBehaviour
    {
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private Image handle;
        [SerializeField]
        private Sprite muteHandle;
        [SerializeField]
        private Sprite defaultHandle;


        private void OnEnable()
        {
            this.slider.onValueChanged.AddListener(this.UpdateHandle);
        }


        private void OnDisable()
        {
            this.slider.onValueChanged.RemoveListener(this.UpdateHandle);
        }
        
        
        /// <summary>
        /// Any nonzero value, even 0.01, shows the default handle.
        /// </summary>
        private void UpdateHandle(float value)
        {
            if(value == 0)
            {
                this.handle.sprite = this.muteHandle;
            }
            else
            {
                this.handle.sprite = this.defaultHandle;
            }
        }
    }
}
