/*
 * Reloads advertisements through AdvertisementModel whenever the global config changes, but only
 * once the game is registered.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class AdvertisementController : MonoBehaviour
    {
        public AdvertisementModel AdvertisementModel;
        public GlobalConfigModel GlobalConfigModel;
        public GameRegistrationModel GameRegistrationModel;

        /// <summary>
        /// The config subscription lives only while the component is enabled; OnDisable removes the
        /// same handler, so a disabled controller ignores updates.
        /// </summary>
        private void OnEnable()
        {
            GlobalConfigModel.OnGlobalConfigUpdated += OnGlobalConfigUpdated;
        }
        
        private void OnDisable()
        {
            GlobalConfigModel.OnGlobalConfigUpdated -= OnGlobalConfigUpdated;
        }

        /// <summary>
        /// Config updates that arrive before registration are dropped, not queued; loading then
        /// waits for an explicit LoadAdvertisements call.
        /// </summary>
        private void OnGlobalConfigUpdated()
        {
            if (GameRegistrationModel.IsRegistered)
            {
                LoadAdvertisements();
            }
        }

        public void LoadAdvertisements()
        {
            AdvertisementModel.LoadAdvertisements();
        }
        
    }
    
}
