// Stand-in for the UDVP build-version plug-in's UDVP.BuildString: gives the build's version string
// (Application.version) to the caller.
using System;
using UnityEngine;

namespace UDVP
{
    public class BuildString : MonoBehaviour
    {
        public void Load(Action<string> onLoaded)
        {
            onLoaded?.Invoke(Application.version);
        }
    }
}
