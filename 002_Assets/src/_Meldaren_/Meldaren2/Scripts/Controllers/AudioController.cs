/*
 * Exposes AudioModel's sound, music and volume operations as public methods other components can
 * call, mostly as one-line forwards. It also reacts on its own to two events: while voice chat
 * transmits it switches music to the chat-on volume, and each modal shown plays a sound. Start
 * subscribes to VoiceModel and ModalView.Instance and OnDestroy unsubscribes from both, so
 * ModalView.Instance must exist at Start and at destruction.
 */
using UnityEngine;
using static Meldaren.Models.ApiModel;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;

namespace Meldaren.Controllers
{
    public class AudioController : MonoBehaviour
    {
        public AudioModel AudioModel;
        public VideoModel VideoModel;
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;

        private void Start()
        {
            VoiceModel.OnTransmitVoice += OnTransmitVoice;
            ModalView.Instance.OnShow += OnModalShow;
        }
        
        /// <summary>
        /// Transmitting switches music to the chat-on level; stopping restores the normal volume
        /// scale, so the two calls alternate with each voice state change.
        /// </summary>
        private void OnTransmitVoice(bool isActive)
        {
            if (isActive)
                AudioModel.SetMusicVolumeWhenChatOn();
            else
                AudioModel.ResetMusicVolumeScale();
        }

        /// <summary>
        /// Lets other code restore the music volume scale directly, the same call the voice handler
        /// makes when transmitting ends.
        /// </summary>
        public void ResetMusicVolumeScale()
        {
            AudioModel.ResetMusicVolumeScale();
        }

        public void PlaySound(string name)
        {
            AudioModel.PlaySound(name);
        }
        
        public void StopSound(string clipName)
        {
            AudioModel.StopSound(clipName);
        }
        
        public void PlayCategorySound(string key, int selectedCount)
        {
            AudioModel.PlayCategorySound(key, selectedCount);
        }
        
        public void ResetSoundPitch()
        {
            AudioModel.ResetSoundPitch();
        }

        public void StopAllSounds()
        {
            AudioModel.StopAllSounds();
        }
        
        /// <summary>
        /// Passes a fixed .5f to the model; PlayQuestionMusic and StopWinningMusic pass the same
        /// value.
        /// </summary>
        public void StopQuestionMusic()
        {
            AudioModel.StopQuestionMusic(.5f);
        }

        /// <summary>
        /// Always passes false as the model's second argument.
        /// </summary>
        public void LoadAudioFromURL(QuestionData questionData)
        {
            AudioModel.LoadAudioFromURL(questionData, false);
        }

        public void PlayQuestionMusic()
        {
            AudioModel.PlayQuestionMusic(.5f);
        }

        public void PlayMusic(string key)
        {
            AudioModel.PlayMusic(key);
        }

        public void PlayWinningMusic(CharacterData.CharacterName id)
        {
            AudioModel.PlayWinningMusic(id);
        }
        
        public void StopMusic(string key)
        {
            AudioModel.StopMusic(key);
        }
        
        public void StopOtherMusic(string key)
        {
            AudioModel.StopOtherMusic(key);
        }
        
        public void PauseMusic(string key)
        {
            AudioModel.PauseMusic(key);
        }
        
        public void ResumeMusic(string key)
        {
            AudioModel.ResumeMusic(key);
        }
        
        public void SetSFXVolume(float value)
        {
            AudioModel.SetSFXVolume(value);
        }
        
        public void SetMusicVolume(float value)
        {
            AudioModel.SetMusicVolume(value);
        }
        
        public void SetVoiceChatVolume(float value)
        {
            AudioModel.SetVoiceChatVolume(value);
        }
        
        /// <summary>
        /// Must remove both handlers added in Start; the ModalView singleton is reached again here,
        /// so it has to still exist when this object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            VoiceModel.OnTransmitVoice -= OnTransmitVoice;
            ModalView.Instance.OnShow -= OnModalShow;
        }
        
        // EVENTS CALLBACKS
        private void OnModalShow()
        {
            // Every modal the view shows triggers this one constant sound.
            AudioModel.PlaySound(Constants.SFX_MODAL_VIEW_SHOWN);
        }

        public void PauseAllMusic()
        {
            AudioModel.PauseAllMusic();
        }

        public void ResumeAllMusic()
        {
            AudioModel.ResumeAllMusic();
        }

        public void StopAllMusic()
        {
            AudioModel.StopAllMusic();
        }

        public void PlaySoundIfNotPlaying(string key)
        {
            AudioModel.PlaySoundIfNotPlaying(key);
        }
        
        
        public void DestroyAllVoiceObjects()
        {
            AudioModel.DestroyAllVoiceObjects();
        }
        
        public void StopWinningMusic()
        {
            AudioModel.StopWinningMusic(.5f);
        }
        
        
    }
}
