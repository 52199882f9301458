/*
 * Calls Init on the IModel component of each GameObject in Models and counts the results. When the
 * count equals the size of Models, it raises the static OnModelsInitializationComplete and sets
 * AllModelsInitialized. A failed model is counted only if it is an InAppPurchasingModel, so any
 * other failure means completion is never reached. With an empty list the check never runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Models
{
    public class ModelsInitializer : MonoBehaviour
    {
        public static Action OnModelsInitializationComplete;

        public List<GameObject> Models;

        private List<IModel> InitializedModels;

        private bool allModelsInitialized;
        public bool AllModelsInitialized => allModelsInitialized;
        
        public void InitializeModels()
        {
            InitializedModels = new List<IModel>();
            
            foreach (var model in Models)
            {
                // Each entry needs an IModel component, otherwise GetComponent returns null and
                // the call throws.
                model.GetComponent<IModel>().Init(OnInitCompleted, OnInitFailed);
            }
        }

        private void OnInitFailed(IModel model, string reason)
        {
            Debug.LogError($"Model failed to initialize: {model.GetType()}, Reason: {reason}");

            if (model.GetType() == typeof(InAppPurchasingModel))
            {
                // models not initialising are not as critical as others, game could still run successfully.
                Debug.LogWarning("Continue with failed initialisation of InAppPurchasingModel.");
                InitializedModels.Add(model);
            }

            CheckForInitDone();
        }

        private void OnInitCompleted(IModel model)
        {
            InitializedModels.Add(model);
            Debug.Log($"Model initialized: {model.GetType()} {InitializedModels.Count} of {Models.Count}");
            
            CheckForInitDone();
        }

        private void CheckForInitDone()
        {
            if (InitializedModels.Count == Models.Count)
            {
                Debug.Log("Models initialization complete");
                OnModelsInitializationComplete?.Invoke();

                // Set after the event fires, so handlers of the event still read false.
                allModelsInitialized = true;
            }
        }
    }
}
