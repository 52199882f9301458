/*
 * List cell that shows only the category name of a MultiPackThumbnailData entry; any other data
 * type fails the cast in Init.
 */
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    using Data;
    
    public class UIMultiPackCategory : MonoBehaviour, IListCell
    {
        
        [SerializeField] 
        private TMP_Text category;
        
        private MultiPackThumbnailData data;
        
        public void Init(object data)
        {
            this.data = (MultiPackThumbnailData)data;
            category.text = this.data.CategoryName;
        }

        public System.Type GetDataType()
        {
            return typeof(MultiPackThumbnailData);
        }
    }
}
