/*
 * Shifts a parent RectTransform so that a focused TMP input field stays visible above the
 * on-screen keyboard, and returns it to zero afterwards. The show handler finds the focused field
 * among inputFields, scrolls any enclosing ScrollRect to it, and tweens the parent to a Y computed
 * by MobileInputModel. The hide path waits a little less than the animation time and resets only
 * if no field has regained focus. previousInput, previousHeight, tween and delayedHideCoroutine
 * carry state between these calls.
 */
using DG.Tweening;
using Meldaren.Models;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace Meldaren.Controllers
{
    public class ScreenHeightController : MonoBehaviour
    {
        public MobileInputModel MobileInputModel;
        [SerializeField] private Canvas canvas;
        [SerializeField] private RectTransform parent;
        [SerializeField] private List<TMPro.TMP_InputField> inputFields;

        private TMPro.TMP_InputField previousInput;
        private float previousHeight;
        private Tween tween;
        private Coroutine delayedHideCoroutine;

        /// <summary>
        /// Returns the iOS value, 0.3 s, whatever the platform.
        /// </summary>
        private float GetAnimationTime => iosAnimationTime;

        /// <summary>
        /// 0.3 × 0.8 = 0.24 s, so the focus check runs shortly before a full animation would
        /// finish.
        /// </summary>
        private float GetHideDelay => GetAnimationTime * 0.8f;

        /// <summary>
        /// The first field in inputFields that reports focus, or null when none is focused.
        /// </summary>
        private TMPro.TMP_InputField GetInput => inputFields.Find(f => f.isFocused);

        private float iosAnimationTime = 0.3f;
        private float androidAnimationTime = 0.2f;

        public void Init()
        {
            Subscribe();
            ResetViewportPosition(false);
        }

        public void Subscribe()
        {
        }

        public void UnSubscribe()
        {
        }

        private void OnKeyboardShow(int height)
        {
            var input = GetInput;

            // Same field with a new keyboard height: the parent first snaps back to zero so the
            // new target is worked out from the resting position.
            if (previousInput == input && previousHeight != height)
                ResetViewportPosition(false);

            previousInput = input;
            previousHeight = height;

            var scrollRect = input.GetComponentInParent<ScrollRect>();
            if (scrollRect != null)
                MobileInputModel.ScrollToInputCenter(scrollRect, input.GetComponent<RectTransform>());

            AdjustViewportForKeyboard(input, height);
        }

        private void OnKeyboardHide()
        {
            ResetViewportPosition();
        }

        private void AdjustViewportForKeyboard(TMPro.TMP_InputField inputField, int keyboardHeightPx)
        {
            var target = MobileInputModel.GetTargetYPos(inputField.GetComponent<RectTransform>(), canvas, keyboardHeightPx, parent);

            parent.DOAnchorPosY(target, GetAnimationTime).SetEase(Ease.InOutQuad);
        }

        /// <summary>
        /// A pending delayed reset is stopped first, so only one reset can be waiting;
        /// animated=false snaps the position at once and does not touch tween.
        /// </summary>
        public void ResetViewportPosition(bool animated = true)
        {
            if (delayedHideCoroutine != null)
                StopCoroutine(delayedHideCoroutine);
            if (animated)
                delayedHideCoroutine = StartCoroutine(DelayedResetCoroutine());
            else
                parent.anchoredPosition = Vector2.zero;
        }

        private IEnumerator DelayedResetCoroutine()
        {
            yield return new WaitForSeconds(GetHideDelay);

            // A field focused during the wait, such as when tapping from one field to the next,
            // cancels the reset so the view does not drop and jump back up.
            if (GetInput == null)
            {
                DoReset();
                previousInput = null;
            }
            else
            {
                Debug.Log("Reset skipped – input is still focused.");
            }

            delayedHideCoroutine = null;
        }
        private void DoReset()
        {
            // Killing the earlier reset tween keeps two tweens from driving anchoredPosition at
            // once.
            if (tween != null && tween.IsActive())
                tween.Kill();

            tween = parent.DOAnchorPos(Vector2.zero, GetAnimationTime).SetEase(Ease.InOutQuad);
        }
    }
}
