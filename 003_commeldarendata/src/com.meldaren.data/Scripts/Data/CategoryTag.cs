/*
 * Maps a tag record from JSON, whose category ids arrive as one comma-separated string, and
 * exposes them as a list of integers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Meldaren.Data
{
    public class CategoryTag
    {
        [JsonProperty("category_id")]
        public string CategoryIdString;
        
        [JsonProperty("tagName")]
        public string TagName;
        
        [JsonProperty("order")]
        public int Order;

        /// <summary>
        /// Rebuilt on every read: splits on commas, parses each part and keeps only the first copy
        /// of each id in original order, so "3,5,3" gives [3, 5]; every part must be integer text,
        /// or int.Parse throws.
        /// </summary>
        public List<int> CategoryIds
        {
            get
            {
                var tempIdArray = CategoryIdString.Split(',');
                List<int> tempResultList = new List<int>();
                foreach (var id in tempIdArray)
                {
                    if (!tempResultList.Contains(int.Parse(id)))
                    {
                        tempResultList.Add(int.Parse(id));
                    }
                }

                return tempResultList;
            }
        }
    }
}
