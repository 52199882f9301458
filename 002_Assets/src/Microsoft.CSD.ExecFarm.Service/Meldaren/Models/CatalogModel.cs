/*
 * Fetches a catalog and its category tags through ApiModel, keeps them, and answers queries on
 * them. LoadCatalogData must succeed before any query method runs, because each query reads the
 * stored catalog directly; CatalogLoaded tells whether it has. The Load...FromCatalog methods
 * filter the stored items or packages and pass the result to their callback before returning.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data;
using UnityEngine;
using System.Linq;

namespace Meldaren.Models
{
    public class CatalogModel : MonoBehaviour, IModel
    {
        public ApiModel ApiModel;

        public bool CatalogLoaded => Catalog != null;

        private Catalog Catalog;
        private List<CategoryTag> Tags = new List<CategoryTag>();

        public CatalogModel() { }

        /// <summary>
        /// Reports completion at once; OnInitFailed is never invoked.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public void LoadCatalogData(int userId, string region, Action OnSuccess, Action<string> OnFailed)
        {
            var request = new ApiModel.GetCatalogRequest
            {
                UserId = userId,
                Region = region
            };

            ApiModel.GetCatalog(request, response =>
            {
                // The catalog and tags are both stored before OnSuccess runs, so the callback can
                // query them straight away.
                Catalog = response.catalog;
                Tags = response.tags;
                OnSuccess?.Invoke();

            }, error =>
            {
                // The caller gets only this fixed message; the error detail goes to the log.
                OnFailed?.Invoke("Failed to get catalog data:");
                Debug.LogError(error);
            });
        }

        public void LoadCatagoryDataFromCatalog(Action<List<Item>, List<CategoryTag>> OnSuccess)
        {
            // Hidden categories are left out, and all loaded tags are passed alongside.
            var categories = Catalog.Items.FindAll(x => x.ItemType == "category" && x.Data.IsHidden == false);
            OnSuccess?.Invoke(categories, Tags);
        }

        public void LoadMultiPackDataFromCatalog(Action<List<MultiPackItem>> onSuccess)
        {
            var packages = Catalog.Packages.FindAll(x => x.ItemType == "package" && x.Data.IsHidden == false);
            onSuccess?.Invoke(packages);
        }

        public void LoadPitfallCategoryDataFromCatalog(Action<List<Item>> OnSuccess)
        {
            // Passes an empty list if no category has this id.
            var categories = Catalog.Items.FindAll(x => x.ItemType == "category" && x.Id == "category_PITFALL");
            OnSuccess?.Invoke(categories);
        }
        
        public void LoadRandomCategoryDataFromCatalog(Action<List<Item>> OnSuccess)
        {
            var categories = Catalog.Items.FindAll(x => x.ItemType == "category" && x.Id == "category_Random");
            OnSuccess?.Invoke(categories);
        }

        public int GetCategoryId(string category)
        {
            // The category must exist, since Find returns null otherwise and reading Data then
            // throws.
            return Catalog.Items.Find(x => x.ItemType == "category" && x.Id == category).Data.Id;
        }

        public CategoryData GetCategoryDataById(int categoryId)
        {
            // Matches on the numeric Data.Id, the value GetCategoryId returns.
            return Catalog.Items.FirstOrDefault(item => item.ItemType == "category" && item.Data.Id == categoryId).Data;
        }
    }
}
