// Stand-in for the Soft Mask plug-in's SoftMasking.SoftMask: a UI component that is switched on and off;
// nothing is masked or drawn.
using UnityEngine.EventSystems;

namespace SoftMasking
{
    public class SoftMask : UIBehaviour
    {
    }
}
