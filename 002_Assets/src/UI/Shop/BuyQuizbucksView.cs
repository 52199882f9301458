/*
 * Shows a list of quizbucks items and handles the purchase outcome screens. Each item's OnSelected
 * is subscribed on appear and removed on disappear. Selecting an item remembers it and opens a web
 * shop page. The purchase handlers hide the loading overlay and log analytics against the
 * remembered item, so it must be selected before they run. A completed purchase also refreshes the
 * user's inventory, plays a sound and closes the view.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Meldaren.UI
{
	public class BuyQuizbucksView : UIToolkit.UI.UIView
	{
		public AudioController AudioController;
		public InAppPurchasingModel InAppPurchaseModel;
		public InAppPurchasingController InAppPurchasingController;
		public GameRegistrationModel GameRegistrationModel;
		public GameRegistrationController GameRegistrationController;
		public ApiModel ApiModel;
		public List<UIQuizbucks> quizbucksList;
		public UIToolkit.UI.UISegue CloseSegueView;
		
		private Quizbucks selectedQuizbucks;

		public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);
			for (int i = 0; i < quizbucksList.Count; i++)
			{
				quizbucksList[i].OnSelected += OnSelected;
			}
			Init();
		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();
			for (int i = 0; i < quizbucksList.Count; i++)
			{
				quizbucksList[i].OnSelected -= OnSelected;
			}
		}

		void Init()
		{
			for (int i = 0; i < quizbucksList.Count; i++)
			{
			}
		}

		void OnSelected(Quizbucks quizbucks)
		{
			// Kept for the purchase handlers below, which report this item to analytics.
			selectedQuizbucks = quizbucks;
			AudioController.PlaySound("Button Tap");

			// Opens the page in the system browser. No store purchase is started here.
			Application.OpenURL("https://shop.example/collections/question-categories");
		}

		private void OnPurchaseProductCancelled()
		{
			LoadingView.Instance.Hide();
			AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogQuizBucksPurchaseCancelled(selectedQuizbucks);
		}

		private void OnPurchaseProductFailed(string error)
		{
			LoadingView.Instance.Hide();
			// The error string is passed as the alert's message term.
			ModalView.Instance.ShowAlert(new AlertData { TitleTerm = Constants.TERM_ERROR, MessageTerm = error,
			                         	ButtonTerms = new List<string> { Constants.TERM_OK } }, false);
			AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogQuizBucksPurchaseFailed(selectedQuizbucks, error);
		}

		private void OnPurchaseProductCompleted(Product product)
		{
			LoadingView.Instance.Hide();
			// Refreshes the inventory before closing, so the new quizbucks count is fetched.
			GameRegistrationController.UpdateUserInventory(false);
			AudioController.PlaySound("Buy Question Pack_r8b");
			CloseSegueView.Perform();
			AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogQuizBucksPurchaseCompleted(selectedQuizbucks, product);
		}

		private void OnPurchaseStarted()
		{
			LoadingView.Instance.Show();
			AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogQuizBucksPurchaseStarted(selectedQuizbucks);
		}

		public void ButtonCloseTapped()
		{
			AudioController.PlaySound("Button Tap");
			CloseSegueView.Perform();
		}
	}

}
