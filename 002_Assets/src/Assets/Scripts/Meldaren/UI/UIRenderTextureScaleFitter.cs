using UnityEngine;

namespace Meldaren.UI
{
    public class UIRenderTextureScaleFitter : MonoBehaviour
    {
        public RenderTexture GeniusdRenderTexture;

        // Start is called before the first frame update
        void Start()
        {
            #if (!UNITY_EDITOR)
            GeniusdRenderTexture.width = Screen.width;
            GeniusdRenderTexture.height = Screen.height;
            #endif
        }
    }
}
