/*
 * Builds the add-on shop screen, where sorted categories and multi-packs share one list, with
 * filter and sort dropdowns and redeem-code entry. ViewWillAppear subscribes to model events,
 * fills the dropdowns and requests an initial filter, and ViewDisappeared removes the same
 * handlers. The handlers form a chain: a filter result triggers a re-sort with the current
 * sorting, a sorted result stores the categories in currentShopItems and asks for multi-packs, and
 * the multi-pack result merges, orders and displays the final list. The scroll content stays
 * transparent while layout settles, and scrollAvailable decides which coroutine rebuilds and
 * reveals it. Redeem codes go to ShopController, with a loading overlay that the success and
 * failure handlers hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using SoftMasking;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class ShopView : HomeBaseView
    {
        public GameRegistrationController GameRegistrationController;
        public ShopController ShopController;
        public ShopModel ShopModel;

        [SerializeField]
        private MultiPacksController multiPacksController;

        [SerializeField]
        private MultiPacksModel multiPacksModel;

        public TMP_InputField CodeInput;
        public UIHomeHeader HomeHeader;
        public CanvasGroup ScrollCanvasGroup;
        /// <summary>
        /// Category lists keyed by group name, and the keys become filter dropdown entries.
        /// </summary>
        private Dictionary<string, List<CategoryData>> categories;
        private List<string> tagsList;
        /// <summary>
        /// False until the first sorted result after the view appears or after a sort change, then
        /// true. It selects WaitForCategoryData for that first reveal and SetScrollContentSize for
        /// later ones.
        /// </summary>
        private bool scrollAvailable;

        public UIList Categories;
        /// <summary>
        /// Written by OnCategoriesSorted and consumed by OnMultiPacksLoaded, so a sorted result
        /// must arrive before the multi-pack result for the merge to use the current categories.
        /// </summary>
        private List<ShopItemData>                         currentShopItems;

        [SerializeField]
        private TMP_Text filterLabel;

        [SerializeField]
        private TMP_Text sortLabel;

        [SerializeField]
        private TMP_Text categoryHeader;

        [SerializeField]
        private RectTransform scrollContent;

        [SerializeField]
        private TMP_Dropdown filterDropdown;

        [SerializeField]
        private TMP_Dropdown sortByDropdown;

        [SerializeField]
        private UIDropdownSelector filterDropdownSelector;

        [SerializeField]
        private UIDropdownSelector sortByDropdownSelector;

        [SerializeField]
        private RectTransform categoriesRect;

        [SerializeField]
        private ContentSizeFitter categoriesContentSizeFitter;

        [SerializeField]
        private RectTransform viewportRect;

        [SerializeField]
        private List<SoftMask> masks;

        /// <summary>
        /// All sort types except Price and random, and sort dropdown index i maps to
        /// sortingOptions[i].
        /// </summary>
        private List<CategoriesSort.Type> sortingOptions;

        [SerializeField]
        private ScreenHeightController screenHeightController;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            // Without add-on categories, the shop sends the user back to the home view.
            if (!CategoriesModel.HasAddOnCategories)
            {
                segueToHomeView.Perform();
            }

            foreach (SoftMask t in masks)
            {
                t.enabled = true;
            }

            // Each subscription here has a matching removal in ViewDisappeared, so a new one needs
            // a removal too, or its handler would run once per past visit.
            CategoriesModel.OnCategoriesLoaded        += OnAllCategoriesLoaded;
            CategoriesModel.OnSelectedCategoriesUpdated  += OnCategoriesDataUpdated;
            CategoriesModel.OnCategoriesSorted        += OnCategoriesSorted;
            CategoriesModel.OnCategoriesFiltered      += OnCategoriesFiltered;
            ShopModel.OnSetRedeemCodeFailed           += OnSetRedeemCodeFailed;
            ShopModel.OnSetRedeemCodeSuccessful       += OnSetRedeemCodeSuccessful;
            HomeModel.OnShowSupport                   += OnShowSupport;
            multiPacksModel.OnMultiPacksLoaded        += OnMultiPacksLoaded;
            multiPacksModel.OnSelectMultiPackToPurchase += OnSelectMultiPackToPurchase;

            HomeHeader.Init();
            // Hidden until one of the reveal coroutines sets the alpha to 1 after the layout
            // rebuild.
            ScrollCanvasGroup.alpha = 0.0f;
            categoriesContentSizeFitter.enabled = true;
            categories                      = CategoriesModel.Categories;
            // Builds the option list from every enum value and then drops Price and random, so
            // neither can be picked from the dropdown.
            sortingOptions                  = Enum.GetValues(typeof(CategoriesSort.Type)).Cast<CategoriesSort.Type>().ToList();
            sortingOptions = sortingOptions
                                                .Where(delegate(CategoriesSort.Type sortType)
                                                {
                                                    return sortType != CategoriesSort.Type.Price && sortType != CategoriesSort.Type.random;
                                                })
                                                .ToList();

            // Clears any previously picked category before the dropdowns and list are rebuilt.
            ResetCategory();

            InitDropdowns();

            // Either opens directly on the on-sale filter or starts from the translated
            // all-categories filter, which leads to the sort and then the multi-pack merge.
            if (CategoriesModel.ForceOnSaleCategories)
            {
                ForceOnSaleCategories();
            }
            else
            {
                CategoriesController.FilterCategories(LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES));
            }

            // Dropdown selections go through SetFilter and SetSortBy, which play the tap sound
            // before applying the choice.
            filterDropdownSelector.OnValueSelected += SetFilter;
            sortByDropdownSelector.OnValueSelected  += SetSortBy;

            screenHeightController.Init();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            CategoriesModel.OnCategoriesLoaded        -= OnAllCategoriesLoaded;
            CategoriesModel.OnSelectedCategoriesUpdated      -= OnCategoriesDataUpdated;
            CategoriesModel.OnCategoriesSorted        -= OnCategoriesSorted;
            CategoriesModel.OnCategoriesFiltered      -= OnCategoriesFiltered;
            HomeModel.OnShowSupport                   -= OnShowSupport;
            ShopModel.OnSetRedeemCodeFailed           -= OnSetRedeemCodeFailed;
            ShopModel.OnSetRedeemCodeSuccessful       -= OnSetRedeemCodeSuccessful;
            multiPacksModel.OnMultiPacksLoaded        -= OnMultiPacksLoaded;
            multiPacksModel.OnSelectMultiPackToPurchase -= OnSelectMultiPackToPurchase;
            filterDropdownSelector.OnValueSelected    -= SetFilter;
            sortByDropdownSelector.OnValueSelected     -= SetSortBy;
            screenHeightController.UnSubscribe();
            // Clears the list and the typed code, and resets scrollAvailable so the next visit
            // uses the first-reveal path.
            Categories.Clear();
            CodeInput.text  = "";
            scrollAvailable = false;

            foreach (SoftMask t in masks)
            {
                t.enabled = false;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Resets the content's vertical offset to 0 each time the view finishes appearing.
            scrollContent.anchoredPosition = new Vector2(scrollContent.anchoredPosition.x, 0.0f);
        }

        private void InitDropdowns()
        {
            PopulateFilterDropdownList();
            PopulateSortByDropdownList();

            categoryHeader.text  = LocalizationManager.GetTranslation(Constants.ADD_ON_CATEGORIES);
            filterDropdown.value = 0;
            filterLabel.text     = LocalizationManager.GetTranslation(Constants.PLEASE_SELECT);
            // The selected index is the position of the current sorting in the filtered option
            // list; for example, if it is the third remaining option, the value is 2.
            sortByDropdown.value = sortingOptions.FindIndex(delegate(CategoriesSort.Type sort)
            {
                return sort == CategoriesModel.CurrentSorting;
            });
            sortLabel.text = sortByDropdown.options[sortByDropdown.value].text;
        }

        private void ForceOnSaleCategories()
        {
            // Defaults to 0, the all-categories entry, when no option matches; the loop keeps the
            // last matching index.
            var index = 0;

            for (var i = 0; i < filterDropdown.options.Count; i++)
            {
                if (filterDropdown.options[i].text == LocalizationManager.GetTranslation("ON_SALE"))
                {
                    index = i;
                }
            }

            // Filters are identified by their translated display text, so the filter key is the
            // localized on-sale string.
            CategoriesController.FilterCategories(LocalizationManager.GetTranslation("ON_SALE"));
            categoryHeader.text = LocalizationManager.GetTranslation("ON_SALE");
            filterLabel.text    = LocalizationManager.GetTranslation(Constants.PLEASE_SELECT);
            filterLabel.text    = filterDropdown.options[index].text;
            filterDropdown.Hide();
            filterDropdown.value = index;
        }

        /// <summary>
        /// Shows an error alert whose button handler does nothing, so the alert only closes.
        /// </summary>
        protected override void OnSelectCategoryToPurchaseError(int categoryId)
        {
            Debug.Log("Unable to find category with id = " + categoryId);
            AlertData alert = new AlertData()
                              {
                                  TitleTerm   = Constants.TERM_ERROR,
                                  MessageTerm = Constants.CATEGORY_NOT_AVAILABLE_ERROR,
                                  ButtonTerms = new List<string>() { Constants.TERM_OK },
                              };

            ModalView.Instance.ShowAlert(alert, true, delegate(string buttonTerm)
            {
            });
        }

        /// <summary>
        /// Runs when categories reload: either sends the user home if there are no add-ons, or
        /// stores the new groups, rebuilds both dropdowns and re-applies the all-categories filter.
        /// </summary>
        private void OnAllCategoriesLoaded(Dictionary<string, List<CategoryData>> categories)
        {
            if (!CategoriesModel.HasAddOnCategories)
            {
                segueToHomeView.Perform();

                return;
            }

            this.categories = categories;
            InitDropdowns();

            categoryHeader.text = LocalizationManager.GetTranslation(Constants.ADD_ON_CATEGORIES);
            CategoriesController.FilterCategories(LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES));
        }

        private void OnShowSupport()
        {
            segueToSupportView.Perform();
        }

        /// <summary>
        /// Refreshes each existing cell's state in place, without repopulating the list.
        /// </summary>
        private void OnCategoriesDataUpdated(int categoriesCount)
        {
            foreach (GameObject cell in Categories.Cells)
            {
                cell.GetComponent<UICategoryCell>().UpdateState();
            }
        }

        /// <summary>
        /// Known redeem errors show their own term as the message, and any other error string is
        /// replaced by the generic redeem-code error alert.
        /// </summary>
        private void OnSetRedeemCodeFailed(string error)
        {
            LoadingView.Instance.Hide();

            if (error == Constants.TERM_REDEEM_CODE_ALREADY_USED ||
                error == Constants.TERM_INCORRECT_REDEEM_CODE)
            {
                AlertData alert = new AlertData()
                                  {
                                      TitleTerm   = Constants.TERM_ERROR,
                                      MessageTerm = error,
                                      ButtonTerms = new List<string>() { Constants.TERM_OK },
                                  };

                ModalView.Instance.ShowAlert(alert, true);
            }
            else
            {
                ModalView.Instance.ShowAlert(new AlertData(null, ErrorCodes.RedeemCode), false);
            }
        }

        /// <summary>
        /// Waits until the end of the frame so the newly populated cells are part of the layout,
        /// then rebuilds it and reveals the content.
        /// </summary>
        private IEnumerator WaitForCategoryData()
        {
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);
            ScrollCanvasGroup.alpha = 1.0f;
        }

        private void OnSetRedeemCodeSuccessful()
        {
            LoadingView.Instance.Hide();

            AlertData alert = new AlertData()
                              {
                                  TitleTerm   = Constants.TERM_CODE_REDEMPTION,
                                  MessageTerm = Constants.TERM_CODE_SUCCESSFULLY_REDEEMED,
                                  ButtonTerms = new List<string>() { Constants.TERM_OK },
                              };

            ModalView.Instance.ShowAlert(alert, true);

            // Refreshes the user inventory with category updates, so the redeemed content's owned
            // state is reflected.
            GameRegistrationController.UpdateUserInventory(isUpdateCategory: true);
        }

        public void ButtonSettingsTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToSoundSettingsView.Perform();
        }

        public void ButtonEnterCodeTapped()
        {
            // An empty field shows a warning. Otherwise the code is sent, the field is cleared,
            // and the loading overlay stays up until the success or failure handler hides it.
            if (!string.IsNullOrEmpty(CodeInput.text))
            {
                AudioController.PlaySound("Button Tap");
                ShopController.SetRedeemCode(GameRegistrationModel.User, CodeInput.text);
                CodeInput.text = "";
                LoadingView.Instance.Show();
            }
            else
            {
                AlertData alert = new AlertData()
                                  {
                                      TitleTerm   = Constants.TERM_WARNING,
                                      MessageTerm = Constants.TERM_PLEASE_PROVIDE_REDEEM_CODE,
                                      ButtonTerms = new List<string>() { Constants.TERM_OK },
                                  };

                ModalView.Instance.ShowAlert(alert, true);
            }
        }

        public void ButtonTooltipTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.REDEEM_CODE, TooltipConstants.REDEEM_CODE_TIP);
        }

        public void ButtonCantFindRedeemCodeTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.CANT_FIND_REDEEM_CODE, TooltipConstants.CANT_FIND_REDEEM_CODE_TIP, delegate(string link)
            {
                AudioController.PlaySound("Button Tap");
                HomeController.ShowSupport();
            });
        }

        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToHomeView.Perform();
        }

        /// <summary>
        /// Option order is all categories, then on sale if any on-sale category is not owned, then
        /// every group key except the translated owned group. For example, keys {Animals, owned
        /// group} with one unowned sale category give [all, on sale, Animals].
        /// </summary>
        private void PopulateFilterDropdownList()
        {
            filterDropdown.options = new List<TMP_Dropdown.OptionData>();
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES)));
            if (CategoriesController.GetCategoriesOnSaleNotOwned().Count > 0)
            {
                options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation("ON_SALE")));
            }

            var subResult = LocalizationManager.GetTranslation("CATEGORIES YOU OWN");

            foreach (var categoryGroup in categories.Keys)
            {
                if (categoryGroup != subResult)
                {
                    options.Add(new TMP_Dropdown.OptionData(categoryGroup));
                }
            }

            filterDropdown.options = options;
            filterLabel.text       = LocalizationManager.GetTranslation(Constants.PLEASE_SELECT);
        }

        private void PopulateSortByDropdownList()
        {
            sortByDropdown.options = new List<TMP_Dropdown.OptionData>();
            List<TMP_Dropdown.OptionData> dataList     = new List<TMP_Dropdown.OptionData>();
            for (var i = 0; i < sortingOptions.Count; i++)
            {
                // Each enum name is used as the translation term for its label, so the labels stay
                // in sortingOptions order.
                var result = LocalizationManager.GetTranslation(sortingOptions[i].ToString());
                dataList.Add(new TMP_Dropdown.OptionData(result));
            }

            sortByDropdown.options = dataList;
            sortLabel.text         = LocalizationManager.GetTranslation(Constants.PLEASE_SELECT);
        }

        private void SetSortBy(int index)
        {
            AudioController.PlaySound("Button Tap");
            OnSortByChanged(index);
        }

        private void OnSortByChanged(int index)
        {
            // Hides the content and clears scrollAvailable, so the sorted result that follows is
            // revealed through WaitForCategoryData rather than SetScrollContentSize.
            ScrollCanvasGroup.alpha = 0.0f;
            scrollAvailable         = false;
            var sortType = sortingOptions[index];
            CategoriesController.SortCategories(sortType, true);

            sortLabel.text = sortByDropdown.options[index].text;
            sortByDropdown.Hide();
            sortByDropdown.value = index;
        }

        private void SetFilter(int filter)
        {
            AudioController.PlaySound("Button Tap");
            OnFilterChanged(filter);
        }

        private void OnFilterChanged(int filter)
        {
            // Passes the option's display text as the filter key and mirrors it in the header and
            // label.
            CategoriesController.FilterCategories(filterDropdown.options[filter].text);

            categoryHeader.text = filterDropdown.options[filter].text;
            filterLabel.text    = filterDropdown.options[filter].text;
            filterDropdown.Hide();
            filterDropdown.value = filter;
        }

        private void OnCategoriesSorted(List<CategoryData> categories)
        {
            // Replaces the list with the sorted categories only; display waits for the multi-pack
            // result, which merges packs in and calls Populate.
            currentShopItems = new List<ShopItemData>();
            currentShopItems.AddRange(categories);
            multiPacksController.LoadMultiPacks(GameRegistrationModel.UserInventory);

            if (scrollAvailable)
            {
                StartCoroutine(SetScrollContentSize());
            }
            else
            {
                StartCoroutine(WaitForCategoryData());
                scrollAvailable = true;
            }
        }

        private void OnCategoriesFiltered(List<CategoryData> categories)
        {
            // Re-sorts the filtered set with the current sorting, so every filter change reaches
            // OnCategoriesSorted and then the multi-pack merge.
            CategoriesController.SortCategories(CategoriesModel.CurrentSorting, true);
        }

        private IEnumerator SetScrollContentSize()
        {
            // Reads the viewport height before the fitter is re-enabled and the frame is waited
            // on.
            var viewH = viewportRect.rect.height;

            categoriesContentSizeFitter.enabled = true;

            yield return new WaitForEndOfFrame();

            // Waits a frame so the fitter has sized the list first. A list no taller than the
            // viewport, such as 900 in a 1200 viewport, is pinned to 1200 with the fitter off, and
            // taller lists keep the fitter.
            if (categoriesRect.sizeDelta.y <= viewH)
            {
                categoriesContentSizeFitter.enabled = false;
                categoriesRect.sizeDelta            = new Vector2(categoriesRect.sizeDelta.x, viewH);
                LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);
            }
            else
            {
                categoriesContentSizeFitter.enabled = true;
                LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);
            }

            yield return new WaitForEndOfFrame();

            // Sets a fixed vertical offset for the content, then reveals it.
            scrollContent.anchoredPosition = new Vector2(scrollContent.anchoredPosition.x, 762.45f);
            ScrollCanvasGroup.alpha        = 1.0f;
        }

        private void OnMultiPacksLoaded(List<MultiPackData> multiPacks)
        {
            // Packs are sorted with sales first and filtered by the multi-packs controller before
            // the merge.
            List<MultiPackData> multiPackData = multiPacksController.SortSaleFirst(multiPacks);

            multiPackData = multiPacksController.GetFiltered(multiPackData);
            List<ShopItemData> subscription = new List<ShopItemData>();

            // With an active subscription, subscribed categories are split out here and placed
            // back at the front only after all other ordering.
            if (CategoriesModel.IsSubscriptionActive)
            {
                subscription =
                    currentShopItems.Where(item => item is CategoryData data && data.Subscribed).ToList();
                currentShopItems = currentShopItems.Where(item => item is not CategoryData data || !data.Subscribed).ToList();
            }

            // Finds the last category that is on sale and not owned. Packs go right after it, so
            // with sorted [A sale, B, C sale, D] and packs [P], index 2 gives [A, B, C, P, D].
            var lastOnSaleIndex = currentShopItems
                                     .FindLastIndex(delegate(ShopItemData item)
                                                    {
                                                        return item is CategoryData data &&
                                                               data.IsSaleActivated &&
                                                               !CategoriesController.IsOwnedCategory(data);
                                                    });

            if (lastOnSaleIndex != -1)
            {
                var onSaleItems = currentShopItems.Take(lastOnSaleIndex + 1).ToList();
                var others      = currentShopItems.Skip(lastOnSaleIndex + 1).ToList();
                currentShopItems = onSaleItems.Concat(multiPackData).Concat(others).ToList();
            }
            else
            {
                // No unowned sale category, so the packs lead the list.
                currentShopItems = multiPackData.Concat(currentShopItems).ToList();
            }

            // The owned-categories filter shows no multi-packs.
            if (CategoriesModel.CurrentFilter == LocalizationManager.GetTranslation("CATEGORIES YOU OWN"))
            {
                currentShopItems.RemoveAll(delegate(ShopItemData item)
                                           {
                                               return item is MultiPackData;
                                           });
            }

            // Price ordering uses each item's store product localized price. An item with no
            // product yields null, which sorts before any price, and OrderBy keeps the existing
            // order for equal keys.
            if (CategoriesModel.CurrentSorting == CategoriesSort.Type.Price)
            {
                currentShopItems = currentShopItems.OrderBy(delegate(ShopItemData itemData)
                                                            {
                                                                Product product = null;

                                                                if (itemData is CategoryData data)
                                                                {
                                                                    product = InAppPurchasingModel.GetProduct(data);
                                                                }
                                                                else if (itemData is MultiPackData multiPackData1)
                                                                {
                                                                    product = InAppPurchasingModel.GetProduct(multiPackData1);
                                                                }


                                                                return product?.metadata.localizedPrice;
                                                            })
                                               .ToList();
            }
            
            // Prepending after the price sort keeps subscribed categories at the top under any
            // sorting.
            currentShopItems = subscription.Concat(currentShopItems).ToList();

            // Displays the merged list.
            Categories.Populate(new ArrayList(currentShopItems), false);
        }

        private void OnSelectMultiPackToPurchase()
        {
            segueToPurchaseView.Perform();
        }

        private void ResetCategory()
        {
            // Clears the picked category in the categories controller.
            CategoriesController.ResetPickedCategory();
        }
    }
}
