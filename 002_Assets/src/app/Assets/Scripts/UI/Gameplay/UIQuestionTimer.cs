/*
 * Drives the question countdown display. Each UpdateTimer call refreshes the digital readout,
 * shifts the readout horizontally for the non-golden timer, sets the clock-marker mask to the
 * elapsed fraction, and plays a red, gold or blue swoosh depending on time left and timer type.
 * The remaining time is also forwarded to ReconnectController when one exists. Init hides the
 * timer at scale zero until AnimateShow pops it in, and StopTimer freezes the swoosh and stops the
 * readout flashing.
 */
using DG.Tweening;
using Meldaren.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIQuestionTimer : MonoBehaviour
    {
        [SerializeField] private UIDigitalTimer digitalTimer;
        [SerializeField] private Animator swoosh;
        [SerializeField] private Image clockMarkersMask;
        [SerializeField] private Image clockMarkers;
        [SerializeField] private Color defaultColour;
        [SerializeField] private Color outOfTimeColour;
        [SerializeField] private RectTransform timer;
        [SerializeField] private float defaultPos = 15;
        [SerializeField] private float adjustedPos = -35;
        public int TimeToStartRunningOut = 5;
        private const float fillStep = 0.017f;
        private Tween show;

        public bool GoldenQuestionTimer;

        /// <summary>
        /// UpdateTimer activates the swoosh, and the next line hides it again, so it stays hidden
        /// until the next update. The threshold is copied after that first update, so that call
        /// uses whatever threshold the digital timer already had.
        /// </summary>
        public void Init(int questionTime, int time)
        {
            UpdateTimer(questionTime, time);
            this.swoosh.gameObject.SetActive(false);
            transform.localScale = Vector3.zero;
            this.digitalTimer.TimeToStartRunningOut = TimeToStartRunningOut;
        }

        public void UpdateTimer(int questionTime, int time)
        {
            this.digitalTimer.UpdateTimer(time);

            if (!GoldenQuestionTimer)
            {
                // The choice is made from the text already formatted by the digital timer: a
                // readout starting with "1" puts the timer at adjustedPos, and any other readout
                // puts it at defaultPos.
                if (this.digitalTimer.Timer.text.StartsWith("1"))
                {
                    this.timer.anchoredPosition = new Vector2(adjustedPos, this.timer.anchoredPosition.y);
                }
                else
                {
                    this.timer.anchoredPosition = new Vector2(defaultPos, this.timer.anchoredPosition.y);
                }
            }
            
            SetClockMarkers(questionTime, time);
            
            this.swoosh.gameObject.SetActive(true);
            this.swoosh.enabled = true;

            // At or below the threshold (5 by default) the swoosh turns red and the markers take
            // outOfTimeColour, whatever the timer type.
            if (time <= TimeToStartRunningOut)
            {
                this.swoosh.Play("SwooshRed");
                this.clockMarkers.color = this.outOfTimeColour;
            }
            else
            {
                if (GoldenQuestionTimer)
                {
                    this.swoosh.Play("SwooshGold");
                }
                else
                {
                    this.swoosh.Play("SwooshBlue");
                }
                
                this.clockMarkers.color = this.defaultColour;
            }
            
            // Skipped when no ReconnectController instance exists.
            ReconnectController.Instance?.SetTurnTimer(time);
        }

        /// <summary>
        /// The fill is the elapsed fraction of questionTime, and zero or negative time counts as
        /// fully elapsed. For example, 10 left of 30 gives 0.667, and 0.667/0.017 = 39.2 rounds to
        /// 39, so the fill is 0.663.
        /// </summary>
        private void SetClockMarkers(int questionTime, int time)
        {
            float rawFill = 0f;

            if (time > 0)
            {
                rawFill = 1 - ((float) time / questionTime);
            }
            else
            {
                rawFill = 1;
            }

            // Rounding to whole multiples of fillStep makes the mask move in steps rather than
            // continuously.
            rawFill = Mathf.Round(rawFill / fillStep) * fillStep;
            
            // Fills from 0.75 to 0.85 after rounding are lowered by 0.0085, half a step. For
            // example, 6 left of 30 rounds to 0.799 and becomes 0.7905.
            if (rawFill >= 0.75f && rawFill <= 0.85f)
            {
                rawFill -= 0.0085f;
            }

            this.clockMarkersMask.fillAmount = rawFill;
            
        }

        public void StopTimer()
        {
            this.swoosh.enabled = false;
            this.digitalTimer.DisableFlashAnimation();
        }

        public void AnimateShow()
        {
            if (show != null)
            {
                show.Kill();
            }
            
            // Grows from the zero scale set in Init to full size over 0.3s with an OutBack
            // overshoot; a repeat call restarts the pop.
            show = transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
        }
    }
}
