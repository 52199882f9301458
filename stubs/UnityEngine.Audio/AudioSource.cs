// Stand-in for Unity's UnityEngine.AudioSource: playback state only, no sound. A source plays its clip for the
// clip's length (divided by the pitch) on the game clock, or until stopped when it loops.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float startTime;
        private float playedBeforePause;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null)
                    return false;
                if (loop)
                    return true;
                float played = playedBeforePause + (Time.time - startTime) * Math.Abs(pitch);
                return played < clip.length;
            }
        }

        public void Play()
        {
            playing = true;
            paused = false;
            playedBeforePause = 0f;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            playedBeforePause = 0f;
        }

        public void Pause()
        {
            if (!playing || paused)
                return;
            playedBeforePause += (Time.time - startTime) * Math.Abs(pitch);
            paused = true;
        }

        public void UnPause()
        {
            if (!playing || !paused)
                return;
            paused = false;
            startTime = Time.time;
        }
    }
}
