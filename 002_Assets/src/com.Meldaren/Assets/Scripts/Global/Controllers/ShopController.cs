/*
 * Forwards a redeem code, together with the user data it is for, to ShopModel.SetRedeemCode.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class ShopController: MonoBehaviour
    {
        public ShopModel ShopModel;

        public void SetRedeemCode(UserData userData, string redeemCode)
        {
            ShopModel.SetRedeemCode(userData, redeemCode);
        }
    }
}
