/*
 * Shows a remaining-assists count on a round button and switches it between an available state and
 * an unavailable state. Turbo mode dims the button and blocks its input. When it is available, a
 * looping "breathe" scale sequence runs on the icon. Init first applies the turbo state and then
 * lets a zero count override it, so a button with no assists ends up unavailable even outside
 * turbo mode.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Meldaren.Controllers;
using System;

using Object = UnityEngine.Object;

namespace Meldaren.UI
{
    public class UIAssistButton : MonoBehaviour
    {
        [SerializeField]
        private Image circleImage;

        [SerializeField]
        private Color activeColor;

        [SerializeField]
        private Color inactiveColor;

        [SerializeField]
        private TMP_Text assists;

        public CanvasGroup CanvasGroup;
        public RectTransform IconRect;

        public RectTransform Bubble;

        /// <summary>
        /// Mirrors whether the button currently accepts raycasts.
        /// </summary>
        public bool IsAvailable;

        /// <summary>
        /// Holds the single looping icon sequence; it is killed before any new one starts, so two
        /// loops never run at once.
        /// </summary>
        private Sequence breatheAnimation;

        public void Init(int assistAmount, bool isTurboMode)
        {
            assists.text = assistAmount.ToString();
            SetAvailability(isTurboMode);

            // if no assists remaining disable button
            if(assistAmount == 0)
            {
                CanvasGroup.blocksRaycasts = false;
                circleImage.color = inactiveColor;
                IsAvailable = false;

                if (breatheAnimation != null)
                    breatheAnimation.Kill();

                // A zero-duration scale tween snaps the icon back to scale one, because killing
                // the loop leaves it at whatever scale it had reached.
                IconRect.DOScale(1, 0);
            }
        }

        public void SetAvailability(bool isTurboMode)
        {
            // if in turbo mode, make it transparent and disable interaction
            if (isTurboMode)
            {
                CanvasGroup.alpha = 0.5f;
                CanvasGroup.blocksRaycasts = false;
                circleImage.color = inactiveColor;
                IsAvailable = false;

                if (breatheAnimation != null)
                    breatheAnimation.Kill();

                // Resets the icon to scale one after the breathe loop stops partway.
                IconRect.DOScale(1, 0);
            }
            else
            {
                CanvasGroup.alpha = 1;
                CanvasGroup.blocksRaycasts = true;
                circleImage.color = activeColor;
                IsAvailable = true;

                AnimateIcon();
            }
        }

        private void AnimateIcon()
        {
            // Kills any running loop so that repeated calls don't stack sequences.
            if (breatheAnimation != null)
                breatheAnimation.Kill();

            breatheAnimation = DOTween.Sequence();

            breatheAnimation.Append(IconRect.DOScale(1.2f, 1))
                .SetEase(Ease.InQuad);

            breatheAnimation.AppendInterval(1);

            breatheAnimation.Append(IconRect.DOScale(1, 1))
                .SetEase(Ease.OutQuad);

            breatheAnimation.AppendInterval(1);

            // One cycle lasts four seconds: one second scaling to 1.2, a one-second hold, one
            // second back to 1 and a one-second hold. A loop count of -1 repeats it without end.
            breatheAnimation.SetLoops(-1, LoopType.Restart);
        }
    }
}
