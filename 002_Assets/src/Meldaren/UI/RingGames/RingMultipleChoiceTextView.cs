/*
 * Drives the on-screen flow of a multiple-choice text question in a ring round. It binds a fixed
 * list of answer buttons to the model's shuffled options and sends taps, submits and assist
 * choices to the controller. It redraws the buttons when the model raises its events. When the
 * question ends it builds one DOTween sequence that reveals right and wrong answers, then chains
 * the award, points and explanation views. Event subscriptions are added in ViewWillAppear and
 * PopulateQuestion and removed in ViewWillDissappear. A reconnect sequence, started two seconds
 * after the view appears, replays selections, fifty-fifty removals, skip and lock-in state from
 * the model's RingData.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;

namespace Meldaren.UI
{
    /// <summary>
    /// Besides the question flow, it reports its own type name as the reconnect state, so a
    /// reconnect can return to this screen.
    /// </summary>
    public class RingMultipleChoiceTextView : RingQuestionBaseView, IReconnectableView
    {
        /// <summary>
        /// Shared model; its RingData supplies the options, the correct answers, the current
        /// selection, the winner flag and the answers removed by fifty-fifty.
        /// </summary>
        [Header("Local")]
        public RingMultipleChoiceTextModel RingMultipleChoiceTextModel;
        /// <summary>
        /// Receives the player's actions; results come back through the model's events rather than
        /// return values.
        /// </summary>
        public RingMultipleChoiceTextController RingMultipleChoiceTextController;

        /// <summary>
        /// Buttons are matched to RingData.ShuffleOptions by index, so ShuffleOptions needs at
        /// least as many entries as there are buttons.
        /// </summary>
        [SerializeField] private List<UIRingAnswerButton> answerButtons;

        /// <summary>
        /// Result reveal built in RingQuestionEnded; it is killed and rebuilt on each end so two
        /// reveals never run at once.
        /// </summary>
        Sequence sequence;
        /// <summary>
        /// Delayed state restore created by ReconnectEvent each time the view appears.
        /// </summary>
        Sequence reconnectSequence;

        /// <summary>
        /// Name passed to ReconnectController so a reconnect can come back to this screen.
        /// </summary>
        public string StateName => nameof(RingMultipleChoiceTextView);

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        /// <summary>
        /// When RingData is null it returns before base setup and before any subscription, so no
        /// model event reaches this view.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            if (RingMultipleChoiceTextModel.RingData == null)
            {
                Debug.LogError("[RingMultipleChoiceTextView] RingData is null in ViewWillAppear");
                return;
            }

            base.ViewWillAppear(sourceView);

            RingMultipleChoiceTextModel.OnRingQuestionUpdated += RingQuestionUpdated;
            RingMultipleChoiceTextModel.OnRingQuestionEnded += RingQuestionEnded;
            RingMultipleChoiceTextModel.OnCompleted += OnCompleted;

            RingMultipleChoiceTextModel.OnRingDataUpdate += OnRingDataUpdate;

            RingMultipleChoiceTextModel.OnSelectedFiftyFiftyAssist += OnSelectedFiftyFiftyAssist;
            RingMultipleChoiceTextModel.OnUpdateFiftyFiftyAssistAmount += OnUpdateFiftyFiftyAssistAmount;
            RingMultipleChoiceTextModel.OnSelectedExtraTimeAssist += OnSelectedExtraTimeAssist;
            RingMultipleChoiceTextModel.OnUpdateExtraTimeAssistAmount += OnUpdateExtraTimeAssistAmount;
            RingMultipleChoiceTextModel.OnSkipQuestionAssist += OnSkipQuestionAssist;
            RingMultipleChoiceTextModel.OnUpdateSkipAssistAmount += OnUpdateSkipAssistAmount;

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
            }

            if (RingMultipleChoiceTextModel.RingData != null)
            {
                BaseInit(RingMultipleChoiceTextModel.RingData.RingData.Question);
            }
        }


        /// <summary>
        /// The choice buttons start their intro animations only after the view's show animation
        /// finishes. Submit starts disabled until RingQuestionUpdated enables it.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            ShowAnimation(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_CHOICES_IN);
                foreach (var answerButton in answerButtons)
                {
                    answerButton.InitAnimation();
                }
            });

            UpdateSubmitButtonState(false);

            ReconnectEvent();
            UpdateReconnectData();
        }

        /// <summary>
        /// Undoes every subscription made on appear and in PopulateQuestion. The button OnTapped
        /// handlers must be removed here, because PopulateQuestion adds them again each time and
        /// repeated adds would call AnswerTapped more than once per tap.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            RingMultipleChoiceTextModel.OnRingQuestionUpdated -= RingQuestionUpdated;
            RingMultipleChoiceTextModel.OnRingQuestionEnded -= RingQuestionEnded;
            RingMultipleChoiceTextModel.OnCompleted -= OnCompleted;

            RingMultipleChoiceTextModel.OnRingDataUpdate -= OnRingDataUpdate;

            RingMultipleChoiceTextModel.OnSelectedFiftyFiftyAssist -= OnSelectedFiftyFiftyAssist;
            RingMultipleChoiceTextModel.OnUpdateFiftyFiftyAssistAmount -= OnUpdateFiftyFiftyAssistAmount;
            RingMultipleChoiceTextModel.OnSelectedExtraTimeAssist -= OnSelectedExtraTimeAssist;
            RingMultipleChoiceTextModel.OnUpdateExtraTimeAssistAmount -= OnUpdateExtraTimeAssistAmount;
            RingMultipleChoiceTextModel.OnSkipQuestionAssist -= OnSkipQuestionAssist;
            RingMultipleChoiceTextModel.OnUpdateSkipAssistAmount -= OnUpdateSkipAssistAmount;

            for (int i = 0; i < answerButtons.Count; i++)
            {
                answerButtons[i].OnTapped -= AnswerTapped;
            }

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
            }

            textSizeUpdater.ResetFontSize();
            foreach (var answerButton in answerButtons)
            {
                answerButton.DisableRevealAnimator();
            }

            // The controller is reset last, after the view has stopped listening, so its reset
            // raises nothing this view reacts to.
            RingMultipleChoiceTextController.Reset();
        }


        /// <summary>
        /// Each button gets an option text and a flag for whether that option is correct. For
        /// example, with ShuffleOptions [A,B,C,D] and Answers [B], only the second button gets
        /// true.
        /// </summary>
        public override void PopulateQuestion()
        {
            base.PopulateQuestion();

            if (RingMultipleChoiceTextModel.RingData == null)
            {
                Debug.LogError("[RingMultipleChoiceTextView] RingData is null in PopulateQuestion");
                return;
            }

            // Computed once across all options, so every button uses the same superscript or
            // subscript formatting if any option needs it.
            var hasSuperscriptSubscript = RingMultipleChoiceTextModel.RingData.ShuffleOptions.Any(q=> q.ContainsSuperscriptOrSubscript());

            for (int i = 0; i < answerButtons.Count; i++)
            {
                answerButtons[i].Init(
                    RingMultipleChoiceTextModel.RingData.ShuffleOptions[i],
                    RingMultipleChoiceTextModel.RingData.Answers.Contains(RingMultipleChoiceTextModel.RingData.ShuffleOptions[i]),
                    hasSuperscriptSubscript,
                    AudioController);

                answerButtons[i].OnTapped += AnswerTapped;
            }

            // Font sizing runs after all button texts are set, so it measures the final texts.
            RingMultipleChoiceTextController.PopulatedQuestion();
            textSizeUpdater.UpdateFontSize();
        }



        /// <summary>
        /// Hides each button whose answer is listed in RemoveFiftyFiftyAssistAnswer. It then calls
        /// RingQuestionUpdated, which skips hidden buttons and recomputes the submit state for what
        /// remains.
        /// </summary>
        private void OnSelectedFiftyFiftyAssist()
        {
            var removeOptions = RingMultipleChoiceTextModel.RingData.RemoveFiftyFiftyAssistAnswer;
            for (int i = 0; i < removeOptions.Count; i++)
            {
                Debug.Log("RemoveOptions :: " + removeOptions[i]);
                int index = answerButtons.FindIndex(x => x.answer == removeOptions[i]);
                answerButtons[index].SetState(UIRingAnswerButton.State.Hidden);
            }

            RingQuestionUpdated();

            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_HALFHALF).SetSelect();

            // The reward banner's ManageAssistsGroup(false) call runs only once the reward
            // animation completes.
            AssistRewardAnimation.ResultText.text = "50/50";
            AssistRewardAnimation.Animate(() =>
            {
                ManageAssistsGroup(false);
            });
        }

        /// <summary>
        /// Wraps the base method so it can be attached to the model event by method group.
        /// </summary>
        private void OnUpdateFiftyFiftyAssistAmount()
        {
            base.OnUpdateFiftyFiftyAssistAmount();
        }

        /// <summary>
        /// Unity's CancelInvoke by name stops PhotonController's pending "TurnTimeOut" call, so the
        /// old deadline cannot end the turn after extra time is granted.
        /// </summary>
        private void OnSelectedExtraTimeAssist()
        {
            PhotonController.CancelInvoke("TurnTimeOut");

            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME).SetSelect();

            AssistRewardAnimation.ResultText.text = "+15s";
            AssistRewardAnimation.Animate(() =>
            {
                ManageAssistsGroup(false);
            });

            // Swaps the ending-warning sound back to the normal timer track to match the longer
            // time.
            AudioController.PlayMusic("Ring Timer 60 (Louder)");
            AudioController.StopSound("Ring Timer Ending (Louder)");
        }

        private void OnUpdateExtraTimeAssistAmount()
        {
            base.OnUpdateExtraTimeAssistAmount();
        }

        /// <summary>
        /// Every button gets IsSelected set and submit is disabled, so no answer can be sent during
        /// a skip. After the reward animation, the model's CompleteRingQuestion is scheduled two
        /// seconds later with Unity's Invoke on the model.
        /// </summary>
        private void OnSkipQuestionAssist()
        {
            answerButtons.ForEach(x => x.IsSelected = true);
            UpdateSubmitButtonState(false);

            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_SKIP).SetSelect();

            AssistRewardAnimation.ResultText.text = LocalizationManager.GetTranslation("SKIP");
            AssistRewardAnimation.Animate(() =>
            {
                SkipQuestion();
                ManageAssistsGroup(false);
                RingMultipleChoiceTextModel.Invoke("CompleteRingQuestion", 2f);
            });
            AudioController.StopSound("Ring Timer Ending (Louder)");
        }

        private void OnUpdateSkipAssistAmount()
        {
            base.OnUpdateSkipAssistAmount();
        }

        /// <summary>
        /// Hidden buttons keep their state. The rest show Selected or Default from SelectedAnswer.
        /// Submit is enabled only when the selection count equals the number of correct answers.
        /// For example, with two correct answers, one pick keeps it disabled and two picks enable
        /// it.
        /// </summary>
        public override void RingQuestionUpdated()
        {
            base.RingQuestionUpdated();
            AudioController.PlaySound(Constants.SFX_RING_QUESTION_CHOICE_TAPPED);
            foreach (var button in answerButtons)
            {
                if (button.CurrentState != UIRingAnswerButton.State.Hidden)
                {
                    if (RingMultipleChoiceTextModel.RingData.SelectedAnswer.Contains(button.answer))
                    {
                        button.SetState(UIRingAnswerButton.State.Selected);
                    }
                    else
                    {
                        button.SetState(UIRingAnswerButton.State.Default);
                    }
                }
            }
            UpdateSubmitButtonState(RingMultipleChoiceTextModel.RingData.SelectedAnswer.Count == RingMultipleChoiceTextModel.RingData.Answers.Count);
        }

        /// <summary>
        /// Builds the whole reveal at once. The button-state checks inside the loops run now, at
        /// build time, not when the tweens play. currentPlayer is looked up by RingData.PlayerId
        /// and captured by the later callbacks.
        /// </summary>
        public override void RingQuestionEnded()
        {
            base.RingQuestionEnded();
            answerButtons.ForEach(x => x.IsSelected = true);
            var currentPlayer = GameModel.GameData.Players.Find(x => x.UserId == RingMultipleChoiceTextModel.RingData.PlayerId);

            sequence?.Kill();
            sequence = DOTween.Sequence();

            // The lock-in animation runs first, then 1.5 seconds pass before the reveal sound.
            sequence.Append(lockInButton.AnswerSelected());
            sequence.AppendInterval(1.5f);
            sequence.AppendCallback(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_ANSWER_REVEAL);
            });

            // Winner path: the ring video is loaded up front, and each selected answer's correct
            // animation is joined at the reveal point, so they play together.
            if (RingMultipleChoiceTextModel.RingData.IsWinner)
            {
                VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);

                for (int i = 0; i < RingMultipleChoiceTextModel.RingData.SelectedAnswer.Count; i++)
                {
                    int index = answerButtons.FindIndex(x => x.answer == RingMultipleChoiceTextModel.RingData.SelectedAnswer[i]);
                    sequence.Join(answerButtons[index].AnimateCorrectAnswer());
                }

                sequence.AppendCallback(() => { uiGenius.AnimateCorrectAnswer(); });

                sequence.AppendCallback(() =>
                {
                    lockInButton.AnswerCorrect();
                    AudioController.PlaySound("Ring Correct Answer");
                }).SetDelay(1f);

                // Gives three seconds on the correct result before the award views start.
                sequence.AppendInterval(3f);

                sequence.AppendCallback(() =>
                {
                    // A pre-question bonus shows the assists-awarded view before the ring award.
                    // Both paths then update the footer rings, play the rings-won count, and reach
                    // ShowExplanation, going through the points view first in points games.
                    if (RingMultipleChoiceTextModel.RingData.IsPreQuestionBonus)
                    {
                        AssistsAwardedView.Instance.AnimateView(() =>
                        {
                            RingAwardView.Instance.AnimateView(() =>
                            {
                                footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                                ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);
                                
                                if(GameModel.GameData.GameType == Game.Type.Points)
                                {
                                    PointsEarnedView.Instance.Animate(RingMultipleChoiceTextModel.RingData.PointsToEarn, () =>
                                {
                                    uiPointsTab.UpdatePoints(GameModel.CollectedPoints);
                                    ShowExplanation();
                                });
                                }
                                else{
                                    ShowExplanation();
                                }
                                
                            });
                        });
                    }
                    else
                    {
                        RingAwardView.Instance.AnimateView(() =>
                        {
                            footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                            ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);

                            if (GameModel.GameData.GameType == Game.Type.Points)
                            {
                                PointsEarnedView.Instance.Animate(RingMultipleChoiceTextModel.RingData.PointsToEarn, () =>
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
                    }

                });
            }
            else
            {

                // Wrong path: a short pause and the genius wrong animation. Then each visible
                // button animates as wrong if it was a wrong pick, or as correct if it was a right
                // pick, all joined in parallel.
                sequence.AppendInterval(0.1f);
                sequence.AppendCallback(() =>
                {
                    uiGenius.AnimateWrongAnswer();

                });

                foreach (var button in answerButtons)
                {
                    if (button.CurrentState != UIRingAnswerButton.State.Hidden)
                    {
                        if (RingMultipleChoiceTextModel.RingData.SelectedWrongAnswer.Contains(button.answer))
                        {
                            sequence.Join(button.AnimateWrongAnswer());
                        }
                        else if (RingMultipleChoiceTextModel.RingData.SelectedAnswer.Contains(button.answer))
                        {
                            sequence.Join(button.AnimateCorrectAnswer());
                        }
                    }
                }


                // Joined so the lock-in wrong state starts one second after the answer animations.
                sequence.Join(lockInButton.WrongAnswer().SetDelay(1));

                // Together with the next interval, this is a 1.1 second pause before the missed
                // answers are shown.
                sequence.AppendInterval(1);

                sequence.AppendInterval(0.1f);

                // Reveals correct answers the player did not pick. For example, with Answers [A,C]
                // and selected [A,B], only C is visible, not Selected and correct, so only C gets
                // AnimateDisplayCorrectAnswer.
                foreach (var button in answerButtons)
                {
                    if (button.CurrentState != UIRingAnswerButton.State.Hidden && button.CurrentState != UIRingAnswerButton.State.Selected
                        && RingMultipleChoiceTextModel.RingData.Answers.Contains(button.answer))
                    {
                        sequence.Join(button.AnimateDisplayCorrectAnswer());
                    }
                }

                // Unlike the winner path, points here come from the current player's
                // CollectedPoints, not GameModel.CollectedPoints.
                sequence.AppendCallback(() =>
                {
                    uiPointsTab.UpdatePoints(currentPlayer.CollectedPoints);
                    ShowExplanation();
                });
            }
        }

        /// <summary>
        /// When time runs out, every visible button becomes non-interactable. Only the host
        /// submits, so the answer is sent once for the room.
        /// </summary>
        private void SendCloseTimesUpViewEvent()
        {
            foreach (var answerButton in answerButtons)
            {
                if (answerButton.CurrentState != UIRingAnswerButton.State.Hidden)
                {
                    answerButton.SetState(UIRingAnswerButton.State.NotIntractable);
                }
            }
            if (PhotonController.IsHost)
            {
                RingMultipleChoiceTextController.SubmitAnswer();
            }
        }

        /// <summary>
        /// Schedules the model's CompleteRingQuestion one second later through Unity's Invoke on
        /// the model.
        /// </summary>
        private void SendCloseExplanationViewEvent(bool isCorrectAnswer)
        {
            RingMultipleChoiceTextModel.Invoke("CompleteRingQuestion", 1f);
        }

        /// <summary>
        /// Waits two seconds, then rebuilds the view from RingData unless the question already
        /// completed. The skip and lock-in checks are independent, so both may fire. Each one stops
        /// the turn timer and schedules a model method by name.
        /// </summary>
        private void ReconnectEvent()
        {
            reconnectSequence = DOTween.Sequence();
            reconnectSequence.AppendInterval(2f).OnComplete(() =>
            {
                if (isCompleted || RingMultipleChoiceTextModel.RingData == null)
                {
                    return;
                }

                // Only redrawn when something is selected, so a fresh question keeps its default
                // buttons and disabled submit.
                if (RingMultipleChoiceTextModel.RingData.SelectedAnswer.Count > 0)
                {
                    RingQuestionUpdated();
                }

                for (int i = 0; i < RingMultipleChoiceTextModel.RingData.RemoveFiftyFiftyAssistAnswer.Count; i++)
                {
                    int index = answerButtons.FindIndex(x => x.answer == RingMultipleChoiceTextModel.RingData.RemoveFiftyFiftyAssistAnswer[i]);
                    answerButtons[index].SetState(UIRingAnswerButton.State.Hidden);
                }

                if (GameModel.gameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP])
                {
                    GameController?.StopTurnTimer();
                    RingMultipleChoiceTextModel.Invoke("SkipQuestionAssist", 0.1f);
                }

                if (RingMultipleChoiceTextModel.RingData.IsAnswersSelected)
                {
                    GameController?.StopTurnTimer();
                    RingMultipleChoiceTextModel.Invoke("RingDataUpdate", 2f);
                }
            });
        }

        #region - Handle Controller Events -

        /// <summary>
        /// Attached to every button's OnTapped in PopulateQuestion and passes the tapped option
        /// text to the controller. The buttons redraw when the model raises OnRingQuestionUpdated.
        /// </summary>
        public void AnswerTapped(string givenAnswer)
        {
            RingMultipleChoiceTextController.SelectAnswer(givenAnswer);
        }

        public override void ButtonSubmitTapped()
        {
            base.ButtonSubmitTapped();
            RingMultipleChoiceTextController.SubmitAnswer();
        }

        public override void ButtonFiftyFiftyAssistTapped()
        {
            base.ButtonFiftyFiftyAssistTapped();
            RingMultipleChoiceTextController.SelectFiftyFiftyAssist();
        }

        /// <summary>
        /// Does nothing when CanUseSkipAssist refuses. Otherwise every button is marked IsSelected
        /// after the controller is told.
        /// </summary>
        public override void ButtonSkipAssistTapped()
        {
            if (!CanUseSkipAssist())
            {
                return;
            }

            base.ButtonSkipAssistTapped();
            RingMultipleChoiceTextController.SelectSkipAssist();
            answerButtons.ForEach(x => x.IsSelected = true);
        }

        public override void ButtonExtraTimeAssistTapped()
        {
            base.ButtonExtraTimeAssistTapped();
            RingMultipleChoiceTextController.SelectExtraTimeAssist();
        }

        /// <summary>
        /// Leaving the room resets the controller and the award animations. Kill(true) jumps the
        /// result sequence to its end before killing it, while the reconnect sequence is simply
        /// stopped.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            RingMultipleChoiceTextController.Reset();
            AssistRewardAnimation.Reset();
            
            RingAwardView.Instance.Reset();
            sequence?.Kill(true);
            reconnectSequence?.Kill();
            // CancelInvoke here cancels only Invoke calls made on this component, not those
            // scheduled on the model.
            CancelInvoke();
        }
        /// <summary>
        /// Unlike the room-leave path, the result sequence is killed without completing it.
        /// </summary>
        protected override void KillSequences()
        {
            base.KillSequences();
            sequence?.Kill();
            reconnectSequence?.Kill();
            CancelInvoke();
        }

        /// <summary>
        /// On a host change, the result sequence is run to its end only when no answer has been
        /// locked in. Otherwise it is stopped where it is.
        /// </summary>
        private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
            AssistRewardAnimation.Reset();
            
            RingAwardView.Instance.Reset();
            sequence?.Kill(!IsAnswerAlreadySelected());
            CancelInvoke();
        }

        /// <summary>
        /// Treats missing RingData as not selected.
        /// </summary>
        protected override bool IsAnswerAlreadySelected()
        {
            return RingMultipleChoiceTextModel.RingData?.IsAnswersSelected ?? false;
        }

        /// <summary>
        /// Returns (IsWinner, IsTurnTimerRunning), both false when RingData is null.
        /// </summary>
        protected override (bool, bool) GetRingAnswerResult()
        {
            return (RingMultipleChoiceTextModel.RingData?.IsWinner ?? false, RingMultipleChoiceTextModel.RingData?.IsTurnTimerRunning ?? false);
        }

        #endregion - Handle Controller Events -
    }
}
