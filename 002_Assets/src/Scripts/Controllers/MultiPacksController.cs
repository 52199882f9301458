/*
 * Answers multi-pack questions by joining each pack's category ids against the catalog's category
 * items. The answers cover question totals, thumbnails, names, percentage used, ownership and
 * filtering. Every lookup goes through CatalogModel.LoadCatagoryDataFromCatalog with a callback.
 * Results reach callers through onSuccess, except in the ownership check and GetFiltered, which
 * return values set inside that callback. Category ids with no matching catalog item are skipped.
 * Ownership of a pack comes either from MultiPacksModel or from owning all of its categories one
 * by one, as checked through CategoriesModel.
 */
using System.Collections.Generic;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using System.Linq;
using System;

namespace Meldaren.Controllers
{
    public class MultiPacksController : MonoBehaviour
    {
        [SerializeField] MultiPacksModel multiPacksModel;
        [SerializeField] CatalogModel catalogModel;
        [SerializeField] CategoriesModel categoriesModel;

        /// <summary>
        /// The catalog's multi-pack items are loaded first, then given to the model together with
        /// the user's inventory.
        /// </summary>
        public void LoadMultiPacks(UserInventory user)
        {
            catalogModel.LoadMultiPackDataFromCatalog((multiPackItems) =>
            {
                multiPacksModel.LoadMultiPacks(user, multiPackItems);
            });
        }

        /// <summary>
        /// A pack counts as owned when the model says so, or when every one of its categories is
        /// owned on its own.
        /// </summary>
        public bool IsOwned(MultiPackData multiPackData)
        {
            return multiPacksModel.IsOwned(multiPackData) || AllMultipackCategoriesOwned(multiPackData);
        }

        public void SelectMultiPackToPurchase(MultiPackData multiPackData)
        {
            multiPacksModel.SelectMultiPackToPurchase(multiPackData);
        }

        /// <summary>
        /// Sums QuestionsCount over the pack's categories that exist in the catalog. Missing ids
        /// add nothing, and a pack with no ids reports 0.
        /// </summary>
        public void GetQuestionCount(MultiPackData multiPackData, Action<int> onSuccess)
        {
            catalogModel.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
            {
                int count = 0;
                foreach (var id in multiPackData.GetCategoryIds())
                {
                    var category = categoryItems.Find(x => x.Data.Id == id);
                    if (category != null)
                    {
                        count += category.Data.QuestionsCount;
                    }
                }
                onSuccess?.Invoke(count);
            });
        }

        /// <summary>
        /// Builds one image path and category name pair per category found, in the pack's id order.
        /// Ids that are not found leave no entry, so the array can be shorter than the id list.
        /// </summary>
        public void GetThumbnailsData(MultiPackData multiPackData, Action<MultiPackThumbnailData[]> onSuccess)
        {
            catalogModel.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
            {
                List<MultiPackThumbnailData> thumbs = new List<MultiPackThumbnailData>();
                foreach (var id in multiPackData.GetCategoryIds())
                {
                    var category = categoryItems.Find(x => x.Data.Id == id);
                    if (category != null)
                    {
                        MultiPackThumbnailData thumbData = new MultiPackThumbnailData
                        {
                            Thumbnail = category.Data.ButtonImagePath,
                            CategoryName = category.Data.Category
                        };
                        
                        thumbs.Add(thumbData);
                    }
                }
                onSuccess?.Invoke(thumbs.ToArray());
            });
        }
        
        public void GetThumbnails(MultiPackData multiPackData, Action<string[]> onSuccess)
        {
            catalogModel.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
            {
                var thumbs = new List<string>();
                foreach (var id in multiPackData.GetCategoryIds())
                {
                    var category = categoryItems.Find(x => x.Data.Id == id);
                    if (category != null)
                    {
                        thumbs.Add(category.Data.ButtonImagePath);
                    }
                }
                onSuccess?.Invoke(thumbs.ToArray());
            });
        }

        /// <summary>
        /// Turns each category's percentage text into a number of used questions, then reports the
        /// share for the whole pack as a whole-number percentage string. With integer division, 50%
        /// of 40 questions gives 20 and 25% of 10 gives 2. That makes 22 used of 50, so 22 * 100 /
        /// 50 reports "44%".
        /// </summary>
        public void GetPercentageUsed(MultiPackData multiPackData, Action<string> onSuccess)
        {
            catalogModel.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
            {
                int pUsed = 0;
                int qCount = 0;
                foreach (var id in multiPackData.GetCategoryIds())
                {
                    var category = categoryItems.Find(x => x.Data.Id == id);
                    if (category != null)
                    {
                        try
                        {
                            // The question count is added before the parse, so a category whose
                            // percentage text fails to parse still counts in the total but adds no
                            // used questions.
                            qCount += category.Data.QuestionsCount;
                            pUsed += int.Parse(category.Data.PercentageUsed.Replace("%", "")) * category.Data.QuestionsCount / 100;
                        }
                        catch(Exception ex)
                        {
                            Debug.Log(ex.Message);
                        }
                    }
                    
                }

                // No questions found reports "0%" and so avoids dividing by zero.
                if (qCount != 0)
                    onSuccess?.Invoke(string.Format("{0}%", (pUsed * 100 / qCount).ToString()));
                else
                    onSuccess?.Invoke(string.Format("{0}%", "0"));
            });
        }

        public void GetCategoriesNames(MultiPackData multiPackData, Action<string[]> onSuccess)
        {
            catalogModel.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
            {
                var catNames = new List<string>();
                foreach (var id in multiPackData.GetCategoryIds())
                {
                    var category = categoryItems.Find(x => x.Data.Id == id);
                    if (category != null)
                    {
                        catNames.Add(category.Data.Category);
                    }    
                }
                onSuccess?.Invoke(catNames.ToArray());
            });
        }

        /// <summary>
        /// The sale-first ordering is decided entirely by MultiPacksModel.
        /// </summary>
        public List<MultiPackData> SortSaleFirst(List<MultiPackData> multiPacks)
        {
            return multiPacksModel.SortSaleFirst(multiPacks);
        }

        /// <summary>
        /// Keeps only packs that neither the model nor per-category ownership marks as owned.
        /// </summary>
        public List<MultiPackData> RemoveOwned(List<MultiPackData> multiPacks)
        {
            return multiPacks.Where((multiPack)=>!IsOwned(multiPack) && !AllMultipackCategoriesOwned(multiPack)).ToList();
        }

        /// <summary>
        /// Counts the pack's categories that are in the catalog and owned, then compares that count
        /// with the full id count. An id that is not in the catalog can never count, so such a pack
        /// is never fully owned this way. A pack with no ids counts as fully owned, because 0
        /// equals 0.
        /// </summary>
        private bool AllMultipackCategoriesOwned(MultiPackData multiPackData)
        {
            int owned = 0;
            catalogModel.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
            {
                foreach (var id in multiPackData.GetCategoryIds())
                {
                    var category = categoryItems.Find(x => x.Data.Id == id);
                    if (category != null)
                    {
                        if (categoriesModel.IsOwnedCategory(category.Data))
                        {
                            owned++;
                        }
                    }
                }
            });

            return owned == multiPackData.GetCategoryIds().Length;
        }

        /// <summary>
        /// The result starts as the input list, so when the current filter matches no tag the
        /// caller gets the packs back unfiltered.
        /// </summary>
        public List<MultiPackData> GetFiltered(List<MultiPackData> multiPacks)
        {
            List<MultiPackData> filtered = multiPacks;
            catalogModel.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
            {
                // The sale filter is recognised by comparing CurrentFilter with the translated
                // text for "ON_SALE", so both sides must come from the same language.
                if (categoriesModel.CurrentFilter == I2.Loc.LocalizationManager.GetTranslation("ON_SALE"))
                {
                    filtered = multiPacksModel.GetOnSale(multiPacks);
                }
                else
                {
                    var filter = tags.FirstOrDefault(category => category.TagName == categoriesModel.CurrentFilter);
                    if(filter != null)
                    {
                        // A pack passes when at least one of its category ids belongs to the
                        // selected tag; the pack order is kept.
                        filtered = multiPacks.Where((multiPack) =>
                        {
                            foreach (var id in multiPack.GetCategoryIds())
                            {
                                if (filter.CategoryIds.Contains(id))
                                {
                                    return true;
                                }
                            }
                            return false;
                        }).ToList();
                    }
                }
            });

            return filtered;
        }
    }
}
