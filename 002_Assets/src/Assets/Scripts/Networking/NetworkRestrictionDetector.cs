using System;
using Meldaren.Controllers;
using Photon.Realtime;
using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// Reads the cause Photon gives for a lost or failed connection: when Photon's servers cannot be reached
    /// at all, the network (a school or office firewall, a provider) blocks gaming; when they stop answering,
    /// the connection timed out. Each alert is raised at most once a minute, and not when the device is
    /// connected again by then.
    /// </summary>
    public class NetworkRestrictionDetector
    {
        public Action OnNetworkRestrictsGaming;
        public Action OnConnectionTimeout;

        private const float AlertInterval = 60f;

        private readonly PhotonController photonController;
        private float lastAlertTime = float.NegativeInfinity;

        public NetworkRestrictionDetector()
        {
        }

        public NetworkRestrictionDetector(PhotonController photonController)
        {
            this.photonController = photonController;
        }

        public void OnPhotonServerDisconnected(DisconnectCause cause)
        {
            switch (cause)
            {
                case DisconnectCause.ExceptionOnConnect:
                case DisconnectCause.DnsExceptionOnConnect:
                case DisconnectCause.ServerAddressInvalid:
                    Raise(OnNetworkRestrictsGaming);
                    break;

                case DisconnectCause.ClientTimeout:
                case DisconnectCause.ServerTimeout:
                    Raise(OnConnectionTimeout);
                    break;
            }
        }

        private void Raise(Action alert)
        {
            if (photonController != null && photonController.IsConnected)
                return;

            if (Time.realtimeSinceStartup - lastAlertTime < AlertInterval)
                return;

            lastAlertTime = Time.realtimeSinceStartup;
            alert?.Invoke();
        }
    }
}
