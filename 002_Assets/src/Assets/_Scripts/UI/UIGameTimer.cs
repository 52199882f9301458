/*
 * Draws a turn timer as a radial fill whose sprite goes from yellow to orange to red as time runs
 * out. Above ten seconds it shows a looping hourglass, and at ten or below a numeric countdown.
 * LoadTimer fades and fills the bar to full, then starts the hourglass and invokes its callback.
 * UpdatedTime is then called with the seconds left and tweens the fill toward that share of
 * TotalTurnTime. Init must run first to supply the GameController that holds TotalTurnTime.
 */
using System;
using DG.Tweening;
using Meldaren.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIGameTimer : MonoBehaviour
    {
        private GameController gameController;
        
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private Image timerProgress;
        [SerializeField]
        private Sprite fillYellow;
        [SerializeField]
        private Sprite fillOrange;
        [SerializeField]
        private Sprite fillRed;
        [SerializeField]
        private RectTransform hourglassRect;
        [SerializeField]
        private GameObject countdown;
        [SerializeField]
        private TMP_Text time;

        private Tween timer;
        private Sequence sequence;

        public void Init(GameController gameController)
        {
            this.gameController = gameController;
            canvasGroup.alpha = 0f;
        }

        public void UpdatedTime(int time) {
            // Kills the previous one-second fill tween so that successive updates do not fight
            // each other.
            timer?.Kill();
            
            var totalTime = gameController.TotalTurnTime;
            // The fill is the fraction of time remaining: 30 of 60 seconds tweens linearly to 0.5
            // over one second.
            timer = timerProgress.DOFillAmount((float)time / totalTime, 1f)
                .SetEase(Ease.Linear);
            
            // The colour reads fillAmount as it is now, at the start of the tween just created.
            UpdateTimerColour();

            // Above ten seconds the hourglass runs; at ten or fewer the digits show and the
            // hourglass stops.
            if(time > 10)
                AnimateHourglass();
            else
                ShowCountdown(time);
        }

        /// <summary>
        /// Resets to an empty bar with the hourglass visible, ready for the fill in LoadTimer.
        /// </summary>
        public void PrepareForAnimation()
        {
            timerProgress.fillAmount = 0;
            countdown.SetActive(false);
            hourglassRect.gameObject.SetActive(true);
        }
        
        private void SetupTimer(int time) {

            var totalTime = gameController.TotalTurnTime;
            timerProgress.fillAmount = (float)time / totalTime;

            UpdateTimerColour();
            
            if(time > 10)
            {
                countdown.SetActive(false);
                hourglassRect.gameObject.SetActive(true);
            }
            else
            {
                countdown.SetActive(true);
                hourglassRect.gameObject.SetActive(false);
                
                this.time.text = time.ToString();
            }
        }

        private void ShowCountdown(int time) {
            countdown.SetActive(true);
            this.time.text = time.ToString();

            StopHourglassAnimation();
            hourglassRect.gameObject.SetActive(false);
        }

        private void UpdateTimerColour() {
            
            // Above 0.66 is yellow, between 0.33 and 0.66 is orange, and anything else is red: a
            // fill of 0.5 picks orange and 0.2 picks red.
            if(timerProgress.fillAmount > 0.66f) {
                timerProgress.sprite = fillYellow;
                return;
            }

            if(timerProgress.fillAmount < 0.66f && timerProgress.fillAmount > 0.33f) {
                timerProgress.sprite = fillOrange;
                return;
            }
            
            timerProgress.sprite = fillRed;
        }

        private void AnimateHourglass() {
            countdown.SetActive(false);
            hourglassRect.gameObject.SetActive(true);

            // The rotation is reset so that each restart begins upright.
            hourglassRect.eulerAngles = Vector3.zero;

            // Kills any running loop before building a new one, so repeated calls keep a single
            // sequence.
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.AppendInterval(0.5f);
            sequence.Append(hourglassRect.DORotate(new(0, 0, -180), 0.5f));
            // -1 loops forever: wait half a second, rotate to -180 degrees in half a second, then
            // restart. This continues until StopHourglassAnimation or another AnimateHourglass
            // call kills it.
            sequence.SetLoops(-1);
        }

        public void StopHourglassAnimation() {
            sequence?.Kill();
            hourglassRect.eulerAngles = Vector3.zero;
        }

        public void LoadTimer(Action onComplete)
        {
            timerProgress.fillAmount = 0f;

            hourglassRect.gameObject.SetActive(true);
            countdown.SetActive(false);

            // Starts transparent with the yellow sprite, so the bar fades in while it fills.
            timerProgress.color = new Color(1, 1, 1, 0);
            timerProgress.sprite = fillYellow;

            timerProgress.DOColor(new Color(1,1,1,1), 1);
            // Both tweens last one second; the hourglass and the callback start only once the bar
            // is full.
            timerProgress.DOFillAmount(1, 1)
                .OnComplete(() =>
                {
                    AnimateHourglass();
                    onComplete?.Invoke();
                });
        }
    }
}
