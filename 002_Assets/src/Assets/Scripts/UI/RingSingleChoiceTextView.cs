/*
 * Drives the on-screen single-choice ring question for one turn. While the view is shown, it
 * listens to events from its model and from the network model. It builds answer buttons from the
 * ring data and sends taps and assist presses to the controller, while model events set the
 * buttons' visual states. When the question ends, one DOTween sequence reveals the answer and then
 * plays either the ring and points award chain or the correct-answer display, ending with the
 * explanation. Two seconds after appearing, a reconnect pass restores the selection, the hidden
 * options, the skip and the submitted state. Every subscription made in ViewWillAppear is removed
 * in ViewWillDissappear, so the two must stay paired.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using UIToolkit.UI;

namespace Meldaren.UI
{
    public class RingSingleChoiceTextView : RingQuestionBaseView, IReconnectableView
    {
        /// <summary>
        /// UpdateReconnectData records this key with ReconnectController every time the view
        /// appears.
        /// </summary>
        public string StateName => "RingSingleChoiceTextView";

        [Header("Local")]
        public RingSingleChoiceTextModel RingSingleChoiceTextModel;
        public RingSingleChoiceTextController RingSingleChoiceTextController;

        [SerializeField] private List<UIRingAnswerButton> answerButtons;

        /// <summary>
        /// Reveal sequence built in RingQuestionEnded. It is killed before each rebuild, and also
        /// by KillSequences, the left-room handler and the host-update handler.
        /// </summary>
        private Sequence sequence;
        /// <summary>
        /// Created by ReconnectEvent from ViewAppeared. It is killed by KillSequences and by the
        /// left-room handler.
        /// </summary>
        private Sequence reconnectSequence;

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            // Returns before base.ViewWillAppear and before any subscription, so a view without
            // ring data stays unwired. Unsubscribing later is harmless, because removing a
            // delegate that was never added does nothing.
            if (RingSingleChoiceTextModel.RingData == null)
            {
                Debug.LogError("[RingSingleChoiceTextView] RingData is null in ViewWillAppear");
                return;
            }
            
            base.ViewWillAppear(sourceView);
            RingSingleChoiceTextModel.OnRingQuestionUpdated += RingQuestionUpdated;
            RingSingleChoiceTextModel.OnRingQuestionEnded += RingQuestionEnded;
            RingSingleChoiceTextModel.OnCompleted += OnCompleted;
            
            RingSingleChoiceTextModel.OnRingDataUpdate += OnRingDataUpdate;
            
            RingSingleChoiceTextModel.OnSelectedFiftyFiftyAssist += OnSelectedFiftyFiftyAssist;
            RingSingleChoiceTextModel.OnUpdateFiftyFiftyAssistAmount += OnUpdateFiftyFiftyAssistAmount;
            
            RingSingleChoiceTextModel.OnSelectedExtraTimeAssist += OnSelectedExtraTimeAssist;
            RingSingleChoiceTextModel.OnUpdateExtraTimeAssistAmount += OnUpdateExtraTimeAssistAmount;
            
            RingSingleChoiceTextModel.OnSkipQuestionAssist += OnSkipQuestionAssist;
            RingSingleChoiceTextModel.OnUpdateSkipAssistAmount += OnUpdateSkipAssistAmount;

            // The network model may be absent. These four subscriptions are guarded the same way
            // when they are removed.
            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
            }

            if (RingSingleChoiceTextModel.RingData != null)
            {
                BaseInit(RingSingleChoiceTextModel.RingData.RingData.Question);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            ShowAnimation(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_CHOICES_IN);
                
                foreach (var button in answerButtons)
                {
                    button.InitAnimation();
                }
            });

            // Submit starts disabled. RingQuestionUpdated enables it only once the model holds a
            // non-empty SelectedAnswer.
            UpdateSubmitButtonState(false);
            // Schedules the delayed state-restore pass, which bails out if the question is already
            // completed.
            ReconnectEvent();
            UpdateReconnectData();
        }


        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            RingSingleChoiceTextModel.OnRingQuestionUpdated -= RingQuestionUpdated;
            RingSingleChoiceTextModel.OnRingQuestionEnded -= RingQuestionEnded;
            RingSingleChoiceTextModel.OnCompleted -= OnCompleted;
            
            RingSingleChoiceTextModel.OnRingDataUpdate -= OnRingDataUpdate;

            RingSingleChoiceTextModel.OnSelectedFiftyFiftyAssist -= OnSelectedFiftyFiftyAssist;
            RingSingleChoiceTextModel.OnUpdateFiftyFiftyAssistAmount -= OnUpdateFiftyFiftyAssistAmount;

            RingSingleChoiceTextModel.OnSelectedExtraTimeAssist -= OnSelectedExtraTimeAssist;
            RingSingleChoiceTextModel.OnUpdateExtraTimeAssistAmount -= OnUpdateExtraTimeAssistAmount;
            
            RingSingleChoiceTextModel.OnSkipQuestionAssist -= OnSkipQuestionAssist;
            RingSingleChoiceTextModel.OnUpdateSkipAssistAmount -= OnUpdateSkipAssistAmount;

            // PopulateQuestion adds these tap handlers each time it runs. Without this removal, a
            // later populate would stack a second handler and each tap would call SelectAnswer
            // twice.
            foreach (UIRingAnswerButton optionButton in answerButtons)
            {
                optionButton.OnTapped -= AnswerTapped;
            }

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
            }
            textSizeUpdater.ResetFontSize();

            foreach (var button in answerButtons)
            {
                button.DisableRevealAnimator();
            }
            // Controller state is reset only after every handler is detached, so a reset cannot
            // trigger callbacks on this view.
            RingSingleChoiceTextController.Reset();
        }

        public override void PopulateQuestion()
        {
            base.PopulateQuestion();
            
            if (RingSingleChoiceTextModel.RingData == null)
            {
                Debug.LogError("[RingSingleChoiceTextView] RingData is null in PopulateQuestion");
                return;
            }
            
            // Computed once across all options, so every button gets the same
            // superscript/subscript flag and the options render consistently.
            bool containsSuperscriptOrSubscript = RingSingleChoiceTextModel.RingData.RingData.Options.Any(option => option.ContainsSuperscriptOrSubscript());
            
            for (int i = 0; i < answerButtons.Count; i++)
            {
                // Buttons and options are paired by index, so Options needs at least as many
                // entries as answerButtons. A button is marked correct when its ButtonName equals
                // Answer[0] as text; for example, Answer[0] of 2 marks the button named "2".
                answerButtons[i].Init(RingSingleChoiceTextModel.RingData.RingData.Options[i], RingSingleChoiceTextModel.RingData.RingData.Answer[0].ToString() == answerButtons[i].ButtonName, containsSuperscriptOrSubscript, AudioController);
                answerButtons[i].OnTapped += AnswerTapped;
            }
            
            RingSingleChoiceTextController.PopulatedQuestion();
            textSizeUpdater.UpdateFontSize();
        }

        private void OnSelectedFiftyFiftyAssist()
        {
            // Each listed value must match some button's answer, because the Find result is used
            // without a null check.
            var removeOptions = RingSingleChoiceTextModel.RingData.RemoveFiftyFiftyAssistAnswer;
            for (int i = 0; i < removeOptions.Count; i++)
            {
                Debug.Log($"RemoveOptions :: {removeOptions[i]}");
                    
               var answer = answerButtons.Find(x => x.answer == removeOptions[i]);
               answer.SetState(UIRingAnswerButton.State.Hidden);
            }

            // Re-applies the selection to the buttons that remain visible, so a selected option
            // that survives 50/50 stays highlighted.
            RingQuestionUpdated();
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_HALFHALF).SetSelect();
            AssistRewardAnimation.ResultText.text = "50/50";
            // The assist group collapses only after the reward animation finishes.
            AssistRewardAnimation.Animate(()=>ManageAssistsGroup(false));
        }
        
        private void OnUpdateFiftyFiftyAssistAmount()
        {
            base.OnUpdateFiftyFiftyAssistAmount();
        }

        private void OnSelectedExtraTimeAssist()
        {
            // stop timer           
            PhotonController.CancelInvoke("TurnTimeOut");
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME).SetSelect();
            AssistRewardAnimation.ResultText.text = "+15s";
            AssistRewardAnimation.Animate(()=>ManageAssistsGroup(false));
            // Switches back to the normal timer music and stops the ending cue that may already be
            // playing.
            AudioController.PlayMusic("Ring Timer 60 (Louder)");
                    AudioController.StopSound("Ring Timer Ending (Louder)");
        }
        
        private void OnUpdateExtraTimeAssistAmount()
        {
            base.OnUpdateExtraTimeAssistAmount();
        }

        private void OnSkipQuestionAssist()
        {
            // Every button gets IsSelected before submit is disabled, the same blanket step used
            // in RingQuestionEnded and ButtonSkipAssistTapped.
            answerButtons.ForEach(x => x.IsSelected = true);
            UpdateSubmitButtonState(false);
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_SKIP).SetSelect();
            AssistRewardAnimation.ResultText.text = LocalizationManager.GetTranslation("SKIP");
            AssistRewardAnimation.Animate(()=>
                {
                    SkipQuestion();
                    ManageAssistsGroup(false);
                    // Unity Invoke on the model component completes the question 2 s after the
                    // reward animation callback. nameof keeps the method name in step with
                    // renames.
                    RingSingleChoiceTextModel.Invoke(nameof(RingSingleChoiceTextModel.CompleteRingQuestion), 2f);
                });
            AudioController.StopSound("Ring Timer Ending (Louder)");

        }

        private void OnUpdateSkipAssistAmount()
        {
            base.OnUpdateSkipAssistAmount();
        }
        
        public override void RingQuestionUpdated()
        {
            base.RingQuestionUpdated();
            AudioController.PlaySound(Constants.SFX_RING_QUESTION_CHOICE_TAPPED);
            
            // Hidden buttons, the ones removed by 50/50, are skipped so they never come back. Each
            // other button becomes Selected if its answer equals SelectedAnswer, otherwise
            // Default. For example, with A hidden and B chosen, B is Selected, the rest are
            // Default and submit is enabled.
            foreach (var optionButton in answerButtons)
            {
                if (optionButton.CurrentState == UIRingAnswerButton.State.Hidden) continue;
                if (RingSingleChoiceTextModel.RingData.SelectedAnswer == optionButton.answer) {
                    optionButton.SetState(UIRingAnswerButton.State.Selected);
                    continue;
                }
                optionButton.SetState(UIRingAnswerButton.State.Default);
            }
            UpdateSubmitButtonState(!string.IsNullOrEmpty(RingSingleChoiceTextModel.RingData.SelectedAnswer));
        }
        
        public override void RingQuestionEnded()
        {
            base.RingQuestionEnded();
            Debug.Log($"RingQuestionEnded - Answers {answerButtons.Count}");
            answerButtons.ForEach(x => x.IsSelected = true);
            // The turn's player must be in GameData.Players, since the result is dereferenced at
            // once and again inside the award callbacks.
            var currentPlayer = GameModel.GameData.Players.Find(x => x.UserId == RingSingleChoiceTextModel.RingData.PlayerId);
            Debug.Log($"RingQuestionEnded - currentPlayer {currentPlayer.UserId}");
            // Yields -1 when nothing was chosen, for instance on a time-out. The winner branch
            // indexes with it directly, while the wrong branch guards on an empty SelectedAnswer.
            var selectedAnswerIndex = answerButtons.FindIndex(x => x.answer == RingSingleChoiceTextModel.RingData.SelectedAnswer);
            Debug.Log($"RingQuestionEnded - selectedAnswerIndex {selectedAnswerIndex}");
            // Kills the previous reveal so two reveals never run over the same buttons at once.
            if (sequence != null)
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();
            // Order of the reveal: lock-in animation, a 1.5 s pause, the reveal sound, then the
            // winner or wrong branch.
            sequence.Append(lockInButton.AnswerSelected());
            sequence.AppendInterval(1.5f);

            sequence.AppendCallback(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_ANSWER_REVEAL);
            });
            
            if (RingSingleChoiceTextModel.RingData.IsWinner)
            {
                VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);
                sequence.Append(answerButtons[selectedAnswerIndex].AnimateCorrectAnswer());
                
                sequence.AppendCallback(() => uiGenius.AnimateCorrectAnswer());
                // AppendCallback returns the sequence itself, so SetDelay(1f) here sets a start
                // delay on the whole sequence rather than spacing out this callback.
                sequence.AppendCallback(() =>
                    {
                        lockInButton.AnswerCorrect();
                        AudioController.PlaySound("Ring Correct Answer");
                    })
                    .SetDelay(1f);
                
                // A 3 s pause follows before the award views start.
                sequence.AppendInterval(3f);
                sequence.AppendCallback(delegate
                {
                    // A pre-question bonus puts the assists-awarded view in front of the ring
                    // award. Both paths then update the footer rings and play the rings-won count.
                    // In Points games they animate the points before the explanation; other game
                    // types go straight to the explanation.
                    if(RingSingleChoiceTextModel.RingData.IsPreQuestionBonus)
                    {
                        AssistsAwardedView.Instance.AnimateView(() =>
                        {
                            RingAwardView.Instance.AnimateView(() =>
                            {
                                footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                                ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);
                                if (GameModel.GameData.GameType == Game.Type.Points)
                                {
                                    PointsEarnedView.Instance.Animate(RingSingleChoiceTextModel.RingData.PointsToEarn,
                                        () =>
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
                                PointsEarnedView.Instance.Animate(RingSingleChoiceTextModel.RingData.PointsToEarn, () =>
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
                sequence.AppendCallback(() => uiGenius.AnimateWrongAnswer());
                // The chosen button animates as wrong only when an answer exists, because
                // selectedAnswerIndex is -1 otherwise.
                if (!string.IsNullOrEmpty(RingSingleChoiceTextModel.RingData.SelectedAnswer))
                {
                    sequence.Append(answerButtons[selectedAnswerIndex].AnimateWrongAnswer());
                }
                
                // Join runs the lock-in wrong animation alongside the previous step, with its own
                // 1 s delay on that tween.
                sequence.Join(lockInButton.WrongAnswer().SetDelay(1));
                
                sequence.AppendInterval(1f);
                sequence.Append(answerButtons[RingSingleChoiceTextModel.RingData.RingData.Answer[0]]
                    .AnimateDisplayCorrectAnswer());
                
                sequence.AppendCallback(() =>
                {
                    // On a wrong answer, the points tab shows the turn player's CollectedPoints,
                    // while the winner path uses GameModel.CollectedPoints.
                    uiPointsTab.UpdatePoints(currentPlayer.CollectedPoints);
                    ShowExplanation();
                });
            }
        }

        private void SendCloseTimesUpViewEvent()
        {
            foreach (var optionButton in answerButtons)
            {
                // When time is up, every still-visible button is locked, and hidden ones keep
                // their Hidden state.
                if(optionButton.CurrentState == UIRingAnswerButton.State.Hidden) continue;
                optionButton.SetState(UIRingAnswerButton.State.NotIntractable);
            }
            
            // Only the host submits, so the room sends one submission for the time-out rather than
            // one per client.
            if (PhotonController.IsHost)
            {
                RingSingleChoiceTextController.SubmitAnswer();
            }
        }

        private void SendCloseExplanationViewEvent(bool isCorrectAnswer)
        {
            // Completion is scheduled 1 s later whether or not the answer was correct.
            RingSingleChoiceTextModel.Invoke(nameof(RingSingleChoiceTextModel.CompleteRingQuestion), 1f);
        }

        private void ReconnectEvent()
        {
            reconnectSequence = DOTween.Sequence();
            reconnectSequence.AppendInterval(2f).OnComplete(() =>
            {
                // Runs 2 s after appearing. It skips the restore once the question is completed or
                // the data is gone.
                if (isCompleted || RingSingleChoiceTextModel.RingData == null)
                    return;
                
                if (!string.IsNullOrEmpty(RingSingleChoiceTextModel.RingData.SelectedAnswer))
                {
                    RingQuestionUpdated();
                }
                
                // Re-hides the options removed by 50/50, with the same rule that every listed
                // value must match a button.
                for (int i = 0; i < RingSingleChoiceTextModel.RingData.RemoveFiftyFiftyAssistAnswer.Count; i++)
                {
                    var answer = answerButtons.Find(x =>
                        x.answer == RingSingleChoiceTextModel.RingData.RemoveFiftyFiftyAssistAnswer[i]);
                    answer.SetState(UIRingAnswerButton.State.Hidden);
                }
            
                // The Assists lookup needs ASSIST_SKIP as a key. A used skip stops the turn timer
                // and replays SkipQuestionAssist 0.1 s later.
                if(GameModel.gameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP])
                {
                    GameController?.StopTurnTimer();
                    RingSingleChoiceTextModel.Invoke(nameof(RingSingleChoiceTextModel.SkipQuestionAssist), 0.1f);
                }
                // Already-submitted answers also stop the timer and re-run RingDataUpdate after 2
                // s. This check is independent of the skip check, so both can fire.
                if (RingSingleChoiceTextModel.RingData.IsAnswersSelected)
                {
                    GameController?.StopTurnTimer();
                    RingSingleChoiceTextModel.Invoke(nameof(RingSingleChoiceTextModel.RingDataUpdate), 2f);
                }
            });
        }
        
        public void AnswerTapped(string givenAnswer)
        {
            // Changes no button state here; RingQuestionUpdated is what restyles the buttons.
            RingSingleChoiceTextController.SelectAnswer(givenAnswer);
        }

        public override void ButtonSubmitTapped()
        {
            base.ButtonSubmitTapped();
            RingSingleChoiceTextController.SubmitAnswer();
        }
        
        public override void ButtonFiftyFiftyAssistTapped()
        {
            base.ButtonFiftyFiftyAssistTapped();
            RingSingleChoiceTextController.SelectFiftyFiftyAssist();
        }
        
        public override void ButtonSkipAssistTapped()
        {
            // The guard runs before the base handler, so a refused skip leaves the base assist
            // logic untouched.
            if(!CanUseSkipAssist()) return;
            
            base.ButtonSkipAssistTapped();
            RingSingleChoiceTextController.SelectSkipAssist();
            answerButtons.ForEach(x => x.IsSelected = true);
        }
        
        public override void ButtonExtraTimeAssistTapped()
        {
            base.ButtonExtraTimeAssistTapped();
            RingSingleChoiceTextController.SelectExtraTimeAssist();
        }

        private void OnLeftRoomSuccessEvent()
        {
            RingSingleChoiceTextController.Reset();
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            // Kill(true) completes the reveal sequence before killing it, while the reconnect
            // sequence is killed where it stands.
            if(sequence != null) sequence.Kill(true);
            if(reconnectSequence != null) reconnectSequence.Kill();
            // Cancels only the Invoke calls pending on this view's own component.
            base.CancelInvoke();
        }

        protected override void KillSequences()
        {
            base.KillSequences();
            if(sequence != null) sequence.Kill();
            if(reconnectSequence != null) reconnectSequence.Kill();
            base.CancelInvoke();
        }
        
        private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            // Completes the reveal when no answer has been submitted yet and kills it in place
            // when one has. For example, with IsAnswersSelected true, Kill(false) is called.
            if(sequence != null) sequence.Kill(!IsAnswerAlreadySelected());
            base.CancelInvoke();
        }
        
        protected override bool IsAnswerAlreadySelected() 
        {
            // Missing ring data counts as not selected.
            return RingSingleChoiceTextModel.RingData?.IsAnswersSelected ?? false;
        }
        
        protected override (bool, bool) GetRingAnswerResult()
        {
            // With no ring data, the result is (false, false).
            return (
                isWinner: RingSingleChoiceTextModel.RingData?.IsWinner ?? false,
                isRunning: RingSingleChoiceTextModel.RingData?.IsTurnTimerRunning ?? false
            );
        }
    }
}
