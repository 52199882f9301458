/*
 * Runs the category-picking step of game setup. ViewWillAppear subscribes to events on the
 * categories, game setup, shop, registration, home and multi-pack models, resets the selection
 * state and asks the categories controller to filter by all categories. The model's filtered event
 * triggers a sort, and the sorted event repopulates the core row and the add-on grid. While the
 * grid is being populated, multi-packs are requested and then merged into the shop items just
 * after the last unowned sale category. Exactly six selected categories enable the next button;
 * completing setup then waits for a Photon connection before creating a room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
using SoftMasking;
using Toggle = UnityEngine.UI.Toggle;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Meldaren.UI {
    /// <summary>
    /// Public model and controller fields are Unity-serialized references assigned from outside
    /// this class. Every model subscription made in ViewWillAppear is undone in ViewWillDissappear,
    /// so the handlers below only run while the view is shown.
    /// </summary>
    public class SelectCategoriesView : SettingsView
    {

        public GameSetupModel GameSetupModel;
        public CategoriesModel CategoriesModel;
        public PhotonController PhotonController;
        public PhotonModel PhotonModel;
        public HomeModel HomeModel;
        public HomeController HomeController;
        public CategoriesController CategoriesController;
        public GameRegistrationModel GameRegistrationModel;
        public GameRegistrationController GameRegistrationController;
        public GameSetupController GameSetupController;
        public ShopController ShopController;
        public ShopModel ShopModel;
        public AudioController AudioController;
        public InAppPurchasingModel InAppPurchasingModel;

        [SerializeField] private MultiPacksController multiPacksController;
        [SerializeField] private MultiPacksModel multiPacksModel;
        
        /// <summary>
        /// Shown on appearance but inactive until six categories are selected; hidden once setup
        /// completes while connected, so it cannot be tapped a second time.
        /// </summary>
        public UIButton ButtonNext;

        [SerializeField] private TMP_Text filterLabel;
        [SerializeField] private TMP_Text sortLabel;
        [SerializeField] private UIRandomSelectionToggle randomSelectionToggle;
        [SerializeField] private TMP_InputField redeemCodeInputField;
        [SerializeField] private CanvasGroup redeemGameObject;
        [SerializeField] private UIList coreCategories;
        [SerializeField] private UIList categoriesList;
        [SerializeField] private TMP_Text categoryHeader;
        [SerializeField] private RectTransform scrollContent;
        [SerializeField] private TMP_Dropdown filterDropdown;
        [SerializeField] private TMP_Dropdown sortByDropdown;
        [SerializeField] private UIDropdownSelector filterDropdownSelector;
        [SerializeField] private UIDropdownSelector sortByDropdownSelector;
        [SerializeField] private Toggle ownedCategoriesToggle;
        [SerializeField] private DynamicGridSpacing dynamicGridSpacing;
        [SerializeField] private HorizontalLayoutGroup coreCategoriesLayout;
        [SerializeField] private GridLayoutGroup categoriesLayout;

        [SerializeField] private RectTransform randomSelectionCopyRect;
        [SerializeField] private RectTransform categoriesBarRect;
        [SerializeField] private RectTransform randomSelectionToggleRect;
        [SerializeField] private RectTransform canvasRect;
        [SerializeField] private List<SoftMask> masks;
        [SerializeField] private UIArrowsAnimation arrowsAnimation;
        [SerializeField] private Controllers.ScreenHeightController screenHeightController;

        public UISegue SegueToPlayGameView;
        public UISegue SegueToSelectPlayersView;
        public UISegue SegueToSeletTeamsView;
        public UISegue SegueToPurchaseView;
        public UISegue SegueToHomeView;
        public UISegue SegueToSupportView;

        /// <summary>
        /// Receives the current selected-category count whenever the selection changes.
        /// </summary>
        public UICategoriesSelectionBar CategoriesSelectionBar;

        public CanvasGroup ScrollCanvasGroup;
        public CanvasGroup coreCategoriesCanvasGroup; 

        /// <summary>
        /// Category lists keyed by group name; each key becomes a filter dropdown entry after the
        /// fixed entries, so keys double as filter texts.
        /// </summary>
        private Dictionary<string, List<CategoryData>> categories;
        /// <summary>
        /// Every CategoriesSort.Type except random, in enum order; a sort dropdown index maps
        /// directly into this list, so both are rebuilt together in InitDropdowns.
        /// </summary>
        private List<CategoriesSort.Type> sortingOptions;
        /// <summary>
        /// Items shown in the add-on grid: set from the filtered categories in PopulateCategories,
        /// then extended with multi-packs in OnMultiPacksLoaded before the grid is filled.
        /// </summary>
        private List<ShopItemData> currentShopItems;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }

            // Model events are subscribed before FilterCategories is called below, so the
            // filtered, sorted and populate chain it starts reaches this view.
            CategoriesModel.OnCategoriesLoaded += OnAllCategoriesLoaded;
            CategoriesModel.OnCategoriesFiltered += OnCategoriesFiltered;
            CategoriesModel.OnCategoriesSorted += OnCategoriesSorted;
            CategoriesModel.OnCategoriesLoadingError += OnCategoriesLoadingError;
            CategoriesModel.OnSelectedCategoriesUpdated += OnCategoriesDataUpdated;
            CategoriesModel.OnSelectCategoryToPurchase += GoToPurchaseView;
            CategoriesModel.OnRandomCategoriesSelected += OnRandomCategoriesSelected;
            CategoriesModel.OnRandomCategoriesSelectionFailed += OnRandomCategoriesSelectionFailed;
            CategoriesModel.OnOwnedCategoriesFilterSet += OnOwnedCategoriesFilterSet;
            CategoriesModel.OnOverrideMyCategoriesToggle += OverrideMyCategoriesToggle;
            GameSetupModel.OnCategoriesSetupCompleted += OnCategoriesSetupCompleted;
            ShopModel.OnSetRedeemCodeFailed += OnSetRedeemCodeFailed;
            ShopModel.OnSetRedeemCodeSuccessful += OnSetRedeemCodeSuccessful;
            GameRegistrationModel.OnUserInventoryUpdated += OnUserInventoryUpdated;
            HomeModel.OnShowSupport += OnShowSupport;
            randomSelectionToggle.OnTapped += SetRandomSelection;
            multiPacksModel.OnMultiPacksLoaded += OnMultiPacksLoaded;
            multiPacksModel.OnSelectMultiPackToPurchase += OnSelectMultiPackToPurchase;
           
            // Random selection is forced off in both the toggle visuals and the controller, so no
            // earlier random state carries into this visit.
            randomSelectionToggle.SetState(false);
            CategoriesController.SetRandomSelection(false);
            ownedCategoriesToggle.isOn = CategoriesModel.ShowOwnedCategories;
            ResetCategory();
            
            // The bar reflects the existing selection, but Next starts inactive; it becomes active
            // only through OnCategoriesDataUpdated or OnRandomCategoriesSelected reporting six.
            CategoriesSelectionBar.UpdateBar(CategoriesModel.SelectedCategories.Count);
            ButtonNext.gameObject.SetActive(true);
            ButtonNext.IsActive = false;
            arrowsAnimation.KillAnimation();
            arrowsAnimation.Show();

            // The redeem area is only made visible when in-app purchasing is initialised.
            redeemGameObject.alpha = InAppPurchasingModel.IsInitialised ? 1 : 0; 
            // Both lists stay invisible until WaitForCategoryData has rebuilt their layout, so the
            // user never sees them reflow.
            ScrollCanvasGroup.alpha = 0f;
            coreCategoriesCanvasGroup.alpha = 0f;

            // Removed again in ViewWillDissappear and briefly in OverrideMyCategoriesToggle.
            ownedCategoriesToggle.onValueChanged.AddListener(OnCategoriesOwnedToggleChanged);
            categories = CategoriesModel.Categories;

            // Sortcategories
            sortingOptions = ((CategoriesSort.Type[]) Enum.GetValues(typeof(CategoriesSort.Type))).Cast<CategoriesSort.Type>().ToList();
            // remove random sort option
            sortingOptions = sortingOptions.Where(sortType => sortType != CategoriesSort.Type.random).ToList();
            // Depends on sortingOptions and categories having been set just above.
            InitDropdowns();
            // Filtering by the translated all-categories term starts the chain that ends in
            // PopulateCategories.
            CategoriesController.FilterCategories(LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES));
            // Returns the scroll content to its top position.
            scrollContent.anchoredPosition = new Vector2(scrollContent.anchoredPosition.x, 0f);
            AdjustRandomSelectionCopySize();

            // Both selector subscriptions are removed in ViewWillDissappear.
            filterDropdownSelector.OnValueSelected += SetFilter;
            sortByDropdownSelector.OnValueSelected += SetSortBy;
            
            // Paired with UnSubscribe in ViewWillDissappear.
            screenHeightController.Init();

        }

        /// <summary>
        /// Measuring is deferred to a coroutine that waits for the end of the frame, so rect
        /// positions are laid out before the copy width is computed.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            StartCoroutine(AdjustRandomSelectionCopySize());
        }

        /// <summary>
        /// Mirrors every subscription made in ViewWillAppear; a handler left attached would keep
        /// reacting to model events while the view is hidden.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            CategoriesModel.OnCategoriesLoaded -= OnAllCategoriesLoaded;
            CategoriesModel.OnCategoriesFiltered -= OnCategoriesFiltered;
            CategoriesModel.OnCategoriesSorted -= OnCategoriesSorted;
            CategoriesModel.OnCategoriesLoadingError -= OnCategoriesLoadingError;
            CategoriesModel.OnSelectedCategoriesUpdated -= OnCategoriesDataUpdated;
            CategoriesModel.OnSelectCategoryToPurchase -= GoToPurchaseView;
            CategoriesModel.OnRandomCategoriesSelected -= OnRandomCategoriesSelected;
            CategoriesModel.OnRandomCategoriesSelectionFailed -= OnRandomCategoriesSelectionFailed;
            CategoriesModel.OnOwnedCategoriesFilterSet -= OnOwnedCategoriesFilterSet;
            GameSetupModel.OnCategoriesSetupCompleted -= OnCategoriesSetupCompleted;
            CategoriesModel.OnOverrideMyCategoriesToggle -= OverrideMyCategoriesToggle;
            ShopModel.OnSetRedeemCodeFailed -= OnSetRedeemCodeFailed;
            ShopModel.OnSetRedeemCodeSuccessful -= OnSetRedeemCodeSuccessful;
            GameRegistrationModel.OnUserInventoryUpdated -= OnUserInventoryUpdated;
            HomeModel.OnShowSupport -= OnShowSupport;
            randomSelectionToggle.OnTapped -= SetRandomSelection;
            multiPacksModel.OnMultiPacksLoaded -= OnMultiPacksLoaded;
            multiPacksModel.OnSelectMultiPackToPurchase -= OnSelectMultiPackToPurchase;

            // Clears any half-typed code so it does not reappear on the next visit.
            redeemCodeInputField.text = "";
            
            ownedCategoriesToggle.onValueChanged.RemoveListener(OnCategoriesOwnedToggleChanged);
            filterDropdown.onValueChanged.RemoveListener(OnFilterChanged);
            
            arrowsAnimation.KillAnimation();
            filterDropdownSelector.OnValueSelected -= SetFilter;
            sortByDropdownSelector.OnValueSelected -= SetSortBy;
            screenHeightController.UnSubscribe();
            
            // Masks are switched back on in ViewWillAppear.
            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
        }

        /// <summary>
        /// Both lists are emptied after the view is gone; the next appearance repopulates them
        /// through the model events.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Resources.UnloadUnusedAssets();
            categoriesList.Clear();
            coreCategories.Clear();
        }

        #region Private Methods

        /// <summary>
        /// Rebuilds both dropdowns, resets the filter to index 0 (all categories) and selects the
        /// sort entry matching CurrentSorting. For example, if CurrentSorting is the third
        /// non-random enum value, index 2 is chosen and sortLabel copies that option's text,
        /// replacing the placeholder that PopulateSortByDropdownList wrote.
        /// </summary>
        private void InitDropdowns()
        {
            PopulateFilterDropdownList();
            PopulateSortByDropdownList();
            
            categoryHeader.text = LocalizationManager.GetTranslation(Constants.ADD_ON_CATEGORIES);
            filterDropdown.value = 0;
            filterLabel.text = LocalizationManager.GetTranslation(Constants.PLEASE_SELECT);
            sortByDropdown.value = sortingOptions.FindIndex(sort => sort == CategoriesModel.CurrentSorting);
            sortLabel.text = sortByDropdown.options[sortByDropdown.value].text;
        }

        /// <summary>
        /// Mirrors the random-selection result from the model and applies the same six-category
        /// rule as OnCategoriesDataUpdated.
        /// </summary>
        private void OnRandomCategoriesSelected(bool isOn)
        {
            randomSelectionToggle.SetState(isOn);
            CategoriesSelectionBar.UpdateBar(CategoriesModel.SelectedCategories.Count());
            
            if (CategoriesModel.SelectedCategories.Count() == 6)
            {
                ButtonNext.IsActive = true;

                // The arrows are only started when they are not already running, so repeated
                // updates at six do not restart the animation.
                if (!arrowsAnimation.IsAnimating)
                {
                    arrowsAnimation.Init();
                    arrowsAnimation.Animate();
                }
            }
            else
            {
                ButtonNext.IsActive = false;
                arrowsAnimation.KillAnimation();
                arrowsAnimation.Show();
            }
            
            // Once the selection is empty, the controller's picked category is reset as well.
            if(CategoriesModel.SelectedCategories.Count() == 0) CategoriesController.ResetPickedCategory();

        }
        
        /// <summary>
        /// Shows an error and turns the toggle back off, so the UI does not claim random selection
        /// is active after it failed.
        /// </summary>
        private void OnRandomCategoriesSelectionFailed()
        {
            var message = new AlertData
            {
                TitleTerm = Constants.TERM_ERROR, MessageTerm = Constants.TERM_RANDOM_SELECTION_ERROR,
                ButtonTerms = new List<string> {Constants.TERM_OK}
            };
            ModalView.Instance.ShowAlert(message);
            randomSelectionToggle.SetState(false);
        }

        /// <summary>
        /// Tap handler for the random toggle. It only forwards the request and logs analytics; the
        /// toggle's displayed state is set later from the model's selected or failed events.
        /// </summary>
        public void SetRandomSelection(bool isOn)
        {
             Debug.Log(isOn);
             AudioController.PlaySound("Button Tap");
             CategoriesController.SetRandomSelection(isOn);
             AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogToggleForRandomSelectionInteracted(isOn);
        }

        /// <summary>
        /// The list argument is ignored; re-sorting with the current sorting means every filter
        /// change ends in OnCategoriesSorted, which repopulates both lists.
        /// </summary>
        private void OnCategoriesFiltered(List<CategoryData> categories)
        {
           CategoriesController.SortCategories(CategoriesModel.CurrentSorting, false);
        }

        /// <summary>
        /// Handles the home model's support event by moving to the support view.
        /// </summary>
        private void OnShowSupport()
        {
            SegueToSupportView.Perform();
        }

        private void OnCategoriesLoadingError()
        {
            var message = new AlertData{ TitleTerm = Constants.TERM_ERROR, MessageTerm = Constants.TERM_UNKNOWN_ERROR, ButtonTerms = new List<string>{Constants.TERM_OK}};
            ModalView.Instance.ShowAlert(message);
        }

        /// <summary>
        /// First hides the loading overlay shown by ButtonEnterCodeTapped. The two known redeem
        /// errors are shown with the error term itself as the message; any other error falls back
        /// to the generic alert built from ErrorCodes.RedeemCode.
        /// </summary>
        private void OnSetRedeemCodeFailed(string error)
        {
            LoadingView.Instance.Hide();

            if (error == Constants.TERM_REDEEM_CODE_ALREADY_USED || error == Constants.TERM_INCORRECT_REDEEM_CODE)
            {
                var message = new AlertData { TitleTerm = Constants.TERM_ERROR, MessageTerm = error, ButtonTerms = new List<string> { Constants.TERM_OK } };
                ModalView.Instance.ShowAlert(message);
                return;
            }
            
            ModalView.Instance.ShowAlert(new AlertData(null,ErrorCodes.RedeemCode), false);

        }

        /// <summary>
        /// Plays the tap sound and shows the redeem-code tooltip.
        /// </summary>
        public void RedeemTooltipTapped()
        {
            AudioController.PlaySound("Button Tap");

            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.REDEEM_CODE, TooltipConstants.REDEEM_CODE_TIP);
        }

        public void CoreCategoriesTooltipTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.CORE_CATEGORIES, TooltipConstants.CORE_CATEGORIES_TIP);
        }

        /// <summary>
        /// Tapping the link inside the tooltip plays a sound and asks HomeController to show
        /// support.
        /// </summary>
        public void ButtonCantFindRedeemCodeTapped()
        {
            AudioController.PlaySound("Button Tap");
            
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.CANT_FIND_REDEEM_CODE, TooltipConstants.CANT_FIND_REDEEM_CODE_TIP, link =>
            {
                AudioController.PlaySound("Button Tap");
                HomeController.ShowSupport();
            });
        }

        /// <summary>
        /// Asks for confirmation before discarding setup; only the OK term segues home, and any
        /// other button leaves the view as it is.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            var message = new AlertData
            {
                TitleTerm = Constants.TERM_WARNING, MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_GAME_SETUP,
                ButtonTerms = new List<string> {Constants.TERM_OK, Constants.TERM_CANCEL}
            };
            ModalView.Instance.ShowAlert(message, true, buttonTerm =>
            {
                if(buttonTerm == Constants.TERM_OK) SegueToHomeView.Perform();
            });
        }

        /// <summary>
        /// Returns to the players view for individual games and to the teams view for any other
        /// players type.
        /// </summary>
        public void ButtonBackTapped()
        {
            AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);

            if (GameSetupModel.GameSetupData.PlayersType == Players.Type.Individual)
            {
                SegueToSelectPlayersView.Perform();
            }
            else
            {
                SegueToSeletTeamsView.Perform();
            }
        }

        /// <summary>
        /// The controller hands the selected category to its callback, which completes setup; the
        /// result comes back through GameSetupModel.OnCategoriesSetupCompleted.
        /// </summary>
        public void ButtonLetsGoTapped()
        {
            AudioController.PlaySound(Constants.SFX_NEXT_BUTTON_TAPPED);
            CategoriesController.LoadExtraCategories(selectedCategory =>
            {
                GameSetupController.CompleteCategoriesGameSetup(selectedCategory);
            });
        }

        /// <summary>
        /// If Photon is connected, moves to the play view and creates a room after a short delay.
        /// Otherwise it shows loading, schedules a 5 second timeout and waits for the
        /// server-connected event. Whichever comes first wins: a connection at 2 seconds runs
        /// OnPhotonConnected, which cancels the timeout and re-enters here with IsConnected true.
        /// </summary>
        private void OnCategoriesSetupCompleted()
        {
            if (PhotonController.IsConnected)
            {
                ButtonNext.gameObject.SetActive(false);
                arrowsAnimation.KillAnimation();
                arrowsAnimation.Show();
                Debug.Log("In TRUE");
                SegueToPlayGameView.Perform();
                var sequence = DOTween.Sequence();
                // Passing true makes the tween ignore Time.timeScale, so the 0.25 second delay
                // still elapses if game time is paused.
                sequence.SetUpdate(UpdateType.Normal, true);
                sequence.AppendInterval(.25f).OnComplete(() =>
                {
                    PhotonController.CreateRoom("");
                });
            }
            else
            {
                Debug.Log("In FALSE");
                // Invoke and CancelInvoke find the method by its string name, so renaming
                // WaitForPhotonConnection would stop the timeout from running without any compile
                // error.
                Invoke("WaitForPhotonConnection", 5f);
                LoadingView.Instance.Show();
                PhotonModel.OnServerConnected += OnPhotonConnected;
            }
        }

        /// <summary>
        /// Unsubscribes before re-entering OnCategoriesSetupCompleted, so only one subscription
        /// exists even if the re-entry finds no connection and subscribes again.
        /// </summary>
        private void OnPhotonConnected()
        {
            PhotonModel.OnServerConnected -= OnPhotonConnected;

            LoadingView.Instance.Hide();
            CancelInvoke("WaitForPhotonConnection");
            OnCategoriesSetupCompleted();
        }

        /// <summary>
        /// Timeout path: drops the connection subscription and hides loading. If still disconnected
        /// it shows an alert whose OK button only asks the controller to connect; if the connection
        /// arrived without the event firing, setup continues.
        /// </summary>
        private void WaitForPhotonConnection()
        {
            LoadingView.Instance.Hide();

            PhotonModel.OnServerConnected -= OnPhotonConnected;

            if (!PhotonController.IsConnected)
            {
                var message = new AlertData { TitleTerm = Constants.TERM_ERROR, MessageTerm = Constants.TERM_NO_INTERNET_CONNECTION, ButtonTerms = new List<string> { Constants.TERM_OK } };
                ModalView.Instance.ShowAlert(message, true, buttonTerm =>
                {
                    if (buttonTerm == Constants.TERM_OK)
                    {
                        PhotonController.Connect();
                    }
                });
            }
            else
            {
                OnCategoriesSetupCompleted();
            }
        }

        /// <summary>
        /// Non-empty input is sent with the current user, then cleared, and loading is shown until
        /// the success or failure handler hides it; empty input only shows a warning.
        /// </summary>
        public void ButtonEnterCodeTapped()
        {
            if (!string.IsNullOrEmpty(redeemCodeInputField.text))
            {
                AudioController.PlaySound("Button Tap");
                ShopController.SetRedeemCode(GameRegistrationModel.User, redeemCodeInputField.text);
                redeemCodeInputField.text = "";
                LoadingView.Instance.Show();
            }
            else
            {
                var message = new AlertData {TitleTerm = Constants.TERM_WARNING, MessageTerm = Constants.TERM_PLEASE_PROVIDE_REDEEM_CODE, ButtonTerms = new List<string>{Constants.TERM_OK}};
                ModalView.Instance.ShowAlert(message);
            }
        }

        /// <summary>
        /// Plays the category sound with the new count, then updates the bar and the Next button.
        /// For example, going from 5 to 6 activates Next and starts the arrows; going from 6 back
        /// to 5 deactivates Next and stops the animation.
        /// </summary>
        public void OnCategoriesDataUpdated(int categoriesCount)
        {
            AudioController.PlayCategorySound(Constants.SFX_CATEGORY_BUTTON_TAPPED, categoriesCount);
            CategoriesSelectionBar.UpdateBar(categoriesCount);

            if (categoriesCount == 6)
            {
                ButtonNext.IsActive = true;

                if (!arrowsAnimation.IsAnimating)
                {
                    arrowsAnimation.Init();
                    arrowsAnimation.Animate();
                }
            }
            else
            {
                ButtonNext.IsActive = false;
                arrowsAnimation.KillAnimation();
                arrowsAnimation.Show();
            }
        }

        /// <summary>
        /// Moves to the purchase view when the model raises its category-purchase event.
        /// </summary>
        private void GoToPurchaseView()
        {
            SegueToPurchaseView.Perform();
        }

        /// <summary>
        /// Resets the sound pitch and the picked category, and clears the redeem field.
        /// </summary>
        private void ResetCategory()
        {
            AudioController.ResetSoundPitch();
            CategoriesController.ResetPickedCategory();
            redeemCodeInputField.text = "";
        }

        /// <summary>
        /// Waits four end-of-frame points before forcing a layout rebuild, so the rebuild happens
        /// after the freshly populated lists have had those frames to update. After one more frame
        /// it copies the grid's horizontal spacing onto the core row, so both rows line up, and
        /// then reveals both lists.
        /// </summary>
        IEnumerator WaitForCategoryData() {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);
            dynamicGridSpacing.FixLayout();
            yield return new WaitForEndOfFrame();
            coreCategoriesLayout.spacing = categoriesLayout.spacing.x;
            ScrollCanvasGroup.alpha = 1f;
            coreCategoriesCanvasGroup.alpha = 1f;
        }

        /// <summary>
        /// Only reloads categories when the update is flagged as category-related;
        /// OnSetRedeemCodeSuccessful requests its inventory update with true.
        /// </summary>
        private void OnUserInventoryUpdated(bool isUpdateCategory)
        {
            if (isUpdateCategory)
            {
                CategoriesController.LoadCategories(GameRegistrationModel.UserInventory);
            }
        }

        /// <summary>
        /// Hides loading, confirms the redemption and refreshes the user inventory with the
        /// category flag set.
        /// </summary>
        private void OnSetRedeemCodeSuccessful()
        {
            LoadingView.Instance.Hide();
            var message = new AlertData { TitleTerm = Constants.TERM_CODE_REDEMPTION, MessageTerm = Constants.TERM_CODE_SUCCESSFULLY_REDEEMED, ButtonTerms = new List<string> { Constants.TERM_OK } };
            ModalView.Instance.ShowAlert(message);
            GameRegistrationController.UpdateUserInventory(true);
        }
        
        /// <summary>
        /// Without initialised in-app purchasing, only the group whose key equals the translated
        /// "CATEGORIES YOU OWN" term is kept, so the filter dropdown then lists just that group.
        /// Afterwards the dropdowns are rebuilt and the all-categories filter is applied again.
        /// </summary>
        private void OnAllCategoriesLoaded(Dictionary<string, List<CategoryData>> categories)
        {
            this.categories = InAppPurchasingModel.IsInitialised
                ? categories
                : categories.Where(x => x.Key == LocalizationManager.GetTranslation("CATEGORIES YOU OWN"))
                    .ToDictionary(x => x.Key, x => x.Value);
            InitDropdowns();
            categoryHeader.text = LocalizationManager.GetTranslation(Constants.ADD_ON_CATEGORIES);
            CategoriesController.FilterCategories(LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES));
        }

        /// <summary>
        /// Options are ordered as all categories, then ON_SALE only when unowned sale categories
        /// exist, then each dictionary key. With a sale and keys A and B this gives [All, On sale,
        /// A, B]; without a sale it gives [All, A, B]. OnFilterChanged reads the text at the chosen
        /// index, so filters are identified by display text.
        /// </summary>
        private void PopulateFilterDropdownList()
        {
            filterDropdown.options = new List<TMP_Dropdown.OptionData>();
            var options = new List<TMP_Dropdown.OptionData> { new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES)) };
            if(CategoriesController.GetCategoriesOnSaleNotOwned().Count > 0) options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetTranslation("ON_SALE")));
            foreach (string key in categories.Keys)
            {
                options.Add(new TMP_Dropdown.OptionData(key));
            }

            filterDropdown.options = options;
            filterDropdown.value = 0;

            categoryHeader.text = LocalizationManager.GetTranslation(Constants.ADD_ON_CATEGORIES);
            filterLabel.text = LocalizationManager.GetTranslation(Constants.PLEASE_SELECT);
        }

        /// <summary>
        /// Selector callback: plays the tap sound, then applies the filter.
        /// </summary>
        private void SetFilter(int filter)
        {
            AudioController.PlaySound("Button Tap");
            OnFilterChanged(filter);
        }

        /// <summary>
        /// Choosing the owned group asks the controller to override the owned toggle; the toggle
        /// itself changes in OverrideMyCategoriesToggle, which handles the model's override event.
        /// The filter, the header and the label then all take the option's text.
        /// </summary>
        private void OnFilterChanged(int filter)
        {
            var selectionString = filterDropdown.options[filter].text;
            var myCategoriesString = LocalizationManager.GetTranslation("CATEGORIES YOU OWN");

            if (selectionString == myCategoriesString)
            {
                CategoriesController.OverrideMyCategoriesToggle(true);
            }
            
            CategoriesController.FilterCategories(filterDropdown.options[filter].text);
            categoryHeader.text = filterDropdown.options[filter].text;
            filterLabel.text = filterDropdown.options[filter].text;

            // The dropdown is closed and its value synced, so it shows the choice made through the
            // selector.
            filterDropdown.Hide();
            filterDropdown.value = filter;
        }

        private void SetSortBy(int index)
        {
            AudioController.PlaySound("Button Tap");
            OnSortByChanged(index);
        }

        /// <summary>
        /// The index maps into sortingOptions; for example, index 0 is the first non-random enum
        /// value.
        /// </summary>
        private void OnSortByChanged(int index)
        {
            CategoriesSort.Type sort = sortingOptions[index];

            CategoriesController.SortCategories(sort, false);

            sortLabel.text = sortByDropdown.options[index].text;
            sortByDropdown.Hide();
            sortByDropdown.value = index;
        }

        private void OnCategoriesOwnedToggleChanged(bool isOn)
        {
            CategoriesController.SetOwnedCategoriesFilter(isOn);
        }

        /// <summary>
        /// Each label is the translation looked up by the enum member's name, so the order here
        /// matches sortingOptions index for index.
        /// </summary>
        private void PopulateSortByDropdownList()
        {
            sortByDropdown.options = new List<TMP_Dropdown.OptionData>();
            var filterList = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < sortingOptions.Count; i++)
            {
                string filter = LocalizationManager.GetTranslation(sortingOptions[i].ToString());
                filterList.Add(new TMP_Dropdown.OptionData(filter));
            }

            sortByDropdown.options = filterList;
            sortLabel.text = LocalizationManager.GetTranslation(Constants.PLEASE_SELECT);
        }

        /// <summary>
        /// The list argument is ignored; the core row is refilled from the model's core categories
        /// before the add-on grid is rebuilt.
        /// </summary>
        private void OnCategoriesSorted(List<CategoryData> categories)
        {
            coreCategories.Populate(new ArrayList(CategoriesModel.GetCoreCategories), false);
            PopulateCategories();
        }

        /// <summary>
        /// Plays the tap sound and rebuilds the add-on grid under the new owned setting.
        /// </summary>
        private void OnOwnedCategoriesFilterSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            PopulateCategories();
        }

        /// <summary>
        /// The listener is removed around the assignment, so setting isOn does not call
        /// OnCategoriesOwnedToggleChanged and loop back into the controller.
        /// </summary>
        private void OverrideMyCategoriesToggle(bool isOn)
        {
            ownedCategoriesToggle.onValueChanged.RemoveListener(OnCategoriesOwnedToggleChanged);
            ownedCategoriesToggle.isOn = isOn; 
            ownedCategoriesToggle.onValueChanged.AddListener(OnCategoriesOwnedToggleChanged);
        }

        /// <summary>
        /// Owned categories are excluded only when the model hides them and purchasing is
        /// initialised. For example, ShowOwnedCategories false with purchasing initialised passes
        /// false; every other combination passes true. Multi-packs are then requested, and
        /// OnMultiPacksLoaded merges them and fills the grid while the coroutine reveals the lists.
        /// </summary>
        private void PopulateCategories()
        {
            int includeOwnedCategories = 1;
              
            if (!CategoriesModel.ShowOwnedCategories && InAppPurchasingModel.IsInitialised)
            {
                includeOwnedCategories = 0;
            }

            bool isSpecialFilter = includeOwnedCategories == 1;
            currentShopItems = new List<ShopItemData>(CategoriesModel.GetFilterOwnedCategories(isSpecialFilter));

            multiPacksController.LoadMultiPacks(GameRegistrationModel.UserInventory);
            
            StartCoroutine(WaitForCategoryData());
        }
        /// <summary>
        /// Measures both rects' horizontal positions in canvas space and sizes the copy to the gap
        /// minus 400. For example, a bar at x 100 and a toggle at x 900 give a distance of 800 and
        /// a width of 400.
        /// </summary>
        private IEnumerator AdjustRandomSelectionCopySize()
        {
            yield return new WaitForEndOfFrame();
           
            var randomSelectionPosition = canvasRect.InverseTransformPoint(categoriesBarRect.position);
            var distance = canvasRect.InverseTransformPoint(randomSelectionToggleRect.position).x - randomSelectionPosition.x;
            
            randomSelectionCopyRect.sizeDelta = new Vector2(distance - 400f, randomSelectionCopyRect.sizeDelta.y);
        }

        /// <summary>
        /// Packs are sorted sale-first, owned ones are removed and the rest are filtered. They are
        /// inserted right after the last unowned sale category, or placed first when there is none.
        /// For example, [S1, S2, C3] with S meaning unowned sale becomes [S1, S2, packs, C3].
        /// </summary>
        private void OnMultiPacksLoaded(List<MultiPackData> multiPacks)
        {
            var sortedMultiPacks = multiPacksController.SortSaleFirst(multiPacks);
            sortedMultiPacks = multiPacksController.RemoveOwned(sortedMultiPacks);
            sortedMultiPacks = multiPacksController.GetFiltered(sortedMultiPacks);
            int indexOfSaleItemNotOwned = currentShopItems.FindLastIndex(item => item is CategoryData { IsSaleActivated: true } categoryData && !CategoriesController.IsOwnedCategory(categoryData));
            
            if (indexOfSaleItemNotOwned != -1)
            {
                var currentShopItemsList = currentShopItems.Take(indexOfSaleItemNotOwned + 1).ToList();
                var remainingCurrentShopItemsList = currentShopItems.Skip(indexOfSaleItemNotOwned + 1).ToList();
                currentShopItems = currentShopItemsList.Concat(sortedMultiPacks).Concat(remainingCurrentShopItemsList).ToList();
            }
            else
            {
                currentShopItems = sortedMultiPacks.Concat(currentShopItems).ToList();
            }
            
            // Packs are dropped entirely while the owned filter or the owned toggle is active.
            if (CategoriesModel.CurrentFilter == LocalizationManager.GetTranslation("CATEGORIES YOU OWN") ||
                ownedCategoriesToggle.isOn)
            {
                currentShopItems.RemoveAll(item => item is MultiPackData);
            }

            // Under random sorting, items are ordered by their product's localized price; items
            // without a product get a null key, which sorts ahead of every price, and OrderBy
            // keeps ties in their earlier order.
            if (CategoriesModel.CurrentSorting == CategoriesSort.Type.random)
            {
                currentShopItems = currentShopItems.OrderBy(itemData =>
                {
                    Product product = null;
                    if (itemData is CategoryData category)
                    {
                        product = InAppPurchasingModel.GetProduct(category);
                    }
                    else if (itemData is MultiPackData multiPackData)
                    {
                        product = InAppPurchasingModel.GetProduct(multiPackData);
                    }

                    return product?.metadata.localizedPrice;
                }).ToList();
            }

            categoriesList.Populate(new ArrayList(currentShopItems), false);
        }

        /// <summary>
        /// Multi-pack purchases use the same purchase segue as categories.
        /// </summary>
        private void OnSelectMultiPackToPurchase()
        {
            SegueToPurchaseView.Perform();
        }

        #endregion
    }
}
