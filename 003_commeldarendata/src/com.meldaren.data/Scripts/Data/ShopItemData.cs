using System.Collections.Generic;

namespace Data
{
    // What the shop shows of an item: CategoryData and MultiPackData implement it explicitly.
    public interface ShopItemData
    {
        int GetId();
        string GetMainImagePath();
        string GetImageTimeStamp();
        string GetName();
        bool IsSaleActivated();
        List<int> GetAgeList();
        string GetDescription();
        bool IsFree();
        string GetAge();
        string GetSku();
        string GetWebUrl();
    }
}
