/*
 * Runs a singleton popup that shows one alert at a time and queues later ones. ShowAlert displays
 * an alert immediately when none is current. Otherwise it queues the alert, unless its title and
 * message terms match the one on screen. ShowCurrent fills in the title and message, either
 * translated or raw, clones one button per term from a hidden prototype, and plays a DOTween
 * sequence that scales in the popup and then each button. A button tap, the close button or an app
 * link calls Hide. Hide's animation ends by hiding the view and calling Dequeue, which shows the
 * next queued alert or clears currentAlert.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
    public class ModalView : UIView
    {
        /// <summary>
        /// Receives the untranslated term key of the tapped button, not its displayed text.
        /// </summary>
        public delegate void AlertButtonTappedDelegate(string buttonTerm);
        
        /// <summary>
        /// Assigned in Awake. If several instances exist, the last one to wake is the one used.
        /// </summary>
        public static ModalView Instance;
    
        public AudioController AudioController;
        
        public InstructionsController InstructionsController;

        public TMP_Text Title;
        public TMP_Text Message;

        public UIButton ButtonPrototype;
        public RectTransform ButtonsRect;
        
        [SerializeField] private LinkOpener linkOpener;
        
        [SerializeField] private CanvasGroup background;
        [SerializeField] private RectTransform popupRect;

        [SerializeField] private AnimationCurve popupCurve;
        [SerializeField] private AnimationCurve buttonCurve;
        [SerializeField] private AnimationCurve hideCurve;

        [SerializeField] private Button closeButton;

        public System.Action OnShow;

        /// <summary>
        /// Clones made for the current alert. Clean destroys them before the next alert builds its
        /// own.
        /// </summary>
        private List<UIButton> buttons = new List<UIButton>();

        /// <summary>
        /// Holds the single running show or hide animation. Starting a new one kills the previous
        /// one first.
        /// </summary>
        private Sequence sequence;

        /// <summary>
        /// Bundles an alert with its localize flag and callback, so each queued alert keeps its own
        /// settings until it is shown.
        /// </summary>
        private class AlertQueued
        {
            public AlertData AlertData;
            public bool Localize;
            public AlertButtonTappedDelegate ButtonTappedDelegate ;
        }
        
        /// <summary>
        /// Alerts waiting behind currentAlert. A null currentAlert means the popup is free and the
        /// next ShowAlert displays at once.
        /// </summary>
        private Queue<AlertQueued> queue;
        private AlertQueued currentAlert;

        /// <summary>
        /// Hides the prototype so only clones ever appear. Runs the disappear sequence so the view
        /// starts hidden with the link handler unsubscribed.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            ButtonPrototype.gameObject.SetActive(false);
            Instance = this;
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();

            queue = new Queue<AlertQueued>();
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            linkOpener.onLinkTapped += OnLinkTapped;
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            linkOpener.onLinkTapped -= OnLinkTapped;
        }

        /// <summary>
        /// Only links beginning with https: or app: act. https links open externally and leave the
        /// alert up, app links close it, and any other link is only logged.
        /// </summary>
        private void OnLinkTapped(string link)
        {

            Debug.Log("hyper link detected: " + link);

            if (link != null && link.StartsWith("https:"))
            {
                AudioController.PlaySound("Button Tap");
                Application.OpenURL(link);
            }
            else if (link != null && link.StartsWith("app:"))
            {
                AudioController.PlaySound("Button Tap");
                HandleInternalLink(link);
            }
        }

        private void HandleInternalLink(string link)
        {
            // Only the rules-view link triggers an action, but Hide runs for every app: link,
            // recognised or not.
            if (link == "app://rulesView")
            {
                InstructionsController.ShowRulesView();
            }

            Hide();
        }
        
        /// <summary>
        /// While an alert is on screen, a new call never displays immediately. It waits until the
        /// current alert's hide animation finishes.
        /// </summary>
        public void ShowAlert(AlertData alertData, bool localiseMessage = true, AlertButtonTappedDelegate alertButtonDelegate = null)
        {
            //If no current alert, show this one and set as current
            if (currentAlert == null)
            {
                currentAlert = new AlertQueued { AlertData = alertData, Localize = localiseMessage, ButtonTappedDelegate = alertButtonDelegate};
                ShowCurrent();
            }
            else
            {
                AlertQueued alertNew = new AlertQueued { AlertData = alertData, Localize = localiseMessage, ButtonTappedDelegate = alertButtonDelegate};

                //Add new alert to queue unless repeated
                if (!queue.Contains(alertNew) && !CheckCurrentAlertData(alertData))
                {
                    queue.Enqueue(alertNew);
                }
            }
            
            Debug.Log($"[ModalView] Queue size: {queue.Count}");
        }

        /// <summary>
        /// Init resets the popup to zero scale and a transparent background, and Clean removes the
        /// previous alert's buttons. Both must run before the new buttons are built and animated.
        /// </summary>
        private void ShowCurrent()
        {
            Init();
            Clean();

            AlertData alertData = currentAlert.AlertData;
             
             //Set the title and message
             if (currentAlert.Localize)
             {
                 Title.text = LocalizationManager.GetTranslation(alertData.TitleTerm);
                 Message.text = LocalizationManager.GetTranslation(alertData.MessageTerm);
             }
             else
             {
                 Title.text = alertData.TitleTerm;
                 Message.text = alertData.MessageTerm;
             }

             Debug.Log("Show alert: " + Message.text);

             //Create the buttons from the terms
             if (alertData.ButtonTerms != null && alertData.ButtonTerms.Count > 0)
             {

                 // check for button terms that need multiple lines
                 bool hasLongButtonTerm = false;
                 for (int i = 0; i < alertData.ButtonTerms.Count; i++)
                 {
                     // A term that translates to null counts as short here, although the button
                     // below then shows the raw term.
                     string term = LocalizationManager.GetTranslation(alertData.ButtonTerms[i]);
                     if (term != null && term.Length > 16)
                     {
                         hasLongButtonTerm = true;
                         break;
                     }
                 }

                 // When there are buttons, the close button is hidden and the alert is dismissed
                 // through one of them. When there are none, only the close button is offered.
                 closeButton.gameObject.SetActive(false);
                 ButtonsRect.gameObject.SetActive(true);
                 for (int i = 0; i < alertData.ButtonTerms.Count; i++)
                 {
                     string term = alertData.ButtonTerms[i];

                     // Passing false to SetParent keeps local values rather than world position,
                     // so each clone sits beside the prototype under the same layout parent.
                     UIButton button = Instantiate(ButtonPrototype);
                     button.transform.SetParent(ButtonPrototype.transform.parent, false);
                     string buttonText = LocalizationManager.GetTranslation(term);
                    
                     if (buttonText == null)
                     {
                         buttonText = term;
                     }

                     if (hasLongButtonTerm)
                     {
                         // Only labels over 16 characters get a line break. Shorter labels in the
                         // same alert keep one line but still get the smaller font and extra
                         // height.
                         if (buttonText.Length > 16)
                         {
                             buttonText = buttonText.InsertLineBreak();
                         }

                         RectTransform buttonRect = button.GetComponent<RectTransform>();
                         button.Text.fontSize *= 0.8f;
                         buttonRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonRect.rect.height + (button.Text.fontSize / 2));
                     }

                     // TermKey keeps the untranslated term so ButtonTapped can report it to the
                     // delegate.
                     ButtonData buttonData = new ButtonData { TermKey = term, Text = buttonText };

                     button.SetButtonData(buttonData);
                     button.gameObject.SetActive(true);
                     buttons.Add(button);

                     LayoutRebuilder.ForceRebuildLayoutImmediate(ButtonsRect);
                 }
             }
             else
             {
                 closeButton.gameObject.SetActive(true);
                 ButtonsRect.gameObject.SetActive(false);
             }

             // The layout rebuild waits until the frame has ended, while visibility and the show
             // animation start at once, from the zero scale set by Init.
             StartCoroutine(FixLayout());
             ViewWillAppear();
             SetVisible(true);
             ViewAppeared();
             AnimateShow();
             OnShow?.Invoke();
        }

        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
        }

        /// <summary>
        /// The popup is only hidden when the animation's callback runs. These two lines restore the
        /// button-area and close-button defaults for the next alert.
        /// </summary>
        public void Hide()
        {
            AnimateHide();
            ButtonsRect.gameObject.SetActive(true);
            closeButton.gameObject.SetActive(false);
        }
        
        private void Clean()
        {
            foreach (UIButton button in buttons)
            {
                Destroy(button.gameObject);
            }
            buttons = new List<UIButton>();
        }

        /// <summary>
        /// The delegate runs before Hide while currentAlert is still set. An alert queued from
        /// inside the callback therefore waits and appears after this one finishes hiding.
        /// </summary>
        public void ButtonTapped(UIButton button)
        {
            currentAlert?.ButtonTappedDelegate?.Invoke(button.buttonData.TermKey);
            Hide();
        }
        private void Init()
        {
            background.alpha = 0;
            popupRect.localScale = Vector3.zero;
            ButtonPrototype.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        /// <summary>
        /// Buttons start at zero scale. The popup scales up and the background fades in together
        /// over 0.25s, then each button pops in one after another over 0.15s. For example, three
        /// buttons take 0.25 + 3 × 0.15 = 0.7s.
        /// </summary>
        private void AnimateShow()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }
            
            sequence = DOTween.Sequence();

            List<RectTransform> buttonsRect = new List<RectTransform>();
            foreach (UIButton button in buttons)
            {
                buttonsRect.Add(button.GetComponent<RectTransform>());
            }
            
            foreach (RectTransform rect in buttonsRect)
            {
                rect.localScale = Vector3.zero;
            }
            
            sequence
                .Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve))
                .Join(background.DOFade(1, 0.25f));

            for (int i = 0; i < buttonsRect.Count; i ++)
            {
                sequence.Append(buttonsRect[i].DOScale(Vector3.one, 0.15f).SetEase(buttonCurve));
            }
        }

        /// <summary>
        /// The popup shrinks and the background fades together over 0.2s. Only after both finish
        /// does the callback hide the view and move to the next alert, so the next alert starts
        /// from a fully hidden popup.
        /// </summary>
        private void AnimateHide()
        {

            if (sequence != null)
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();

            sequence
                .Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve))
                .Join(background.DOFade(0, 0.2f))
                .AppendCallback
                (
                    delegate
                    {
                        ViewWillDissappear();
                        SetVisible(false);
                        ViewDisappeared();
                        Dequeue();
                    }
                );
        }

        public void CloseButtonClickEvent()
        {
            Hide();
        }

        /// <summary>
        /// Showing the next alert from here means queued alerts appear one after another, each
        /// preceded by the previous alert's hide animation.
        /// </summary>
        private void Dequeue()
        {
            if (queue.Count > 0)
            {
                currentAlert = queue.Dequeue();
                ShowCurrent();
            }
            else
            {
                currentAlert = null;
            }
            
            Debug.Log($"[ModalView] Queue size: {queue.Count}");
        }

        /// <summary>
        /// Compares only the title and message terms, ignoring buttons and callback. ShowAlert
        /// calls it only when currentAlert is set.
        /// </summary>
        private bool CheckCurrentAlertData(AlertData alertData)
        {
            return currentAlert.AlertData.TitleTerm == alertData.TitleTerm &&
                   currentAlert.AlertData.MessageTerm == alertData.MessageTerm;
        }

        /// <summary>
        /// Empties only the waiting alerts. The alert on screen stays until it is hidden.
        /// </summary>
        public void ClearAlertQueued()
        {
            queue.Clear();
        }

        /// <summary>
        /// Removes queued alerts by title term only. The alert on screen is not affected.
        /// </summary>
        public void RemoveAlertQueued(string alertTerm)
        {
            queue = new Queue<AlertQueued>(queue.Where(a => a.AlertData.TitleTerm != alertTerm));
        }

        public void ShowStorageAlmostFullAlert()
        {
            var alertData = new AlertData
            {
                TitleTerm = Constants.TERM_STORAGE_FULL_TITLE,
                MessageTerm = Constants.TERM_STORAGE_FULL_MESSAGE,
                ButtonTerms = new List<string>
                {
                    Constants.TERM_OK
                }
            };

            // Goes through the static Instance rather than this object.
            Instance.ShowAlert(alertData,true);
        }
        
    }
}
