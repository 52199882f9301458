/*
 * Shows one message in full: formatted date, title and body, plus an action button label when the
 * message has one.
 */
using Meldaren.Data;
using UnityEngine;
using TMPro;

namespace Meldaren.UI
{
    public class UIMessage : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text date;
        
        [SerializeField]
        private TMP_Text title;
        
        [SerializeField]
        private TMP_Text body;

        [SerializeField]
        private TMP_Text actionButton;

        /// <summary>
        /// Holds the message most recently passed to SetData.
        /// </summary>
        public MessageData MessageData;
        
        public void SetData(MessageData messageData)
        {
            MessageData = messageData;
            date.text = messageData.Date.GetFormattedDate();
            title.text = messageData.MessageTitle;
            body.text = messageData.MessageBody;

            // Null or empty button text hides the button object instead of showing an empty label.
            if (string.IsNullOrEmpty(messageData.ActionButton))
            {
                actionButton.gameObject.SetActive(false);
            }
            else
            {
                actionButton.text = messageData.ActionButton;   
            }
        }
    }
}
