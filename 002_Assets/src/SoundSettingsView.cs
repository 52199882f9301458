/*
 * Settings screen for the music, sound effect and voice chat volumes. Each time it appears, it
 * fills the three sliders from AudioModel, points the back segue at HomeModel.BackView,
 * initializes the header and turns the soft masks on. They are turned off again when it
 * disappears. Slider changes go straight to AudioController. The home and back buttons pick a
 * segue from the registration state or from the back target's name.
 */
using UIToolkit.UI;
using Meldaren.UI;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using SoftMasking;

namespace Meldaren.UI
{
    public class SoundSettingsView : HomeBaseView
    {
        public AudioModel AudioModel;

        [SerializeField] private Slider musicSlider;
        [SerializeField] private Slider sfxSlider;
        [SerializeField] private Slider chatSlider;

        [SerializeField] private UIHomeHeader homeHeader;

        [SerializeField] private UISegue segueToHomeRegistered;
        [SerializeField] private UISegue segueToHomeUnregistered;
        [SerializeField] private UISegue segueBack;
        
        [SerializeField] private List<SoftMask> masks;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            // Set on every appearance because this screen can be opened from different views, and
            // ButtonBackTapped later reads this target to decide where to go.
            segueBack.targetView = HomeModel.BackView;
            musicSlider.value = AudioModel.MusicVolume;
            sfxSlider.value = AudioModel.SFXVolume;
            chatSlider.value = AudioModel.VoiceChatVolume;
            
            homeHeader.Init();

            // Masks are enabled only while the view is shown; ViewWillDissappear disables the same
            // list.
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
        }

        /// <summary>
        /// Only forwards the value to AudioController; AudioModel is read again when the sliders
        /// are refilled on the next appearance.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            AudioController.SetMusicVolume(volume);
        }

        public void SetSFXVolume(float volume)
        {
            AudioController.SetSFXVolume(volume);
        }

        public void SetVoiceChatVolume(float volume)
        {
            AudioController.SetVoiceChatVolume(volume);
        }
        
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

            // Registered and unregistered players go to different home segues.
            if (GameRegistrationModel.IsRegistered)
            {
                segueToHomeRegistered.Perform();
            }
            else
            {
                segueToHomeUnregistered.Perform();
            }
        }

        public void ButtonBackTapped()
        {
            AudioController.PlaySound("Button Tap");

            // The check uses the target's GameObject name, so if the back target is either profile
            // view, the player goes home instead; renaming those objects changes this path.
            if (segueBack.targetView.name == "MyProfileView" || segueBack.targetView.name == "EditMyProfileView")
            {
                segueToHomeView.Perform();
            }
            else
            {
                segueBack.Perform();
            }
        }
    }
}
