// Stand-in for Unity's UnityEngine.Audio (AudioMixer, AudioMixerGroup): the mixer's groups by path, no mixing.
// The game's mixer asset is not here, so a group the game asks for is made under "Master" the first time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        // The groups whose path ("Master/SFX") contains subPath.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = groups.FindAll(g => g.path.IndexOf(subPath ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
            if (found.Count == 0 && !string.IsNullOrEmpty(subPath))
            {
                var group = new AudioMixerGroup("Master/" + subPath);
                groups.Add(group);
                found.Add(group);
            }
            return found.ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(string path)
        {
            this.path = path;
            name = path.Substring(path.LastIndexOf('/') + 1);
        }

        internal string path { get; }
    }
}
