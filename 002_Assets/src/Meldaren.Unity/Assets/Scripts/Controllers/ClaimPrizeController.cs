/*
 * Collects a prize claim form field by field, forwarding each value from the UI to
 * ClaimPrizeModel, which holds the state: names, date-of-birth parts, email and its confirmation,
 * address, city, postcode and publicity consent. ClearData resets the form, and ClaimPrize hands
 * the gathered claim to the model.
 */
using UnityEngine;

namespace Meldaren.Controllers
{
	public class ClaimPrizeController : MonoBehaviour
	{
		public Meldaren.Models.ClaimPrizeModel ClaimPrizeModel;

		public void ClearData()
		{
			ClaimPrizeModel.ClearData();
		}

		public void SetFirstName(string firstName)
		{
			ClaimPrizeModel.SetFirstName(firstName);
		}

		public void SetLastName(string lastName)
		{
			ClaimPrizeModel.SetLastName(lastName);
		}

		/// <summary>
		/// Day, month and year arrive as separate strings, and this controller does no combining or
		/// checking of them.
		/// </summary>
		public void SetDay(string day)
		{
			ClaimPrizeModel.SetDay(day);
		}

		public void SetMonth(string month)
		{
			ClaimPrizeModel.SetMonth(month);
		}

		public void SetYear(string year)
		{
			ClaimPrizeModel.SetYear(year);
		}

		public void SetEmail(string email)
		{
			ClaimPrizeModel.SetEmail(email);
		}

		public void SetConfirmEmail(string email)
		{
			ClaimPrizeModel.SetConfirmEmail(email);
		}

		public void SetAddress(string address)
		{
			ClaimPrizeModel.SetAddress(address);
		}

		public void SetAdditionalAddress(string address)
		{
			ClaimPrizeModel.SetAdditionalAddress(address);
		}

		public void SetCity(string city)
		{
			ClaimPrizeModel.SetCity(city);
		}

		public void SetPostcode(string postcode)
		{
			ClaimPrizeModel.SetPostcode(postcode);
		}

		public void SetAgreedPublicity(bool agreedPublicity)
		{
			ClaimPrizeModel.SetAgreedPublicity(agreedPublicity);
		}

		public void ClaimPrize()
		{
			ClaimPrizeModel.ClaimPrize();
		}
	}
}
