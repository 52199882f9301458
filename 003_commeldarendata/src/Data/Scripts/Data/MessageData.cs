/*
 * Holds one inbox message: an id, a creation time, title, body and action fields, and the Read
 * flag the inbox toggles. The dictionary constructor copies only the four recognised keys. A
 * missing key leaves its field null, while a key that is present with a null value becomes an
 * empty string.
 */
using System;
using System.Collections.Generic;
namespace Meldaren.Data
{
    public class MessageData
    {
        public string Id;
        public DateTime Date;
        
        public string MessageTitle;
        public string MessageBody;
        public string ActionButton;
        public string ActionLink;
        
        public bool Read;
        
        public MessageData()
        {
        }
        
        public MessageData(string messageId)
        {
            this.Id = messageId;
            // Local time, not UTC, is stamped when the message is created.
            this.Date = DateTime.Now;
        }

        public MessageData(string messageId, IDictionary<string, string> data)
        {
            this.Id = messageId;
            this.Date = DateTime.Now;
            
            if (data.TryGetValue("message_title", out var messageTitle))
            {
                this.MessageTitle = messageTitle ?? "";
            }

            if (data.TryGetValue("message_body", out var messageBody))
            {
                this.MessageBody = messageBody ?? "";
            }

            if (data.TryGetValue("action_button", out var actionButton))
            {
                this.ActionButton = actionButton ?? "";
            }

            if (data.TryGetValue("action_link", out var actionLink))
            {
                this.ActionLink = actionLink ?? "";
            }
        }
    }
}
