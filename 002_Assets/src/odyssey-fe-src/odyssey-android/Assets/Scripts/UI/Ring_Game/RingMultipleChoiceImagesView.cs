/*
 * Runs the screen for a ring question whose options are image buttons. While the view is visible
 * it listens to model and Photon room events, builds the buttons from the model's shuffled
 * options, and sends taps, submit and assist presses to the controller. It redraws whenever the
 * model raises its update, assist or ended events. Handlers added in ViewWillAppear are removed in
 * ViewWillDissappear, which then resets the controller. One DOTween sequence plays the intro and
 * the result, and a second one replays saved state after a reconnect; leaving the room or
 * KillSequences stops both.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.UI
{
    /// <summary>
    /// Meets IReconnectableView by reporting StateName to ReconnectController each time the view
    /// appears.
    /// </summary>
    public class RingMultipleChoiceImagesView : RingQuestionBaseView, IReconnectableView
    {
        [Header("Local")]
        public RingMultipleChoiceImagesModel RingMultipleChoiceImagesModel;
        public RingMultipleChoiceImagesController RingMultipleChoiceImagesController;

        /// <summary>
        /// ViewAppeared reads indexes 0 to 7, so at least eight buttons must be assigned.
        /// PopulateQuestion reads ShuffleOptions by the same index, so ShuffleOptions needs at
        /// least as many entries as there are buttons.
        /// </summary>
        [SerializeField] private List<UIRingImageButton> answerButtons;

        /// <summary>
        /// Holds both the intro and the result animation. Every place that rebuilds it kills the
        /// old one first, so tweens from one run never play under the next.
        /// </summary>
        private Sequence sequence;
        /// <summary>
        /// Holds the two second delay that replays saved state after a reconnect. Leaving the room
        /// and KillSequences kill it.
        /// </summary>
        private Sequence reconnectSequence;

        /// <summary>
        /// The fixed key that UpdateReconnectData stores, so a reconnect can tell that this view
        /// was showing.
        /// </summary>
        public string StateName => "RingMultipleChoiceImagesView";

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }
        
        public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
        {
            // This check runs before base.ViewWillAppear and before any subscription. With no ring
            // data the view hooks no events. The later -= calls in ViewWillDissappear still do no
            // harm, because removing a handler that was never added has no effect in C#.
            if (RingMultipleChoiceImagesModel.RingData == null)
            {
                Debug.LogError("[RingMultipleChoiceImagesView] RingData is null in ViewWillAppear");
                return;
            }

            base.ViewWillAppear(sourceView);

            RingMultipleChoiceImagesModel.OnRingQuestionUpdated += RingQuestionUpdated;
            RingMultipleChoiceImagesModel.OnRingQuestionEnded += RingQuestionEnded;
            RingMultipleChoiceImagesModel.OnCompleted += OnCompleted;

            RingMultipleChoiceImagesModel.OnRingDataUpdate += OnRingDataUpdate;
            RingMultipleChoiceImagesModel.OnSelectedFiftyFiftyAssist += OnSelectedFiftyFiftyAssist;
            RingMultipleChoiceImagesModel.OnUpdateFiftyFiftyAssistAmount += OnUpdateFiftyFiftyAssistAmount;
            RingMultipleChoiceImagesModel.OnSelectedExtraTimeAssist += OnSelectedExtraTimeAssist;
            RingMultipleChoiceImagesModel.OnUpdateExtraTimeAssistAmount += OnUpdateExtraTimeAssistAmount;
            RingMultipleChoiceImagesModel.OnSkipQuestionAssist += OnSkipQuestionAssist;
            RingMultipleChoiceImagesModel.OnUpdateSkipAssistAmount += OnUpdateSkipAssistAmount;

            // PhotonModel may be absent, so both the subscribe and the unsubscribe of room events
            // are guarded.
            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
            }
            
            if (RingMultipleChoiceImagesModel.RingData != null)
            {
                // Passes the question held in the nested RingData to the shared base setup.
                BaseInit(RingMultipleChoiceImagesModel.RingData.RingData.Question);
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            RingMultipleChoiceImagesModel.OnRingQuestionUpdated -= RingQuestionUpdated;
            RingMultipleChoiceImagesModel.OnRingQuestionEnded -= RingQuestionEnded;
            RingMultipleChoiceImagesModel.OnCompleted -= OnCompleted;

            RingMultipleChoiceImagesModel.OnRingDataUpdate -= OnRingDataUpdate;
            RingMultipleChoiceImagesModel.OnSelectedFiftyFiftyAssist -= OnSelectedFiftyFiftyAssist;
            RingMultipleChoiceImagesModel.OnUpdateFiftyFiftyAssistAmount -= OnUpdateFiftyFiftyAssistAmount;
            RingMultipleChoiceImagesModel.OnSelectedExtraTimeAssist -= OnSelectedExtraTimeAssist;
            RingMultipleChoiceImagesModel.OnUpdateExtraTimeAssistAmount -= OnUpdateExtraTimeAssistAmount;
            RingMultipleChoiceImagesModel.OnSkipQuestionAssist -= OnSkipQuestionAssist;
            RingMultipleChoiceImagesModel.OnUpdateSkipAssistAmount -= OnUpdateSkipAssistAmount;
            // PopulateQuestion adds one AnswerTapped handler per button, and this loop removes
            // them so taps cannot reach the controller after the view is gone.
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
            // The controller is reset only after every handler is removed, so a reset cannot
            // trigger a redraw of this view.
            RingMultipleChoiceImagesController.Reset();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (sequence != null)
            {
                sequence.Kill();
            }
            sequence = DOTween.Sequence();
            // Each button intro is joined at the start of the sequence with its own delay, 0.1s
            // apart. The order 0,4,1,5,2,6,3,7 alternates between the first and last four buttons,
            // so button 5 starts at 0.3s and button 7 at 0.7s.
            ShowAnimation(() =>
            {
                sequence.Join(answerButtons[0].InitAnimation().SetDelay(0f));
                sequence.Join(answerButtons[4].InitAnimation().SetDelay(0.1f));
                sequence.Join(answerButtons[1].InitAnimation().SetDelay(0.2f));
                sequence.Join(answerButtons[5].InitAnimation().SetDelay(0.3f));
                sequence.Join(answerButtons[2].InitAnimation().SetDelay(0.4f));
                sequence.Join(answerButtons[6].InitAnimation().SetDelay(0.5f));
                sequence.Join(answerButtons[3].InitAnimation().SetDelay(0.6f));
                sequence.Join(answerButtons[7].InitAnimation().SetDelay(0.7f));
            });
            // Submit starts disabled. PopulateQuestion and RingQuestionUpdated turn it on once
            // enough answers are picked.
            UpdateSubmitButtonState(false);
            // Schedules the delayed restore, then records this view as the current reconnect
            // state.
            ReconnectEvent();
            UpdateReconnectData();
        }

        public override void PopulateQuestion()
        {
            base.PopulateQuestion();
            if (RingMultipleChoiceImagesModel.RingData == null)
            {
                Debug.LogError("[RingMultipleChoiceImagesView] RingData is null in PopulateQuestion");
                return;
            }
            // Each button gets its shuffled option, a flag saying whether that option is in
            // Answers, and the audio controller. Button i always shows ShuffleOptions[i].
            for (int i = 0; i < answerButtons.Count; i++)
            {
                answerButtons[i].Init(RingMultipleChoiceImagesModel.RingData.ShuffleOptions[i], RingMultipleChoiceImagesModel.RingData.Answers.Contains(RingMultipleChoiceImagesModel.RingData.ShuffleOptions[i]), AudioController);
                answerButtons[i].OnTapped += AnswerTapped;
            }
            // Submit is enabled only when the number of selections equals the number of correct
            // answers. With two answers, one pick keeps it disabled and two picks enable it.
            UpdateSubmitButtonState(RingMultipleChoiceImagesModel.RingData.SelectedAnswer.Count == RingMultipleChoiceImagesModel.RingData.Answers.Count);
            RingMultipleChoiceImagesController.PopulatedQuestion();
        }

        void OnSelectedFiftyFiftyAssist()
        {
            // Each removed option must match some button's answer. FindIndex gives -1 when none
            // does, and indexing with that would throw.
            var removeOptions = RingMultipleChoiceImagesModel.RingData.RemoveFiftyFiftyAssistAnswer;

            for (int i = 0; i < removeOptions.Count; i++)
            {
                int index = answerButtons.FindIndex(x => x.answer == removeOptions[i]);
                answerButtons[index].SetState(UIRingImageButton.State.Hidden);
            }
            // The redraw runs after hiding, so hidden buttons keep their state and the submit
            // state is worked out again. It also plays the choice-tapped sound.
            RingQuestionUpdated();
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_HALFHALF).SetSelect();
            AssistRewardAnimation.ResultText.text = "50/50";
            AssistRewardAnimation.Animate(() =>
            {
                ManageAssistsGroup(false);
            });
        }
        
        void OnUpdateFiftyFiftyAssistAmount()
        {
            base.OnUpdateFiftyFiftyAssistAmount();
        }
        
        void OnSelectedExtraTimeAssist()
        {
            // CancelInvoke by name stops only a pending TurnTimeOut Invoke on PhotonController, so
            // the old time limit no longer ends the turn.
            PhotonController.CancelInvoke("TurnTimeOut");
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME).SetSelect();
            AssistRewardAnimation.ResultText.text = "+15s";
            AssistRewardAnimation.Animate(() =>
            {
                ManageAssistsGroup(false);
            });
            AudioController.PlayMusic("Ring Timer 60 (Louder)");
            AudioController.StopSound("Ring Timer Ending (Louder)");
        }
        
        void OnUpdateExtraTimeAssistAmount()
        {
            base.OnUpdateExtraTimeAssistAmount();
        }

        void OnSkipQuestionAssist()
        {
            // Every button is marked selected and submit is disabled, so no further answer can be
            // picked or sent once skip is in progress.
            answerButtons.ForEach(x => x.IsSelected = true);
            UpdateSubmitButtonState(false);
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_SKIP).SetSelect();
            AssistRewardAnimation.ResultText.text = I2.Loc.LocalizationManager.GetTranslation("SKIP");
            // After the reward animation the question is skipped, and the model's
            // CompleteRingQuestion runs two seconds later through Unity's Invoke on the model.
            AssistRewardAnimation.Animate(() =>
            {
                SkipQuestion();
                ManageAssistsGroup(false);
                RingMultipleChoiceImagesModel.Invoke("CompleteRingQuestion", 2f);
            });
            AudioController.StopSound("Ring Timer Ending (Louder)");
        }
        
        void OnUpdateSkipAssistAmount()
        {
            base.OnUpdateSkipAssistAmount();
        }

        public override void RingQuestionUpdated()
        {
            base.RingQuestionUpdated();
            AudioController.PlaySound(Constants.SFX_RING_QUESTION_CHOICE_TAPPED);
            // Hidden buttons are left alone. Every other button shows Selected if its answer is in
            // SelectedAnswer, and Default otherwise.
            foreach (var item in answerButtons)
            {
                if (item.CurrentState != UIRingImageButton.State.Hidden)
                {
                    if (RingMultipleChoiceImagesModel.RingData.SelectedAnswer.Contains(item.answer))
                    {
                        item.SetState(UIRingImageButton.State.Selected);
                    }
                    else
                    {
                        item.SetState(UIRingImageButton.State.Default);
                    }
                }
            }
            UpdateSubmitButtonState(RingMultipleChoiceImagesModel.RingData.SelectedAnswer.Count == RingMultipleChoiceImagesModel.RingData.Answers.Count);
        }

        public override void RingQuestionEnded()
        {
            base.RingQuestionEnded();
            // Looked up once here and captured by the callbacks below. List.Find returns null when
            // no player matches PlayerId.
            Player currentPlayer = GameModel.GameData.Players.Find(x => x.UserId == RingMultipleChoiceImagesModel.RingData.PlayerId);

            if (sequence != null)
            {
                sequence.Kill();
            }
            // The result plays in this order: lock-in animation, a 1.5s pause, the reveal sound,
            // and then the winner or wrong branch.
            sequence = DOTween.Sequence();
            //Play Transition Animation
            sequence.Append(lockInButton.AnswerSelected());
            sequence.AppendInterval(1.5f);
            sequence.AppendCallback(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_ANSWER_REVEAL);
            });
            if (RingMultipleChoiceImagesModel.RingData.IsWinner)
            {
                //Correct Question
                VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);
                sequence.AppendCallback(() =>
                {
                    answerButtons.ForEach(x => x.SetState(UIRingImageButton.State.Default));
                });
                // DOTween's Join puts each tween at the start time of the last added item. So all
                // correct-answer animations start together with the callback that resets the
                // buttons to Default.
                for (int i = 0; i < RingMultipleChoiceImagesModel.RingData.SelectedAnswer.Count; i++)
                {
                    int index = answerButtons.FindIndex(x => x.answer == RingMultipleChoiceImagesModel.RingData.SelectedAnswer[i]);
                    sequence.Join(answerButtons[index].AnimateCorrectAnswer());
                }
                sequence.AppendCallback(() =>
                {
                    uiGenius.AnimateCorrectAnswer();
                });
                sequence.AppendCallback(() =>
                {
                    lockInButton.AnswerCorrect();
                    AudioController.PlaySound("Ring Correct Answer");
                }).SetDelay(1);
                // Holds for three seconds after the correct-answer feedback before the award chain
                // starts.
                sequence.AppendInterval(3);
                sequence.AppendCallback(() =>
                {
                    // A pre-question bonus adds the assists-awarded animation in front of the ring
                    // award. After that both paths match: update the footer rings, play the
                    // rings-won count, then in a points game show the points earned before the
                    // explanation.
                    if (RingMultipleChoiceImagesModel.RingData.IsPreQuestionBonus)
                    {
                        AssistsAwardedView.Instance.AnimateView(() =>
                        {
                            RingAwardView.Instance.AnimateView(() =>
                            {
                                footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                                ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);
                                if (GameModel.GameData.GameType == Game.Type.Points)
                                {
                                    PointsEarnedView.Instance.Animate(RingMultipleChoiceImagesModel.RingData.PointsToEarn, () =>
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
                    }
                    else
                    {
                        RingAwardView.Instance.AnimateView(() =>
                        {
                            footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                            ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);
                            if (GameModel.GameData.GameType == Game.Type.Points)
                            {
                                PointsEarnedView.Instance.Animate(RingMultipleChoiceImagesModel.RingData.PointsToEarn, () =>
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
                // The wrong and correct animations below are joined to the callback that plays the
                // wrong-answer feedback, so they all play at once.
                sequence.AppendInterval(0.1f);
                sequence.AppendCallback(() =>
                {
                    uiGenius.AnimateWrongAnswer();
                });
                // Button states are read when the sequence is built, not when it plays. A picked
                // answer found in SelectedWrongAnswer shakes as wrong, and a picked answer not
                // found there shows as correct.
                foreach (var item in answerButtons)
                {
                    if (item.CurrentState != UIRingImageButton.State.Hidden)
                    {
                        if (RingMultipleChoiceImagesModel.RingData.SelectedWrongAnswer.Contains(item.answer))
                        {
                            sequence.Join(item.AnimateWrongAnswer());
                        }
                        else if (RingMultipleChoiceImagesModel.RingData.SelectedAnswer.Contains(item.answer))
                        {
                            sequence.Join(item.AnimateCorrectAnswer());
                        }
                    }
                }
                sequence.Join(lockInButton.WrongAnswer().SetDelay(0.5f));
                sequence.AppendInterval(1f);
                sequence.AppendInterval(0.1f);
                // After about 1.1s, correct answers that are visible but not in the Selected state
                // are revealed, showing the player what they missed.
                foreach (var item in answerButtons)
                {
                    if (item.CurrentState != UIRingImageButton.State.Hidden && item.CurrentState != UIRingImageButton.State.Selected)
                    {
                        if (RingMultipleChoiceImagesModel.RingData.Answers.Contains(item.answer))
                        {
                            sequence.Join(item.AnimateDisplayCorrectAnswer());
                        }
                    }
                }
                sequence.AppendCallback(() =>
                {
                    // This branch refreshes points from the current player's own total, while the
                    // winner branch uses GameModel.CollectedPoints.
                    uiPointsTab.UpdatePoints(currentPlayer.CollectedPoints);
                    ShowExplanation();
                });
            }
        }

        /// <summary>
        /// Once time is up, every visible button is locked. Only the host calls SubmitAnswer, so
        /// one submission is made for the room.
        /// </summary>
        void SendCloseTimesUpViewEvent()
        {
            foreach (var item in answerButtons)
            {
                if (item.CurrentState != UIRingImageButton.State.Hidden)
                {
                    item.SetState(UIRingImageButton.State.NotIntractable);
                }
            }
            if (PhotonController.IsHost)
            {
                RingMultipleChoiceImagesController.SubmitAnswer();
            }
        }
        
        /// <summary>
        /// The isCorrectAnswer argument is not used here. The model completes the question one
        /// second after the explanation closes.
        /// </summary>
        void SendCloseExplanationViewEvent(bool isCorrectAnswer)
        {
            RingMultipleChoiceImagesModel.Invoke("CompleteRingQuestion", 1f);
        }

        public override void OnCompleted()
        {
            base.OnCompleted();
        }

        /// <summary>
        /// Two seconds after appearing, unless the question is done or the data is gone, this
        /// replays state that a reconnect would have lost: selections, hidden fifty-fifty options,
        /// a skip already used, or answers already locked in.
        /// </summary>
        void ReconnectEvent()
        {
            reconnectSequence = DOTween.Sequence();

            reconnectSequence.AppendInterval(2).OnComplete(() =>
            {
                if (isCompleted || RingMultipleChoiceImagesModel.RingData == null)
                {
                    return;
                }
                if (RingMultipleChoiceImagesModel.RingData.SelectedAnswer.Count > 0)
                {
                    RingQuestionUpdated();
                }
                for (int i = 0; i < RingMultipleChoiceImagesModel.RingData.RemoveFiftyFiftyAssistAnswer.Count; i++)
                {
                    int index = answerButtons.FindIndex(x => x.answer == RingMultipleChoiceImagesModel.RingData.RemoveFiftyFiftyAssistAnswer[i]);
                    answerButtons[index].SetState(UIRingImageButton.State.Hidden);
                }
                // A skip already used on this question stops the turn timer and replays the skip
                // through the model 0.1s later. The locked-in check below can also fire, and its
                // RingDataUpdate runs two seconds later.
                if (GameModel.gameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP])
                {
                    GameController?.StopTurnTimer();
                    RingMultipleChoiceImagesModel.Invoke("SkipQuestionAssist", 0.1f);
                }
                if (RingMultipleChoiceImagesModel.RingData.IsAnswersSelected)
                {
                    GameController?.StopTurnTimer();
                    RingMultipleChoiceImagesModel.Invoke("RingDataUpdate", 2f);
                }
            });
        }

        /// <summary>
        /// Only forwards the tap. Button states change in RingQuestionUpdated when the model raises
        /// OnRingQuestionUpdated.
        /// </summary>
        public void AnswerTapped(string givenAnswer)
        {
            RingMultipleChoiceImagesController.SelectAnswer(givenAnswer);
        }

        public override void ButtonSubmitTapped()
        {
            base.ButtonSubmitTapped();
            RingMultipleChoiceImagesController.SubmitAnswer();
        }

        public override void ButtonFiftyFiftyAssistTapped()
        {
            base.ButtonFiftyFiftyAssistTapped();
            RingMultipleChoiceImagesController.SelectFiftyFiftyAssist();
        }
        
        public override void ButtonSkipAssistTapped()
        {
            // The guard comes before the base call, so a refused skip has no side effects at all.
            if (!CanUseSkipAssist())
            {
                return;
            }
            base.ButtonSkipAssistTapped();
            RingMultipleChoiceImagesController.SelectSkipAssist();
            // Marks every button selected at once, before the model's skip event comes back, so no
            // answer can be tapped in between.
            answerButtons.ForEach(x => x.IsSelected = true);
        }

        public override void ButtonExtraTimeAssistTapped()
        {
            base.ButtonExtraTimeAssistTapped();
            RingMultipleChoiceImagesController.SelectExtraTimeAssist();
        }
        
        /// <summary>
        /// Leaving the room resets the controller, the assist reward and the ring award. Kill(true)
        /// moves the result sequence to its end before killing it. CancelInvoke stops pending
        /// Invoke calls on this view only, not ones scheduled on the model.
        /// </summary>
        void OnLeftRoomSuccessEvent()
        {
            RingMultipleChoiceImagesController.Reset();
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            if (sequence != null)
            {
                sequence.Kill(true);
            }
            if (reconnectSequence != null)
            {
                reconnectSequence.Kill();
            }
            CancelInvoke();
        }
        
        protected override void KillSequences()
        {
            base.KillSequences();
            if (sequence != null)
            {
                sequence.Kill();
            }
            if (reconnectSequence != null)
            {
                reconnectSequence.Kill();
            }
            CancelInvoke();
        }
        
        /// <summary>
        /// When the host changes, the result sequence is moved to its end if no answer was locked
        /// in. Otherwise it is only stopped where it is.
        /// </summary>
        void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            if (sequence != null)
            {
                sequence.Kill(!IsAnswerAlreadySelected());
            }
            CancelInvoke();
        }

        protected override bool IsAnswerAlreadySelected()
        {
            // Counts as not selected when there is no ring data.
            return RingMultipleChoiceImagesModel.RingData?.IsAnswersSelected ?? false;
        }

        protected override (bool, bool) GetRingAnswerResult()
        {
            // Returns whether the player won and whether the turn timer is running. Both are false
            // when there is no ring data.
            return (RingMultipleChoiceImagesModel.RingData?.IsWinner ?? false, RingMultipleChoiceImagesModel.RingData?.IsTurnTimerRunning ?? false);
        }
    }
}
