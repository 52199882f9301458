/*
 * Manages the player's message inbox, stored by Inbox in inbox.json under the persistent data
 * path, and tells listeners about changes through Action fields. Push-notification data enters
 * through OnDataMessageReceived and remote data through RemoteMessageAvailable. Both pass through
 * CreateIfNew, which drops messages that have no id or whose id is already stored, before the
 * message is added and analytics are logged. Selection, marking all read and deletion change the
 * inbox and raise OnInboxUpdated. Init must run first, because every other member uses the inbox
 * it creates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;

namespace Meldaren.Models
{
    public class MessagesModel : MonoBehaviour, IModel
    {
        /// <summary>
        /// Set by SelectMessage and read by SelectActionLink, so a message has to be selected
        /// first.
        /// </summary>
        public MessageData SelectedMessage;

        public Action OnInboxUpdated;
        public Action OnMessageSelected;
        public Action OnMessageReceived;
        public Action OnInboxSelected;
        public Action OnMessageDeleted;
        public Action<string> OnActionLink;

        /// <summary>
        /// The latest message that arrived by push notification; ShowInbox and ClearPendingMessage
        /// reset it to null.
        /// </summary>
        public MessageData PendingMessage;

        private Inbox inbox;

        // default messages
        private const string DEFAULT_MESSAGE_REGISTERED_PREVIOUS = "DefaultMessageRegisteredPrevious";
        /// <summary>
        /// These constants are also the messages' inbox ids, which is how the Add methods tell
        /// whether a default message is already present.
        /// </summary>
        private const string DEFAULT_MESSAGE_REGISTERED_NEW = "DefaultMessageRegisteredNew";
        private const string DEFAULT_MESSAGE_REGISTERED_ALL= "DefaultMessageRegisteredAll";

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            inbox = new Inbox();
            inbox.FilePath = Application.persistentDataPath + "/inbox.json";

            OnInitCompleted?.Invoke(this);
        }

        public bool HasUnreadMessage => inbox.HasUnreadMessage();

        public bool HasMessages => inbox.HasMessages();

        public void OnDataMessageReceived(string id, IDictionary<string, string> data)
        {
            // Null for an empty id or an id already stored; in that case nothing is saved and no
            // push source is logged.
            var message = CreateIfNew(id, data);

            if (message != null)
            {
                PendingMessage = message;
                // SavePendingMessage checks the id again before adding, so a message that arrives
                // twice is stored once.
                SavePendingMessage();
                AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageReceivedSource(id, "push_notification");
            }
        }

        private MessageData CreateIfNew(string id, IDictionary<string, string> data)
        {
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogWarning("Message has no id, skipping");
                return null;
            }

            // Loads the whole stored list just to look for this id.
            List<MessageData> existingMessages = inbox.Load();

            MessageData existingMessage = inbox.FindById(existingMessages, id);

            if (existingMessage != null)
            {
                Debug.Log($"Message already on inbox {id}, skipping");
                return null;
            }

            var message = new MessageData(id, data);

            // Receipt analytics are logged only for messages that pass both checks.
            AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageReceived(message);

            return message;
        }

        public void DeleteMessage(string id)
        {
            inbox.Delete(id);

            OnMessageDeleted?.Invoke();
            OnInboxUpdated?.Invoke();
        }

        public void SelectMessage(MessageData messageData)
        {
            if (messageData != null)
            {
                SelectedMessage = messageData;

                // Opening a message marks it read before listeners refresh the list and show the
                // message.
                inbox.SetRead(messageData.Id, true);

                OnInboxUpdated?.Invoke();
                OnMessageSelected?.Invoke();   
            }
        }

        /// <summary>
        /// Raises no event, unlike the other inbox changes.
        /// </summary>
        public void ToggleRead(string id)
        {
            inbox.ToggleRead(id);
        }

        public void MarkAllRead()
        {
            inbox.MarkAllRead();
            OnInboxUpdated?.Invoke();
        }

        public void ShowInbox()
        {
            PendingMessage = null;
            OnInboxSelected?.Invoke();
        }

        public void SelectActionLink()
        {
            if (SelectedMessage.ActionLink != null)
            {
                OnActionLink?.Invoke(SelectedMessage.ActionLink);
            }
        }

        public void SelectHyperLink(string link)
        {
            OnActionLink?.Invoke(link);
        }

        public List<MessageData> GetMessages()
        {
           return inbox.Load();
        }

        public void AddDefaultPreviouslyRegisteredMessage(Version currentVersion, bool isRegistered, string supportUrl)
        {
            // Added only once, and skipped when a message with this id is already stored. It also
            // needs major version 3 and a registered player: version 3.1.0 with isRegistered true
            // adds it, while 4.0.0 or an unregistered player does not.
            if (inbox.Load().FirstOrDefault(m=> m.Id == DEFAULT_MESSAGE_REGISTERED_PREVIOUS) == null && currentVersion.Major==3 && isRegistered)
            {
                inbox.AddMessage(GetDefaultMessage(DEFAULT_MESSAGE_REGISTERED_PREVIOUS, supportUrl));
                Debug.Log("[MessagesModel] added default message for previously registered user.");
            }
        }

        public void AddDefaultNewlyRegisteredMessage(Version currentVersion, bool isRegistered, string supportUrl)
        {
            // isRegistered is not checked here; only the stored id and the major version decide.
            if (inbox.Load().FirstOrDefault(m=> m.Id == DEFAULT_MESSAGE_REGISTERED_NEW) == null && currentVersion.Major == 3)
            {
                inbox.AddMessage(GetDefaultMessage(DEFAULT_MESSAGE_REGISTERED_NEW, supportUrl));
                Debug.Log("[MessagesModel] added default message for newly registered user.");
            }
        }

        public void AddDefaultAllRegisteredMessage(Version currentVersion, bool isRegistered, string supportUrl)
        {
            if (inbox.Load().FirstOrDefault(m=> m.Id == DEFAULT_MESSAGE_REGISTERED_ALL) == null && currentVersion.Major == 3 && isRegistered)
            {
                inbox.AddMessage(GetDefaultMessage(DEFAULT_MESSAGE_REGISTERED_ALL, supportUrl));
                Debug.Log("[MessagesModel] added default message for registered user.");
            }
        }

        /// <summary>
        /// Replaces all three defaults with fresh copies whatever the version or registration, so
        /// earlier Read and Date values are not carried over.
        /// </summary>
        public void ForceAddAllDefault(string supportUrl)
        {
            inbox.Delete(DEFAULT_MESSAGE_REGISTERED_PREVIOUS);
            inbox.Delete(DEFAULT_MESSAGE_REGISTERED_NEW);
            inbox.Delete(DEFAULT_MESSAGE_REGISTERED_ALL);

            inbox.AddMessage(GetDefaultMessage(DEFAULT_MESSAGE_REGISTERED_PREVIOUS, supportUrl));
            inbox.AddMessage(GetDefaultMessage(DEFAULT_MESSAGE_REGISTERED_NEW, supportUrl));
            inbox.AddMessage(GetDefaultMessage(DEFAULT_MESSAGE_REGISTERED_ALL, supportUrl));
        }

        /// <summary>
        /// Returns null for any id other than the three defaults. Titles and bodies are looked up
        /// in localization at call time, so they use the current language.
        /// </summary>
        private MessageData GetDefaultMessage(string id, string supportUrl)
        {
            MessageData messageData = null;

            if (id == DEFAULT_MESSAGE_REGISTERED_PREVIOUS)
            {
                messageData = new MessageData(DEFAULT_MESSAGE_REGISTERED_PREVIOUS)
                {
                    MessageTitle = LocalizationManager.GetTranslation("DEFAULT_MESSAGE_REGISTERED_PREVIOUSLY_TITLE"),
                    MessageBody = LocalizationManager.GetTranslation("DEFAULT_MESSAGE_REGISTERED_PREVIOUSLY_BODY"),
                };
            }
            else if (id == DEFAULT_MESSAGE_REGISTERED_NEW)
            {
                messageData = new MessageData(DEFAULT_MESSAGE_REGISTERED_NEW) 
                {
                    MessageTitle = LocalizationManager.GetTranslation("DEFAULT_MESSAGE_REGISTERED_NEWLY_TITLE"),
                    MessageBody = LocalizationManager.GetTranslation("DEFAULT_MESSAGE_REGISTERED_NEWLY_BODY"),
                };
            }
            else if (id == DEFAULT_MESSAGE_REGISTERED_ALL)
            {
                messageData = new MessageData(DEFAULT_MESSAGE_REGISTERED_ALL) 
                {
                    MessageTitle = LocalizationManager.GetTranslation("DEFAULT_MESSAGE_REGISTERED_ALL_TITLE"),
                    MessageBody = LocalizationManager.GetTranslation("DEFAULT_MESSAGE_REGISTERED_ALL_BODY"),
                };
            }
            else
            {
                Debug.Log($"Unknown message id {id}");
            }

            return messageData;
        }

        public void UpdateDefaultMessages(string supportUrl)
        {
            // Only defaults already in the inbox are rebuilt; missing ones are not added.
            string[] ids = new [] { DEFAULT_MESSAGE_REGISTERED_PREVIOUS, DEFAULT_MESSAGE_REGISTERED_NEW, DEFAULT_MESSAGE_REGISTERED_ALL };

            foreach (string messageId in ids)
            {
                // Loaded inside the loop because each pass deletes and adds, which changes the
                // stored list.
                List<MessageData> existingMessages = inbox.Load();

                MessageData existingMessage = inbox.FindById(existingMessages, messageId);

                // Update messages if update text is required in future
                if (existingMessage != null)
                {
                    MessageData messageData = GetDefaultMessage(messageId, supportUrl);
                    // Carrying Read and Date over means the refresh changes only the text.
                    messageData.Read = existingMessage.Read;
                    messageData.Date = existingMessage.Date;

                    inbox.Delete(existingMessage.Id);
                    inbox.AddMessage(messageData);
                }
            }
        }


        public void FetchPendingMessages()
        {
          
        }

        void RemoteMessageAvailable(string id, Dictionary<string, object> data)
        {
            Dictionary<string, string> msgData = new Dictionary<string, string>(); 

            foreach (var kvp in data)
            {
                // MessageData takes string values, so each value is turned into a string and a
                // null value becomes an empty string.
                msgData[kvp.Key] = kvp.Value?.ToString() ?? string.Empty;
            }

            var message = CreateIfNew(id, msgData);

            if (message != null)
            {
                inbox.AddMessage(message);
                AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageReceived(message);
                AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageReceivedSource(message.Id, "firestore");
                
                OnInboxUpdated?.Invoke();
            }
        }

        private void SavePendingMessage()
        {
            var existingMessages = inbox.Load();
            // PendingMessage must be non-null here; OnDataMessageReceived sets it just before the
            // call.
            MessageData existing = inbox.FindById(existingMessages, PendingMessage.Id);

            if (existing == null)
            {
                inbox.AddMessage(PendingMessage);

                // OnMessageReceived fires only when the message was actually added.
                OnMessageReceived?.Invoke();
                OnInboxUpdated?.Invoke();
            }
        }

        public void ClearPendingMessage()
        {
            PendingMessage = null;
        }

        public void CheckUpdatedInbox()
        {
            OnInboxUpdated?.Invoke();
        }

        public void AddMessage(MessageData messageData)
        {
            inbox.AddMessage(messageData);
        }
    }
}
