/*
 * Forwards a tap on a genius to GeniusesInfoModel, which toggles that genius by its character
 * name.
 */
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class GeniusesInfoController : MonoBehaviour
    {
        public GeniusesInfoModel GeniusesInfoModel;
        public void GeniusTapped(Data.CharacterData.CharacterName id)
        {
            GeniusesInfoModel.ToggleGenius(id);    
        }
    }
}
