/*
 * Groups four advertisement slots on a component, a banner and three buttons, and sums up their
 * textures: HasTextures needs every slot filled, while TextureCount counts the filled ones.
 */
using UnityEngine;

namespace Meldaren.Data
{
    public class AdvertisementsData : MonoBehaviour
    {
        /// <summary>
        /// Each slot starts as its own instance, so the properties below can read HasTexture
        /// without null checks unless a slot is later set to null.
        /// </summary>
        public AdvertisementData Banner = new AdvertisementData();
        public AdvertisementData ButtonLeft = new AdvertisementData();
        public AdvertisementData ButtonMiddle = new AdvertisementData();
        public AdvertisementData ButtonRight = new AdvertisementData();

        public bool HasTextures
        {
            get
            {
                if (Banner.HasTexture
                    && ButtonLeft.HasTexture
                    && ButtonMiddle.HasTexture
                    && ButtonRight.HasTexture)
                    return true;
                return false;
            }
        }

        public int TextureCount
        {
            get
            {
                // Counts from 0 to 4; with textures on Banner and ButtonLeft only, this gives 2
                // while HasTextures is false.
                int count = 0;
                if (Banner.HasTexture)
                    count++;
                if (ButtonLeft.HasTexture)
                    count++;
                if (ButtonMiddle.HasTexture)
                    count++;
                if (ButtonRight.HasTexture)
                    count++;
                return count;
            }
        }
    }
}
