/*
 * Renders one message row in a list and keeps the cell invisible until layout has settled, so the
 * body preview can be measured and trimmed. Init sets the title, date and read styling, then
 * starts a coroutine. The coroutine rebuilds layout across two frame ends, fills and truncates the
 * body, and then shows the cell. Clicking plays a tap sound and hands the message to
 * MessagesController. MarkAsRead sets the stored data to read and restyles the row.
 */
using System;
using System.Collections;
using Meldaren.Controllers;
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIMessageCell : MonoBehaviour, IListCell, IPointerClickHandler
    {
        public MessagesController MessagesController; 

        public AudioController AudioController;

        [SerializeField] 
        private TMP_Text title;

        [SerializeField] 
        private TMP_Text message;

        [SerializeField]
        private TMP_Text date;

        [SerializeField] 
        private Color unreadTitle;

        [SerializeField]
        private Color readTitle;
        
        [SerializeField] 
        private GameObject unreadIcon;

        [SerializeField] 
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RectTransform contentRect;

        [SerializeField]
        private RectTransform messageRect;
        
        private MessageData messageData;
        
        public void Init(object data)
        {
            messageData = (MessageData) data;
            // Hidden here and shown again only at the end of FixLayout.
            canvasGroup.alpha = 0;
            title.text = messageData.MessageTitle;
            date.text = messageData.Date.GetFormattedDate();
            unreadIcon.SetActive(!messageData.Read);
            title.color = messageData.Read ? readTitle : unreadTitle;
            StartCoroutine(FixLayout());
        }

        public void MarkAsRead()
        {
            // Writes to the MessageData object that was passed to Init.
            messageData.Read = true;
            unreadIcon.SetActive(!messageData.Read);
            title.color = messageData.Read ? readTitle : unreadTitle;
        }

        private void SetMessage(string message)
        {
            var currentString = (message);
            this.message.text = currentString;
            var currentHeight = this.message.preferredHeight;
            // Allows 10% overflow before trimming; a rect 100 units tall accepts text up to 110
            // units tall.
            var maxHeight = messageRect.rect.height * 1.1f;

            if (currentHeight > maxHeight)
            {
                TruncateText(currentString, maxHeight);
            }
        }

        private void TruncateText(string fullText, float maxHeight)
        {
            var truncatedText = fullText;
            // The ellipsis is appended before the first measurement, so it counts toward the
            // height.
            message.text = truncatedText + "...";

            // Drops one trailing character per pass. If every character goes, the text is just
            // "...".
            while (message.preferredHeight > maxHeight && truncatedText.Length > 0)
            {
                truncatedText = truncatedText.Substring(0, truncatedText.Length - 1);
                message.text = truncatedText + "...";
            }
        }
        
        public Type GetDataType()
        {
            return typeof(MessageData);
        }
        
        private IEnumerator FixLayout()
        {
            // The first wait and rebuild settle contentRect. The second wait means SetMessage
            // reads messageRect's height only after that rebuild.
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
            yield return new WaitForEndOfFrame();
            SetMessage(messageData.MessageBody);
            canvasGroup.alpha = 1;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            AudioController.PlaySound("Button Tap");
            MessagesController.SelectMessage(messageData);
        }
    }
}
