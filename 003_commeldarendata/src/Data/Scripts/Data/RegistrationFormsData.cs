/*
 * A Unity asset, created from the editor menu, that holds two lists of answer options for the
 * registration form.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Meldaren.Data
{
    [CreateAssetMenu(fileName = "RegistrationFormsData", menuName = "ScriptableObjects/RegistrationFormsData", order = 2)]
    public class RegistrationFormsData : ScriptableObject {
        public List<string> PlaceOfPurchase;
        public List<string> WhereDidYouFindUs;
    }
}
