/*
 * Connects the inbox in MessagesModel to events raised by other models. It routes incoming push
 * data messages into the inbox. When the region changes it rebuilds the default messages with the
 * new help URL. It clears the pending message once a user registers. When a golden question ends,
 * it adds a voucher message for the host. Handlers are attached in Start and detached in
 * OnDestroy, so every serialized model must be assigned before Start. The remaining public methods
 * forward inbox actions to MessagesModel or feed it version, registration and help-URL values.
 */
using Meldaren.Data;
using Meldaren.Models;
using System.Collections.Generic;
using UnityEngine;
using static Meldaren.Models.ApiModel;
using System;

namespace Meldaren.Controllers
{
    public class MessagesController : MonoBehaviour
    {
        [SerializeField]
        private MessagesModel MessagesModel;
        [SerializeField]
        private PushNotificationModel PushNotificationModel;
        [SerializeField]
        private GameRegistrationModel GameRegistrationModel;
        [SerializeField]
        private VersionModel VersionModel;
        [SerializeField]
        private SettingsModel SettingsModel;
        [SerializeField]
        private GoldenQuestionModel goldenQuestionModel;
        [SerializeField]
        private PhotonModel photonModel;

        private void Start()
        {
            PushNotificationModel.OnDataMessageReceived += OnDataMessageReceived;
            SettingsModel.OnRegionUpdated += OnRegionUpdated;
            GameRegistrationModel.OnUserRegistered += OnUserRegistered;
            goldenQuestionModel.OnGoldenQuestionEnded += OnGoldenQuestionEnded;
        }

        private void OnDestroy()
        {
            PushNotificationModel.OnDataMessageReceived -= OnDataMessageReceived;
            SettingsModel.OnRegionUpdated -= OnRegionUpdated;
            GameRegistrationModel.OnUserRegistered -= OnUserRegistered;
            goldenQuestionModel.OnGoldenQuestionEnded -= OnGoldenQuestionEnded;
        }

        private void OnDataMessageReceived(string id, IDictionary<string, string> dataMessage)
        {
            MessagesModel.OnDataMessageReceived(id, dataMessage);
        }

        public List<MessageData> LoadMessages()
        {
            return MessagesModel.GetMessages();
        }

        public void SelectMessage(MessageData messageData)
        {
            MessagesModel.SelectMessage(messageData);
        }

        public void MarkAllRead()
        {
            MessagesModel.MarkAllRead();
        }

        public void ShowInbox()
        {
            MessagesModel.ShowInbox();
        }

        public void SelectActionLink()
        {
            MessagesModel.SelectActionLink();
        }

        public void SelectHyperLink(string link)
        {
            MessagesModel.SelectHyperLink(link);
        }

        public void DeleteMessage(string id)
        {
            MessagesModel.DeleteMessage(id);
        }

        /// <summary>
        /// Only checks whether MessagesModel.PendingMessage is non-null; nothing is fetched here.
        /// </summary>
        public bool IsPendingMessage()
        {
            return MessagesModel.PendingMessage != null;
        }

        /// <summary>
        /// The three AddDefault methods pass the same inputs: the current version, the registration
        /// flag and the help URL for the current settings.
        /// </summary>
        public void AddDefaultNewlyRegisteredMessage()
        {
            MessagesModel.AddDefaultNewlyRegisteredMessage(VersionModel.GetCurrent(), GameRegistrationModel.IsRegistered, SettingsModel.GetHelpUrl());
        }

        public void AddDefaultPreviouslyRegisteredMessage()
        {
            MessagesModel.AddDefaultPreviouslyRegisteredMessage(VersionModel.GetCurrent(), GameRegistrationModel.IsRegistered, SettingsModel.GetHelpUrl());
        }

        public void AddDefaultAllRegisteredMessage()
        {
            MessagesModel.AddDefaultAllRegisteredMessage(VersionModel.GetCurrent(), GameRegistrationModel.IsRegistered, SettingsModel.GetHelpUrl());
        }

        /// <summary>
        /// Defaults are rebuilt only when the region actually changed; an update that repeats the
        /// same region is ignored.
        /// </summary>
        private void OnRegionUpdated(string previous, string current)
        {
            if(previous != current)
            {
                MessagesModel.UpdateDefaultMessages(SettingsModel.GetHelpUrl());
            }
        }

        public void FetchPendingMessages()
        {
            MessagesModel.FetchPendingMessages();
        }

        /// <summary>
        /// Any pending message is dropped as soon as registration succeeds; the response itself is
        /// not read.
        /// </summary>
        private void OnUserRegistered(RegisterUserResponse obj)
        {
            MessagesModel.PendingMessage = null;
        }

        public void CheckUpdatedInbox()
        {
            MessagesModel.CheckUpdatedInbox();
        }

        /// <summary>
        /// Adds a voucher only when three things hold: this client is the host, the answer was
        /// correct, and the prize needs no approval. Otherwise nothing happens.
        /// </summary>
        private void OnGoldenQuestionEnded()
        {
            if (photonModel.IsHost)
            {
                if (goldenQuestionModel.GoldenQuestionData.IsAnswerCorrect && !goldenQuestionModel.PrizeApprovalNeeded)
                {
                    string voucherTitle = I2.Loc.LocalizationManager.GetTranslation(Constants.TERM_VOUCHER_CODE);
                    // The translated title carries a {code} placeholder, which is replaced with
                    // the prize code.
                    voucherTitle = voucherTitle.Replace("{code}", goldenQuestionModel.GetPrizeCode);
                    string description = I2.Loc.LocalizationManager.GetTranslation(Constants.TERM_VOUCHER_CODE_DESCRIPTION);
                    string actionButton = I2.Loc.LocalizationManager.GetTranslation(Constants.TERM_GO_TO_WEBSITE);
                    string actionLink = GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.ClaimUrl;

                    // The id is built from the prize code, so the same code always yields the same
                    // message id. The message starts unread and links to the claim URL from the
                    // global config.
                    var msgData = new MessageData
                    {
                        Id = "voucher_" + goldenQuestionModel.GetPrizeCode,
                        Date = DateTime.Now,
                        MessageTitle = voucherTitle,
                        MessageBody = description,
                        ActionButton = actionButton,
                        ActionLink = actionLink,
                        Read = false
                    };

                    MessagesModel.AddMessage(msgData);
                }
            }
        }
    }
}
