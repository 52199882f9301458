/*
 * Plays the game's sound effects and music through Unity AudioSources, each on a fresh instance of
 * audioPrefab parented to this object, and keeps volume settings in PlayerPrefs. Keyed effects and
 * keyed music are tracked in sfxPlaying and musicPlaying so they can be stopped, paused, faded or
 * re-levelled. Question audio and per-character winning music each live in a single dedicated
 * field instead; the question audio is downloaded from storage with up to three attempts. Init
 * must run first, since it loads the saved volumes that play calls multiply by a clip's catalogue
 * Scale. Fades use DOTween on the AudioSource, and finished clips are destroyed by coroutines that
 * wait for isPlaying to turn false.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Audio;
using Meldaren;
using Meldaren.Controllers;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using Meldaren.Models;

/// <summary>
/// Implements IModel so it can be started through Init with success and failure callbacks; the
/// public Actions let other code react to question audio loading, to its failure and to init
/// finishing.
/// </summary>
public class AudioModel : MonoBehaviour, IModel
{
    public AudioMixer AudioMixer;
    public SoundsCatalogue SoundsCatalogue;
    public GeniusesCatalogue GeniusesCatalogue;
    public System.Action OnQuestionAudioLoaded;
    public System.Action OnErrorLoadingAudio;
    public System.Action OnInitCompleted;

    
    /// <summary>
    /// Base levels that are multiplied by each clip's catalogue Scale to get its AudioSource
    /// volume; both are read from and written to PlayerPrefs.
    /// </summary>
    public float SFXVolume { get; private set; }
    public float MusicVolume { get; private set; }
    private float voiceChatVolume;
    public float VoiceChatVolume
    {
        get { return voiceChatVolume; }
        set { voiceChatVolume = value; }
    }

    
    /// <summary>
    /// Holds the last music level set through SetMusicVolume or loaded from prefs.
    /// SetMusicVolumeWhenChatOn lowers MusicVolume without touching this value, so
    /// ResetMusicVolumeScale can restore the level afterwards.
    /// </summary>
    private float previousMusicLevel = 1;
    /// <summary>
    /// Keyed by catalogue key with one AudioObject per key. Effect entries are removed when their
    /// clip stops; music entries are removed as soon as fading out starts.
    /// </summary>
    private Dictionary<string, AudioObject> sfxPlaying = new Dictionary<string, AudioObject>();
    private Dictionary<string, AudioObject> musicPlaying = new Dictionary<string, AudioObject>();
    /// <summary>
    /// InCubic starts slowly and speeds up; it is applied to every fade in and out below.
    /// </summary>
    private Ease fadeEasing = Ease.InCubic;
    
    /// <summary>
    /// Twelfth root of two, the ratio between adjacent semitones, so raising it to the power n
    /// shifts the pitch by n semitones.
    /// </summary>
    private const float westernScaleFactor = 1.059463f;
    /// <summary>
    /// Count passed to the previous PlayCategorySound call, which is compared with the new count to
    /// choose the pitch.
    /// </summary>
    private int previousCategoryCount;

    
    private const float musicVolumeWhenAudioQuestion = 0.8f;
    private const float musicVolumeForWinningView = 0.8f;
    private const float musicVolumeWhenChatOn = 0.1f;

    /// <summary>
    /// Failures of the current question download; it is reset only when a download starts outside a
    /// retry.
    /// </summary>
    private int downloadRetryAttempts = 0;

    private const float defaultSFXVolume = 0.7f;
    private const float defaultMusicVolume = 0.7f;
    private const float defaultVoiceChatVolume = 0.7f;

    /// <summary>
    /// Loads the saved volumes and clears the pitch counter, then reports success synchronously to
    /// both the caller's callback and the public OnInitCompleted action.
    /// </summary>
    public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed){
        SetAudioVolumesFromPrefs();    
        previousCategoryCount = 0;
        OnInitCompleted?.Invoke(this);
        this.OnInitCompleted?.Invoke();
    }

    #region Public Methods

    /// <summary>
    /// Missing prefs fall back to 0.7 for each volume. previousMusicLevel is synced so that a later
    /// reset returns to the saved music level.
    /// </summary>
    private void SetAudioVolumesFromPrefs()
    {
        SFXVolume = PlayerPrefs.GetFloat("SFXVolume", defaultSFXVolume);
        MusicVolume = PlayerPrefs.GetFloat("MusicVolume", defaultMusicVolume);
        VoiceChatVolume = PlayerPrefs.GetFloat("VoiceChatVolume", defaultVoiceChatVolume);
        previousMusicLevel = MusicVolume;
    }

    /// <summary>
    /// Does nothing when the catalogue has no sound for key. Volume is SFXVolume times the sound's
    /// Scale, e.g. 0.7 × 0.5 = 0.35.
    /// </summary>
    public void PlaySound(string key)
    {
        if (SoundsCatalogue.GetSound(key, out SoundData sound))
        {
            AudioObject audioObject = Instantiate(audioPrefab, transform);
            audioObject.name = key;
            audioObject.Source.volume = SFXVolume * sound.Scale;
            audioObject.Source.clip = sound.Clip;
            // The mixer must have a group matching "SFX"; otherwise indexing the empty result
            // throws.
            audioObject.Source.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("SFX")[0];
            audioObject.Source.Play();
            // A second call with the same key replaces the stored object, so stop and volume calls
            // then reach only the newest instance.
            sfxPlaying[key] = audioObject;

            // The coroutine looks the key up before its first yield, so it must start after the
            // entry is stored to capture this object.
            StartCoroutine(WaitForSfxEnd(key));
        }
    }

    /// <summary>
    /// Prevents overlapping copies of one effect; the key stays present until its clip stops and
    /// WaitForSfxEnd removes it.
    /// </summary>
    public void PlaySoundIfNotPlaying(string key)
    {
        if (!sfxPlaying.ContainsKey(key)) {
            PlaySound(key);
        }
    }

    /// <summary>
    /// Polls isPlaying every frame. Once it is false, whether the clip ended or was stopped, the
    /// entry is removed and its GameObject destroyed.
    /// </summary>
    private IEnumerator WaitForSfxEnd(string key)
    {
        if (sfxPlaying.TryGetValue(key, out AudioObject audioObject))
        {
            yield return new WaitWhile(() => { return audioObject.Source.isPlaying; });
            sfxPlaying.Remove(key);
            Destroy(audioObject.gameObject);
        }
    }
    
    private IEnumerator WaitForMusicEnd(string key) {
        if (string.IsNullOrEmpty(key) || musicPlaying == null) {
            yield break;
        } 
        
        if (musicPlaying.TryGetValue(key, out AudioObject audioObject)) {
            if (audioObject == null || audioObject.Source == null) {
                // Si ya se destruyó, limpiamos y salimos
                musicPlaying.Remove(key);
                yield break;
            }

            yield return new WaitWhile(() => { return audioObject.Source.isPlaying; });

            // Checked again because the object may be destroyed while waiting; DOKill ends any
            // fade still targeting the source before the object goes.
            if (audioObject != null && audioObject.Source != null) {
                audioObject.Source.DOKill();
                Destroy(audioObject.gameObject);
            }

            musicPlaying.Remove(key);
        }
    }

    /// <summary>
    /// Kills tweens and destroys the question object after it stops. Later null checks on the field
    /// then see the destroyed object as null, so play and stop calls do nothing until a new
    /// download succeeds.
    /// </summary>
    private IEnumerator WaitForQuestionMusicEnd() {
        if (questionAudioObject != null) {
            yield return new WaitWhile(() => { return questionAudioObject.Source.isPlaying; });
            questionAudioObject.Source.DOKill();
            Destroy(questionAudioObject.gameObject);
        }
    }

    private IEnumerator WaitForWinningMusicEnd() {
        if (winningMusicAudioObject != null) {
            yield return new WaitWhile(() => { return winningMusicAudioObject.Source.isPlaying; });
            winningMusicAudioObject.Source.DOKill();
            Destroy(winningMusicAudioObject.gameObject);
        }
    }

    public void StopSound(string key)
    {
        if (sfxPlaying.TryGetValue(key, out AudioObject audioObject))
        {
            // Stopping makes isPlaying false, so the WaitForSfxEnd coroutine started by PlaySound
            // removes the entry and destroys the object on a following frame.
            audioObject.Source.Stop();
            WaitForSfxEnd(key);
        }
    }

    /// <summary>
    /// Plays key at a pitch that climbs one semitone per step as count rises. From 0, count 1 gives
    /// 1.059463^0 = 1, count 2 gives ≈1.059 and count 3 ≈1.122. Dropping from 3 to 2 gives ^2 ≈
    /// 1.122, and repeating a count c gives ^c. Count 0 plays at pitch 1 only if the previous count
    /// was above 0.
    /// </summary>
    public void PlayCategorySound(string key, int count)
    {
        float pitch;
        if (count == 0)
        {
            pitch = 1f;
        }
        
        else if (count > previousCategoryCount)
        {
            pitch = Mathf.Pow(westernScaleFactor, count - 1);
        }
        else
        {
            pitch = Mathf.Pow(westernScaleFactor, count);
        }

        if (count > 0 || previousCategoryCount > count)
        {
            StartCoroutine(PlaySoundWithPitch(key, pitch));
        }

        // Stored even when nothing plays, so the next call compares against this count.
        previousCategoryCount = count;
    }

    #region Sound with pitch logic

    /// <summary>
    /// Makes the next positive count climb from pitch 1 again.
    /// </summary>
    public void ResetSoundPitch()
    {
        previousCategoryCount = 0;
    }

    /// <summary>
    /// These clips are not added to sfxPlaying, so StopAllSounds and SetSFXVolume do not reach
    /// them; each object destroys itself once its clip ends.
    /// </summary>
    private IEnumerator PlaySoundWithPitch(string key, float pitch)
    {
        if (SoundsCatalogue.GetSound(key, out SoundData sound))
        {
            AudioObject audioObject = Instantiate(audioPrefab, transform);
            audioObject.name = $"{key}_{pitch}";
            audioObject.Source.volume = SFXVolume * sound.Scale;
            audioObject.Source.clip = sound.Clip;
            audioObject.Source.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("SFX")[0];
            
            audioObject.Source.pitch = pitch;
            audioObject.Source.Play();
            
            yield return new WaitWhile(() => { return audioObject.Source.isPlaying; });
            Destroy(audioObject.gameObject);
        }
    }

    #endregion
    
    public void StopAllSounds()
    {
        // Iterates a copy of the keys so entries can leave sfxPlaying without breaking the loop.
        List<string> sfxNames = new List<string>(sfxPlaying.Keys);
        foreach (string sfxName in sfxNames)
        {
            StopSound(sfxName);
        }
    }

    public void StopAllMusic(float fadeOutSeconds = 0.5f)
    {
        // Copies the keys because StopMusic removes each entry at once. Winning music is stopped
        // too, but question audio is not.
        List<string> musicNames = new List<string>(musicPlaying.Keys);
        foreach (string musicName in musicNames)
        {
            StopMusic(musicName, fadeOutSeconds);
        }
        StopWinningMusic(fadeOutSeconds);
    }
    
    /// <summary>
    /// Stops every tracked track except key, plus any winning music. The winning music uses its own
    /// default fade of 0.5 seconds rather than fadeOutSeconds.
    /// </summary>
    public void StopOtherMusic(string key, float fadeOutSeconds = 0.5f)
    {
        List<string> otherSongs = new List<string>();
        foreach (var songKey in musicPlaying.Keys)
        {
            if (songKey != key)
            {
                otherSongs.Add(songKey);
            }
        }
        
        foreach (var songKey in otherSongs)
        {
            StopMusic(songKey, fadeOutSeconds);
        }
        StopWinningMusic();
    }
    #endregion
    
    #region Audio question from URL methods
    public void LoadAudioFromURL(QuestionData questionData, bool isFromRetry = false)
    {
        // Only a fresh request resets the attempt counter, so retries add up toward the limit
        // checked in Retry.
        if (!isFromRetry) {
            downloadRetryAttempts = 0;
        }

        StartCoroutine(LoadAudioClipFromURL(questionData, isFromRetry));
    }

    private IEnumerator LoadAudioClipFromURL (QuestionData questionData, bool isFromRetry = false)
    {
        string uri = Constants.STORAGE_HOST_BASE_URL + questionData.SoundURL;

        if (isFromRetry) {
            // Each retry waits one second before requesting again.
            yield return new WaitForSeconds(1);
        }

        // The extension of the combined URI picks the decoder: exactly ".wav" gives WAV, and
        // anything else gives MPEG.
        AudioType fileFormat = System.IO.Path.GetExtension(uri) == ".wav" ? AudioType.WAV : AudioType.MPEG;
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(uri, fileFormat))
        {
            yield return www.SendWebRequest();

            // Connection and protocol errors go to Retry; other results continue into building the
            // question AudioSource.
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
                Debug.Log($"[AudioModel] Error getting audio. It will retry. QuestionId: {questionData.QuestionMasterID} - {uri}");
                Retry(questionData);
            }
            else
            {
                // Prepared silent and looping on the Music group but not played; PlayQuestionMusic
                // starts it and fades it in.
                questionAudioObject = Instantiate(audioPrefab, transform);
                questionAudioObject.name = "QuestionAudio";
                questionAudioObject.Source.volume = 0;
                questionAudioObject.Source.clip = DownloadHandlerAudioClip.GetContent(www);
                questionAudioObject.Source.loop = true;
                questionAudioObject.Source.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("Music")[0];
                OnQuestionAudioLoaded?.Invoke();
            }
        }
    }

    /// <summary>
    /// Counts this failure and gives up on the third. Failures 1 and 2 start another delayed
    /// download, so at most three requests run before the metric is logged and OnErrorLoadingAudio
    /// fires.
    /// </summary>
    private void Retry(QuestionData questionData) {
        downloadRetryAttempts ++;
        if (downloadRetryAttempts >= 3) {
            Debug.LogError($"[AudioModel] Max attempts reached, QuestionId: {questionData.QuestionMasterID}");
            Meldaren.Controllers.AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogAudioQuestionNotLoaded(questionData);
            OnErrorLoadingAudio?.Invoke();
        } else {
            LoadAudioFromURL(questionData, true);
        }        
    }
    #endregion
    
    #region Question music methods
    /// <summary>
    /// Fades to full volume 1, not to MusicVolume. Does nothing until a download has succeeded.
    /// </summary>
    public void PlayQuestionMusic(float fadeInSeconds = 0.5f)
    {
        if (questionAudioObject != null) {
            questionAudioObject.Source.DOFade(1, fadeInSeconds).SetEase(fadeEasing);
            questionAudioObject.Source.Play();
        }
    }

    public void StopQuestionMusic(float fadeOutSeconds = 0.5f) {
        if (questionAudioObject != null) {
            // Stop runs only after the fade finishes; the coroutine then sees isPlaying false and
            // destroys the object.
            questionAudioObject.Source.DOFade(0, fadeOutSeconds).SetEase(fadeEasing).OnComplete(() => {
                questionAudioObject.Source.Stop();
                StartCoroutine(WaitForQuestionMusicEnd());
            });
        }
    }
    #endregion

    #region Winning music methods

    /// <summary>
    /// Same fade, stop and destroy path as StopQuestionMusic, applied to the winning track.
    /// </summary>
    public void StopWinningMusic(float fadeOutSeconds = 0.5f) {
        if (winningMusicAudioObject != null) {
            winningMusicAudioObject.Source.DOFade(0, fadeOutSeconds).SetEase(fadeEasing).OnComplete(() => {
                winningMusicAudioObject.Source.Stop();
                StartCoroutine(WaitForWinningMusicEnd());
            });
        }
    }
    #endregion

    #region Simple music methods
    /// <summary>
    /// Ignored when key is already tracked, so repeating a call neither restarts nor duplicates the
    /// track. The track starts at volume 0 and fades to MusicVolume × Scale, e.g. 0.7 × 1 = 0.7,
    /// over fadeInSeconds.
    /// </summary>
    public void PlayMusic(string key, float fadeInSeconds = 0.5f)
    {
        if (!musicPlaying.ContainsKey(key) && SoundsCatalogue.GetMusic(key, out SoundData music)) {
            AudioObject audioObject = Instantiate(audioPrefab, transform);
            audioObject.name = key;
            audioObject.Source.volume = 0;
            audioObject.Source.clip = music.Clip;
            audioObject.Source.loop = true;
            audioObject.Source.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("Music")[0];
            float clipMaxVolume = MusicVolume * music.Scale;
            audioObject.Source.DOFade(clipMaxVolume, fadeInSeconds).SetEase(fadeEasing);            
            audioObject.Source.Play();

            musicPlaying[key] = audioObject;
        }
    }

    /// <summary>
    /// Kept in its own field rather than in musicPlaying, so volume changes and PauseAllMusic do
    /// not reach it; it is ended through StopWinningMusic.
    /// </summary>
    public void PlayWinningMusic(CharacterData.CharacterName id, float fadeInSeconds = 0.5f)
    {
        SoundData music = GeniusesCatalogue.GetWinningMusic(id);
        if (music != null){
            winningMusicAudioObject = Instantiate(audioPrefab, transform);
            winningMusicAudioObject.name = id.ToString();
            winningMusicAudioObject.Source.volume = 0;
            winningMusicAudioObject.Source.clip = music.Clip;
            winningMusicAudioObject.Source.loop = true;
            winningMusicAudioObject.Source.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("Music")[0];
            float clipMaxVolume = MusicVolume * music.Scale;
            winningMusicAudioObject.Source.DOFade(clipMaxVolume, fadeInSeconds).SetEase(fadeEasing);            
            winningMusicAudioObject.Source.Play();
        }
    }

    public void StopMusic(string key, float fadeOutSeconds = 0.5f)
    {
        if (musicPlaying.TryGetValue(key, out AudioObject audioObject))
        {
            // Removed before the fade so PlayMusic can start the same key again while the old copy
            // fades out and is destroyed.
            musicPlaying.Remove(key);
            audioObject.Source.DOFade(0, fadeOutSeconds).SetEase(fadeEasing).OnComplete(() => {
				audioObject.Source.Stop();
				Destroy(audioObject.gameObject);
			});
        }
    }

    public void PauseMusic(string key, float fadeOutSeconds = 0.5f)
    {
        if (musicPlaying.TryGetValue(key, out AudioObject audioObject))
        {
            // The entry stays in musicPlaying, so ResumeMusic can find it and PlayMusic will not
            // start a second copy.
            audioObject.Source.DOFade(0, fadeOutSeconds).SetEase(fadeEasing).OnComplete(() => {
                audioObject.Source.Pause();
            });
        }
    }

    public void ResumeMusic(string key, float fadeInSeconds = 0.5f)
    {
        if (musicPlaying.TryGetValue(key, out AudioObject audioObject))
        {
            audioObject.Source.UnPause();

            // When this lookup fails the track still resumes, but it stays at the faded volume of
            // 0.
            if (SoundsCatalogue.GetMusic(key, out SoundData music))
            {
                float clipMaxVolume = music.Scale * MusicVolume;
                audioObject.Source.DOFade(clipMaxVolume, fadeInSeconds).SetEase(fadeEasing);
            }
        }
    }
    #endregion

    #region Change volume

    /// <summary>
    /// Updates tracked effects that are playing immediately, then saves the new level.
    /// </summary>
    public void SetSFXVolume(float value)
    {
        SFXVolume = value;
        SetPlayingSFXVolumes();
        PlayerPrefs.SetFloat("SFXVolume", SFXVolume);
    }

    /// <summary>
    /// Also becomes the level ResetMusicVolumeScale returns to. Playing tracks jump to the new
    /// volume without fading.
    /// </summary>
    public void SetMusicVolume(float value)
    {
        MusicVolume = value;
        previousMusicLevel = MusicVolume;
        SetPlayingMusicVolumes();
        PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
    }

    /// <summary>
    /// Example: with MusicVolume at 0.7, SetMusicVolumeWhenChatOn drops it to 0.1, and this call
    /// sets and saves 0.7 again.
    /// </summary>
    public void ResetMusicVolumeScale()
    {
        SetMusicVolume(previousMusicLevel);    
    }

    public void SetVoiceChatVolume(float value)
    {
        VoiceChatVolume = value;
        // The level goes straight to the AudioSource of every VoiceSpeaker under this object, with
        // no catalogue scale applied.
        Utilities.VoiceSpeaker[] voiceSpeaker = GetComponentsInChildren<Utilities.VoiceSpeaker>();
        if(voiceSpeaker != null)
        {
            for(int i=0; i<voiceSpeaker.Length; i++)
            {
                AudioSource audioSource = voiceSpeaker[i].GetComponent<AudioSource>();
                if(audioSource != null)
                {
                    audioSource.volume = VoiceChatVolume;
                }
            }      
        }
        PlayerPrefs.SetFloat("VoiceChatVolume", VoiceChatVolume);
    }

    #endregion Change volume

    /// <summary>
    /// Question and winning music are not in musicPlaying, so they keep their volume.
    /// </summary>
    private void SetPlayingMusicVolumes()
    {
        foreach (KeyValuePair<string, AudioObject> keyValue in musicPlaying)
        {
            if (SoundsCatalogue.GetMusic(keyValue.Key, out SoundData music))
            {
                keyValue.Value.Source.volume = MusicVolume * music.Scale;
            }
        }
    }
    private void SetPlayingSFXVolumes()
    {
        foreach (KeyValuePair<string, AudioObject> keyValue in sfxPlaying)
        {
            if (SoundsCatalogue.GetSound(keyValue.Key, out SoundData sound))
            {
                keyValue.Value.Source.volume = SFXVolume * sound.Scale;
            }
        }
    }


    /// <summary>
    /// Only lowers the level: 0.7 becomes 0.1, while 0.05 stays. Neither PlayerPrefs nor
    /// previousMusicLevel change, so the saved level survives.
    /// </summary>
    public void SetMusicVolumeWhenChatOn(){
        if(MusicVolume > musicVolumeWhenChatOn){
            MusicVolume = musicVolumeWhenChatOn;
        }

        SetPlayingMusicVolumes();
    }
    
    #region PauseAndResume

    /// <summary>
    /// Entries stay tracked while paused, which lets ResumeAllMusic find and restore them.
    /// </summary>
    public void PauseAllMusic(float fadeOutSeconds = 0.5f)
    {
        foreach (AudioObject audioObject in musicPlaying.Values)
        {
            audioObject.Source.DOFade(0, fadeOutSeconds).SetEase(fadeEasing).OnComplete(() => {
                audioObject.Source.Pause();
            });
        }
    }

    public void ResumeAllMusic(float fadeInSeconds = 0.5f)
    {
        foreach (KeyValuePair<string, AudioObject> keyValue in musicPlaying)
        {
            // Tracks whose key no longer resolves in the catalogue stay paused at volume 0.
            if (SoundsCatalogue.GetMusic(keyValue.Key, out SoundData music))
            {
                AudioObject audioObject = keyValue.Value;
                audioObject.Source.UnPause();

                float clipMaxVolume = music.Scale * MusicVolume;
                audioObject.Source.DOFade(clipMaxVolume, fadeInSeconds).SetEase(fadeEasing);
            }
        }
    }
    #endregion
    
    /// <summary>
    /// Destroys the GameObject of each VoiceSpeaker among this object's children and logs how many
    /// were removed.
    /// </summary>
    public void DestroyAllVoiceObjects(){
        Utilities.VoiceSpeaker[] voiceSpeaker = GetComponentsInChildren<Utilities.VoiceSpeaker>();
        if(voiceSpeaker != null && voiceSpeaker.Length > 0)
        {
            for(int i=0; i<voiceSpeaker.Length; i++)
            {
                Destroy(voiceSpeaker[i].gameObject);
            }
            Debug.Log($"Destroyed {voiceSpeaker.Length} voice objects");
        }
    }
    
    #region Audio objects
    private AudioObject questionAudioObject;
    private AudioObject winningMusicAudioObject;
    /// <summary>
    /// Every effect and music clip plays on an instance of this prefab created under this
    /// transform.
    /// </summary>
    [SerializeField]
    private AudioObject audioPrefab;
    #endregion    
}
