/*
 * Holds one advertisement's text, link and optional texture; HasTexture uses Unity's null check,
 * so a destroyed texture also counts as missing.
 */
using System;
using UnityEngine;

namespace Meldaren.Data
{
    [Serializable]
    public class AdvertisementData
    {
        public string Text;
        public string Link;
        public Texture Texture;

        public bool HasTexture
        {
            get { return Texture != null; }
        }
    }
}
