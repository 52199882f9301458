/*
 * Shows a ring question that the player answers by choosing a value on a range slider, and plays
 * the result. If RingData is present, ViewWillAppear subscribes to model, slider and Photon events
 * and initialises the question. ViewAppeared runs the intro animation, then the slider's own
 * intro, then restores any state after a reconnect. Slider moves go to the controller, and model
 * updates push the slider value back, so every client shows the same value. RingQuestionEnded
 * builds one DOTween sequence that reveals the answer, plays the correct or wrong branch and ends
 * by showing the explanation. Leaving the room, a host change or KillSequences stops that sequence
 * and cancels pending invokes on this view.
 */
using Febucci.UI;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Realtime;
using Meldaren.Data;
using Meldaren.Controllers;
using Meldaren.Models;
using UIToolkit.UI;
using static UnityEngine.UI.Image;

namespace Meldaren.UI
{
    public class RingSliderRangeView : RingQuestionBaseView, IReconnectableView
    {
        [Header("Local")]
        public RingSliderRangeModel RingSliderRangeModel;
        public RingSliderRangeController RingSliderRangeController;

        [SerializeField]
        private UISliderRange sliderRange;

        [SerializeField]
        private CanvasGroup answerGlow;

        /// <summary>
        /// Holds the answer-reveal sequence built in RingQuestionEnded; it is killed before it is
        /// rebuilt and on exit events.
        /// </summary>
        private Sequence sequence;

        /// <summary>
        /// The key under which ReconnectController records this view as the current reconnect
        /// state.
        /// </summary>
        public string StateName => "RingSliderRangeView";

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            // Check if RingData is null before proceeding
            if (RingSliderRangeModel.RingData == null)
            {
                Debug.LogError("[RingSliderRangeView] RingData is null in ViewWillAppear");
                // Returning before base.ViewWillAppear means no handlers are attached and the
                // question is not initialised.
                return;
            }
            
            base.ViewWillAppear(sourceView);

            RingSliderRangeModel.OnRingQuestionUpdated += RingQuestionUpdated;
            RingSliderRangeModel.OnRingQuestionEnded += RingQuestionEnded;
            RingSliderRangeModel.OnCompleted += OnCompleted;
            RingSliderRangeModel.OnRingDataUpdate += OnRingDataUpdate;
            RingSliderRangeModel.OnSelectedExtraTimeAssist += OnSelectedExtraTimeAssist;
            RingSliderRangeModel.OnUpdateExtraTimeAssistAmount += OnUpdateExtraTimeAssistAmount;
            RingSliderRangeModel.OnSkipQuestionAssist += OnSkipQuestionAssist;
            RingSliderRangeModel.OnUpdateSkipAssistAmount += OnUpdateSkipAssistAmount;
            sliderRange.OnSliderValueChange += OnSliderValueChange;

            // PhotonModel may be unassigned, so the Photon subscriptions are optional;
            // ViewWillDissappear uses the same guard.
            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
            }

            if (RingSliderRangeModel.RingData != null)
            {
                BaseInit(RingSliderRangeModel.RingData.RingData.Question);
            }

            DisableFiftyFiftyAssist();
            // The glow starts hidden; only the correct-answer branch fades it in and out.
            answerGlow.alpha = 0;
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            RingSliderRangeModel.OnRingQuestionUpdated -= RingQuestionUpdated;
            RingSliderRangeModel.OnRingQuestionEnded -= RingQuestionEnded;
            RingSliderRangeModel.OnCompleted -= OnCompleted;
            RingSliderRangeModel.OnRingDataUpdate -= OnRingDataUpdate;
            RingSliderRangeModel.OnSelectedExtraTimeAssist -= OnSelectedExtraTimeAssist;
            RingSliderRangeModel.OnUpdateExtraTimeAssistAmount -= OnUpdateExtraTimeAssistAmount;
            RingSliderRangeModel.OnSkipQuestionAssist -= OnSkipQuestionAssist;
            RingSliderRangeModel.OnUpdateSkipAssistAmount -= OnUpdateSkipAssistAmount;
            sliderRange.OnSliderValueChange -= OnSliderValueChange;

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
            }

            // The controller is reset every time the view leaves, so a later question starts from
            // a fresh state.
            RingSliderRangeController.Reset();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The nesting fixes the order: the intro animation, then the slider's intro, then
            // ReconnectEvent, so restored values land on a slider that is ready.
            ShowAnimation(() =>
            {
                // show intro sequence, then animate the slider
                sliderRange.AnimateInit(() =>
                {
                    ReconnectEvent();
                });
            });

            UpdateReconnectData();
            
            UpdateSubmitButtonState(true);
        }

        private void OnSliderValueChange(float value)
        {
            RingSliderRangeController.UpdateSliderValue(value);
        }

        public override void PopulateQuestion()
        {
            base.PopulateQuestion();

            if (RingSliderRangeModel.RingData == null)
            {
                Debug.LogError("[RingSliderRangeView] RingData is null in PopulateQuestion");
                return;
            }

            // Answer[0] is an index into Options, and that option's text is the numeric correct
            // value; with Options ["10","25"] and Answer [1] it yields 25. The invariant culture
            // makes "2.5" parse the same on every device locale, and text that is not numeric
            // throws.
            float correctAnswer = float.Parse(RingSliderRangeModel.RingData.RingData.Options[RingSliderRangeModel.RingData.RingData.Answer[0]], System.Globalization.CultureInfo.InvariantCulture);
            sliderRange.Init(RingSliderRangeModel.RingData.Parts, RingSliderRangeModel.RingData.TotalParts, correctAnswer, AudioController, PhotonController);

            // The controller is told only after the slider has its parts and correct value.
            RingSliderRangeController.PopulatedQuestion();
        }

        private void OnSelectedExtraTimeAssist()
        {
            // Cancels the pending "TurnTimeOut" invoke on PhotonController so the turn does not
            // expire while extra time is being granted.
            PhotonController.CancelInvoke("TurnTimeOut");
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME).SetSelect();
            DisableFiftyFiftyAssist();

            AssistRewardAnimation.ResultText.text = "+15s";
            AssistRewardAnimation.Animate(() => { ManageAssistsGroup(false); });

            // Restarts the ring timer music and stops the ending warning sound, since the timer
            // has been extended.
            AudioController.PlayMusic("Ring Timer 60 (Louder)");
            AudioController.StopSound("Ring Timer Ending (Louder)");
        }

        /// <summary>
        /// The handler subscribed to the model event; it only forwards to the base implementation.
        /// </summary>
        private void OnUpdateExtraTimeAssistAmount()
        {
            base.OnUpdateExtraTimeAssistAmount();
        }

        private void OnSkipQuestionAssist()
        {
            // Marks the slider as answered and disables submitting, so no answer can be sent while
            // the skip plays out.
            sliderRange.IsSelected = true;
            UpdateSubmitButtonState(false);
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_SKIP).SetSelect();
            DisableFiftyFiftyAssist();

            AssistRewardAnimation.ResultText.text = LocalizationManager.GetTranslation("SKIP");
            AssistRewardAnimation.Animate(() =>
            {
                SkipQuestion();
                ManageAssistsGroup(false);
                // Unity's Invoke is called by name on the model, so the name must match a method
                // there; CompleteRingQuestion runs 2 seconds after the reward animation ends.
                RingSliderRangeModel.Invoke("CompleteRingQuestion", 2);
            });

            AudioController.StopSound("Ring Timer Ending (Louder)");
        }

        private void OnUpdateSkipAssistAmount()
        {
            base.OnUpdateSkipAssistAmount();
        }

        #region Game Play

        public override void RingQuestionUpdated()
        {
            base.RingQuestionUpdated();

            // Copies the shared value into the slider, so moves made on another client show here.
            sliderRange.SliderValue = RingSliderRangeModel.RingData.SliderValue;
        }

        public override void RingQuestionEnded()
        {
            base.RingQuestionEnded();

            // The answering player is looked up once here and captured by the award callbacks
            // below.
            var currentPlayer = GameModel.GameData.Players.Find(x => x.UserId == RingSliderRangeModel.RingData.PlayerId);

            if (sequence != null) sequence.Kill(false);
            sequence = DOTween.Sequence();
            sequence.Append(lockInButton.AnswerSelected());
            // The handle pulses at the same time as the lock-in animation: 1.1 scale over 0.4 s
            // with 2 yoyo loops, so it grows and returns within 0.8 s.
            sequence.Join(sliderRange.HandleRect.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.4f).SetLoops(2, LoopType.Yoyo));

            // A 1.5 s pause comes between locking in and revealing the correct value.
            sequence.AppendInterval(1.5f);
            sequence.Append(sliderRange.AnimateSliderAnswer(RingSliderRangeModel.RingData.IsWinner));

            if (RingSliderRangeModel.RingData.IsWinner)
            {
                // The ring video for the selected ring colour is loaded while the reveal is still
                // running.
                VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);
                sequence.AppendCallback(() =>
                {
                    lockInButton.AnswerCorrect();

                    AudioController.PlaySound("Ring Correct Answer");
                }).SetDelay(1);

                // Three seconds pass between the correct-answer feedback and the genius animation.
                sequence.AppendInterval(3);

                sequence.AppendCallback(() =>
                {
                    uiGenius.AnimateCorrectAnswer();
                });

                sequence.AppendCallback(() =>
               {
                   // With a pre-question bonus, the assists award plays before the ring award; the
                   // return skips the plain ring-award path below.
                   if (RingSliderRangeModel.RingData.IsPreQuestionBonus)
                   {
                       AssistsAwardedView.Instance.AnimateView(() =>
                       {
                           RingAwardView.Instance.AnimateView(() =>
                           {
                               footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                               ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);

                               // Points games show the points earned and refresh the points tab
                               // before the explanation; other game types go straight to the
                               // explanation.
                               if (GameModel.GameData.GameType == Game.Type.Points)
                               {
                                   PointsEarnedView.Instance.Animate(RingSliderRangeModel.RingData.PointsToEarn, () =>
                                   {
                                       uiPointsTab.UpdatePoints(GameModel.CollectedPoints);
                                       ShowExplanation();
                                   });
                               }
                               else
                               {
                                   ShowExplanation();
                               }

                           });
                       });
                       return;
                   }

                   RingAwardView.Instance.AnimateView(() =>
                   {
                       footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                       ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);

                       if (GameModel.GameData.GameType == Game.Type.Points)
                       {
                           PointsEarnedView.Instance.Animate(RingSliderRangeModel.RingData.PointsToEarn, () =>
                           {
                               uiPointsTab.UpdatePoints(GameModel.CollectedPoints);
                               ShowExplanation();
                           });
                       }
                       else
                       {
                           ShowExplanation();
                       }

                   });
               });

                // Join places each fade at the start of the step before it: the glow fades in over
                // 0.7 s, the 0.2 s interval starts when that fade ends, and the fade-out starts
                // together with the interval and lasts 0.7 s, so the glow rises and falls with no
                // hold.
                sequence.Join(answerGlow.DOFade(1, 0.7f));
                sequence.AppendInterval(0.2f);
                sequence.Join(answerGlow.DOFade(0, 0.7f));
            }
            else
            {
                sequence.AppendCallback(() =>
                {
                    uiGenius.AnimateWrongAnswer();
                });

                // The wrong-answer lock-in and the slider's wrong-answer animation run together.
                sequence.Append(lockInButton.WrongAnswer());
                sequence.Join(sliderRange.AnimateWrongAnswer());

                sequence.AppendInterval(2);

                sequence.AppendCallback(() =>
            {
                // This branch takes the points from the current player rather than from GameModel.
                uiPointsTab.UpdatePoints(currentPlayer.CollectedPoints);
                ShowExplanation();
            });
            }
        }

        private void SendCloseTimesUpViewEvent()
        {
            // Only the host submits when the time's-up view closes, so the answer is sent once for
            // the room.
            if (PhotonController.IsHost)
            {
                RingSliderRangeController.SubmitAnswer();
            }
        }

        private void SendCloseExplanationViewEvent(bool isCorrectAnswer)
        {
            // Completes the question one second after the explanation view closes.
            RingSliderRangeModel.Invoke("CompleteRingQuestion", 1);
        }

        private void ReconnectEvent()
        {
            // Nothing is restored once the question is completed or if no RingData is available.
            if (isCompleted) return;

            if (RingSliderRangeModel.RingData == null)
            {
                return;
            }

            RingQuestionUpdated();

            // If the skip assist was already used for this question, the turn timer is stopped and
            // the skip is replayed on the model after 0.1 s.
            if (GameModel.gameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP]) //isSelectedSkipAssist
            {
                GameController?.StopTurnTimer();
                RingSliderRangeModel.Invoke("SkipQuestionAssist", 0.1f);
            }

            // If an answer was already submitted, the turn timer is stopped and RingDataUpdate is
            // replayed on the model after 2 s to show the result.
            if (RingSliderRangeModel.RingData.IsAnswersSelected)
            {
                GameController?.StopTurnTimer();
                RingSliderRangeModel.Invoke("RingDataUpdate", 2);
            }
        }

        #endregion

        #region Button Events

        public override void ButtonSubmitTapped()
        {
            base.ButtonSubmitTapped();

            RingSliderRangeController.SubmitAnswer();
            // Marks the slider as answered once the answer is submitted.
            sliderRange.IsSelected = true;
        }

        public override void ButtonSkipAssistTapped()
        {
            // If the skip assist cannot be used, the tap is ignored and neither the base handler
            // nor the controller runs.
            if (!CanUseSkipAssist()) return;           

            base.ButtonSkipAssistTapped();
            RingSliderRangeController.SelectSkipAssist();
        }

        public override void ButtonExtraTimeAssistTapped()
        {
            base.ButtonExtraTimeAssistTapped();
            RingSliderRangeController.SelectExtraTimeAssist();
        }

        private void OnLeftRoomSuccessEvent()
        {
            RingSliderRangeController.Reset();
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            // Kill(true) jumps the sequence to its end before killing it. CancelInvoke only
            // cancels invokes scheduled on this view, not those scheduled on RingSliderRangeModel.
            if (sequence != null) sequence.Kill(true);
            CancelInvoke();
        }

        protected override void KillSequences()
        {
            base.KillSequences();

            if (sequence != null) sequence.Kill(false);
            CancelInvoke();
        }

        void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            // The sequence is completed before it is killed only when no answer has been selected
            // yet; otherwise it stops where it is.
            if (sequence != null) sequence.Kill(!IsAnswerAlreadySelected());
            CancelInvoke();
        }

        #endregion

        protected override bool IsAnswerAlreadySelected()
        {
            // A missing RingData counts as no answer selected.
            return RingSliderRangeModel.RingData?.IsAnswersSelected ?? false;
        }

        protected override (bool, bool) GetRingAnswerResult()
        {
            // Returns (IsWinner, IsTurnTimerRunning), with each value false when RingData is
            // missing.
            return (RingSliderRangeModel.RingData?.IsWinner ?? false,RingSliderRangeModel.RingData?.IsTurnTimerRunning ?? false);
        }
    }
}
