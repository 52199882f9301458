using System;
using System.Globalization;
using Newtonsoft.Json;

// The registered user's profile, as GameRegistrationModel keeps it (PlayerPrefs) and the registration and profile
// forms fill it in. It is what ApiModel.RegisterUserRequest sends (users/register): the fields they share carry
// that request's JSON names; UserId is the id the register reply gives, the rest is form state.
[Serializable]
public class UserData
{
    [JsonProperty("userId")] public int UserId;
    [JsonProperty("licence")] public string Licence = string.Empty;
    [JsonProperty("firstName")] public string FirstName = string.Empty;
    [JsonProperty("lastName")] public string LastName = string.Empty;
    [JsonProperty("email")] public string Email = string.Empty;
    [JsonProperty("countryCode")] public string CountryCode = string.Empty;
    [JsonProperty("country_id")] public string CountryId = string.Empty;
    [JsonProperty("deviceToken")] public string DeviceToken = string.Empty;
    [JsonProperty("deviceType")] public string DeviceType = string.Empty;
    [JsonProperty("version")] public string Version = string.Empty;
    [JsonProperty("postcode")] public string Postcode = string.Empty;
    [JsonProperty("Telephone")] public string PhoneNumber = string.Empty;
    [JsonProperty("placeOfPurchase")] public string PlaceOfPurchase = string.Empty;
    [JsonProperty("hearFrom")] public string WhereDidYouFindUs = string.Empty;
    [JsonProperty("marketing")] public int Marketing;
    [JsonProperty("marketing_sms")] public int MarketingSms;
    [JsonProperty("firebaseToken")] public string FirebaseToken = string.Empty;

    // Date of birth as sent and stored: "dd/MM/yyyy" (GameRegistrationModel.SetAndValidateDateOfBirth writes it).
    [JsonProperty("dob")] public string DOB = string.Empty;

    // The day, month and year as typed in the form, before they are checked and joined into DOB.
    [JsonIgnore] public string DobDay = string.Empty;
    [JsonIgnore] public string DobMonth = string.Empty;
    [JsonIgnore] public string DobYear = string.Empty;

    // DOB read back as a date; DateTime.MinValue while DOB is empty or not a date.
    [JsonIgnore]
    public DateTime DateOfBirth
    {
        get
        {
            DateTime date;
            if (DateTime.TryParseExact(DOB, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return DateTime.MinValue;
        }
    }
}
