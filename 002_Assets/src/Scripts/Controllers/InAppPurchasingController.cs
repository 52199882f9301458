/*
 * Passes a Quizbucks purchase (product tier, user id, amount) to InAppPurchasingModel.
 */
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class InAppPurchasingController : MonoBehaviour
    {
        public InAppPurchasingModel InAppPurchasingModel;

        public void BuyQuizbucks(string productTier, int userId, int amount)
        {
            InAppPurchasingModel.BuyQuizbucks(productTier, userId, amount);
        }
    }
}
