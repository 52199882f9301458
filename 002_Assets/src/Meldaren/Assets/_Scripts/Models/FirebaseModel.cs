/*
 * Satisfies the IModel startup contract by reporting success to the completion callback as soon as
 * Init runs; the failure callback is never called.
 */
using System;
using UnityEngine;

namespace Meldaren.Models
{
    public class FirebaseModel : MonoBehaviour, IModel
    {
        public System.Action OnAvailable;
        public System.Action OnAuthenticated;
        private const int NoCorrectnessData = -1;

        public void Init(Action<IModel> onInitCompleted, Action<IModel, string> onInitFailed)
        {
            onInitCompleted?.Invoke(this);
        }

        public void SetupAuth(string token)
        {
        }

        private void SetupPush()
        {
        }
    }
}
