using UnityEngine;

namespace Audio
{
    // One playing sound: AudioModel instantiates it, sets up its source, plays it and destroys it when it ends.
    public class AudioObject : MonoBehaviour
    {
        public AudioSource Source
        {
            get
            {
                var source = GetComponent<AudioSource>();
                if (source == null)
                    source = gameObject.AddComponent<AudioSource>();
                return source;
            }
        }
    }
}
