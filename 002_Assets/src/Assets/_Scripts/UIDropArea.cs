/*
 * Declares an empty MonoBehaviour; attaching it adds no behavior to a GameObject.
 */
using UnityEngine;

namespace Meldaren.UI
{
    public class UIDropArea : MonoBehaviour
    {
    }
}
