/*
 * Shows one shared toast popup with a label and an icon chosen by one of the public Show methods.
 * Each Show method calls Init to snap the popup to the hidden Y position and queue a layout
 * rebuild, then sets the text and sprite, then passes a hold time to Animate. Animate builds one
 * DOTween sequence that slides the popup in, holds it, and slides it out. The sequence field is
 * shared with OnPointerClick, so a new toast or a tap replaces the running sequence, and the view
 * is hidden by HideToast at the end of whichever sequence is current.
 */
using UIToolkit.UI;
using UnityEngine;
using I2.Loc;
using DG.Tweening;
using TMPro;
using System.Collections;
using UnityEngine.UI;
using Meldaren.Controllers;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{

    public class ToastNotificationView : UIView, IPointerClickHandler
    {

        /// <summary>
        /// Set in Awake, so it is null until this view's Awake has run.
        /// </summary>
        public static ToastNotificationView Instance;

        [SerializeField] private RectTransform popup;

        [SerializeField] private TMP_Text label;

        [SerializeField] private Image icon;

        [SerializeField] private Sprite playerConnected;

        [SerializeField] private Sprite playerDisconnected;

        [SerializeField] private Sprite soundOn;

        /// <summary>
        /// Anchored Y the popup is snapped to before showing and slides back to when leaving; Y 0
        /// is the shown position.
        /// </summary>
        private float hidePos = 230.625f;

        public AudioController AudioController;

        private Sequence sequence;

        /// <summary>
        /// The view starts hidden, and the disappear callbacks run around SetVisible(false), just
        /// as they do in HideToast.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            Instance = this;
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public void ShowPlayerConnected()
        {
            Init();

            label.text = LocalizationManager.GetTranslation(Constants.TERM_REMOTE_PLAYER_CONNECTED_DECRIPTION);
            icon.sprite = playerConnected;

            Animate(2f);
        }

        public void ShowPlayerDisconnected()
        {
            Init();

            label.text = LocalizationManager.GetTranslation(Constants.REMOTE_PLAYER_DISCONNECTED);
            icon.sprite = playerDisconnected;

            Animate(2f);
        }

        public void ShowPlayerConnected(string playerName)
        {
            Init();

            // Replace fills the {player} placeholder in the translated text; with a null name,
            // string.Replace removes the placeholder.
            string text = LocalizationManager.GetTranslation(Constants.TERM_REMOTE_PLAYER_CONNECTED).Replace("{player}", playerName);
            label.text = text;
            icon.sprite = playerConnected;

            Animate(2f);
        }

        public void ShowPlayerDisconnected(string playerName)
        {
            Init();

            string text = LocalizationManager.GetTranslation(Constants.TERM_REMOTE_PLAYER_DISCONNECTED).Replace("{player}", playerName);
            label.text = text;
            icon.sprite = playerDisconnected;

            Animate(2f);
        }

        public void ShowSoundOn()
        {
            Init();

            label.text = LocalizationManager.GetTranslation(Constants.TURN_SOUND_ON);
            icon.sprite = soundOn;

            Animate(5f);
        }

        /// <summary>
        /// With delay 2 the timeline is a 0.1 s wait, a 0.35 s slide up, a 2 s hold, a 0.35 s slide
        /// down, then the hide, about 2.8 s in all. Killing with false skips the old sequence's
        /// remaining callbacks, so its HideToast does not fire after the new toast has shown.
        /// </summary>
        private void Animate(float delay)
        {
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();

            if (sequence != null)
            {
                sequence.Kill(false);
            }
            sequence = DOTween.Sequence();

            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(delegate { AudioController.PlaySound("Slide menu in"); });
            // Join runs the slide alongside the zero-length sound callback, so the slide starts
            // right at 0.1 s.
            sequence.Join(popup.DOAnchorPosY(0, 0.35f));
            sequence.AppendInterval(delay);
            sequence.AppendCallback(delegate { AudioController.PlaySound("Slide menu out"); });
            sequence.Append(popup.DOAnchorPosY(hidePos, 0.35f));
            sequence.AppendCallback(delegate { HideToast(); });
        }

        private void Init()
        {
            popup.anchoredPosition = new Vector2(popup.anchoredPosition.x, hidePos);
            StartCoroutine(FixLayout());
        }

        /// <summary>
        /// Waits until the end of the frame so the rebuild sees the label text and sprite set after
        /// Init returned.
        /// </summary>
        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(popup);
        }

        /// <summary>
        /// A tap cuts the hold short: the running sequence is dropped and only the slide-out part
        /// runs, ending in HideToast.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (sequence != null)
            {
                sequence.Kill(false);
            }
            sequence = DOTween.Sequence();

            sequence.AppendCallback(delegate { AudioController.PlaySound("Slide menu out"); });
            sequence.Append(popup.DOAnchorPosY(hidePos, 0.35f));
            sequence.AppendCallback(delegate { HideToast(); });
        }

        private void HideToast()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }
    }
}
