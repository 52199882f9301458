/*
 * Describes each genius character's terms, lifespan, traits, scale, head sprite and winning music,
 * and keeps the entries in a ScriptableObject catalogue. The catalogue finds entries by
 * CharacterName id, while the addressable path is built from the id's enum name alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Data
{
    [Serializable]
    public class GeniusData
    {
        public CharacterData.CharacterName Id;
        public string NameTerm;
        public string Lifespan;
        public string BioTerm;
        public List<string> Strengths;
        public List<string> Weaknesses;
        public float ScaleFactor;
        public Sprite HeadSprite;
        public SoundData WinningMusic;
    }
 
    [CreateAssetMenu(fileName = "GeniusesCatalogue", menuName = "ScriptableObjects/GeniusesCatalogue", order = 1)]
    public class GeniusesCatalogue : ScriptableObject
    { 
        public List<GeniusData> Geniuses;

        public string GetGeniusAddressablePath(CharacterData.CharacterName id)
        {
            // Uses the enum name without looking at Geniuses: Curie gives "Genius/Curie.prefab".
            return string.Format("Genius/{0}.prefab", id);
        }

        /// <summary>
        /// The three lookups below take the first entry with the id; Geniuses must hold it, since
        /// Find returns null otherwise and reading the field then throws NullReferenceException.
        /// </summary>
        public float GetGeniusScaleFactor(CharacterData.CharacterName id)
        {
            return Geniuses.Find(genius => genius.Id == id).ScaleFactor;
        }

        public Sprite GetGeniusHeadSprite(CharacterData.CharacterName id)
        {
            return Geniuses.Find(genius => genius.Id == id).HeadSprite;
        }
        

        public SoundData GetWinningMusic(CharacterData.CharacterName id)
        {
            return Geniuses.Find(genius => genius.Id == id).WinningMusic;
        }

    }

}
