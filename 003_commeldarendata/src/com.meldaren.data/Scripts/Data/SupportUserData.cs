using Newtonsoft.Json;

namespace Meldaren.Data
{
    // The support form as the player filled it in. SettingsModel.SendSupportRequest copies it into
    // ApiModel.SetSupportRequest (users/setSupportData), so it carries that request's JSON names.
    public class SupportUserData
    {
        [JsonProperty("user_id")] public int UserId;
        [JsonProperty("firstName")] public string FirstName;
        [JsonProperty("lastName")] public string LastName;
        [JsonProperty("phoneNo")] public long PhoneNumber;
        [JsonProperty("emailNo")] public string Email;
        [JsonProperty("category")] public string Category;
        [JsonProperty("orderNo")] public string OrderNumber;
        [JsonProperty("purchaseFrom")] public string PlaceOfPurchase;
        [JsonProperty("description")] public string Description;
    }
}
