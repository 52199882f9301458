using System.Collections.Generic;
using UnityEngine;
namespace Meldaren.Data
{
    // The I2 terms the support form offers in its two drop-downs.
    [CreateAssetMenu(fileName = "SupportFormsData", menuName = "ScriptableObjects/SupportFormsData", order = 3)]
    public class SupportFormsData : ScriptableObject {
        public List<string> PlaceOfPurchase = new List<string>();
        public List<string> Category = new List<string>();
    }
}
