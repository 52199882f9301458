/*
 * Describes a purchasable pack deserialized from JSON and exposes it through ShopItemData. The
 * interface members are implemented explicitly, so they can only be reached through an interface
 * reference. Most of them return a field directly. GetCategoryIds, GetAgeList and GetAge turn the
 * comma-separated category string and the age strings into numbers and an age label. IsFree
 * depends only on AmountIndex being the string "0".
 */
using System;
using System.Collections.Generic;
using Data;
using Newtonsoft.Json;
namespace Meldaren.Data
{
    public class MultiPackData : ShopItemData
    {
        [JsonProperty("package")] public string Package;

        [JsonProperty("iconImage")] public string IconImage;

        [JsonProperty("buttonImage")] public string ButtonImagePath;

        [JsonProperty("description")] public string Description;

        [JsonProperty("amountIndex")] public string AmountIndex;

        [JsonProperty("buttonImageTimestamp")] public string ImageTimeStamp;

        [JsonProperty("amount")] public string Amount;

        [JsonProperty("packageRegion")] public string PackageRegion;

        [JsonProperty("type")] public int Type;

        [JsonProperty("status")] public int Status;

        [JsonProperty("id")] public int Id;

        [JsonProperty("finalRoundQuestions")] public int FinalRoundQuestions;

        [JsonProperty("tag")] public string Tag;

        [JsonProperty("tagIndex")] public int TagIndex;

        [JsonProperty("PercentageUsed")] public int PercentageUsed;

        [JsonProperty("finalAgeList")] public List<string> FinalAgeList;

        [JsonProperty("generalQuestionCount")] public int GeneralQuestionCount;

        [JsonProperty("finalRoundQuestionsCount")]
        public int FinalRoundQuestionsCount;

        [JsonProperty("isHidden")] public bool IsHidden;

        [JsonProperty("adult_only")] public int AdultOnly;

        [JsonProperty("highest_priority_chance")]
        public int HighestPriorityChance;

        [JsonProperty("lower_priority_depth")] public int LowerPriorityDepth;

        [JsonProperty("web_product_url")] public string WebProductUrl;
        
        [JsonProperty("package_sequence")] 
        public string PackageSequence;
        
        [JsonProperty("created")]
        public DateTime CreatedDate;

        [JsonProperty("isSaleActivated")] public bool IsSaleActivated;

        [JsonProperty("subscribed")] public bool Subscribed;

        [JsonProperty("sku")] public string Sku;
        
        [JsonProperty("category_id")]
        public string CategoriesId;
        /// <summary>
        /// Splits CategoriesId on commas and parses each trimmed piece. A piece that fails to parse
        /// leaves 0 in its slot, so there is one entry per piece. Example: "3, x,7" gives [3, 0,
        /// 7], and a null string gives an empty array.
        /// </summary>
        public int[] GetCategoryIds()
        {
            int[] ids = Array.Empty<int>();

            if (CategoriesId != null)
            {
                var idStrings = CategoriesId.Split(',');
                ids = new int[idStrings.Length];

                for (var i = 0; i < idStrings.Length; i++)
                {
                    if (int.TryParse(idStrings[i].Trim(), out var number))
                    {
                        ids[i] = number;
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Exact string match: "0" is free, while "00", "1" or null are not.
        /// </summary>
        public bool IsFree { get { return this.AmountIndex == "0"; } }
        
        /// <summary>
        /// The int Id field is returned unchanged.
        /// </summary>
        int ShopItemData.GetId()
        {
            return this.Id;
        }

        string ShopItemData.GetMainImagePath()
        {
            return this.ButtonImagePath;
        }

        string ShopItemData.GetImageTimeStamp()
        {
            return this.ImageTimeStamp;
        }

        string ShopItemData.GetName()
        {
            return this.Package;
        }

        bool ShopItemData.IsSaleActivated()
        {
            return this.IsSaleActivated;
        }

        /// <summary>
        /// FinalAgeList must be non-null here. A string that fails to parse still adds 0, because
        /// TryParse sets its out value to 0 on failure.
        /// </summary>
        List<int> ShopItemData.GetAgeList()
        {
            var list = new List<int>();

            foreach (var age in this.FinalAgeList)
            {
                int.TryParse(age, out var _age);

                list.Add(_age);
            }

            return list;
        }

        string ShopItemData.GetDescription()
        {
            return this.Description;
        }

        bool ShopItemData.IsFree()
        {
            return this.IsFree;
        }

        /// <summary>
        /// Picks the label from the age codes: any 1 gives "8+", otherwise any 2 gives "13+", and
        /// anything else, including an empty list, gives "18+". Example: ages ["2","1"] give "8+".
        /// </summary>
        string ShopItemData.GetAge()
        {
            // The cast is needed because GetAgeList is an explicit interface member and cannot be
            // called on this directly.
            var ages = ((ShopItemData)this).GetAgeList();

            if (ages.Contains(1))
            {
                return "8+";
            }

            if (ages.Contains(2))
            {
                return "13+";
            }

            return "18+";
        }

        string ShopItemData.GetWebUrl()
        {
            return this.WebProductUrl;
        }

        string ShopItemData.GetSku()
        {
            return this.Sku;
        }
    }
}
