/*
 * Looks up a clip by name in either list through one shared search: a caller gets true and the
 * clip, or false and null.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data;
using UnityEngine;

namespace Audio
{
    // The game's sound effects and music, each under the name the code plays it by ("Button Tap", "Select Question" …).
    [CreateAssetMenu(fileName = "SoundsCatalogue", menuName = "ScriptableObjects/SoundsCatalogue", order = 1)]
    public class SoundsCatalogue : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string Name;
            public SoundData Sound;
        }

        public List<Entry> Sounds = new List<Entry>();
        public List<Entry> Music = new List<Entry>();

        public bool GetSound(string key, out SoundData sound)
        {
            return Find(Sounds, key, out sound);
        }

        public bool GetMusic(string key, out SoundData music)
        {
            return Find(Music, key, out music);
        }

        private static bool Find(List<Entry> entries, string key, out SoundData sound)
        {
            // The first non-null entry with exactly this name wins, so later duplicates are never
            // reached; a null list yields no entry.
            var entry = entries?.Find(x => x != null && x.Name == key);
            sound = entry?.Sound;
            // A matching entry that has no sound also gives false.
            return sound != null;
        }
    }
}
