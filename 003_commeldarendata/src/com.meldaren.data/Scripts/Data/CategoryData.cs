/*
 * Maps a category record from JSON through Newtonsoft attributes and adds computed views over the
 * raw strings: free status from AmountIndex, completion and progress from PercentageUsed, and an
 * age label from AgeList. It also implements ShopItemData explicitly, so shop code that reads it
 * through that interface sees these values behind getter methods. JsonIgnore members are never
 * read from or written to JSON and must be filled in code.
 */
using System;
using System.Collections.Generic;
using Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Meldaren.Data
{
    public class CategoryData : ShopItemData
    {
        [JsonProperty("category")]
        public string Category;

        [JsonProperty("iconImage")]
        public string IconImagePath;
        
        [JsonProperty("buttonImage")]
        public string ButtonImagePath;

        [JsonProperty("description")]
        public string Description;
        
        /// <summary>
        /// Exact string comparison: only "0" counts as free, so "0.00" or a null AmountIndex does
        /// not.
        /// </summary>
        [JsonIgnore]
        public bool IsFree => AmountIndex == "0";

        [JsonProperty("amountIndex")]
        public string AmountIndex;

        [JsonProperty("categoryRegion")]
        public string CategoryRegion;

        [JsonProperty("type")]
        public int Type;

        [JsonProperty("status")]
        public int Status;

        [JsonProperty("id")] 
        public int Id;

        [JsonProperty("purchased")]
        public int Purchased;

        [JsonProperty("finalRoundQuestions")]
        public int FinalRoundQuestions;

        [JsonProperty("tag")]
        public string Tag;

        [JsonProperty("tagIndex")]
        public string TagIndex;
        
        [JsonProperty("generalQuestion")]
        public int GeneralQuestion;

        [JsonProperty("PercentageUsed")]
        public string PercentageUsed;

        /// <summary>
        /// Type 1 is the only value treated as core.
        /// </summary>
        [JsonIgnore]
        public bool IsCoreCategory => Type == 1;

        [JsonProperty("owned")] 
        public bool Owned;
        
        /// <summary>
        /// Not part of the JSON; the default Color32 is all zeros until code assigns a colour.
        /// </summary>
        [JsonIgnore] 
        public Color32 CategoryColor;

        [JsonProperty("generalQuestionCount")]
        public int QuestionsCount;

        [JsonProperty("generalAgeList")] 
        public List<int> AgeList;

        [JsonProperty("image1")]
        public string Image1;
        
        [JsonProperty("image2")]
        public string Image2;
        
        [JsonProperty("image3")]
        public string Image3;
        
        [JsonProperty("image4")]
        public string Image4;
        
        [JsonProperty("image5")]
        public string Image5;
        
        [JsonProperty("amount")]
        public string Amount;
        
        [JsonProperty("isHidden")]
        public bool IsHidden;
        
        [JsonProperty("created")]
        public DateTime CreatedDate;
        
        [JsonProperty("buttonImageTimestamp")]
        public string ImageTimeStamp;
        
        [JsonProperty("highest_priority_chance")]
        public float HighestPriorityChance;
        
        [JsonProperty("lower_priority_depth")]
        public int LowerPriorityDepth;
        
        [JsonProperty("web_product_url")]
        public string WebProductUrl;
        
        [JsonProperty("category_sequence")]
        public string CategorySequence;
        
        /// <summary>
        /// Needs a '%' in PercentageUsed, strips every '%', then parses the rest: "100%" or "120%"
        /// gives true, "99.5%" gives false, and "100" without the sign or unparsable text such as
        /// "abc%" gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsCompleted
        {
            get
            {
                if (PercentageUsed.Contains('%'))
                {
                    string percent = PercentageUsed.Replace("%", "");
                    float resultPercent = 0f;
                    bool isParsed = float.TryParse(percent, out resultPercent);

                    return isParsed ? resultPercent >= 100f : false;
                }

                return false;
            }
        }

        /// <summary>
        /// Strips '%' and parses the rest, so "45%" yields 45f on the same 0 to 100 scale
        /// IsCompleted tests; text that is not a number after stripping makes float.Parse throw.
        /// </summary>
        [JsonIgnore]
        public float NormalisedProgress => float.Parse(PercentageUsed.Replace("%", ""));

        /// <summary>
        /// Picks the lowest age id present: [1, 3] gives "8+", [2, 3] gives "13+", and a list
        /// without 1 or 2, even an empty one, gives "18+"; AgeList must not be null.
        /// </summary>
        [JsonIgnore]
        public string CategoryAge
        {
            get
            {
                if (AgeList.Contains(1))
                {
                    return "8+";
                }
                else if (AgeList.Contains(2))
                {
                    return "13+";
                }
                else
                {
                    return "18+";
                }
            }
        }

        [JsonProperty("isSaleActivated")]
        public bool IsSaleActivated;
        
        [JsonProperty("subscribed")]
        public bool Subscribed;
        
        [JsonProperty("sku")]
        public string Sku;
        
        /// <summary>
        /// IsRandom and IsRing carry no JsonProperty, yet Newtonsoft still maps JSON keys that
        /// match their names.
        /// </summary>
        public bool IsRandom;

        public bool IsRing;

        /// <summary>
        /// The members below implement ShopItemData explicitly, so they can be called only through
        /// that interface; each returns one field or computed property directly.
        /// </summary>
        int ShopItemData.GetId()
        {
            return Id;
        }

        /// <summary>
        /// The shop's main image is the button image, not the icon image.
        /// </summary>
        string ShopItemData.GetMainImagePath()
        {
            return ButtonImagePath;
        }

        string ShopItemData.GetImageTimeStamp()
        {
            return ImageTimeStamp;
        }

        /// <summary>
        /// The interface's name is the Category field.
        /// </summary>
        string ShopItemData.GetName()
        {
            return Category;
        }

        bool ShopItemData.IsSaleActivated()
        {
            return IsSaleActivated;
        }

        List<int> ShopItemData.GetAgeList()
        {
            return AgeList;
        }

        string ShopItemData.GetDescription()
        {
            return Description;
        }

        bool ShopItemData.IsFree()
        {
            return IsFree;
        }

        /// <summary>
        /// Returns the age label from CategoryAge, such as "13+", not an age id.
        /// </summary>
        string ShopItemData.GetAge()
        {
            return CategoryAge;
        }

        string ShopItemData.GetSku()
        {
            return Sku;
        }

        string ShopItemData.GetWebUrl()
        {
            return WebProductUrl;
        }
    }
}
