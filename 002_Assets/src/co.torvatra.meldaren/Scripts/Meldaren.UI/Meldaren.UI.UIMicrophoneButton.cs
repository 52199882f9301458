/*
 * Microphone toggle button that swaps its icon between on and off sprites and can pulse a glow
 * image while on. Init shows or hides the whole object, applies the starting state and clears the
 * glow. Clicks flip the state and report it through OnToggleSet. AnimateMicrophone starts or fades
 * the pulse but does nothing while the toggle is off, and switching the toggle off stops the pulse
 * at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIMicrophoneButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Image buttonIcon;

        [SerializeField]
        private Sprite enableState;
        [SerializeField]
        private Sprite disableState;
        
        [SerializeField]
        private Image glow;

        public System.Action<bool> OnToggleSet;
        
        private bool isOn;

        /// <summary>
        /// The single running glow tween; every new animation kills it first, so two fades never
        /// compete.
        /// </summary>
        private Tween tween;

        public void Init(bool isOn, bool isEnable)
        {
            EnableMicrophone(isEnable);
            this.isOn = isOn;
            SetState(isOn);
            // Zero duration makes the glow fully transparent immediately.
            glow.DOFade(0, 0);
        }

        public void SetState(bool isOn)
        {
            this.isOn = isOn;
            
            if (isOn)
            {
                buttonIcon.sprite = enableState;
            }
            else
            {
                buttonIcon.sprite = disableState;
                KillPulse();
            }
        }

        private void EnableMicrophone(bool isEnable)
        {
            gameObject.SetActive(isEnable);
        }

        public void AnimateMicrophone(bool enablePulse)
        {
            if (isOn)
            {
                if(enablePulse)
                {
                    AnimatePulse();
                }  
                else
                {
                    DisablePulse();
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            isOn = !isOn;
            SetState(isOn);
            OnToggleSet?.Invoke(isOn);
        }
        
        private void AnimatePulse()
        {
            tween?.Kill();
            
            // Fades to full opacity over one second and back again, repeating without end.
            tween = glow.DOFade(1, 1).SetLoops(-1, LoopType.Yoyo);
        }

        private void DisablePulse()
        {
            tween?.Kill();
            
            // The fade-out duration is derived from the glow's current alpha through Remap.
            var t = 1f.Remap(0, 1, 0, glow.color.a);
            
            tween = glow.DOFade(0, t);
        }

        private void KillPulse()
        {
            tween?.Kill();
            
            glow.DOFade(0, 0);
        }
    }
}
