/*
 * Loads the four home-screen advertisement slots described by the global config's RegisterLayout.
 * Each slot gets its link and text at once, and its image is downloaded by a coroutine and resized
 * to a per-slot width. A slot reports to OnLoadingCompleted when its image callback runs, whether
 * the texture arrived or not, or at once if it has no image, and OnAdvertisementsLoaded fires when
 * the fourth report arrives.
 */
using Meldaren.Data;
using System;
using UnityEngine;

namespace Meldaren.Models
{
    public class AdvertisementModel : MonoBehaviour, IModel
    {
        /// <summary>
        /// Must equal the number of LoadAdvertisement calls in LoadAdvertisements, since the
        /// completion event waits for this many reports.
        /// </summary>
        private const int TotalAdvertisements = 4;

        // Events
        public Action<AdvertisementsData> OnAdvertisementsLoaded;

        // Advertisement data
        public AdvertisementsData AdvertisementsData;
        
        /// <summary>
        /// Reports received in the current load; reset by LoadAdvertisements.
        /// </summary>
        private int completedCount;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            AdvertisementsData = new AdvertisementsData();
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Load all advertisements (banners and advertisements) with compression
        /// </summary>
        public void LoadAdvertisements()
        {
            AdvertisementsData = new AdvertisementsData();
            completedCount = 0;

            AdvertisementsData.Banner = new AdvertisementData();
            AdvertisementsData.ButtonLeft = new AdvertisementData();
            AdvertisementsData.ButtonMiddle = new AdvertisementData();
            AdvertisementsData.ButtonRight = new AdvertisementData();

            var homeViewLayout = GlobalConfigModel.GlobalConfig.HomeViewConfig.RegisterLayout;

            // Target widths passed to ResizedCopy: 2048 for the banner, 1024 for the left button
            // and 512 for the other two.
            LoadAdvertisement(AdvertisementsData.Banner, homeViewLayout.Banner, "Banner", width: 2048);
            LoadAdvertisement(AdvertisementsData.ButtonLeft, homeViewLayout.ButtonLeft, "ButtonLeft", width: 1024);
            LoadAdvertisement(AdvertisementsData.ButtonMiddle, homeViewLayout.ButtonMiddle, "ButtonMiddle", width: 512);
            LoadAdvertisement(AdvertisementsData.ButtonRight, homeViewLayout.ButtonRight, "ButtonRight", width: 512);
        }

        /// <summary>
        /// Load a single advertisement banner with compression
        /// </summary>
        private void LoadAdvertisement(AdvertisementData advertisementData, HomeViewData homeViewData, string textureName, int width)
        {
            advertisementData.Link = homeViewData.Link;
            Debug.Log( homeViewData.Link);
            advertisementData.Text = homeViewData.Text;

            if (!string.IsNullOrEmpty(homeViewData.Image))
            {
                StartCoroutine(ExtenssionMethods.GetRemoteTextureCompressed(
                    homeViewData.Image,
                    (texture2D) =>
                    {
                        // A null texture leaves the slot without one, but it still counts as
                        // completed, so the event is not held back.
                        if (texture2D != null)
                        {
                            var resizedTexture = texture2D.ResizedCopy(width);
                            resizedTexture.name = "Advertisement_" + textureName;

                            // Dispose old texture if exists
                            if (advertisementData.Texture != null)
                            {
                                Destroy(advertisementData.Texture);
                            }

                            advertisementData.Texture = resizedTexture;
                            // The resized copy replaces the downloaded texture, which is destroyed
                            // once copied.
                            Destroy(texture2D); // Destroy original to free memory
                        }
                        OnLoadingCompleted();
                    },
                    true
                ));
            }
            else
            {
                // Slots without an image complete immediately, so if no slot has one, the event
                // fires during LoadAdvertisements itself.
                OnLoadingCompleted();
            }
        }

        /// <summary>
        /// Check if all advertisements are loaded and notify listeners
        /// </summary>
        private void OnLoadingCompleted()
        {
            completedCount++;

            if (completedCount >= TotalAdvertisements)
            {
                // TextureCount can be lower than the total when downloads returned nothing or
                // slots had no image.
                Debug.Log($"All Advertisements Loading Completed ({AdvertisementsData.TextureCount}/{TotalAdvertisements} loaded successfully)");
                OnAdvertisementsLoaded?.Invoke(AdvertisementsData);
            }
        }
    }
}
