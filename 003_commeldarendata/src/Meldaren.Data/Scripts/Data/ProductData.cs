/*
 * A serializable entry that identifies a store product by its SKU string.
 */
using System;
using UnityEngine;
namespace Meldaren.Data
{ 
    [Serializable]
    public class ProductData
    {
        public string Sku;
    }
}
