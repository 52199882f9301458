// Stand-in for BelviTec NativeMobileInput's marker component: an input field that carries it keeps Unity's own
// keyboard handling. The plug-in's main file (NativeMobileInput.cs) is in the game's folders.
using UnityEngine;

namespace BelviTec
{
    public class IgnoreNativeMobileInput : MonoBehaviour
    {
    }
}
