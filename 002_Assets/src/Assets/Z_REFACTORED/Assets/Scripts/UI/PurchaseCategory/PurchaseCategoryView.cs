using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UIToolkit.Audio;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Meldaren.Controllers;
using Meldaren.Models;
using Meldaren.Data;

namespace Meldaren.UI
{
    public class PurchaseCategoryView : UIView
    {
        // Controllers
        public AudioController AudioController;

        // Models
        public InAppPurchasingModel InAppPurchaseModel;
        public CategoriesModel CategoriesModel;
        public GameRegistrationModel GameRegistrationModel;
        public SettingsModel SettingsModel;

        // Controllers
        public GameRegistrationController GameRegistrationController;
        public CatalogController CatalogController;

        public ApiModel ApiModel;

        public GameController GameController;

        public TMP_Text CategoryName;
        public RawImage CategoryImage;
        public TMP_Text CategoryPrice;
        public TMP_Text Age;
        public TMP_Text Questions;
        public TMP_Text Progress;

        public UIHorizontalSwipe HorizontalSwipe;

        public GameObject ButtonBuy;

        public UISegue SegueClose;

        public RectTransform ThumbnailSelectedIndicator;

        [SerializeField] private MultiPacksModel multiPacksModel = default;
        [SerializeField] private MultiPacksController multiPacksController = default;

        [SerializeField] private UIList thumbnailList = default;
        [SerializeField] private UIList multiPackThumbnailList = default;
        [SerializeField] private UIList multiPackCategoriesListLeft = default;
        [SerializeField] private UIList multiPackCategoriesListRight = default;

        [SerializeField] private AspectRatioFitter imageAspectRatio = default;

        [SerializeField] private GameObject subscriptionThumbnail = default;
        [SerializeField] private GameObject subscriptionContent = default;

        [SerializeField] private TMP_Text subscriptionPriceThumbnail = default;
        [SerializeField] private TMP_Text subscriptionPrice = default;

        [SerializeField] private Image purchaseButtonBackground = default;
        [SerializeField] private Color standardColor = default;
        [SerializeField] private Color onSaleColor = default;
        [SerializeField] private GameObject percentageLabel = default;

        [SerializeField] private GameObject multiPackDescriptionRoot = default;
        [SerializeField] private GameObject categoryDescriptionRoot = default;
        [SerializeField] private RectTransform multiPackLeftContent = default;
        [SerializeField] private RectTransform multiPackRightContent = default;

        [SerializeField] private TMP_Text categoryDescription = default;
        [SerializeField] private TMP_Text multiPackDescription = default;
        public RectTransform PriceLabel = default;

        private global::Data.ShopItemData itemData;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            this.SegueClose.targetView = sourceView;
            AudioController.PlaySound("Slide menu in");

            this.Init();

            this.HorizontalSwipe.OnSwipe += this.OnSwipe;
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            this.HorizontalSwipe.OnSwipe -= this.OnSwipe;
            this.SetThumbnailIndicator(null);
            this.thumbnailList.Clear();
            this.multiPackThumbnailList.Clear();
            this.multiPackCategoriesListLeft.Clear();
            this.multiPackCategoriesListRight.Clear();
        }

        private void Init()
        {
            itemData = CategoriesModel.CategorySelected ? CategoriesModel.CurrentCategory : multiPacksModel.CurrentMultiPack;

            Debug.Log("Init with product " + itemData.GetId());
            CategoryName.text = itemData.GetName();

            if (itemData is CategoryData)
            {
                categoryDescriptionRoot.SetActive(true);
                multiPackDescriptionRoot.SetActive(false);

                categoryDescription.text = itemData.GetDescription();

                SetImage(CategoriesModel.CurrentCategoryTexture,"PurchaseCategoryView.Init");

                percentageLabel.SetActive(true);
            }
            else if (itemData is MultiPackData)
            {
                categoryDescriptionRoot.SetActive(false);
                multiPackDescriptionRoot.SetActive(true);

                multiPackDescription.text = itemData.GetDescription();

                SetImage(multiPacksModel.CurrentMultiPackTexture,"PurchaseCategoryView.Init");

                percentageLabel.SetActive(false);

                CategoryName.text += " " + I2.Loc.LocalizationManager.GetTranslation("MULTIPACK");
            }
            CategoryPrice.text = I2.Loc.LocalizationManager.GetTranslation(Constants.TERM_BUY);
            if (itemData is CategoryData)
            {
                var categoryData = (CategoryData)itemData;
                Questions.text = categoryData.QuestionsCount.ToString();
                this.CatalogController.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
                {
                    string itemId = categoryItems.Find(x => x.Data.Id == categoryData.Id).Id;
                    showBuyButton = !this.GameRegistrationModel.UserInventory.OwnedItems.Exists(x => x == itemId) && !categoryData.IsFree;
                    this.ButtonBuy.SetActive(showBuyButton);
                });
            }

            else if (itemData is MultiPackData)
            {
                var multiPackData = (MultiPackData)itemData;
                multiPacksController.GetQuestionCount(multiPackData, (int count) =>
                {
                    Questions.text = count.ToString();
                    showBuyButton = !multiPacksController.IsOwned(multiPackData) && !multiPackData.IsFree;
                    this.ButtonBuy.SetActive(showBuyButton);
                });
            }
            
            if (itemData.IsFree())
            {
                this.ButtonBuy.SetActive(!itemData.IsFree());
            }

            Age.text = itemData.GetAge();
            if (itemData is CategoryData)
            {
                Progress.text = ((CategoryData)itemData).PercentageUsed;
            }
            else if (itemData is MultiPackData)
            {
                multiPacksController.GetPercentageUsed(((MultiPackData)itemData), (string percentageUsed) =>
                {
                    Progress.text = percentageUsed;
                });
            }

            this.StartCoroutine(FixPriceLabel());
            PopulateThumbnailsImages();

            if (itemData is CategoryData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogCategoryDetailShown(((CategoryData)itemData));
            }
            else if (itemData is MultiPackData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogMultiPackDetailShown((MultiPackData)itemData);
            }

            subscriptionContent.SetActive(false);
            subscriptionThumbnail.SetActive(IsSubscriptionEnabled);
            subscriptionPriceThumbnail.text = GetSubscriptionPrice;
            subscriptionPrice.text = GetSubscriptionPrice;
        }

        private void SetImage(Texture texture, string source = "")
        {
            if (texture != null)
            {
                CategoryImage.texture = texture;
                CategoryImage.texture.name = "FromSetCategoryImage_" + source;
                
                float width;
                float height;
                float ratio;

                width = texture.width;
                height = texture.height;
                ratio = width / height;
                
                imageAspectRatio.aspectRatio = ratio;
            }
        }

        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            AudioController.PlaySound("Slide menu out");
            this.SegueClose.Perform();
        }

        public void ButtonPurchaseTapped()
        {
            this.AudioController.PlaySound("Button Tap");
            Application.OpenURL(GlobalConfigModel.GlobalConfig.WebstoreConfig.WebstoreUrl + "/" + itemData.GetWebUrl());
            Debug.Log("Category URl : " + GlobalConfigModel.GlobalConfig.WebstoreConfig.WebstoreUrl + "/" + itemData.GetWebUrl());
        }

        private void PopulateThumbnailsImages()
        {
            if (itemData is CategoryData)
            {
                var categoryData = ((CategoryData)itemData);

                var images = new List<string>();
                images.Add(categoryData.Image1);
                images.Add(categoryData.Image2);
                images.Add(categoryData.Image3);
                images.Add(categoryData.Image4);
                images.Add(categoryData.Image5);

                var items = images.Where(img => !string.IsNullOrEmpty(img)).ToList();
                this.thumbnailList.Populate(new ArrayList(items));
            }
            else if (itemData is MultiPackData)
            {
                multiPacksController.GetThumbnailsData((MultiPackData)itemData, (MultiPackThumbnailData[] thumbnails) =>
                {
                    this.multiPackThumbnailList.Populate(new ArrayList(thumbnails));

                    int half = (thumbnails.Length + 1) / 2;
                    List<MultiPackThumbnailData> leftItems = thumbnails.Take(half).ToList();
                    List<MultiPackThumbnailData> rightItems = thumbnails.Skip(half).ToList();
                    this.multiPackCategoriesListLeft.Populate(new ArrayList(leftItems));
                    this.multiPackCategoriesListRight.Populate(new ArrayList(rightItems));

                    this.StartCoroutine(FixLayout());
                });
            }

            SetThumbnailIndicator(null);
        }

        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(multiPackLeftContent);
            LayoutRebuilder.ForceRebuildLayoutImmediate(multiPackRightContent);
        }

        private void OnSwipe()
        {
            AudioController.PlaySound("Slide menu out");
            this.SegueClose.Perform();
        }

        private IEnumerator FixPriceLabel()
        {
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(PriceLabel);
        }

        public void ThumbnailTapped(RawImage rawImage)
        {
            this.AudioController.PlaySound("Button Tap");
            
            if (CategoryImage.texture == rawImage.texture)
            {
                ResetCategoryImage();
            }
            else
            {
                SetCategoryImage(rawImage);
            }
        }

        public void SubscriptionThumbnailTapped()
        {
            this.AudioController.PlaySound("Button Tap");
            
            if (subscriptionContent.activeSelf)
            {
                //If subscriptionContent is active
                ResetCategoryImage();
            }
            else 
            {
                //If subscriptionContent is not active
                ShowSubscriptionContent();
            }
        }

        void ShowSubscriptionContent()
        {
            subscriptionContent.SetActive(true);

            ButtonBuy.SetActive(false);

            ThumbnailSelectedIndicator.gameObject.SetActive(true);

            RectTransform rectTransform = subscriptionThumbnail.GetComponent<RectTransform>();
            ThumbnailSelectedIndicator.transform.position = rectTransform.position;
            ThumbnailSelectedIndicator.sizeDelta = rectTransform.sizeDelta;
            ThumbnailSelectedIndicator.GetComponent<RectTransform>().SetParent(rectTransform);
        }

        void HideSubscriptionContent()
        {
            this.subscriptionContent.SetActive(false);
            this.ButtonBuy.SetActive(showBuyButton);
            this.SetThumbnailIndicator(null);
        }

        private void SetCategoryImage(RawImage rawImage)
        {
            SetImage(rawImage.texture,"SetCategoryImage.RawImage");

            HideSubscriptionContent();

            SetThumbnailIndicator(rawImage);
        }

        private void ResetCategoryImage()
        {
            if (itemData is CategoryData)
            {
                SetImage(CategoriesModel.CurrentCategoryTexture,"PurchaseCategoryView.ResetCategoryImage");
            }
            else if (itemData is MultiPackData)
            {
                SetImage(multiPacksModel.CurrentMultiPackTexture,"PurchaseCategoryView.ResetCategoryImage");
            }

            HideSubscriptionContent();

            this.SetThumbnailIndicator(null);
        }

        private void SetThumbnailIndicator(RawImage rawImage)
        {
            if (rawImage == null)
            {
                ThumbnailSelectedIndicator.gameObject.SetActive(false);

                ThumbnailSelectedIndicator.GetComponent<RectTransform>().SetParent((this.gameObject.transform));
                return;
            }

            ThumbnailSelectedIndicator.gameObject.SetActive(true);

            RectTransform rectTransform = new RectTransform();
            
            if(itemData is CategoryData)
            {
                rectTransform = rawImage.GetComponent<RectTransform>();
            }
            else
            {
                rectTransform = rawImage.transform.parent as RectTransform;

            }

            ThumbnailSelectedIndicator.transform.position = rectTransform.position;
            ThumbnailSelectedIndicator.sizeDelta = rectTransform.sizeDelta;

            // Stops indicator to get lost behing the image
            ThumbnailSelectedIndicator.GetComponent<RectTransform>().SetParent((rectTransform));
        }

        public void ButtonBuySubscriptionTapped()
        {
            AudioController.PlaySound("Button Tap");

            Application.OpenURL(GlobalConfigModel.GlobalConfig.SubscriptionConfig.Url);
        }

        private void OnPurchaseStarted()
        {
            LoadingView.Instance.Show();
            if (itemData is CategoryData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogCategoryPurchaseStarted(((CategoryData)itemData));
            }
            else if (itemData is MultiPackData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogMultiPackPurchaseStarted(((MultiPackData)itemData));
            }
        }

        private void OnPurchaseProductCancelled()
        {
            LoadingView.Instance.Hide();
            if (itemData is CategoryData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogCategoryPurchaseCancelled(((CategoryData)itemData));
            }
            else if (itemData is MultiPackData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogMultiPackPurchaseCancelled(((MultiPackData)itemData));
            }
        }

        private void OnPurchaseProductCompleted(Product product)
        {
            LoadingView.Instance.Hide();
            GameRegistrationController.UpdateUserInventory(true);
            AudioController.PlaySound("Buy Question Pack_r8b");
            this.ButtonBuy.SetActive(false);
            if (itemData is CategoryData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogCategoryPurchaseCompleted(((CategoryData)itemData), product);
            }
            else if (itemData is MultiPackData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogMultiPackPurchaseCompleted(((MultiPackData)itemData), product);
            }
        }

        private void OnPurchaseProductFailed(string error)
        {
            ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.SetPurchase), false, (string term) =>
            {
                LoadingView.Instance.Hide();
            });
            if (itemData is CategoryData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogCategoryPurchaseFailed(((CategoryData)itemData), error);
            }
            else if (itemData is MultiPackData)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogMultiPackPurchaseFailed(((MultiPackData)itemData));
            }
        }

        private bool IsSubscriptionEnabled
        {
            get
            {
                string platform = "";

                #if UNITY_ANDROID
                platform = "Android";
                #endif
                #if UNITY_IOS
                platform = "iOS";
                #endif
                #if UNITY_EDITOR
                platform = "Windows";
                #endif

                Platform playform = GlobalConfigModel.GlobalConfig.SubscriptionConfig.Platform.Find(p => p.Id == platform);
                return playform != null ? playform.SubscriptionEnabled : false;
            }
        }

        private string GetSubscriptionPrice
        {
            get
            {
                return I2.Loc.LocalizationManager.GetTranslation("SUBSCRIPTION_PRICE").Replace("{price}", GlobalConfigModel.GlobalConfig.SubscriptionConfig.Price);
            }
        }

        private bool showBuyButton = true;

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            Destroy(CategoryImage.texture);
        }
    }
}
