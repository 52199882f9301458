/*
 * Keeps the catalog in step with the signed-in user: a successful login, a language change or a
 * game saved to the server each reloads the catalog for the current language or region. After a
 * load succeeds, it refreshes the user's inventory and builds the list of purchasable SKUs from
 * the catalog categories and multipacks, which it hands to in-app purchasing. A failed load shows
 * an error alert. The remaining public methods pass catalog queries straight through to
 * CatalogModel.
 */
using Meldaren.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Meldaren.Controllers
{
	public class CatalogController : MonoBehaviour
	{
		public Meldaren.Models.GameRegistrationModel GameRegistrationModel;
		public GameRegistrationController GameRegistrationController;
		public Meldaren.Models.CatalogModel CatalogModel;
		public Meldaren.Models.SettingsModel SettingsModel;
		public SettingsController SettingsController;
		public Meldaren.Models.GameModel GameModel;
		[SerializeField] private Meldaren.Models.InAppPurchasingModel inAppPurchasingModel;

		//----------------------------------------------------------------------------------------------
		// MonoBehaviour Methods
		//----------------------------------------------------------------------------------------------

		public void Start()
		{
			// Each subscription here is removed in OnDestroy, so the models stop calling into this
			// controller once it is destroyed.
			SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
			GameRegistrationModel.OnSuccessLogin += OnSuccessLogin;
			GameModel.OnGameSavedToServer += OnGameSavedToServer;
		}

		//----------------------------------------------------------------------------------------------
		// Actions
		//----------------------------------------------------------------------------------------------

		private void OnSuccessLogin()
		{
			LoadCatalogData(SettingsController.SelectedLanguage);
		}

		/// <summary>
		/// The region passed by the language event is used directly rather than re-reading
		/// SettingsController.SelectedLanguage.
		/// </summary>
		private void OnLanguageUpdated(string region)
		{
			LoadCatalogData(region);
		}

		private void OnGameSavedToServer()
		{
			LoadCatalogData(SettingsController.SelectedLanguage);
		}

		//----------------------------------------------------------------------------------------------
		// Private Methods
		//----------------------------------------------------------------------------------------------

		private void LoadCatalogData(string region)
		{
			// Nothing is loaded while the user is not registered.
			if (GameRegistrationController.IsRegistered)
			{
				CatalogModel.LoadCatalogData(GameRegistrationController.UserId, region, () =>
				{
					// Inventory is refreshed before IAP setup, and passing true asks the
					// registration model to update categories as well.
					GameRegistrationController.UpdateUserInventory(true);
					InitialiseIAPProductsWithCatalog();
				}, (error) =>
				{
					// The error string from CatalogModel becomes the alert's message term, shown
					// under the generic error title with a single OK button.
					AlertData alertData = new AlertData
					{
						TitleTerm = Constants.TERM_ERROR,
						MessageTerm = error,
						ButtonTerms = new List<string> { Constants.TERM_OK }
					};
					Meldaren.UI.ModalView.Instance.ShowAlert(alertData, false, null);
				});
			}
		}

		private void InitialiseIAPProductsWithCatalog()
		{
			// Products reach IAP only from inside the nested multipack callback, so both lists
			// have been gathered first. One set of SKUs is shared by both passes. For categories
			// with SKUs A, A, B and one empty, plus multipacks B and C, the products end up as A,
			// B, C, with one category duplicate and one multipack duplicate. Empty SKUs are
			// skipped without being counted.
			LoadCatagoryDataFromCatalog((categories, tags) =>
			{
				List<ProductData> products = new List<ProductData>();
				
				// Track added SKUs to prevent duplicates
				HashSet<string> addedSkus = new HashSet<string>();
				int duplicateCategorySkus = 0;

				// Add category items
				foreach (var category in categories)
				{
					if (!string.IsNullOrEmpty(category.Data.Sku))
					{
						if (addedSkus.Add(category.Data.Sku))
						{
							products.Add(new ProductData { Sku = category.Data.Sku });
						}
						else
						{
							duplicateCategorySkus++;
						}
					}
				}

				// Log warning if backend duplicates were found among categories
				if (duplicateCategorySkus > 0)
				{
					Debug.LogWarning($"[CatalogController] Found {duplicateCategorySkus} duplicate SKUs in catalog categories. Total categories: {categories.Count}, Unique SKUs: {addedSkus.Count}. Backend should investigate duplicate category entries.");
					// Analytics are reached through null-conditional access, so the warning still
					// logs when the analytics controller or its models are absent.
					AnalyticsController.Instance?.AnalyticModel?.ProductMetrics?.LogDuplicateSkusDetected(duplicateCategorySkus, categories.Count, addedSkus.Count);
				}

				LoadMultiPackDataFromCatalog(multipacks =>
				{
					// Add multipack items
					int duplicateMultipackSkus = 0;
					foreach (var multipack in multipacks)
					{
						if (!string.IsNullOrEmpty(multipack.Data.Sku))
						{
							if (addedSkus.Add(multipack.Data.Sku))
							{
								products.Add(new ProductData { Sku = multipack.Data.Sku });
							}
							else
							{
								// A multipack SKU already added by a category is also counted
								// here.
								duplicateMultipackSkus++;
							}
						}
					}

					// Log warning if backend duplicates were found among multipacks
					if (duplicateMultipackSkus > 0)
					{
						Debug.LogWarning($"[CatalogController] Found {duplicateMultipackSkus} duplicate SKUs in multipacks. Backend should investigate.");
					}

					Debug.Log($"[CatalogController] Initializing IAP with {products.Count} unique products");
					inAppPurchasingModel.InitializeUnityGameServices(products).ContinueWith(_ => { });
				});
			});
		}

		public void LoadCatagoryDataFromCatalog(Action<List<Item>, List<CategoryTag>> OnSuccess)
		{
			CatalogModel.LoadCatagoryDataFromCatalog(OnSuccess);
		}

		public void LoadMultiPackDataFromCatalog(Action<List<MultiPackItem>> onSuccess)
		{
			CatalogModel.LoadMultiPackDataFromCatalog(onSuccess);
		}

		public void LoadPitfallCategoryDataFromCatalog(Action<List<Item>> OnSucess)
		{
			CatalogModel.LoadPitfallCategoryDataFromCatalog(OnSucess);
		}

		public void LoadRandomCategoryDataFromCatalog(Action<List<Item>> OnSucess)
		{
			CatalogModel.LoadRandomCategoryDataFromCatalog(OnSucess);
		}

		public void OnDestroy()
		{
			SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
			GameRegistrationModel.OnSuccessLogin -= OnSuccessLogin;
			GameModel.OnGameSavedToServer -= OnGameSavedToServer;
		}

	}
}
