/*
 * Animates a fill bar and its percentage label up to an integer percentage. Set resets both to
 * zero, places the label according to the value's first digit, and starts a delayed sequence. In
 * that sequence the bar fills while the label counts up in steps of five until it is close to the
 * target.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIPercentageBar : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text percentage;
        [SerializeField]
        private RectTransform percentageRect;
        [SerializeField]
        private Image bar;
        [SerializeField]
        private float defaultPos = 175f;
        [SerializeField]
        private float adjustedPos = 106f;
        private float answerAnimationDuration = 1.4f;
        private Sequence sequence;
        private Tween barTween;

        public void Set(int value)
        {
            percentage.text = 0 + " %";
            bar.fillAmount = 0f;

            // Values whose decimal text begins with 1, such as 1, 15 or 100, use adjustedPos; all
            // others use defaultPos.
            if (value.ToString().StartsWith("1"))
            {
                percentageRect.anchoredPosition = new Vector2(adjustedPos, percentageRect.anchoredPosition.y);
            }
            else
            {
                percentageRect.anchoredPosition = new Vector2(defaultPos, percentageRect.anchoredPosition.y);
            }
            BarAnimation(value, answerAnimationDuration);
        }

        public void SetVisibility(bool show)
        {
            gameObject.SetActive(show);
        }

        /// <summary>
        /// For non-negative input this rounds down to a multiple of 5: 47 gives 45, and 50 stays
        /// 50.
        /// </summary>
        private int FindNearestDivisionNumber(int number)
        {
            int remainder = number % 5;
            int nearestNumber = number - remainder;
            return nearestNumber;
        }

        private void BarAnimation(int target, float duration)
        {
            int nearestDivisionNumber = FindNearestDivisionNumber(target);
            sequence = DOTween.Sequence();
            sequence.AppendInterval(.7f);
            sequence.Append(bar.DOFillAmount(target / 100f, duration).OnUpdate(() =>
            {
                int percentageAmountNumber = (int)(bar.fillAmount * 100);
                // Below that multiple the label shows whole steps of 5; from it onward it shows
                // the exact percentage, capped at target. For target 47, a fill of 0.33 shows 30,
                // a fill of 0.46 shows 46, and OnComplete sets 47.
                int divisibleNumber = (percentageAmountNumber >= nearestDivisionNumber)
                    ? Mathf.FloorToInt(percentageAmountNumber)
                    : (Mathf.FloorToInt(percentageAmountNumber / 5f) * 5);
                divisibleNumber = Mathf.Min(divisibleNumber, Mathf.FloorToInt(target));
                percentage.text = divisibleNumber + " %";
            }).OnComplete(() => { percentage.text = target + " %"; }));
        }

        public void KillAnimation()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }
                
            bar.fillAmount = 0f;
            percentage.text = bar.fillAmount + " %";
        }
    }
}
