/*
 * Keeps the game's category catalog and the player's category picks as a Unity component, and
 * reports every change through public Action fields. LoadCategories builds the Categories
 * dictionary: a localized "owned" bucket plus one list per tag. FilterCategories then fills
 * FilteredCategories from that dictionary. SortCategories strips core categories from
 * FilteredCategories and orders the rest into SortedCategories. Init must run before picking,
 * because it creates SelectedCategories. LoadCategories must run before filtering or ownership
 * checks, and SetRandomSelection reads SortedCategories, so it needs a prior sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;
using Newtonsoft.Json;

namespace Meldaren.Models
{
    /// <summary>
    /// Listeners subscribe to the Action fields below. Each one is raised with ?.Invoke, so a
    /// missing subscriber is never an error.
    /// </summary>
    public class CategoriesModel : MonoBehaviour, IModel
    {
        public ApiModel ApiModel;

        /// <summary>
        /// Receives the same dictionary instance that LoadCategories stores in Categories.
        /// </summary>
        public Action<Dictionary<string, List<CategoryData>>> OnCategoriesLoaded;
        public Action<List<CategoryData>> OnCategoriesSorted;
        public Action<List<CategoryData>> OnCategoriesFiltered;
        public Action OnCategoriesLoadingError;
        public Action<int> OnSelectedCategoriesUpdated;
        public Action<bool> OnOwnedCategoriesFilterSet;
        public Action<string, bool> OnCategorySelected;
        public Action OnSelectCategoryToPurchase;
        public Action<int> OnSelectCategoryToPurchaseError;
        public Action<AlertData> OnError;
        public Action OnRandomCategoriesSelectionFailed;
        public Action<bool> OnRandomCategoriesSelected;
        public Action<bool> OnOverrideMyCategoriesToggle;

        /// <summary>
        /// Holds either a localized tag name or the all-categories translation, and is compared
        /// against translations rather than term keys.
        /// </summary>
        [HideInInspector] public string CurrentFilter;
        [HideInInspector] public CategoriesSort.Type CurrentSorting = CategoriesSort.Type.Recommended;

        private List<CategoryTag> Tags;

        /// <summary>
        /// Keys are localized tag names; after LoadCategories the owned bucket is always present.
        /// FilteredCategories and SortedCategories are rebuilt as new lists on each filter and sort
        /// call.
        /// </summary>
        public Dictionary<string, List<CategoryData>> Categories;
        public List<CategoryData> FilteredCategories;
        public List<CategoryData> SortedCategories;

        /// <summary>
        /// The owned bucket is always added, so a count above one means at least one tag list was
        /// added too. Reading this before LoadCategories throws, because Categories is still null.
        /// </summary>
        public bool HasAddOnCategories { get { return Categories.Count > 1; } }
        public bool CategorySelected;

        /// <summary>
        /// Created in Init. AddCategory and RemoveCategory match entries by the Category field, not
        /// by Id or reference.
        /// </summary>
        public List<CategoryData> SelectedCategories;
        private List<CategoryData> coreCategories;
        public List<CategoryData> GetCoreCategories { get { return coreCategories; } }
        /// <summary>
        /// Compared against each category's AgeList in IsCategoryOpen; while this list is empty,
        /// every category counts as open.
        /// </summary>
        public List<int> DistinctPlayers = new List<int>();
        
        private bool showOwnedCategories;
        public bool ShowOwnedCategories { get { return showOwnedCategories; } }
        private CategoryData currentCategory;
        public CategoryData CurrentCategory { get { return currentCategory; } set { currentCategory = value; } }
        
        public Texture2D CurrentCategoryTexture;

        /// <summary>
        /// Set by ShowOnSaleCategories and cleared again at the end of every FilterCategories call.
        /// </summary>
        private bool forceOnSaleCategories = false;
        private bool isSubscriptionActive;
        public bool IsSubscriptionActive { get { return isSubscriptionActive; } }

        private bool usedRandomSelection;
        public bool UsedRandomSelection { get { return usedRandomSelection; } }
        public bool ForceOnSaleCategories { get { return forceOnSaleCategories; } }

        /// <summary>
        /// Sets up the empty selection and the default filter, then reports success. OnInitFailed
        /// is never called.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            SelectedCategories = new List<CategoryData>();
            CurrentFilter = LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES);

            if (OnInitCompleted != null)
                OnInitCompleted(this);
        }

        /// <summary>
        /// Rebuilds coreCategories and Categories from scratch on each call, replacing any earlier
        /// load, and then raises OnCategoriesLoaded.
        /// </summary>
        public void LoadCategories(UserInventory userInventory, List<Item> categoryItems, List<CategoryTag> tags)
        {
            coreCategories = new List<CategoryData>();
            List<CategoryData> categoriesList = new List<CategoryData>();

            Tags = tags;
            isSubscriptionActive = userInventory.IsSubscriptionActive;

            Debug.Log(string.Format("[CategoriesModel] Is subscription active: {0}", userInventory.IsSubscriptionActive));
            // Without an active subscription, subscribed items are dropped here. They then cannot
            // appear in any bucket, and owned ids that point at them hit the warning below.
            categoryItems = userInventory.IsSubscriptionActive
            ? categoryItems
            : categoryItems.FindAll(x => !x.Data.Subscribed);

            categoryItems.ForEach(x => categoriesList.Add(x.Data));

            // select core categories
            foreach (var categoryData in categoriesList)
            {
                // Core categories are de-duplicated by Id. Later, SetRandomSelection is their only
                // consumer inside this class.
                if (categoryData.IsCoreCategory)
                {
                    if (!coreCategories.Exists(c => c.Id == categoryData.Id))
                        coreCategories.Add(categoryData);
                }
            }

            Dictionary<string, List<CategoryData>> categories = new Dictionary<string, List<CategoryData>>();

            // IsOwnedCategory and FilterCategories rebuild this key with the same translation
            // call, so their lookups only match while that translation is unchanged.
            string ownedCategoriesTag = LocalizationManager.GetTranslation("CATEGORIES YOU OWN");
            categories.Add(ownedCategoriesTag, new List<CategoryData>());

            // Tags are visited in ascending Order. When two tags share a TagName, the one with the
            // lower Order keeps the key, because the later one is skipped further down.
            List<CategoryTag> assignmentOrder = tags.OrderBy(t => t.Order).ToList();

            foreach (var categoryId in userInventory.OwnedItems)
            {
                Item item = categoryItems.Find(x => x.Id == categoryId);

                if (item == null)
                {
                    Debug.LogWarning("Unable to find category for owned item: " + categoryId);
                }
                else
                {
                    CategoryData categoryData = item.Data;

                    // Owned entries are de-duplicated by the Category field, so two items with the
                    // same Category appear once.
                    if (!categories[ownedCategoriesTag].Exists(c => c.Category == categoryData.Category))
                    {
                        categories[ownedCategoriesTag].Add(categoryData);
                    }
                }
            }

            // Reverses the order taken from OwnedItems. Free categories added during the tag pass
            // below are appended after this reversed block.
            categories[ownedCategoriesTag].Reverse();

            foreach (var tag in assignmentOrder)
            {
                List<CategoryData> filteredCategories = new List<CategoryData>();

                foreach (var categoryId in tag.CategoryIds)
                {
                    CategoryData category = categoriesList.Find(i => i.Id == categoryId);

                    if (category == null)
                        continue;

                    // Requires at least three entries in Prices. The third entry's Iap text, minus
                    // "product_tier", becomes AmountIndex; for example "product_tier3" becomes
                    // "3".
                    string iap = categoryItems.Find(x => x.Data.Id == category.Id).Prices[2].Iap;
                    iap = iap.Replace("product_tier", string.Empty);
                    category.AmountIndex = iap;

                    filteredCategories.Add(category);

                    // An AmountIndex of "0" is treated as free, so the category joins the owned
                    // bucket and IsOwnedCategory reports it as owned.
                    if (category.AmountIndex == "0" && !categories[ownedCategoriesTag].Exists(c => c.Category == category.Category))
                    {
                        categories[ownedCategoriesTag].Add(category);
                    }
                }

                // Each tag's list starts out oldest first; SortCategories later imposes the user's
                // chosen order.
                filteredCategories = filteredCategories.OrderBy(x => x.CreatedDate).ToList();

                // A tag whose name is already a key, including one equal to the owned bucket's
                // translation, is dropped along with its list.
                if (!categories.ContainsKey(tag.TagName))
                    categories.Add(tag.TagName, filteredCategories);
            }

            Categories = categories;
            OnCategoriesLoaded?.Invoke(categories);
        }

        /// <summary>
        /// Adds the pick and then reports the new selection size, even when the pick was already
        /// selected and nothing changed.
        /// </summary>
        public void PickCategory(CategoryData categoryData)
        {
            AddCategory(categoryData);
            OnSelectedCategoriesUpdated?.Invoke(SelectedCategories.Count);
        }

        /// <summary>
        /// Skips a category whose Category value is already selected. There is no upper limit on
        /// the count here; the six-pick cap exists only in SetRandomSelection.
        /// </summary>
        private void AddCategory(CategoryData categoryData)
        {
            if (SelectedCategories.FindIndex(c => c.Category == categoryData.Category) == -1)
            {
                SelectedCategories.Add(categoryData);
                OnCategorySelected?.Invoke(categoryData.Category, true);
            }
        }

        /// <summary>
        /// A manual removal breaks a random set of six, so this also clears the random flag and
        /// raises OnRandomCategoriesSelected with false.
        /// </summary>
        public void UnPickCategory(CategoryData categoryData)
        {
            RemoveCategory(categoryData);

            OnSelectedCategoriesUpdated?.Invoke(SelectedCategories.Count);

            OnRandomCategoriesSelected?.Invoke(false);
            usedRandomSelection = false;
        }

        private void RemoveCategory(CategoryData categoryData)
        {
            int index = SelectedCategories.FindIndex(c => c.Category == categoryData.Category);
            if (index != -1)
            {
                SelectedCategories.Remove(SelectedCategories[index]);
                OnCategorySelected?.Invoke(categoryData.Category, false);
            }
        }

        /// <summary>
        /// Clears the list in one step, without the per-category OnCategorySelected events or the
        /// OnRandomCategoriesSelected event that DeselectCategories raises.
        /// </summary>
        public void ResetPickedCategory()
        {
            if (SelectedCategories != null)
            {
                SelectedCategories.Clear();
                OnSelectedCategoriesUpdated?.Invoke(SelectedCategories.Count);

                usedRandomSelection = false;
            }
        }

        /// <summary>
        /// Builds a random set of exactly six: a randomly sized core share plus owned, open,
        /// non-core categories. Turning it off clears the whole selection.
        /// </summary>
        public void SetRandomSelection(bool isOn)
        {
            usedRandomSelection = isOn;

            if (isOn)
            {
                if (SelectedCategories.Count > 0)
                {
                    DeselectCategories();
                }

                // Prepare the candidates from owned, open and non-core categories
                var shuffledCategories = new List<CategoryData>(SortedCategories);

                var availableCategories = shuffledCategories
                    .Where(category => IsOwnedCategory(category))
                    .Where(category => IsCategoryOpen(category))
                    .Where(category => !category.IsCoreCategory)
                    .ToList();
                
                int availableCategoriesCount = availableCategories.Count;
                // The integer overload excludes its upper bound, so this yields 3 or 4 core picks.
                int pickCoreCategoriesCount = UnityEngine.Random.Range(3, 5);

                // Example: with 2 non-core candidates and a target of 3 core picks, 2 < 6 - 3, so
                // the core target becomes 4. The non-core pool can then fill exactly the remaining
                // two slots.
                if (availableCategoriesCount < 6 - pickCoreCategoriesCount)
                {
                    // if available categories are not enough to meet maximum core categories
                    // that we would like them to pick, adjust it
                    pickCoreCategoriesCount = 6 - availableCategoriesCount;
                }

                // Core categories are appended unless the same instance is already present.
                availableCategories.AddRange(coreCategories.Where(category => !availableCategories.Contains(category)));
                
                // This fails before anything is picked. Any earlier selection was already cleared
                // above.
                if (availableCategories.Count < 6)
                {
                    Debug.LogWarning("Not enough owned and open categories available.");
                    OnRandomCategoriesSelectionFailed?.Invoke();

                    usedRandomSelection = false;
                    return;
                }

                // Shuffles by giving each candidate a random sort key.
                availableCategories = availableCategories.OrderBy(_ => UnityEngine.Random.value).ToList();

                // Pick core categories first
                foreach (var category in availableCategories)
                {
                    if (category.IsCoreCategory)
                    {
                        AddCategory(category);
                    }

                    // The count is checked after every candidate, core or not, so the loop stops
                    // as soon as the core target is reached.
                    if (SelectedCategories.Count >= pickCoreCategoriesCount)
                    {
                        break;
                    }
                }

                // Fill the remaining slots with other categories
                foreach (var category in availableCategories)
                {
                    if (!category.IsCoreCategory)
                    {
                        AddCategory(category);
                    }

                    if (SelectedCategories.Count >= 6)
                    {
                        break;
                    }
                }

                // The result falls short of six when there are too few core categories to reach
                // their target, or when candidates share a Category value. The partial selection
                // stays in place in that case.
                if (SelectedCategories.Count != 6)
                {
                    OnRandomCategoriesSelectionFailed?.Invoke();
                } else {
                    OnRandomCategoriesSelected?.Invoke(true);
                }

                OnSelectedCategoriesUpdated?.Invoke(SelectedCategories.Count);
            }
            else
            {
                DeselectCategories();
            }
        }
        /// <summary>
        /// Raises OnCategorySelected with false for each removed category, then resets the random
        /// state. It does not raise OnSelectedCategoriesUpdated.
        /// </summary>
        private void DeselectCategories()
        {
            // Use a loop to iterate over the list backwards to avoid index issues when removing items
            for (int i = SelectedCategories.Count - 1; i >= 0; i--)
            {
                RemoveCategory(SelectedCategories[i]);
            }

            OnRandomCategoriesSelected?.Invoke(false);
            usedRandomSelection = false;
        }

        /// <summary>
        /// A category is open when every value in DistinctPlayers appears in its AgeList. Example:
        /// players {8,12} with AgeList {8,10,12} is open, while AgeList {8} leaves 12 uncovered and
        /// is closed.
        /// </summary>
        private bool IsCategoryOpen(CategoryData category)
        {
            return !DistinctPlayers.Except(category.AgeList).Any();
        }

        /// <summary>
        /// Searches every bucket, including the owned one, and stops at the first Id match. When no
        /// bucket holds the Id, the error event receives that Id.
        /// </summary>
        public void SelectCategoryToPurchase(int categoryId)
        {
            CategoryData data = null;

            foreach (var categories in Categories)
            {
                data = categories.Value.Find(category => category.Id == categoryId);
                if (data != null)
                    break;
            }

            if (data != null)
            {
                SelectCategoryToPurchase(data);
            }
            else
            {
                OnSelectCategoryToPurchaseError?.Invoke(categoryId);
            }
        }

        /// <summary>
        /// Sets the current category and flag at once, but OnSelectCategoryToPurchase fires only
        /// after the image request's callback.
        /// </summary>
        public void SelectCategoryToPurchase(CategoryData categoryData)
        {
            currentCategory = categoryData;
            CategorySelected = true;

            LoadCategoryImageAsync(() => OnSelectCategoryToPurchase?.Invoke());
        }

        /// <summary>
        /// The old texture is destroyed only when a new one arrives. A null result keeps the
        /// previous texture and still reports success.
        /// </summary>
        private void LoadCategoryImageAsync(Action OnSuccess)
        {
            StartCoroutine(ExtenssionMethods.GetRemoteTexture(currentCategory.ButtonImagePath, texture =>
            {
                if (texture != null)
                {
                    if (CurrentCategoryTexture != null)
                    {
                        Debug.Log("Deallocating current category texture.");
                        UnityEngine.Object.Destroy(CurrentCategoryTexture);
                        CurrentCategoryTexture = null;  // Ensuring the reference is cleared
                    }

                    CurrentCategoryTexture = texture;
                }

                OnSuccess?.Invoke();
            }));
        }

        /// <summary>
        /// Compares by the Category field against the owned bucket, so free categories added during
        /// loading count as owned. It returns false before any load has added the key.
        /// </summary>
        public bool IsOwnedCategory(CategoryData categoryData)
        {
            string key = LocalizationManager.GetTranslation("CATEGORIES YOU OWN");
            return Categories.ContainsKey(key) &&
                    Categories[key].Exists(c => c.Category == categoryData.Category);
        }

        /// <summary>
        /// Sets the same flag as SetOwnedCategoriesFilter, but raises a different event.
        /// </summary>
        public void OverrideMyCategoriesToggle(bool isOn)
        {
            showOwnedCategories = isOn;
            OnOverrideMyCategoriesToggle?.Invoke(isOn);
        }

        /// <summary>
        /// Rebuilds FilteredCategories for a tag name and clears the on-sale override afterwards.
        /// Leaving the owned filter for another one first resets the owned toggle.
        /// </summary>
        public void FilterCategories(string tag)
        {
            if (CurrentFilter == LocalizationManager.GetTranslation("CATEGORIES YOU OWN") &&
                tag != LocalizationManager.GetTranslation("CATEGORIES YOU OWN")
            )
            {
                OverrideMyCategoriesToggle(false);
            }

            CurrentFilter = tag;
            FilteredCategories = new List<CategoryData>();

            // The all-categories view merges every bucket and drops repeated instances, so a
            // category listed under several tags appears once.
            if (tag == LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES))
            {
                // add categories from all tags
                foreach (var categories in Categories.Values)
                {
                    List<CategoryData> allCategories = new List<CategoryData>();
                    allCategories.AddRange(categories);

                    foreach (var category in allCategories)
                    {
                        if (!FilteredCategories.Contains(category))
                        {
                            FilteredCategories.Add(category);
                        }
                    }
                }
            }
            else if (tag == LocalizationManager.GetTranslation("ON_SALE"))
            {
                // On-sale filtering ignores tags and returns sale categories the player does not
                // own.
                FilteredCategories = GetCategoriesOnSaleNotOwned();
            }
            else
            {
                //add categories only from the tag
                foreach (var categories in Categories)
                {
                    if (categories.Key == tag)
                    {
                        foreach (var category in categories.Value)
                            FilteredCategories.Add(category);
                    }
                }
            }

            OnCategoriesFiltered?.Invoke(FilteredCategories);
            forceOnSaleCategories = false;
        }

        /// <summary>
        /// Strips core categories from FilteredCategories in place, so they stay gone until the
        /// next FilterCategories call. An unknown sort type logs an error and raises an empty list.
        /// </summary>
        public void SortCategories(CategoriesSort.Type sortBy, bool isShop)
        {
            CurrentSorting = sortBy;
            SortedCategories = new List<CategoryData>();

            FilteredCategories = FilteredCategories.FindAll(x => !x.IsCoreCategory);

            if (CurrentSorting == CategoriesSort.Type.Latest)
            {
                SortedCategories = SortByLatestFirst(FilteredCategories);
            }
            else if (CurrentSorting == CategoriesSort.Type.Price)
            {
                if (isShop)
                {
                    SortedCategories = SortByPriceShop(FilteredCategories);
                }
                else
                {
                    SortedCategories = SortByPriceCategorySelection(FilteredCategories);
                }

            }
            else if (CurrentSorting == CategoriesSort.Type.Recommended)
            {
                SortedCategories = SortByRecommended(FilteredCategories);
            }
            else
            {
                Debug.LogError(string.Format("Unknown sort order {0}", sortBy));
            }

            // Subscribers see subscription categories first, whatever order was chosen.
            if (isSubscriptionActive)
            {
                SortedCategories = ApplySubscriptionFirst(SortedCategories);
            }

            OnCategoriesSorted?.Invoke(SortedCategories);
        }

        /// <summary>
        /// Subscribed categories always take the recommended order, while the rest keep the order
        /// chosen in SortCategories. Both parts come from the same core-free FilteredCategories.
        /// </summary>
        private List<CategoryData> ApplySubscriptionFirst(List<CategoryData> sortedCategories)
        {
            List<CategoryData> subscribedCategories = SortByRecommended(FilteredCategories).Where(category => category.Subscribed).ToList();
            IEnumerable<CategoryData> notSubscribedCategories = sortedCategories.Where(category => !category.Subscribed);

            return subscribedCategories.Concat(notSubscribedCategories).ToList();
        }

        /// <summary>
        /// Stores the flag that callers usually pass back into GetFilterOwnedCategories, then
        /// raises OnOwnedCategoriesFilterSet.
        /// </summary>
        public void SetOwnedCategoriesFilter(bool isOn)
        {
            showOwnedCategories = isOn;
            OnOwnedCategoriesFilterSet?.Invoke(showOwnedCategories);
        }

        /// <summary>
        /// The parameter hides the field of the same name. With false it returns every non-core
        /// sorted category; with true, only the owned ones, keeping their sorted order.
        /// </summary>
        public List<CategoryData> GetFilterOwnedCategories(bool showOwnedCategories)
        {
            var filteredCategories = new List<CategoryData>();

            if (SortedCategories == null)
            {
                Debug.LogWarning("Sorted categories is null in GetFilterOwnedCategories");
                return filteredCategories;
            }

            foreach (var category in SortedCategories)
            {
                if (category == null) continue;
                if (!category.IsCoreCategory)
                {
                    if (showOwnedCategories && IsOwnedCategory(category) || !showOwnedCategories)
                    {
                        filteredCategories.Add(category);
                    }
                }
            }

            return filteredCategories;
        }

        /// <summary>
        /// Scans every bucket and returns sale categories the player does not own, de-duplicated by
        /// instance, so the owned bucket contributes nothing.
        /// </summary>
        public List<CategoryData> GetCategoriesOnSaleNotOwned()
        {
            var onSaleCategoriesNotOwned = new List<CategoryData>();

            foreach (var categories in Categories)
            {
                foreach (var category in categories.Value)
                {
                    if (category.IsSaleActivated && !IsOwnedCategory(category) && !onSaleCategoriesNotOwned.Contains(category))
                        onSaleCategoriesNotOwned.Add(category);
                }
            }

            return onSaleCategoriesNotOwned;
        }

        /// <summary>
        /// Newest first; the opposite of the per-tag order set while loading.
        /// </summary>
        private List<CategoryData> SortByLatestFirst(List<CategoryData> categories)
        {
            return categories.OrderByDescending(category => category.CreatedDate).ToList();
        }

        /// <summary>
        /// Orders by question count, highest first.
        /// </summary>
        private List<CategoryData> SortByQuestionsCount(List<CategoryData> categories)
        {
            return categories.OrderByDescending(category => category.QuestionsCount).ToList();
        }

        /// <summary>
        /// Puts categories the player does not own first, sale items before the rest, then by
        /// AmountIndex. AmountIndex compares as text, so "10" sorts before "2". Owned categories
        /// follow in their incoming order.
        /// </summary>
        private List<CategoryData> SortByPriceShop(List<CategoryData> categories)
        {
            IOrderedEnumerable<CategoryData> categoriesNotOwnedSortByPriceLowToHigh = categories
                                                .Where(category => !IsOwnedCategory(category))
                                                .OrderByDescending(category => category.IsSaleActivated)
                                                .ThenBy(category => category.AmountIndex);

            IEnumerable<CategoryData> categoriesOwned = categories.Where(category => IsOwnedCategory(category));

            return categoriesNotOwnedSortByPriceLowToHigh.Concat(categoriesOwned).ToList();
        }

        /// <summary>
        /// The reverse grouping of the shop order: owned categories first in incoming order, then
        /// the price-ordered ones the player does not own.
        /// </summary>
        private List<CategoryData> SortByPriceCategorySelection(List<CategoryData> categories)
        {
            var categoriesNotOwnedSortByPriceLowToHigh = categories
                                                .Where(category => !IsOwnedCategory(category))
                                                .OrderByDescending(category => category.IsSaleActivated)
                                                .ThenBy(category => category.AmountIndex);

            return categories
                .Where(category => IsOwnedCategory(category))
                .Concat(categoriesNotOwnedSortByPriceLowToHigh)
                .ToList();
        }

        /// <summary>
        /// For the all-categories filter this returns sale items, then items from the suggested tag
        /// in that tag's id order, then everything else. Any other filter follows its tag's id
        /// list, and an unknown filter returns the input unchanged.
        /// </summary>
        private List<CategoryData> SortByRecommended(List<CategoryData> categories)
        {
            if (CurrentFilter == LocalizationManager.GetTranslation(Constants.TERM_ALL_CATEGORIES))
            {
                var sale = categories.Where(category => category.IsSaleActivated).ToList();
                var suggested = new List<CategoryData>();

                var translation = LocalizationManager.GetTranslation("SUGGESTED_FOR_YOU");
                if (string.IsNullOrEmpty(translation))
                {
                    // Without a translation, the term itself with spaces instead of underscores is
                    // matched, ignoring case.
                    translation = "SUGGESTED_FOR_YOU".Replace("_", " ");
                }

                var suggestedTag = Tags.FirstOrDefault(categoryTag => categoryTag.TagName.Equals(translation, StringComparison.InvariantCultureIgnoreCase));
                if (suggestedTag != null)
                {
                    suggested = categories.Where(category => suggestedTag.CategoryIds.Contains(category.Id) && !sale.Contains(category)).ToList();
                    suggested = SortByList(suggested, suggestedTag.CategoryIds);
                }

                var others = categories.Where(category => !sale.Contains(category) && !suggested.Contains(category)).ToList();

                return sale.Concat(suggested).Concat(others).ToList();
            }

            var selectedTag = Tags.FirstOrDefault(category => category.TagName == CurrentFilter);
            if (selectedTag == null)
                return categories;

            return SortByList(categories, selectedTag.CategoryIds);
        }

        /// <summary>
        /// Ids missing from the list get int.MaxValue, so they sort last. OrderBy is stable, so
        /// those keep their relative order.
        /// </summary>
        private List<CategoryData> SortByList(List<CategoryData> categories, List<int> idsList)
        {
            return categories.OrderBy(category =>
            {
                var index = idsList.IndexOf(category.Id);
                return index >= 0 ? index : int.MaxValue;
            }).ToList();
        }

        /// <summary>
        /// Sets the override only while at least one on-sale category the player does not own
        /// exists; the next FilterCategories call clears it again.
        /// </summary>
        public void ShowOnSaleCategories()
        {
            forceOnSaleCategories = GetCategoriesOnSaleNotOwned().Count > 0;
        }

        /// <summary>
        /// Unrecognised values fall back to Recommended. Only CurrentSorting changes; nothing is
        /// re-sorted until SortCategories runs.
        /// </summary>
        public void SetRemoteConfigSorting(string sorting)
        {
            if (sorting == "latest")
                CurrentSorting = CategoriesSort.Type.Latest;
            else if (sorting == "price_low_high")
                CurrentSorting = CategoriesSort.Type.Price;
            else if (sorting == "recommended")
                CurrentSorting = CategoriesSort.Type.Recommended;
            else
                CurrentSorting = CategoriesSort.Type.Recommended;

            Debug.Log(string.Format("[CategoriesModel] Sorting set to {0}", CurrentSorting));
        }
    }
}
