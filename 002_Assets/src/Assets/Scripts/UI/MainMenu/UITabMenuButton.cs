/*
 * Animates a single tab's selected state with DOTween. The background is hidden, and for the
 * selected tab it is scaled back in along with the label and icon.
 */
using DG.Tweening;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.UI
{
    public class UITabMenuButton : MonoBehaviour
    {
        [SerializeField] private RectTransform buttonBackground;
        [SerializeField] private RectTransform iconRect;
        [SerializeField] private RectTransform labelRect;
        [SerializeField] private AnimationCurve animationCurve;

        public TabMenu.Tab Tab;
        private Sequence sequence;

        public void Init(bool animateInitState, TabMenu.Tab tab = TabMenu.Tab.Play)
        {
            // Only the button whose Tab equals the given tab is switched on.
            bool isOn = tab == Tab ? true : false;
            buttonBackground.localScale = Vector3.one;
            labelRect.localScale = Vector3.one;
            iconRect.localScale = Vector3.one;

            SetState(isOn, animateInitState);
        }

        public void SetState(bool isOn, bool animateInitState)
        {
            // Every call collapses the background, so an unselected tab stays without one.
            buttonBackground.localScale = Vector3.zero;

            if (isOn)
            {
                if (animateInitState)
                {
                    labelRect.localScale = Vector3.zero;
                    iconRect.localScale = Vector3.zero;

                    if (sequence != null)
                    {
                        sequence.Kill();
                    }

                    sequence = DOTween.Sequence();

                    sequence.Append(labelRect.DOScale(1f, 0.2f).SetEase(animationCurve));

                    sequence.Join(iconRect.DOScale(1f, 0.2f).SetEase(animationCurve));

                    // The background joins with a 0.1 second delay, so it scales from 0.1 to 0.25
                    // seconds while the label and icon finish at 0.2.
                    sequence.Join(buttonBackground.DOScale(1f, 0.15f).SetEase(animationCurve).SetDelay(0.1f));
                }
                else
                {
                    buttonBackground.localScale = Vector3.one;
                }
            }
        }
    }
}
