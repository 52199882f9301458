/*
 * Model that reports init done at once and exposes a token, starting empty, and a data-message
 * callback; nothing here assigns them.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models
{
    public class PushNotificationModel : MonoBehaviour, IModel
    {
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public string FirebaseToken => firebaseToken;

        public Action<string, IDictionary<string, string>> OnDataMessageReceived;

        private string firebaseToken = "";
    }
}
