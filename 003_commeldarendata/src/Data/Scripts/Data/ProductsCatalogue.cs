/*
 * A Unity asset, creatable from the editor menu, that lists products as ProductData entries
 * identified by SKU.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Meldaren.Data
{
    [CreateAssetMenu(fileName = "ProductsCatalogue", menuName = "ScriptableObjects/ProductsCatalogue", order = 1)]
    public class ProductsCatalogue : ScriptableObject
    {
        public List<ProductData> Products = new List<ProductData>();
    }
}
