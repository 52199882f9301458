/*
 * Links a category id and tag to an intro video string and an audio clip asset.
 */
using System;
using UnityEngine;

namespace Meldaren.Data
{
    [Serializable]
    public class CategoryIntroData
    {
        public int id;
        public string Tag;
        public string IntroVideo;
        public AudioClip IntroAudio;
    }
}
