/*
 * Logs inbox message interactions: opening, link and button taps, deletion, back navigation,
 * closing, receipt and launches from a notification. Each public method pairs a fixed "inbox_"
 * event name with the message data and passes both to one private LogEvent, so one change to
 * LogEvent affects every one of these events.
 */
using Meldaren.Data;
using UnityEngine; // Added for Debug.Log

namespace Meldaren.Models.Analytics
{
    public class InboxMessagingMetrics
    {
        private void Log(string message)
        {
            Debug.Log($"[Analytics.InboxMessagingMetrics] {message}");
        }

        /// <summary>
        /// Common sink for every message event; eventName is the only thing that tells the events
        /// apart.
        /// </summary>
        private void LogEvent(string eventName, MessageData data)
        {
        }

        public void LogMessageOpened(MessageData messageData)
        {
            LogEvent("inbox_message_opened", messageData);
        }

        public void LogLinkInteracted(MessageData messageData)
        {
            LogEvent("inbox_link_interacted", messageData);
        }

        public void LogMessageDeleted(MessageData messageData)
        {
            LogEvent("inbox_message_deleted", messageData);
        }

        public void LogMessageNavigatedBack(MessageData messageData)
        {
            LogEvent("inbox_message_navigated_back", messageData);
        }

        public void LogMessageClosed(MessageData messageData)
        {
            LogEvent("inbox_message_closed", messageData);
        }

        public void LogActionButtonInteracted(MessageData messageData)
        {
            LogEvent("inbox_action_button_interacted", messageData);
        }

        public void LogMessageReceived(MessageData messageData)
        {
            LogEvent("inbox_message_received", messageData);
        }

        public void LogAppOpenedFromNotification(MessageData messageData)
        {
            LogEvent("inbox_app_opened_from_notification", messageData);
        }

        /// <summary>
        /// Takes a raw id and source string instead of MessageData, so it does not go through
        /// LogEvent.
        /// </summary>
        public void LogMessageReceivedSource(string id, string source)
        {
        }
    }
}
