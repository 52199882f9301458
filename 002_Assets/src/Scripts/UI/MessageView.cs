/*
 * Shows the message currently selected in MessagesModel and closes itself when the model reports
 * that the inbox was selected, an action link was followed or a message was deleted.
 * ViewWillAppear subscribes to those model events and to the link opener, then copies the selected
 * message into the text fields while the panel is transparent. A coroutine then rebuilds the
 * layout and reveals the panel. ViewWillDissappear removes the same handlers. The button handlers
 * play the tap sound, forward the request to MessagesController and log an analytics event for the
 * held message.
 */
using System.Collections;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class MessageView : UIView
    {

        public MessagesModel MessagesModel;
        public MessagesController MessagesController;

        public AudioController AudioController;
        public CategoriesModel CategoriesModel;
        public CategoriesController CategoriesController;
        public GameRegistrationModel GameRegistrationModel;
        
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text message;
        [SerializeField] private TMP_Text date;
        [SerializeField] private TMP_Text actionButtonLabel;
        
        [SerializeField] private GameObject actionButton;

        [SerializeField] private CanvasGroup canvasGroup;
        
        [SerializeField] private RectTransform contentRect;
        [SerializeField] private RectTransform titleRect;
        [SerializeField] private RectTransform messageRect;

        [SerializeField] private LinkOpener linkOpener;

        [SerializeField] private UISegue segueClose;

        /// <summary>
        /// Captured when the view appears. The analytics calls and the delete request use this
        /// reference even if the model's selection changes later.
        /// </summary>
        private MessageData messageData;


        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            // Each subscription here is matched by an unsubscribe in ViewWillDissappear. Adding
            // one without the other would leave a handler firing after the view closes, or doubled
            // on the next appearance.
            MessagesModel.OnInboxSelected += OnInboxSelected;
            MessagesModel.OnActionLink += OnActionLink;
            MessagesModel.OnMessageDeleted += OnMessageDeleted;
            linkOpener.onLinkTapped += OnLinkTapped;

            // Read after subscribing. A message must be selected, because the fields below
            // dereference it without a null check.
            messageData = MessagesModel.SelectedMessage;

            // hide until text and layout is correct
            canvasGroup.alpha = 0;
            
            // set view elements
            title.text = messageData.MessageTitle;
            date.text = messageData.Date.GetFormattedDate();
            message.text = messageData.MessageBody;
            // The button shows only when ActionButton text is set. Otherwise its label keeps
            // whatever text it had before.
            actionButton.SetActive(messageData.ActionButton != null);
            if (messageData.ActionButton != null)
            {
                actionButtonLabel.text = messageData.ActionButton;
            }
            StartCoroutine(FixLayout());
            
            AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageOpened(messageData);
  
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            MessagesModel.OnInboxSelected -= OnInboxSelected;
            MessagesModel.OnActionLink -= OnActionLink;
            MessagesModel.OnMessageDeleted -= OnMessageDeleted;
            linkOpener.onLinkTapped -= OnLinkTapped;
        }

        /// <summary>
        /// Waits until the frame has ended so the new text has been measured, then rebuilds the
        /// message and title rects. It waits again before rebuilding the parent content, so the
        /// parent uses the children's new heights. Only then is alpha restored and the content's y
        /// reset to 0, so the reader never sees a stale layout or a previous scroll offset.
        /// </summary>
        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(messageRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(titleRect);
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
            canvasGroup.alpha = 1;
            contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, 0);
        }

        /// <summary>
        /// The inbox, action-link and delete events all close the view through the same segue.
        /// OnActionLink ignores its link argument.
        /// </summary>
        private void OnInboxSelected()
        {
            segueClose.Perform();
        }
        /// <summary>
        /// Hyperlinks in the message body go to MessagesController. The tap is logged against this
        /// view's message.
        /// </summary>
        private void OnLinkTapped(string link)
        {
            AudioController.PlaySound("Button Tap");

            Debug.Log("Link = " + link);
            MessagesController.SelectHyperLink(link);
            
            AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogLinkInteracted(messageData);

        }
        private void OnActionLink(string link)
        {
            segueClose.Perform();
        }

        /// <summary>
        /// The view closes before the deletion is logged. messageData still refers to the deleted
        /// message, so the analytics call receives its details.
        /// </summary>
        private void OnMessageDeleted()
        {
            segueClose.Perform();
            
            AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageDeleted(messageData);
        }

        /// <summary>
        /// Back does not perform the close segue itself. It asks the controller to show the inbox,
        /// and the view closes only if that raises OnInboxSelected.
        /// </summary>
        public void ButtonBackTapped()
        {
            AudioController.PlaySound("Button Tap");
            MessagesController.ShowInbox();
            AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageNavigatedBack(messageData);
        }

        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueClose.Perform();
            AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogMessageClosed(messageData);
        }

        public void ButtonActionTapped()
        {
            AudioController.PlaySound("Button Tap");
            MessagesController.SelectActionLink();
            AnalyticsController.Instance.AnalyticModel.InboxMessagingMetrics.LogActionButtonInteracted(messageData);
        }

        /// <summary>
        /// The ContextMenu attribute lets this run from the inspector. Deletion is by Id, and the
        /// view closes when the model raises OnMessageDeleted.
        /// </summary>
        [ContextMenu("DELETE MESSAGE")]
        public void ButtonDeleteMessageTapped()
        {
            AudioController.PlaySound("Button Tap");
            MessagesController.DeleteMessage(messageData.Id);
        }
    }
}
