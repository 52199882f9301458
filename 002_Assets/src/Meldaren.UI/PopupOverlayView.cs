/*
 * Shows a modal tooltip popup with a title and body text, optionally with a character model loaded
 * through Addressables beside the text. Each Show method sets the text, the widths and whether the
 * character appears, runs the appear steps and calls AnimateShow. AnimateShow resets the layout,
 * caps the popup height to the screen and scales the popup in. Closing plays the reverse animation
 * and then performs the dismiss segue, and ViewDisappeared releases the render texture and the
 * link handler. A single sequence field holds the running animation so that a new show or hide can
 * kill it.
 */
using System;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;

using TMPro;
using UIToolkit.UI;

using Meldaren.Controllers;
using Meldaren.Data;
using I2.Loc;

namespace Meldaren.UI
{
    public class PopupOverlayView : UIView
    {
        public static PopupOverlayView Instance;

        public AudioController AudioController;

        public GeniusesCatalogue GeniusCatalogue;

        /// <summary>
        /// Handler for the current popup's links; ShowTooltip and ShowTooltipWithoutGenius replace
        /// it on every call.
        /// </summary>
        public Action<String> OnLinkTapped;

        //Popup Contents
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text tip;
        [SerializeField] private LinkOpener linkOpener;

        [SerializeField] private UIGeniusRenderTexture uiGeniusRenderTexture;

        //Genius Contents
        private GameObject genius;
        [SerializeField] private RectTransform geniusRect;
        /// <summary>
        /// AnimateShow reads this to choose between loading the character before scaling in and
        /// scaling in at once.
        /// </summary>
        private bool showGenius = true;

        [SerializeField] private float geniusRootBaseScale;

        [SerializeField] private CanvasGroup background;
        [SerializeField] private RectTransform popupRect;
        [SerializeField] private RectTransform messageRect;

        [SerializeField] private AnimationCurve popupCurve;
        [SerializeField] private AnimationCurve hideCurve;

        [SerializeField] private ContentSizeFitter popupContentSizeFitter;
        [SerializeField] private VerticalLayoutGroup popupVerticalLayoutGroup;
        [SerializeField] private ContentSizeFitter messageContentSizeFitter;

        [SerializeField] private UISegue dismiss;

        private Sequence sequence;

        public override void Awake()
        {
            base.Awake();

            Instance = this;
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            uiGeniusRenderTexture.Cleanup();

            // This removal pairs with the += in the Show methods. The points tooltip adds no
            // handler, and removing an absent handler is a no-op.
            linkOpener.onLinkTapped -= LinkTapped;
        }

        /// <summary>
        /// Forwards the link to the caller's handler, then dismisses directly through the segue,
        /// skipping the hide animation.
        /// </summary>
        private void LinkTapped(string link)
        {
            OnLinkTapped?.Invoke(link);

            dismiss.Perform();
        }

        /// <summary>
        /// Title and tip are localization terms. The narrower 850-wide message leaves room for the
        /// character beside it.
        /// </summary>
        public void ShowTooltip(String title, String tip, Action<String> onLinkTapped = null)
        {
            AudioController.PlaySound("Button Tap");

            linkOpener.onLinkTapped += LinkTapped;
            showGenius = true;

            OnLinkTapped = onLinkTapped;

            this.tip.paragraphSpacing = -42f;
            this.title.text = LocalizationManager.GetTranslation(title);
            this.tip.text = LocalizationManager.GetTranslation(tip);

            uiGeniusRenderTexture.Init();
            messageRect.sizeDelta = new Vector2(850, messageRect.sizeDelta.y);
            popupRect.sizeDelta = new Vector2(1361.4f, popupRect.sizeDelta.y);

            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();

            AnimateShow();
        }

        /// <summary>
        /// Same as ShowTooltip but without the character, so the message and popup are widened to
        /// 1375 and 1461.
        /// </summary>
        public void ShowTooltipWithoutGenius(String title, String tip, Action<String> onLinkTapped = null)
        {
            AudioController.PlaySound("Button Tap");

            linkOpener.onLinkTapped += LinkTapped;
            showGenius = false;

            OnLinkTapped = onLinkTapped;

            this.tip.paragraphSpacing = -42f;
            this.title.text = LocalizationManager.GetTranslation(title);
            this.tip.text = LocalizationManager.GetTranslation(tip);

            messageRect.sizeDelta = new Vector2(1375, messageRect.sizeDelta.y);
            popupRect.sizeDelta = new Vector2(1461f, popupRect.sizeDelta.y);

            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();

            AnimateShow();
        }

        /// <summary>
        /// Takes ready-made text rather than terms, sets paragraph spacing to 0 and does not hook
        /// the link opener.
        /// </summary>
        public void ShowPointsGameTooltip(String title, String tip)
        {
            AudioController.PlaySound("Button Tap");

            showGenius = false;

            this.tip.paragraphSpacing = 0f;
            this.title.text = title;
            this.tip.text = tip;

            messageRect.sizeDelta = new Vector2(1750, messageRect.sizeDelta.y);
            popupRect.sizeDelta = new Vector2(1850f, popupRect.sizeDelta.y);

            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();

            AnimateShow();
        }


        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            AnimateHide();
        }

        /// <summary>
        /// Releases any previous instance, then loads a fixed character from the catalogue under
        /// geniusRect. The Completed handler zeroes its local position, applies
        /// geniusRootBaseScale, runs onComplete and then reinitializes the render texture.
        /// </summary>
        private void SpawnGenius(Action onComplete)
        {
            DestroyGenius();
            Addressables.InstantiateAsync(
                GeniusCatalogue.GetGeniusAddressablePath(CharacterData.CharacterName.HARPERLEE),
                geniusRect,
                false,
                true
            ).Completed += (handle) =>
            {
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                genius.transform.localScale = (Vector3.one * geniusRootBaseScale);

                onComplete?.Invoke();

                uiGeniusRenderTexture.Init();
            };
        }

        /// <summary>
        /// ReleaseInstance is the Addressables counterpart to InstantiateAsync; clearing the field
        /// keeps a second call from releasing the instance twice.
        /// </summary>
        private void DestroyGenius()
        {
            if (genius != null)
            {
                Addressables.ReleaseInstance(genius.gameObject);

                genius = null;
            }
        }

        /// <summary>
        /// Resets the layout and hides the popup at zero scale. After 0.1 s the layout is rebuilt
        /// and its height capped, and then the background fades in over 0.2 s. With the character,
        /// scaling waits for the asynchronous load and runs in a new sequence stored in the same
        /// field, so AnimateHide can still kill it.
        /// </summary>
        private void AnimateShow()
        {
            DefaultLayout();

            popupRect.localScale = Vector3.zero;
            background.alpha = 0;

            if (sequence != null)
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();
                sequence.AppendInterval(0.1f);
                sequence.AppendCallback(
                    () =>
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
                        SetLayout();
                    }
                );
                sequence.Append(background.DOFade(1, 0.2f));

                if (showGenius)
                {
                    sequence.AppendCallback(() =>
                    {
                        SpawnGenius(() =>
                        {
                            sequence = DOTween.Sequence();
                            sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));
                        });
                    });
                }
                else
                {
                    sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));
                }
        }

        /// <summary>
        /// Kills any running show sequence, then shrinks the popup while fading the background over
        /// 0.2 s, and finally dismisses and releases the character.
        /// </summary>
        private void AnimateHide()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();
            sequence.Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve));
            sequence.Join(background.DOFade(0, 0.2f));
            sequence.AppendCallback(() =>
            {
                dismiss.Perform();
                DestroyGenius();
            });
        }

        /// <summary>
        /// Caps the popup at 80% of the view's content height. With a 1080-tall view, maxHeight is
        /// 864: a 950-tall popup is fixed at 864, while a 700-tall one keeps its fitted size.
        /// </summary>
        private void SetLayout()
        {
            const float marginFactor = 0.8f;

            float maxHeight = viewContent.rect.height * marginFactor;
            float popupHeight = popupRect.rect.height;

            if (popupHeight > maxHeight)
            {
                AdjustLayout(maxHeight);
            }
        }

        /// <summary>
        /// Restores the content-fitted layout before every show, undoing any AdjustLayout from a
        /// previous popup.
        /// </summary>
        private void DefaultLayout()
        {
            popupContentSizeFitter.enabled = true;
            popupVerticalLayoutGroup.childControlHeight = false;
            popupVerticalLayoutGroup.childScaleHeight = true;
            popupVerticalLayoutGroup.padding.bottom = 50;
            messageContentSizeFitter.enabled = true;
        }

        /// <summary>
        /// Disables both size fitters so the fixed height is not overwritten, and lets the layout
        /// group control child heights so the message shrinks into the capped height.
        /// </summary>
        private void AdjustLayout(float maxH)
        {
            popupContentSizeFitter.enabled = false;
            popupVerticalLayoutGroup.childControlHeight = true;
            popupVerticalLayoutGroup.childScaleHeight = false;
            popupVerticalLayoutGroup.padding.bottom = 0;
            messageContentSizeFitter.enabled = false;
            popupRect.sizeDelta = new Vector2(popupRect.sizeDelta.x, maxH);
        }
    }
}
