/*
 * Routes category browsing, selection and purchase choices from the UI to CategoriesModel. It
 * rebuilds the category list from the catalog whenever the user's inventory changes after the
 * catalog has loaded. LoadExtraCategories extends the current selection with the first pitfall
 * category and the first random category returned by the catalog. Category data is fetched through
 * CatalogController rather than directly from CatalogModel.
 */
using Meldaren.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Controllers
{
	public class CategoriesController : MonoBehaviour
	{
		public Meldaren.Models.CatalogModel CatalogModel;
		public Meldaren.Models.GameRegistrationModel GameRegistrationModel;
		public Meldaren.Models.CategoriesModel CategoriesModel;
		public CatalogController CatalogController;

		//----------------------------------------------------------------------------------------------
		// MonoBehaviour Methods
		//----------------------------------------------------------------------------------------------

		private void Start()
		{
			GameRegistrationModel.OnUserInventoryUpdated += OnUserInventoryUpdated;
		}

		private void OnDestroy()
		{
			GameRegistrationModel.OnUserInventoryUpdated -= OnUserInventoryUpdated;
		}

		//----------------------------------------------------------------------------------------------
		// Actions
		//----------------------------------------------------------------------------------------------

		private void OnUserInventoryUpdated(bool isUpdated)
		{
			// The isUpdated flag is ignored, and the only gate is whether the catalog has finished
			// loading, so inventory updates that arrive before then cause no reload.
			if (CatalogModel.CatalogLoaded)
			{
				LoadCategories(GameRegistrationModel.UserInventory);
			}
		}

		public void LoadCategories(UserInventory user)
		{
			// The inventory passed in is captured by the callback and paired with whatever
			// categories and tags the catalog returns.
			CatalogController.LoadCatagoryDataFromCatalog((categoryItems, tags) =>
			{
				CategoriesModel.LoadCategories(user, categoryItems, tags);
			});
		}

		public void PickCategory(CategoryData category)
		{
			CategoriesModel.PickCategory(category);
		}

		public void UnPickCategory(CategoryData category)
		{
			CategoriesModel.UnPickCategory(category);
		}

		public void ResetPickedCategory()
		{
			CategoriesModel.ResetPickedCategory();
		}

		public void SelectCategoryToPurchase(CategoryData categoryData)
		{
			CategoriesModel.SelectCategoryToPurchase(categoryData);
		}

		/// <summary>
		/// This overload passes just the category id to the model.
		/// </summary>
		public void SelectCategoryToPurchase(int categoryId)
		{
			CategoriesModel.SelectCategoryToPurchase(categoryId);
		}

		public bool IsOwnedCategory(CategoryData categoryData)
		{
			return CategoriesModel.IsOwnedCategory(categoryData);
		}

		public void LoadPitfallCategoryDataFromCatalog(Action<List<Item>> OnSuccess)
		{
			CatalogController.LoadPitfallCategoryDataFromCatalog(OnSuccess);
		}
		
		/// <summary>
		/// Loading the extra pitfall and random categories
		/// </summary>
		public void LoadExtraCategories(Action<List<CategoryData>> OnSuccess)
		{
			// The list is read once from CategoriesModel.SelectedCategories, and the pitfall and
			// random items are appended to that same reference.
			List<CategoryData> SelectedCategory = CategoriesModel.SelectedCategories;
			//load pitfall category
			CatalogController.LoadPitfallCategoryDataFromCatalog((Items) =>
			{
				// Only the first item returned by each load is added.
				SelectedCategory.Add(Items[0].Data);
			});
			//load random category to always add in a game
			CatalogController.LoadRandomCategoryDataFromCatalog((Items) =>
			{
				SelectedCategory.Add(Items[0].Data);
			});
			//as a success, it returns the selected categories
			if (OnSuccess != null)
				OnSuccess(SelectedCategory);
		}



		public void SortCategories(CategoriesSort.Type sortBy, bool isShop)
		{
			CategoriesModel.SortCategories(sortBy, isShop);
		}

		public void SetOwnedCategoriesFilter(bool isOn)
		{
			CategoriesModel.SetOwnedCategoriesFilter(isOn);
		}

		public void FilterCategories(string tag)
		{
			CategoriesModel.FilterCategories(tag);
		}

		public void OverrideMyCategoriesToggle(bool isOn)
		{
			CategoriesModel.OverrideMyCategoriesToggle(isOn);
		}

		public void SetRandomSelection(bool isOn)
		{
			CategoriesModel.SetRandomSelection(isOn);
		}

		public List<CategoryData> GetCategoriesOnSaleNotOwned()
		{
			return CategoriesModel.GetCategoriesOnSaleNotOwned();
		}

		public void ShowOnSaleCategories()
		{
			CategoriesModel.ShowOnSaleCategories();
		}

	}
}
