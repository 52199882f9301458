/*
 * Collects a prize-claim form field by field through the setters into FormData, then in ClaimPrize
 * validates it and sends it to the server. ValidateDOB runs first because it fills the per-field
 * date flags, isValidVOD and the formatted DateOfBirth that the request uses; any failed check
 * hands FormData back to listeners instead of sending. On a successful send GoldenQuestionModel is
 * updated before OnFormSuccessfullySent fires, and an error is logged and reported through
 * OnClaimPrizeResponseFailed. ClearData gives a fresh FormData and resets the date result between
 * claims.
 */
using Meldaren.Data;
using Meldaren.UI;
using System;
using UnityEngine;

namespace Meldaren.Models
{
    public class ClaimPrizeModel : MonoBehaviour, IModel
    {
        public ApiModel ApiModel;
        public GoldenQuestionModel GoldenQuestionModel;

        public System.Action<ClaimPrizeData> OnFormValidationFailed;
        public System.Action OnFormSuccessfullySent;
        public System.Action OnClaimPrizeResponseFailed;

        public ClaimPrizeData FormData;

        /// <summary>
        /// Requires non-empty first name, last name, city and postcode, at least one of the two
        /// address lines, an Email accepted by IsValidEmail, and a non-empty ConfirmEmail equal to
        /// Email by exact string comparison, so a difference only in letter case fails the check.
        /// </summary>
        private bool IsFormValid
        {
            get
            {
                if (string.IsNullOrEmpty(FormData.FirstName))
                    return false;

                if (string.IsNullOrEmpty(FormData.LastName))
                    return false;

                if (string.IsNullOrEmpty(FormData.City))
                    return false;

                if (string.IsNullOrEmpty(FormData.Postcode))
                    return false;

                if (string.IsNullOrEmpty(FormData.Address) && string.IsNullOrEmpty(FormData.AdditionalAddress))
                    return false;

                if (!Utilities.Utilities.IsValidEmail(FormData.Email))
                    return false;

                if (string.IsNullOrEmpty(FormData.ConfirmEmail))
                    return false;

                if (FormData.Email != FormData.ConfirmEmail)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Set only by ValidateDOB; stays false after ClearData until a later ValidateDOB accepts
        /// all three date parts.
        /// </summary>
        private bool isValidVOD;

        /// <summary>
        /// Completes at once and never calls OnInitFailed.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public void ClearData()
        {
            FormData = new ClaimPrizeData();
            isValidVOD = false;
        }

        public void SetFirstName(string firstName)
        {
            FormData.FirstName = firstName;
        }

        public void SetLastName(string lastName)
        {
            FormData.LastName = lastName;
        }

        public void SetDay(string day)
        {
            FormData.DobDay = day;
        }

        public void SetMonth(string month)
        {
            FormData.DobMonth = month;
        }

        public void SetYear(string year)
        {
            FormData.DobYear = year;
        }

        public void SetEmail(string email)
        {
            FormData.Email = email;
        }

        public void SetConfirmEmail(string email)
        {
            FormData.ConfirmEmail = email;
        }

        public void SetAddress(string address)
        {
            FormData.Address = address;
        }

        public void SetAdditionalAddress(string address)
        {
            FormData.AdditionalAddress = address;
        }

        public void SetCity(string city)
        {
            FormData.City = city;
        }

        public void SetPostcode(string postcode)
        {
            FormData.Postcode = postcode;
        }

        public void SetAgreedPublicity(bool agreedPublicity)
        {
            FormData.AgreedPublicity = agreedPublicity;
        }

        public void ClaimPrize()
        {
            ValidateDOB();

            if (!IsFormValid || !isValidVOD)
            {
                OnFormValidationFailed?.Invoke(FormData);
                return;
            }

            // The loading view is shown only once the form has passed validation, just before the
            // request goes out.
            LoadingView.Instance.Show();

            // Address joins the two lines with a comma when both are filled, e.g. "1 High St" and
            // "Flat 2" give "1 High St, Flat 2"; otherwise whichever line is non-empty is sent
            // alone.
            var apiRequest = new ApiModel.ClaimGoldenQuestionRequest()
            {
                GoldenQuestionToken = this.GoldenQuestionModel.GoldenQuestionToken,
                FirstName = FormData.FirstName,
                LastName = FormData.LastName,
                DateOfBirth = FormData.DateOfBirth,
                Address = string.IsNullOrEmpty(FormData.AdditionalAddress) ? FormData.Address : (string.IsNullOrEmpty(FormData.Address) ? FormData.AdditionalAddress : FormData.Address + ", " + FormData.AdditionalAddress),
                City = FormData.City,
                PostCode = FormData.Postcode,
                Email = FormData.Email,
                AgreedPublicity = FormData.AgreedPublicity
            };

            ApiModel.ClaimGoldenQuestion(apiRequest,
                response =>
                {
                    GoldenQuestionModel.ClaimedPrize();

                    OnFormSuccessfullySent?.Invoke();
                },
                error =>
                {
                    // Only the error is logged; listeners receive no details of the failure.
                    Debug.Log(error);
                    OnClaimPrizeResponseFailed?.Invoke();
                });
        }

        /// <summary>
        /// Parses the three date strings, checks day 1 to 31, month 1 to 12 and year 1900 to the
        /// current year, then rejects days past the month's real length: day 31, month 2, year 2001
        /// fails because DaysInMonth gives 28, while day 29, month 2, year 2000 passes and becomes
        /// "2000-02-29". A failure leaves any earlier DateOfBirth untouched, so callers must rely
        /// on isValidVOD rather than that string.
        /// </summary>
        void ValidateDOB()
        {
            var isDayValid = int.TryParse(FormData.DobDay, out int day);
            var isMonthValid = int.TryParse(FormData.DobMonth, out int month);
            var isYearValid = int.TryParse(FormData.DobYear, out int year);

            FormData.ValidDay = isDayValid && day >= 1 && day <= 31;
            FormData.ValidMonth = isMonthValid && month >= 1 && month <= 12;
            FormData.ValidYear = isYearValid && year >= 1900 && year <= DateTime.Now.Year;

            if (!FormData.ValidDay || !FormData.ValidMonth || !FormData.ValidYear)
            {
                isValidVOD = false;
                return;
            }

            var daysInMonth = DateTime.DaysInMonth(year, month);

            if (day > daysInMonth)
            {
                FormData.ValidDay = false;
                isValidVOD = false;
                return;
            }
            
            DateTime dob = new DateTime(year, month, day);

            FormData.DateOfBirth = dob.ToString("yyyy-MM-dd");
            isValidVOD = true;
        }
    }
}
