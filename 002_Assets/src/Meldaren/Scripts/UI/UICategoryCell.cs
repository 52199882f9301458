/*
 * Drives one cell in a scrollable shop list, where the item is either a category or a multi-pack,
 * showing its thumbnail, name, usage progress, price banner and a state overlay. Init binds the
 * item, subscribes to the categories model and works out the look through UpdateState and
 * SetState. Update then loads the thumbnail once the cell becomes visible, and turns a held press
 * into a long press. Short taps act on CurrentState: locked items go to purchase selection, owned
 * categories are picked up to a limit of six, and selected ones are unpicked. OnDestroy
 * unsubscribes and frees the thumbnail texture.
 */
using Data;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UICategoryCell : MonoBehaviour, IListCell, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        public Camera ViewCamera;
        public CategoriesModel CategoriesModel;
        public CategoriesController CategoriesController;
        public InAppPurchasingModel InAppPurchaseModel;
        public GameSetupController GameSetupController;
        public ThumbnailsController ThumbnailsController;
        [SerializeField] private MultiPacksController multiPacksController;
        [SerializeField] private MultiPacksModel multiPacksModel;

        public RawImage CategoryImage;
        public TMP_Text CategoryName;
        public Slider ProgressBar;
        public TMP_Text Price;
        public GameObject SelectedFrame;
        public TMP_Text DebugId;
        public GameObject ToPurchaseOverlay;
        public GameObject CompletedOverlay;
        public GameObject DisabledAdultsOnlyOverlay;
        public GameObject DisabledAdultsAndTeenOnlyOverlay;
        public GameObject OwnedTickbox;
        public GameObject CoreCategoryLabel;
        public GameObject SaleBanner;
        public RectTransform PriceLabel;

        public Image PriceBanner;
        public Sprite DefalutPriceBanner;
        public Sprite SalePriceBanner;
        public Color DefalutPriceColour;
        public Color SalePriceColour;

        /// <summary>
        /// Last state passed to SetState; ButtonShortClick branches on it, so it has to be current
        /// before taps arrive.
        /// </summary>
        public CategoryCellData.CellState CurrentState;

        private ShopItemData itemData;
        /// <summary>
        /// Count of categories already selected, pushed by the model's OnSelectedCategoriesUpdated
        /// event and compared with the limit of six in ButtonShortClick.
        /// </summary>
        private int selectedCategoryCounter;
        /// <summary>
        /// Set once a thumbnail request starts and cleared by nothing here, so the image request
        /// and the shown-in-list analytics event happen at most once per component.
        /// </summary>
        private bool isImageLoading;
        /// <summary>
        /// Thumbnail size for category cells; multi-pack cells use double, 512.
        /// </summary>
        private int buttonThumbnailSize = 256;
        /// <summary>
        /// Milliseconds since the last pointer down. Update reads it for the long-press timer, and
        /// OnPointerClick reads it to reject a tap that was really a hold.
        /// </summary>
        private double ClickHoldTime => (DateTime.UtcNow - buttonDownTime).TotalMilliseconds;
        /// <summary>
        /// Hold time in milliseconds that turns a press into a long press.
        /// </summary>
        private double longPressThreshold = 500;
        private DateTime buttonDownTime;
        /// <summary>
        /// True between pointer down and pointer up; Update also clears it when the long press
        /// fires.
        /// </summary>
        private bool isHoldingDown;

        /// <summary>
        /// Asks the controller that matches the item's runtime type; any other ShopItemData subtype
        /// counts as not owned.
        /// </summary>
        private bool IsOwned
        {
            get
            {
                var isOwned = false;

                if (itemData is CategoryData)
                {
                    isOwned = CategoriesController.IsOwnedCategory((CategoryData)itemData);
                }
                else if (itemData is MultiPackData)
                {
                    isOwned = multiPacksController.IsOwned((MultiPackData)itemData);
                }

                return isOwned;
            }
        }

        /// <summary>
        /// The cast expects a ShopItemData. The image stays hidden until LoadImage has a texture,
        /// and both subscriptions are removed again in OnDestroy.
        /// </summary>
        public void Init(object data)
        {
            itemData = (ShopItemData)data;
            CategoryImage.enabled = false;
            selectedCategoryCounter = 0;
            CategoriesModel.OnSelectedCategoriesUpdated += OnSelectedCategoriesUpdated;
            CategoriesModel.OnCategorySelected += OnCategorySelected;

            if (itemData is CategoryData)
            {
                CoreCategoryLabel.SetActive(((CategoryData)itemData).IsCoreCategory);
            }
            else
            {
                CoreCategoryLabel.SetActive(false);
            }
            
            // The item id label is shown only in debug builds.
            DebugId.enabled = Debug.isDebugBuild;
            if (Debug.isDebugBuild)
            {
                DebugId.text = itemData.GetId().ToString();
            }

            // UpdateState picks Locked, a disabled state, Selected, Completed or Owned. The check
            // below then forces Selected whenever the model lists an item of this name, whatever
            // UpdateState chose.
            UpdateState();

            if (CategoriesModel.SelectedCategories.Any(x => x.Category == itemData.GetName()))
            {
                SetState(CategoryCellData.CellState.Selected);
            }
        }

        private void Update()
        {            
            // Thumbnails are fetched lazily, only once the image rect is visible from ViewCamera,
            // so off-screen cells do not request images.
            if (CategoryImage.rectTransform.IsVisibleFrom(ViewCamera) && !isImageLoading)
            {
                LoadImage();
            }

            // Fires the long press while the finger is still down. Clearing the hold flag first
            // through OnPointerUp(null) makes it fire once per press. For example, a press at t=0
            // triggers ButtonLongClick on the first frame at or after 500 ms; the later release
            // reports a hold over 500, so OnPointerClick skips the short click.
            if(isHoldingDown && ClickHoldTime >= longPressThreshold )
            {
                OnPointerUp(null);
                ButtonLongClick();
            }
        }

        private void LoadImage()
        {
            // Items without a main image path never load or log; LoadImage is then reached again
            // each frame while the cell is visible.
            if (!string.IsNullOrEmpty(itemData.GetMainImagePath()))
            {
                isImageLoading = true;

                if(itemData is CategoryData)
                {
                    AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogCategoryItemOnListShown((CategoryData) itemData);
                }
                else if (itemData is MultiPackData)
                {
                    AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogMultiPackItemOnListShown((MultiPackData) itemData);
                }
                                
                // The texture is applied later in the callback; a null texture leaves the image
                // hidden.
                ThumbnailsController.GetThumbnailImage(itemData.GetMainImagePath(), itemData.GetImageTimeStamp(), (texture) =>
                {
                    if (texture != null && CategoryImage != null)
                    {
                        if (itemData is MultiPackData)
                        {
                            // Multi-pack cells get twice the resolution, 512 instead of 256.
                            CategoryImage.texture = texture.ResizedCopy(buttonThumbnailSize * 2);
                        }
                        else
                        {
                            CategoryImage.texture = texture.ResizedCopy(buttonThumbnailSize);
                        }

                        CategoryImage.texture.name = "From_UICategoryCell_" + itemData.GetMainImagePath();
                        CategoryImage.enabled = true;
                    }
                });
            }
        }

        private void OnDestroy()
        {
            CategoriesModel.OnSelectedCategoriesUpdated -= OnSelectedCategoriesUpdated;
            CategoriesModel.OnCategorySelected -= OnCategorySelected;
            // Destroys the texture that LoadImage assigned, together with the cell.
            Destroy(CategoryImage.texture);
        }

        /// <summary>
        /// Handles the model's per-item selection event, matched by name. Selecting sets Selected.
        /// Deselecting restores Completed or Owned for categories only, so a multi-pack cell keeps
        /// its state.
        /// </summary>
        private void OnCategorySelected(string categoryName, bool isSelected)
        {
            if(categoryName == itemData.GetName())
            {
                if(isSelected)
                {
                    SetState(CategoryCellData.CellState.Selected);
                }
                else
                {
                    if (itemData is CategoryData)
                    {
                        if (((CategoryData)itemData).IsCompleted)
                        {
                            SetState(CategoryCellData.CellState.Completed);
                        }
                        else
                        {
                            SetState(CategoryCellData.CellState.Owned);
                        }
                    }
                }          
            }            
        }

        /// <summary>
        /// A release counts as a tap only below the long-press threshold, so a hold that already
        /// fired ButtonLongClick does nothing here.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (ClickHoldTime < longPressThreshold)
            {
                ButtonShortClick();
            }
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            isHoldingDown = true;
            buttonDownTime = DateTime.UtcNow;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isHoldingDown = false;

        }

        /// <summary>
        /// Hands the item to its controller's purchase selection whatever CurrentState is. It sets
        /// the category and multi-pack flags opposite to each other, so only one kind is marked as
        /// selected.
        /// </summary>
        private void ButtonLongClick()
        {
            Debug.Log("ButtonLongClick");
            if (itemData is CategoryData)
            {
                CategoriesModel.CategorySelected = true;
                multiPacksModel.MultiPackSelected = false;

                CategoriesController.SelectCategoryToPurchase((CategoryData)itemData);
            }
            else if (itemData is MultiPackData)
            {
                CategoriesModel.CategorySelected = false;
                multiPacksModel.MultiPackSelected = true;
                multiPacksController.SelectMultiPackToPurchase((MultiPackData)itemData);
            }
        }

        /// <summary>
        /// Branches on CurrentState; the two disabled states match no branch and do nothing.
        /// </summary>
        private void ButtonShortClick()
        {
            if (CurrentState == CategoryCellData.CellState.Locked)
            {                           
                if (itemData is CategoryData)
                {
                    CategoriesModel.CategorySelected = true;
                    multiPacksModel.MultiPackSelected = false;

                    CategoriesController.SelectCategoryToPurchase((CategoryData) itemData);
                }
                else if (itemData is MultiPackData)
                {
                    CategoriesModel.CategorySelected = false;
                    multiPacksModel.MultiPackSelected = true;
                    multiPacksController.SelectMultiPackToPurchase((MultiPackData) itemData);
                }
            }
            else if(CurrentState == CategoryCellData.CellState.Completed || CurrentState == CategoryCellData.CellState.Owned)
            {
                // Only categories can be picked, and not from inside the ShopView hierarchy;
                // multi-packs are never picked.
                if (itemData is CategoryData && !IsShopView())
                {
                    // Limit of six picks: with selectedCategoryCounter at 6 an alert is shown and
                    // nothing is picked, while at 5 the pick goes ahead.
                    if (selectedCategoryCounter >= 6)
                    {
                        AlertData alert = new AlertData
                        {
                            TitleTerm = Constants.TERM_WARNING,
                            MessageTerm = Constants.TERM_YOU_CAN_ONLY_ADD_MAX_CATEGORIES,
                            ButtonTerms = new System.Collections.Generic.List<string> { Constants.TERM_OK}
                        };

                        ModalView.Instance.ShowAlert(alert);

                        return;
                    }

                    CategoriesController.PickCategory((CategoryData)itemData);
                }
            }
            else if(CurrentState == CategoryCellData.CellState.Selected)
            {
                if (itemData is CategoryData)
                {
                    CategoriesController.UnPickCategory((CategoryData)itemData);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole look of the cell from itemData and the models. Ownership and the age
        /// check come before selection, so an owned category unsuitable for the current players
        /// shows a disabled overlay even if it is in the selected list.
        /// </summary>
        public void UpdateState()
        {
            // Reset first, so a missing or unparsable percentage shows an empty bar.
            ProgressBar.value = 0;

            if (itemData is CategoryData)
            {
                var categoryData = (CategoryData)itemData;

                // PercentageUsed is text, and its first run of digits becomes the fraction. For
                // example, "45%" gives 0.45, while "12.5%" yields 12 and so 0.12. Null,
                // "Infinity%" or text without digits leaves the bar at 0.
                if (categoryData.PercentageUsed != null && categoryData.PercentageUsed != "Infinity%")
                {
                    Match match = Regex.Match(categoryData.PercentageUsed, @"\d+");
                    var perentageValue = match.Value;

                    ProgressBar.value = match.Success ? ((float)float.Parse(perentageValue) / (float)100) : 0;
                }
            }
            else if (itemData is MultiPackData)
            {
                // Multi-pack progress arrives through a callback, so the bar may fill after
                // UpdateState returns.
                multiPacksController.GetPercentageUsed((MultiPackData)itemData, (percentageUsed) =>
                {
                    if (percentageUsed != null && percentageUsed != "Infinity%")
                    {
                        Match match = Regex.Match(percentageUsed, @"\d+");
                        var perentageValue = match.Value;

                        ProgressBar.value = ((float)float.Parse(perentageValue) / (float)100);
                    }
                });
            }
            
            CategoryName.text = itemData.GetName();

            if(itemData is CategoryData)
            {
                // Core categories never show the owned tick, even when owned.
                OwnedTickbox.SetActive(IsOwned && !((CategoryData)itemData).IsCoreCategory);
            }
            else if(itemData is MultiPackData)
            {
                OwnedTickbox.SetActive(IsOwned);
            }
          
            // Unowned items show the localized buy term. The price label layout is rebuilt at end
            // of frame so it sizes to the new text.
            if (!IsOwned)
            {
                Price.text = LocalizationManager.GetTranslation(Constants.TERM_BUY);
                StartCoroutine("FixPriceLabel");
            }

            // Unowned items stop at Locked, with the sale sprite and colour when a sale is active;
            // nothing below applies to them.
            if (!IsOwned)
            {
                SetState(CategoryCellData.CellState.Locked);
                PriceBanner.sprite = itemData.IsSaleActivated() ? SalePriceBanner : DefalutPriceBanner;
                Price.color = itemData.IsSaleActivated() ? SalePriceColour : DefalutPriceColour;
                return;
            }

            if (itemData is CategoryData)
            {
                var categoryData = (CategoryData)itemData;

                // Disabled when some value in the current players' distinct list is missing from
                // the category's AgeList, unless ViewCamera is named ShopView. Which overlay is
                // used depends on whether AgeList contains 2.
                if (GameSetupController.DistinctPlayers.Except(categoryData.AgeList).Any() && ViewCamera.name != "ShopView")
                {
                    if(!categoryData.AgeList.Contains(2))
                    {
                        SetState(CategoryCellData.CellState.DisabledAdultsOnly);
                    }
                    else
                    {
                        SetState(CategoryCellData.CellState.DisabledAdultsAndTeenOnly);
                    }
                }
                else
                {
                    // Selection here checks list membership of this CategoryData, whereas Init
                    // matches by name.
                    if (CategoriesModel.SelectedCategories.Contains(categoryData))
                    {
                        SetState(CategoryCellData.CellState.Selected);
                    }
                    else if (categoryData.IsCompleted)
                    {
                        SetState(CategoryCellData.CellState.Completed);
                    }
                    else
                    {
                        SetState(CategoryCellData.CellState.Owned);
                    }
                }
            }
            else if (itemData is MultiPackData)
            {                
                // Owned multi-packs have no selected, completed or disabled state here.
                SetState(CategoryCellData.CellState.Owned);
            }
        }

        /// <summary>
        /// Waits for the end of the frame so the new price text is in place before forcing the
        /// layout rebuild.
        /// </summary>
        private IEnumerator FixPriceLabel()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(PriceLabel);
        }

        /// <summary>
        /// Turns on at most one overlay for the given state and the rest off; Owned shows none of
        /// them. The sale banner needs both Locked and an active sale.
        /// </summary>
        public void SetState(CategoryCellData.CellState state)
        {
            CurrentState = state;
            SelectedFrame.SetActive(state == CategoryCellData.CellState.Selected);
            ToPurchaseOverlay.SetActive(state == CategoryCellData.CellState.Locked);
            SaleBanner.SetActive(state == CategoryCellData.CellState.Locked && itemData.IsSaleActivated());
            CompletedOverlay.SetActive(state == CategoryCellData.CellState.Completed);
            DisabledAdultsOnlyOverlay.SetActive(state == CategoryCellData.CellState.DisabledAdultsOnly);
            DisabledAdultsAndTeenOnlyOverlay.SetActive(state == CategoryCellData.CellState.DisabledAdultsAndTeenOnly);
        }

        /// <summary>
        /// Relies on UnityEngine.Object's conversion to bool: true when some ancestor is named
        /// ShopView.
        /// </summary>
        private bool IsShopView()
        {
            return FindParentWithName(gameObject, "ShopView");
        }

        /// <summary>
        /// Walks up through the parents, excluding childObject itself, and returns the first one
        /// with a matching name, or null after reaching the root.
        /// </summary>
        public static GameObject FindParentWithName(GameObject childObject, string name)
        {
            Transform t = childObject.transform;
            while (t.parent != null)
            {
                if (t.parent.name == name)
                {
                    return t.parent.gameObject;
                }
                t = t.parent.transform;
            }
            return null;
        }

        /// <summary>
        /// Reports which data type this cell expects in Init.
        /// </summary>
        public Type GetDataType()
        {
            return typeof(ShopItemData);
        }

        /// <summary>
        /// Keeps the pick count current for the limit check in ButtonShortClick.
        /// </summary>
        public void OnSelectedCategoriesUpdated(int categoriesCount)
        {
            selectedCategoryCounter = categoriesCount;
        }

        /// <summary>
        /// Behaves exactly like a long press.
        /// </summary>
        public void ButtonMoreInfoTapped()
        {
            ButtonLongClick();
        }
    }
}
