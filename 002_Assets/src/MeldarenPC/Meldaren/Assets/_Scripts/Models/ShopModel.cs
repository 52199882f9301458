/*
 * Sends a user's redeem code to the server through ApiModel and reports the outcome through two
 * events, writing each attempt, success or failure, to product analytics along with the request
 * data. Init has no work and completes at once.
 */
using UnityEngine;
using Meldaren.Data;
using Meldaren.Controllers;
using System;

namespace Meldaren.Models
{
    public class ShopModel : MonoBehaviour, IModel
    {
        public ApiModel ApiModel;
        public Action<string> OnSetRedeemCodeFailed;
        public Action OnSetRedeemCodeSuccessful;

        public void Init(
            Action<IModel> OnInitCompleted,
            Action<IModel, string> OnInitFailed
        )
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// UserName joins first and last name with no separator, so "Ana" and "Lee" become
        /// "AnaLee".
        /// </summary>
        public void SetRedeemCode(UserData user, string redeemCode)
        {
            var requestData = new ApiModel.SetRedeemCodeRequest
            {
                UserId = user.UserId,
                Licence = user.Licence,
                EmailId = user.Email,
                RedeemCode = redeemCode,
                UserName = user.FirstName + user.LastName
            };

            ApiModel.SetRedeemCode(
                requestData,
                (response) =>
                {
                    // Listeners run before the analytics entry is written.
                    OnSetRedeemCodeSuccessful?.Invoke();

                    // Needs AnalyticsController.Instance to exist by the time the response
                    // arrives.
                    AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogRedeemCode(true, requestData, response.Status);
                },
                (error) =>
                {
                    Debug.LogError(error);
                    OnSetRedeemCodeFailed?.Invoke(error);

                    AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogRedeemCode(false, requestData, error);
                }
            );
        }
    }
}
