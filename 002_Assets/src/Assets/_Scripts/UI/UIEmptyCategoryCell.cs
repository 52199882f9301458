/*
 * Displays a category's name, a progress bar for how much of it has been used, and an optional
 * thumbnail. Init parses the percentage text into the slider, then asks ThumbnailsController for
 * the thumbnail, which arrives as a texture through a callback. The cell keeps a resized copy of
 * that texture and destroys it when the cell is destroyed.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Controllers;
using Meldaren.Data;

namespace Meldaren.UI
{
    public class UIEmptyCategoryCell : MonoBehaviour
    {
        /// <summary>
        /// Target size passed to ResizedCopy for the thumbnail.
        /// </summary>
        private int buttonThumbnailSize = 256; 
        public ThumbnailsController ThumbnailsController;
        public RectTransform RectTransform;
        public RawImage CategoryImage;
        public TMP_Text CategoryName;
        public Slider ProgressBar;

        private CategoryData categoryData;

        public void Init(CategoryData categoryData)
        {
            this.categoryData = categoryData;

            this.ProgressBar.value = 0;

            // Takes the first run of digits in the text, so "30%" gives 30 and a slider value of
            // 0.3, while "12.5%" gives 12. A null value or "Infinity%" is skipped and leaves the
            // bar at 0.
            if (categoryData.PercentageUsed != null && categoryData.PercentageUsed != "Infinity%")
            {
                string percentageValue = Regex.Match(categoryData.PercentageUsed, @"\d+").Value;
                float progress;
                if (float.TryParse(percentageValue, out progress))
                {
                    this.ProgressBar.value = progress / 100; //We have to divide by 100 because percentageLoaded will be something like "30%"
                }
            }

            this.CategoryName.text = categoryData.Category;

            this.LoadImage();
        }

        private void LoadImage()
        {
            //Sets Category catalog images if there is something saved in the db
            if (!string.IsNullOrEmpty(this.categoryData.ButtonImagePath))
            {
                this.ThumbnailsController.GetThumbnailImage(
                    this.categoryData.ButtonImagePath,
                    this.categoryData.ImageTimeStamp,
                    (texture) =>
                    {
                        if (texture != null)
                        {
                            // The image stays as it was unless a texture arrives; the name tags
                            // the copy with its source path.
                            this.CategoryImage.texture = texture.ResizedCopy(buttonThumbnailSize);
                            this.CategoryImage.texture.name = "From_UIEmptyCategoryCell_" +this.categoryData.ButtonImagePath;
                            this.CategoryImage.enabled = true;
                        }
                    });
            }
        }

        private void OnDestroy()
        {
            // Frees the resized copy created in LoadImage, which this cell owns.
            Destroy(this.CategoryImage.texture);
        }
    }
}
