/*
 * Drives the video player's overlay controls: a screen tap shows or hides them with DOTween fades,
 * and while a video plays they fade out on their own. A single sequence field holds the current
 * fade, and each new animation kills it first, so a new fade replaces the old one. Init resets the
 * state for a new video, and SetPlaying must follow once playback starts, since taps are ignored
 * until then. Play and pause from the toggle are passed on through OnPlay and OnPause, and the
 * close, forward and backward buttons raise their own actions.
 */
using System;
using Meldaren.Controllers;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIVideoControls : MonoBehaviour
    {
        public UIToggle PlayPauseToggle;
        public CanvasGroup ControlsCanvasGroup;

        private bool isVideoPlaying;
        private bool isVideoLoaded;

        private Sequence controlsSequence;
        /// <summary>
        /// True only while a fade-out runs; Controls is still active then, so a tap must bring the
        /// controls back rather than toggle on activeSelf.
        /// </summary>
        private bool isControlsFadingOut;
        private readonly float controlsFadeInDuration = 0.4f;
        private readonly float controlsFadeOutDuration = 0.4f;
        private readonly float controlsAutoFadeOutWait = 2f;

        [SerializeField] private GameObject Controls;
        [SerializeField] private Button closeButton;

        public Action OnPlay;
        public Action OnPause;
        public Action OnClose;
        public Action OnForward;
        public Action OnBackward;

        private void Start()
        {
            PlayPauseToggle.OnToggleSet += OnPlayPauseToggleSet;
        }

        public void Init()
        {
            closeButton.interactable = false;
            Controls.SetActive(false);
            isVideoPlaying = false;
            isVideoLoaded = false;
            ControlsCanvasGroup.alpha = 0;
            isControlsFadingOut = false;
        }

        public void OnDestroy()
        {
            PlayPauseToggle.OnToggleSet -= OnPlayPauseToggleSet;
        }

        public void OnScreenPointerDown()
        {
            if (!isVideoLoaded) return;

            if (isControlsFadingOut)
            {
                AnimateControls(true);
                return;
            }

            // With no fade-out running, active controls are hidden and inactive ones are shown.
            AnimateControls(!Controls.activeSelf);
        }

        private void AnimateControls(bool show)
        {
            if (controlsSequence != null)
            {
                controlsSequence.Kill();
            }

            isControlsFadingOut = false;
            controlsSequence = DOTween.Sequence();

            if (show)
            {
                controlsSequence.AppendCallback(() => { Controls.SetActive(true); });
                controlsSequence.Append(ControlsCanvasGroup.DOFade(1f, controlsFadeInDuration));

                // While playing, shown controls hide again after the fade-in, the wait and the
                // fade-out: 0.4 + 2 + 0.4 = 2.8 seconds.
                if (isVideoPlaying)
                {
                    controlsSequence.AppendInterval(controlsAutoFadeOutWait);
                    controlsSequence.AppendCallback(() => { isControlsFadingOut = true; });
                    controlsSequence.Append(ControlsCanvasGroup.DOFade(0f, controlsFadeInDuration));
                    controlsSequence.AppendCallback(() => { isControlsFadingOut = false; });
                    controlsSequence.AppendCallback(() => { Controls.SetActive(false); });
                }
            }
            else
            {
                controlsSequence.AppendCallback(() => { isControlsFadingOut = true; });
                controlsSequence.Append(ControlsCanvasGroup.DOFade(0f, controlsFadeOutDuration));
                controlsSequence.AppendCallback(() => { isControlsFadingOut = false; });
                controlsSequence.AppendCallback(() => { Controls.SetActive(false); });
            }
        }

        private void OnPlayPauseToggleSet(bool isOn, string toggleName)
        {
            isVideoPlaying = isOn;
            // Play waits one fade duration, 0.4 seconds, before hiding the controls; pause stops
            // any fade and leaves them fully visible.
            if (isOn)
            {
                if (controlsSequence != null)
                {
                    controlsSequence?.Kill();
                }

                controlsSequence = DOTween.Sequence();
                controlsSequence.AppendInterval(controlsFadeOutDuration);
                controlsSequence.AppendCallback(() => { AnimateControls(false); });

                OnPlay?.Invoke();
            }
            else
            {
                controlsSequence?.Kill();
                Controls.SetActive(true);
                ControlsCanvasGroup.alpha = 1;

                OnPause?.Invoke();
            }

            // The toggle's shown state is set from the value just received.
            PlayPauseToggle.SetState(isOn);
        }

        public void SetPlaying()
        {
            closeButton.interactable = true;
            PlayPauseToggle.Init(true);
            isVideoLoaded = true;
            isVideoPlaying = true;
        }

        public void ButtonCloseTapped()
        {
            // The toggle is put back to its on state before the owner is told to close.
            PlayPauseToggle.SetState(true);
            OnClose?.Invoke();
        }

        public void ButtonForwardTapped()
        {
            OnForward?.Invoke();
        }

        public void ButtonBackwardTapped()
        {
            OnBackward?.Invoke();
        }
    }
}
