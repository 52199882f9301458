using System;
using System.Collections.Generic;
using TMPro;
using UIToolkit.UI;
using UIToolkit.UI.Events;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Controllers;
using Meldaren.Api;
using SRF;
using I2.Loc;

namespace Meldaren.UI
{
    public class HomeBaseView : UIView
    {
        public HomeModel HomeModel;
        public HomeController HomeController;
        public InAppPurchasingModel InAppPurchasingModel;
        public SettingsModel SettingsModel;
        public MessagesModel MessagesModel;
        public AudioController AudioController;
        public CategoriesModel CategoriesModel;
        public CategoriesController CategoriesController;
        public GameRegistrationModel GameRegistrationModel;
        public InstructionsModel InstructionsModel;
        public InstructionsController InstructionsController;
        public VideoModel VideoModel;
        [SerializeField] private UITabMenu tabMenu;
        [SerializeField] private UIButtonInbox buttonInbox;
        [SerializeField] protected UISegue segueToInboxView;
        [SerializeField] protected UISegue segueToSoundSettingsView;
        [SerializeField] private UISegue segueToHomeMenuView;
        [SerializeField] private UISegue segueToMessagesView;
        [SerializeField] protected UISegue segueToPurchaseView;
        [SerializeField] protected UISegue segueToShopView;
        [SerializeField] protected UISegue segueToRulesView;
        [SerializeField] protected UISegue segueToIntroView;
        [SerializeField] private UISegue segueToGeniusesView;
        [SerializeField] private UISegue segueToPlayersView;
        [SerializeField] protected UISegue segueToSupportView;
        [SerializeField] protected UISegue segueToHomeView;
        [SerializeField] protected UISegue segueToMyProfileView;
        [SerializeField] private UISegue segueToWaysToPlayView;
        [SerializeField] protected UISegue segueToHowToPlayOverlay;
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            tabMenu.Init(true);
            tabMenu.OnTapMenuTapped += ButtonTapMenuTapped;
            SettingsModel.OnShowSoundSettings += OnShowSoundSettings;
            GameRegistrationModel.OnShowMyProfile += OnShowMyProfile;
            MessagesModel.OnInboxSelected += OnInboxSelected;
            MessagesModel.OnMessageSelected += OnMessageSelected;
            MessagesModel.OnActionLink += OnActionLink;
            MessagesModel.OnMessageDeleted += OnMessageDeleted;
            CategoriesModel.OnSelectCategoryToPurchase += OnSelectCategoryToPurchase;
            CategoriesModel.OnSelectCategoryToPurchaseError += OnSelectCategoryToPurchaseError;
            MessagesModel.OnInboxUpdated += OnInboxUpdated;
            VideoModel.OnCloseVideoPlayer += OnCloseVideoPlayer;
            InstructionsModel.OnShowHowToPlayOverlay += OnShowHowToPlayOverlay;
            InstructionsModel.OnViewInstructionsSelected += OnViewInstructionsSelected;
            // The inbox badge is refreshed from the unread flag on each appearance; the
            // null-conditional lets a subclass leave `buttonInbox` unassigned here.
            buttonInbox?.SetState(MessagesModel.HasUnreadMessage);
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            if (tabMenu != null)
            {
                tabMenu.OnTapMenuTapped -= ButtonTapMenuTapped;
            }
            // Each of the 13 subscriptions above has a matching removal here. Adding a handler in
            // `ViewWillAppear` needs a removal here too, or it keeps firing after the view is
            // gone.
            SettingsModel.OnShowSoundSettings -= OnShowSoundSettings;
            GameRegistrationModel.OnShowMyProfile -= OnShowMyProfile;
            MessagesModel.OnInboxSelected -= OnInboxSelected;
            MessagesModel.OnMessageSelected -= OnMessageSelected;
            MessagesModel.OnActionLink -= OnActionLink;
            MessagesModel.OnMessageDeleted -= OnMessageDeleted;
            CategoriesModel.OnSelectCategoryToPurchase -= OnSelectCategoryToPurchase;
            CategoriesModel.OnSelectCategoryToPurchaseError -= OnSelectCategoryToPurchaseError;
            InstructionsModel.OnShowHowToPlayOverlay -= OnShowHowToPlayOverlay;
            VideoModel.OnCloseVideoPlayer -= OnCloseVideoPlayer;
            InstructionsModel.OnViewInstructionsSelected -= OnViewInstructionsSelected;
            MessagesModel.OnInboxUpdated -= OnInboxUpdated;
        }

        /// <summary>
        /// The page number is not used here; any instructions selection goes to the rules view.
        /// </summary>
        private void OnViewInstructionsSelected(int page)
        {
            segueToRulesView.Perform();
        }

        protected virtual void OnInboxSelected()
        {
            segueToInboxView.Perform();
        }

        protected virtual void OnShowSoundSettings()
        {
            // Registers this view with the home controller as the back target before opening sound
            // settings. The segue itself is optional and skipped when unassigned.
            HomeController.SetBackView(this);
            if (segueToSoundSettingsView != null)
            {
                segueToSoundSettingsView.Perform();
            }
        }

        private void OnShowHowToPlayOverlay()
        {
            segueToHowToPlayOverlay.Perform();
        }

        private void OnCloseVideoPlayer()
        {
            // Reopens the how-to-play overlay after a video closes only when more than one how-to
            // entry is configured. For example, a `Count` of 1 leaves the user on this view.
            if(GlobalConfigModel.GlobalConfig.HowToPlayConfig.Count > 1)
            {
                segueToHowToPlayOverlay.Perform();
            }
        }

        private void OnShowMyProfile()
        {
            HomeController.SetBackView(this);
            segueToMyProfileView.Perform();
        }

        public void ButtonHamburgerTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToHomeMenuView.Perform();
        }

        private void OnMessageDeleted()
        {
            // After a deletion the inbox reopens only if messages remain; deleting the last one
            // stays here.
            if (MessagesModel.HasMessages) { segueToInboxView.Perform(); }
        }

        private void OnMessageSelected()
        {
            segueToMessagesView.Perform();
        }

        private void OnActionLink(string link)
        {
            // Message action links go through the same router as other links, so subclasses that
            // override `OnSelected` also change this path.
            OnSelected(link);
        }

        private void OnSelectCategoryToPurchase()
        {
            segueToPurchaseView.Perform();
        }

        /// <summary>
        /// Logs the missing id, shows an error alert whose callback does nothing, then opens the
        /// shop at once without waiting for the alert to be dismissed.
        /// </summary>
        protected virtual void OnSelectCategoryToPurchaseError(int categoryId)
        {
            Debug.Log("Unable to find category with id = " + categoryId);
            var alert = new AlertData()
            {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.CATEGORY_NOT_AVAILABLE_ERROR,
                ButtonTerms = new List<string>() { Constants.TERM_OK }
            };
            ModalView.Instance.ShowAlert(alert, true, (string buttonTerm) =>
            {
                // nothing to do
            });
            segueToShopView.Perform();
        }

        protected virtual void OnSelected(string link)
        {
            Debug.Log("Will launch link " + link);
            UISegue segue = null;
            // Branch order matters: the prefix checks run before the exact-match switch. Any link
            // starting with "http", including "https", opens externally after trimming and URI
            // escaping.
            if (link.StartsWith("http"))
            {
                Application.OpenURL(Uri.EscapeUriString(link.Trim()));
            }
            else if (link.StartsWith("app://shopCategory?id="))
            {
                int id;
                if (int.TryParse(link.Substring("app://shopCategory?id=".Length), out id))
                {
                    CategoriesController.SelectCategoryToPurchase(id);
                }
            }
            else if (link.StartsWith("app://video?id="))
            {
                // The video id is passed on as the raw text after the prefix, with no parsing.
                ShowInstructionVideo(link.Substring("app://video?id=".Length));
            }
            else if (link.StartsWith("app://instructionsView?page="))
            {
                int page;
                if (int.TryParse(link.Substring("app://instructionsView?page=".Length), out page))
                {
                    InstructionsController.ViewInstructions(page);
                }
            }
            else if (link.StartsWith("config"))
            {
                if (!link.StartsWith("config://"))
                {
                    return;
                }

                string globalConfigName = link.Substring("config://".Length);
                // "whatsNewConfig" is the only handled config name; it opens the configured URL
                // when non-empty and logs an error otherwise.
                if (globalConfigName == "whatsNewConfig")
                {
                    if (!String.IsNullOrEmpty(GlobalConfigModel.GlobalConfig.WhatsNewConfig.Url))
                    {
                        Application.OpenURL(GlobalConfigModel.GlobalConfig.WhatsNewConfig.Url);
                    }
                    else
                    {
                        Debug.LogError("Empty global config link : whatsNewConfig");
                    }
                }
                else
                {
                    Debug.Log($"Target global config {link} not implemented");
                }
            }
            else
            {
                // Exact matches only. Targets that set `segue` navigate after the if-chain; the
                // video and instructions targets call controllers and leave `segue` null.
                switch (link)
                {
                    case "app://shopView-onSale":
                        // Applies the on-sale filter first, so the shop opens already showing sale
                        // categories.
                        CategoriesController.ShowOnSaleCategories();
                        segue = segueToShopView;
                        break;
                    case "app://shopView":
                        segue = segueToShopView;
                        break;
                    case "app://rulesView":
                        segue = segueToRulesView;
                        break;
                    case "app://storyVideoView":
                        segue = segueToIntroView;
                        break;
                    case "app://videosView":
                        InstructionsController.ShowHowToPlayOverlay();
                        break;
                    case "app://instructionsView":
                        InstructionsController.ViewInstructions(0);
                        break;
                    default:
                        Debug.Log("Target " + link + " not implemented");
                        break;
                }
            }
            // Single place where a chosen segue runs, so every branch above only has to select
            // one.
            if (segue != null)
            {
                segue.Perform();
            }
        }

        public void ShowInstructionVideo(string id)
        {
            Debug.Log("Showing video with id: " + id);

            AudioController.PlaySound("Button Tap");
            string path = null;
            
            // A null path means the id has no known video: an error alert is shown instead of the
            // player.
            path = VideoModel.GetInstructionsVideoPath(id);

            if (path == null)
            {
                var alert = new Data.AlertData()
                {
                    TitleTerm = Constants.TERM_ERROR,
                    MessageTerm = Constants.TERM_VIDEO_UNAVAILABLE,
                    ButtonTerms = new System.Collections.Generic.List<string>() { Constants.TERM_OK }
                };
                ModalView.Instance.ShowAlert(alert, true, (string term) => { });
            }
            else
            {
                VideoPlayerView.Instance.ShowVideo(id, path);
            }
        }

        /// <summary>
        /// Maps a tab to a segue. The shop tab opens only once in-app purchasing is initialised;
        /// otherwise an unavailable alert is shown and no navigation happens. Unlisted tabs do
        /// nothing.
        /// </summary>
        public virtual void ButtonTapMenuTapped(TabMenu.Tab tab)
        {
            // play the button tap sound
            AudioController.PlaySound("Button Tap");

            UISegue segue = null;

            switch (tab)
            {
                case TabMenu.Tab.ShopTapped:
                    if (InAppPurchasingModel.IsInitialised)
                    {
                        segue = segueToShopView;
                    }
                    else
                    {
                        segue = null;
                        var alert = new AlertData()
                        {
                            TitleTerm = Constants.PURCHASING_UNAVAILABLE,
                            MessageTerm = Constants.PURCHASING_UNAVAILABLE_MESSAGE,
                            ButtonTerms = new List<string>() { Constants.TERM_OK }
                        };
                        ModalView.Instance.ShowAlert(alert, true);
                    }
                    break;
                case TabMenu.Tab.GeniusesTapped:
                    segue = segueToGeniusesView;
                    break;
                case TabMenu.Tab.PlayersTapped:
                    segue = segueToPlayersView;
                    break;
                case TabMenu.Tab.HomeTapped:
                    segue = segueToHomeView;
                    break;
                case TabMenu.Tab.WaysToPlayTapped:
                    segue = segueToWaysToPlayView;
                    break;
                default:
                    break;
            }

            if (segue != null)
            {
                segue.Perform();
            }
        }

        private void OnInboxUpdated()
        {
            // Refreshes the unread badge whenever the inbox changes while this view is shown.
            buttonInbox.SetState(MessagesModel.HasUnreadMessage);
        }

        public void ButtonInboxTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToInboxView.Perform();
        }
    }
}
