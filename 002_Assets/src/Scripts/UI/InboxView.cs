/*
 * Shows the player's messages newest first and closes itself once a message is selected. It
 * subscribes to MessagesModel when about to appear and unsubscribes when about to disappear. While
 * subscribed, it rebuilds the list from MessagesController whenever a message arrives. After the
 * view has appeared, any pending message is selected, and that selection closes the view through
 * OnMessageSelected.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meldaren.Controllers;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class InboxView : UIView
    {
        public MessagesModel MessagesModel;
        public MessagesController MessagesController;
        public AudioController AudioController;
        
        [SerializeField] UIList messagesList;
        [SerializeField] UISegue segueClose;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            MessagesModel.OnMessageSelected += OnMessageSelected;
            MessagesModel.OnMessageReceived += OnMessageReceived;

            List<Data.MessageData> messages = MessagesController.LoadMessages();
            // Sorted by Date descending, so the latest message is the first cell;
            // OnMessageReceived repeats the same load and sort.
            List<Data.MessageData> orderedMessages = messages.OrderByDescending(item => item.Date).ToList();
            messagesList.Populate(new ArrayList(orderedMessages));
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Runs once the view is on screen, with the OnMessageSelected handler from
            // ViewWillAppear already attached; the pending message is cleared right after it is
            // selected.
            if (MessagesController.IsPendingMessage())
            {
                MessagesModel.SelectMessage(MessagesModel.PendingMessage);
                MessagesModel.ClearPendingMessage();
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            MessagesModel.OnMessageSelected -= OnMessageSelected;
            MessagesModel.OnMessageReceived -= OnMessageReceived;
        }

        void OnMessageSelected()
        {
            segueClose.Perform();
        }
        
        void OnMessageReceived()
        {
            List<Data.MessageData> messages = MessagesController.LoadMessages();
            List<Data.MessageData> orderedMessages = messages.OrderByDescending(item => item.Date).ToList();
            messagesList.Populate(new ArrayList(orderedMessages));
        }
        
        public void ButtonMarkAllReadTapped()
        {
            AudioController.PlaySound("Button Tap");
            MessagesController.MarkAllRead();
            
            // Besides the stored state, each cell is updated directly, so the list shows the
            // change without being repopulated.
            foreach (GameObject go in messagesList.Cells)
            {
                UIMessageCell uiMessageCell = go.GetComponent<UIMessageCell>();
                uiMessageCell.MarkAsRead();
            }
        }
        
        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueClose.Perform();
        }
    }
}
