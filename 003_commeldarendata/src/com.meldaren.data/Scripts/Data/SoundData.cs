using System;
using UnityEngine;

namespace Meldaren.Data
{
    // An entry of the sounds catalogue: the clip, its volume scale and its length in seconds.
    [Serializable]
    public class SoundData
    {
        public AudioClip Clip;
        public float Scale = 1f;
        public float Length;
    }
}
