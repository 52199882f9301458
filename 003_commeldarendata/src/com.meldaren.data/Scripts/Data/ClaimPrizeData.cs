/*
 * Gathers prize-claim form entries as strings. The date of birth is held both whole and as
 * separate day, month and year parts, and each part is paired with a validity flag; nothing in
 * this class checks them.
 */
namespace Meldaren.Data
{
    public class ClaimPrizeData
    {
        public string FirstName;
        public string LastName;
        public string DateOfBirth;
        public string Email;
        public string ConfirmEmail;
        public string Address;
        public string AdditionalAddress;
        public string City;
        public string Postcode;
        public bool AgreedPublicity;
        public string DobDay;
        public string DobMonth;
        public string DobYear;
        public bool ValidDay;
        public bool ValidMonth;
        public bool ValidYear;
    }
}
