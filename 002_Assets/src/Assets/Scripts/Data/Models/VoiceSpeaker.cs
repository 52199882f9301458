using UnityEngine;

namespace Utilities
{
    // Marks a voice-chat speaker object (it carries the AudioSource of a remote player's voice), so that AudioModel
    // can find the speakers under it to set their volume or remove them.
    public class VoiceSpeaker : MonoBehaviour
    {
    }
}
