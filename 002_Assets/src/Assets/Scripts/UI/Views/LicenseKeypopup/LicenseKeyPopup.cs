/*
 * Shows a popup whose card image is loaded from Addressables each time it appears. On appear the
 * popup starts at scale zero with a transparent background, and the coroutine waits for the load.
 * Only a successful, non-null sprite triggers the show animation. Close runs the hide animation
 * and then performs the close segue. The load handle is released in ViewDisappeared.
 */
using System.Collections;
using UIToolkit.UI;
using DG.Tweening;
using UnityEngine;
using TMPro;
using Meldaren.Controllers;
using System.Collections.Generic;
using UnityEngine.Networking;
using Meldaren.Models;
using System.Linq;
using Meldaren.Data;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class LicenseKeyPopup : UIView
    {
        public SettingsModel SettingsModel;
        public AudioController AudioController;

        [SerializeField]
        private LinkOpener linkOpener;

        [SerializeField]
        private UISegue segueClose;

        [SerializeField]
        private CanvasGroup background;

        [SerializeField]
        private RectTransform popupRect;

        [SerializeField]
        private AnimationCurve popupCurve;

        [SerializeField]
        private AnimationCurve hideCurve;

        [SerializeField]
        private Image cardImage;

        public AsyncOperationHandle<Sprite> Handle;

        private Sequence sequence;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            linkOpener.onLinkTapped += OnLinkTapped;
            // The popup stays invisible until the sprite has loaded. If loading fails it remains
            // at scale zero and an error is logged.
            popupRect.localScale = Vector3.zero;
            background.alpha = 0f;
            StartCoroutine(LoadCardImage());
        }

        private IEnumerator LoadCardImage()
        {
            Handle = Addressables.LoadAssetAsync<Sprite>("Assets/UI/Views/LicenseKeypopup/license key card_for popup.png");
            // Yielding on the handle suspends the coroutine until the Addressables load completes.
            yield return Handle;

            if (Handle.Status == AsyncOperationStatus.Succeeded)
            {
                Sprite loadedSprite = Handle.Result;
                if (loadedSprite != null)
                {
                    cardImage.sprite = loadedSprite;
                    AnimateShow();
                }
                else
                {
                    Debug.LogError("Loaded asset is null.");
                }
            }
            else
            {
                Debug.LogError($"Failed to load Addressable asset. Error: {Handle.OperationException}");
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            linkOpener.onLinkTapped -= OnLinkTapped;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            // IsValid guards the release, so a handle that was never loaded or was already
            // released is not released again.
            if (Handle.IsValid())
            {
                Addressables.Release(Handle);
            }
        }

        private void OnLinkTapped(string link)
        {
            AudioController.PlaySound("Button Tap");
            // The tapped link text is ignored; every tap opens the help URL from SettingsModel.
            Application.OpenURL(SettingsModel.GetHelpUrl());
        }

        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            AnimateHide();
        }

        private void AnimateShow()
        {
            popupRect.localScale = Vector3.zero;
            background.alpha = 0f;

            // Killing the previous sequence stops a running show or hide from fighting this one.
            sequence?.Kill();
            sequence = DOTween.Sequence();
            // delay so the LayoutRebuilder doesnt jump the popup around
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
            });
            // The background fades in fully before the scale-up starts, about 0.55 seconds in
            // total including the delay.
            sequence.Append(background.DOFade(1, 0.2f));
            sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));
        }

        private void AnimateHide()
        {
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve));
            // Join runs the fade alongside the scale, so the segue fires after a single 0.2-second
            // step.
            sequence.Join(background.DOFade(0, 0.2f));
            sequence.AppendCallback(() =>
            {
                segueClose.Perform();
            });
        }
    }
}
