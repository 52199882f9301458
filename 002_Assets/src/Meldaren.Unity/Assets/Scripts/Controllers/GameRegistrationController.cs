/*
 * Passes registration and login input from the UI to GameRegistrationModel. The licence key, name,
 * email, region, purchase details, marketing consents, Firebase token and date-of-birth parts are
 * each set through their own method, and RegisterUser and LoginUser are separate calls.
 * IsRegistered and UserId read straight from the model, and CatalogController relies on them to
 * decide whether to load the catalog and for whom.
 */
using Meldaren.Data;
using System;
using UnityEngine;

namespace Meldaren.Controllers
{
	public class GameRegistrationController : MonoBehaviour
	{
		public Meldaren.Models.GameRegistrationModel GameRegistrationModel;

		public bool IsRegistered => GameRegistrationModel.IsRegistered;
		public int UserId => GameRegistrationModel.UserId;

		public void SetLicenseKey(string license)
		{
			GameRegistrationModel.SetLicenseKey(license);
		}

		public void SetUserFirstName(string firstName)
		{
			GameRegistrationModel.SetUserFirstName(firstName);
		}

		public void SetUserLastName(string lastName)
		{
			GameRegistrationModel.SetUserLastName(lastName);
		}

		public void SetUserEmail(string email)
		{
			GameRegistrationModel.SetUserEmail(email);
		}

		public void SetRegion(RegionConfig region)
		{
			GameRegistrationModel.SetRegion(region);
		}

		public void RegisterUser()
		{
			GameRegistrationModel.RegisterUser();
		}

		public void LoginUser()
		{
			GameRegistrationModel.LoginUser();
		}

		public void SetPlaceOfPurchase(string placeOfPurchase)
		{
			GameRegistrationModel.SetPlaceOfPurchase(placeOfPurchase);
		}

		public void SetWhereDidYouFindUs(string whereDidYouFindUs)
		{
			GameRegistrationModel.SetWhereDidYouFindUs(whereDidYouFindUs);
		}

		public void SetPostcode(string postcode)
		{
			GameRegistrationModel.SetPostcode(postcode);
		}

		public void SetPhoneNumber(string phoneNumber)
		{
			GameRegistrationModel.SetPhoneNumber(phoneNumber);
		}

		public void SetAllowMarketing(bool isAllowMarketing)
		{
			GameRegistrationModel.SetAllowMarketing(isAllowMarketing);
		}

		/// <summary>
		/// SMS marketing consent is kept apart from the general marketing flag.
		/// </summary>
		public void SetAllowMarketingSms(bool isAllowMarketing)
		{
			GameRegistrationModel.SetAllowMarketingSms(isAllowMarketing);
		}

		public void SetFirebaseToken(string token)
		{
			GameRegistrationModel.SetFirebaseToken(token);
		}

		public void SetAndValidateDateOfBirth()
		{
			GameRegistrationModel.SetAndValidateDateOfBirth();
		}

		public void SetDateOfBirthDay(string day)
		{
			GameRegistrationModel.SetDateOfBirthDay(day);
		}

		public void SetDateOfBirthMonth(string month)
		{
			GameRegistrationModel.SetDateOfBirthMonth(month);
		}

		public void SetDateOfBirthYear(string year)
		{
			GameRegistrationModel.SetDateOfBirthYear(year);
		}

		/// <summary>
		/// Device removal is requested from the model with no confirmation step here.
		/// </summary>
		public void DeleteAllDevices()
		{
			GameRegistrationModel.DeleteAllDevices();
		}

		/// <summary>
		/// Defaults to false, and CatalogController passes true after a successful catalog load.
		/// </summary>
		public void UpdateUserInventory(bool isUpdateCategory = false)
		{
			GameRegistrationModel.UpdateUserInventory(isUpdateCategory);
		}

		public void ShowMyProfile()
		{
			GameRegistrationModel.ShowMyProfile();
		}

		public void PersistentDataVersion()
		{
			GameRegistrationModel.PersistentDataVersion();
		}

		/// <summary>
		/// Both callbacks go straight to the model, and OnFailed takes a string.
		/// </summary>
		public void EditProfile(Action OnSuccess, Action<string> OnFailed)
		{
			GameRegistrationModel.EditProfile(OnSuccess, OnFailed);
		}
	}
}
