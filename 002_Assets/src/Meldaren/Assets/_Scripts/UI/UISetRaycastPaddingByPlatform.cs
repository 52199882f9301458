/*
 * On Awake, copies the Standalone padding into the attached Graphic's raycast padding, which
 * changes the area that receives clicks. RequireComponent guarantees an Image, which is a Graphic.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    [RequireComponent(typeof(Image))]
    public class UISetRaycastPaddingByPlatform : MonoBehaviour
    {
        public Padding Mobile;
        public Padding Standalone;

        private void Awake()
        {
            SetRaycastPadding();
        }

        private void SetRaycastPadding()
        {
            Vector4 padding = this.Standalone.RaycastPadding;
          
				this.GetComponent<Graphic>().raycastPadding = padding;

            
        }
    }


    [Serializable]
    public class Padding
    {
        public int Left;
        public int Bottom;
        public int Right;
        public int Top;
        /// <summary>
        /// Ordered left, bottom, right, top, the component order Graphic.raycastPadding uses.
        /// </summary>
        public Vector4 RaycastPadding { get { return new Vector4(Left, Bottom, Right, Top); } }
    }
}
