// Stand-in for Unity's UnityEngine.Playables.PlayableDirector: whether the timeline is playing. No timeline asset is
// here: the scene gives a director its timeline's length and the signals at its end; Play runs that length on the
// player loop's clock (while the director is active and enabled), then the timeline stops and sends its end signals.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public class PlayableDirector : Behaviour
    {
        int generation;
        double position;

        public PlayState state { get; private set; } = PlayState.Paused;

        // The timeline's length in seconds, as the scene's timeline asset has it; 0 (none): it plays until stopped.
        public double duration { get; set; }

        // The signals at the timeline's end, each wired by the scene to a method of its receiver.
        public event Action endSignal;

        public void Play()
        {
            if (state == PlayState.Playing)
                return;
            state = PlayState.Playing;
            position = 0;
            int started = ++generation;
            if (duration > 0)
                PlayerLoop.Post(() => Advance(started));
        }

        public void Stop()
        {
            state = PlayState.Paused;
            generation++;
        }

        // One frame of playback.
        void Advance(int started)
        {
            if (started != generation || this == null)
                return;
            if (isActiveAndEnabled)
                position += Time.deltaTime;
            if (position >= duration)
            {
                Stop();
                endSignal?.Invoke();
                return;
            }
            PlayerLoop.Post(() => Advance(started));
        }
    }
}
