/*
 * Holds the global config fetched from the server for a region in a static field, so other classes
 * can read it without a reference to this component. GetGlobalConfig stores the response first,
 * then raises OnGlobalConfigUpdated, then the success callback.
 */
using System;
using Meldaren.Api;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Models
{
    public class GlobalConfigModel : MonoBehaviour, IModel
    {
        public ApiModel ApiModel;
        
        public static GlobalConfig GlobalConfig;
        
        public Action OnGlobalConfigUpdated;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public void GetGlobalConfig(int region, Action OnSucess, Action<string> OnFailed)
        {
            ApiModel.GetConfigRequest request = new ApiModel.GetConfigRequest
            {
                RegionId = region
            };
            // On failure the error is logged and forwarded, and the previously stored GlobalConfig
            // is left unchanged.
            ApiModel.GetGlobalConfig(request,
                response =>
                {
                    GlobalConfig = response.GlobalConfig;
                    OnGlobalConfigUpdated?.Invoke();
                    OnSucess?.Invoke();
                },
                error =>
                {
                    Debug.Log(error);
                    OnFailed?.Invoke(error);
                });
        }
    }
}
