/*
 * Runs a drag-and-order ring question: on appearing it subscribes to model, drag-component and
 * Photon events, fills the drag component from the shuffled options and slides the drop areas in
 * from off screen. Player drops set the submit button state and are passed to the controller, and
 * submit, assists and time-outs also go through the controller. When the model reports the
 * question ended, one DOTween sequence reveals right and wrong answers and then chains the award
 * and points animations into the explanation. A delayed reconnect pass restores drops, a used skip
 * assist or an already-submitted answer, and ViewWillDissappear removes every handler
 * ViewWillAppear added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.UI
{
    /// <summary>
    /// Implements IReconnectableView through StateName and UpdateReconnectData, which registers
    /// that name with ReconnectController each time the view appears.
    /// </summary>
    public class RingDragAndOrderView : RingQuestionBaseView, IReconnectableView
    {
        [Header("Local")]
        public RingDragAndOrderModel RingDragAndOrderModel;
        public RingDragAndOrderController RingDragAndOrderController;

        /// <summary>
        /// Each root is moved 5000 units left in ViewWillAppear and tweened back to local x = 0 in
        /// ViewAppeared.
        /// </summary>
        [SerializeField]
        private List<RectTransform> dropRootRects = new List<RectTransform>();

        [SerializeField]
        private UIDragAndOrder dragAndOrder;
        [SerializeField]
        private Canvas canvas;

        /// <summary>
        /// Answer-reveal sequence built in RingQuestionEnded; it is killed before each rebuild and
        /// by the room-leave, host-change and KillSequences paths.
        /// </summary>
        private Sequence sequence;
        /// <summary>
        /// Two-second delay sequence from ReconnectEvent, killed alongside the reveal sequence.
        /// </summary>
        private Sequence reconnectSequence;

        public string StateName { get { return "RingDragAndOrderView"; } }

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
        {
            // Returning here skips base.ViewWillAppear and every subscription below; the matching
            // removals in ViewWillDissappear are then harmless, because removing a handler that
            // was never added does nothing to a C# event.
            if (RingDragAndOrderModel.RingData == null)
            {
                Debug.LogError("[RingDragAndOrderView] RingData is null in ViewWillAppear");
                return;
            }
            base.ViewWillAppear(sourceView);
            RingDragAndOrderModel.OnRingQuestionUpdated += RingQuestionUpdated;
            RingDragAndOrderModel.OnRingQuestionEnded += RingQuestionEnded;
            RingDragAndOrderModel.OnCompleted += OnCompleted;
            RingDragAndOrderModel.OnRingDataUpdate += OnRingDataUpdate;
            RingDragAndOrderModel.OnSelectedExtraTimeAssist += OnSelectedExtraTimeAssist;
            RingDragAndOrderModel.OnUpdateExtraTimeAssistAmount += OnUpdateExtraTimeAssistAmount;
            RingDragAndOrderModel.OnSkipQuestionAssist += OnSkipQuestionAssist;
            RingDragAndOrderModel.OnUpdateSkipAssistAmount += OnUpdateSkipAssistAmount;

            dragAndOrder.OnUpdateDropedOptions += OnUpdateDropedOptions;
            dragAndOrder.OnSetDropedOptions += OnSetDropedOptions;

            // Photon events are hooked only when a PhotonModel is present, and are unhooked under
            // the same check.
            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
            }
            if (RingDragAndOrderModel.RingData != null)
            {
                BaseInit(RingDragAndOrderModel.RingData.RingData.Question);
            }

            DisableFiftyFiftyAssist();
            // The offset is relative to the current x, so a root at x = 0 starts at -5000 and the
            // ViewAppeared tween brings it back to 0 over 0.3 s.
            foreach (var rootRect in dropRootRects)
            {
                rootRect.localPosition = new Vector3(rootRect.localPosition.x - 5000.0f, rootRect.localPosition.y);
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            RingDragAndOrderModel.OnRingQuestionUpdated -= RingQuestionUpdated;
            RingDragAndOrderModel.OnRingQuestionEnded -= RingQuestionEnded;
            RingDragAndOrderModel.OnCompleted -= OnCompleted;
            RingDragAndOrderModel.OnRingDataUpdate -= OnRingDataUpdate;
            RingDragAndOrderModel.OnSelectedExtraTimeAssist -= OnSelectedExtraTimeAssist;
            RingDragAndOrderModel.OnUpdateExtraTimeAssistAmount -= OnUpdateExtraTimeAssistAmount;
            RingDragAndOrderModel.OnSkipQuestionAssist -= OnSkipQuestionAssist;
            RingDragAndOrderModel.OnUpdateSkipAssistAmount -= OnUpdateSkipAssistAmount;
            dragAndOrder.OnUpdateDropedOptions -= OnUpdateDropedOptions;
            dragAndOrder.OnSetDropedOptions -= OnSetDropedOptions;
            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
                PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
                PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
                PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
            }
            // Reveal animators on both drag options and drop areas are disabled, the font size is
            // reset and the controller is reset, so the next question starts from a clean state.
            foreach (var drag in dragAndOrder.DragOptions)
            {
                drag.DisableRevealAnimator();
            }
            foreach (var drop in dragAndOrder.DropArea)
            {
                drop.DisableRevealAnimator();
            }
            textSizeUpdater.ResetFontSize();
            RingDragAndOrderController.Reset();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The choices sound, the option animations and the drop-area slide-in all wait until
            // the base show animation has finished.
            ShowAnimation(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_CHOICES_IN);
                foreach (var drag in dragAndOrder.DragOptions)
                {
                    drag.InitAnimation();
                }
                foreach (var drop in dragAndOrder.DropArea)
                {
                    drop.InitAnimation();
                }
                foreach (var rootRect in dropRootRects)
                {
                    rootRect.DOLocalMoveX(0.0f, 0.3f);
                }
            });
            // Starts the two-second reconnect check on every appearance, then records this view's
            // state name for reconnects.
            ReconnectEvent();
            UpdateReconnectData();
        }

        public override void PopulateQuestion()
        {
            base.PopulateQuestion();
            if (RingDragAndOrderModel.RingData == null)
            {
                Debug.LogError("[RingDragAndOrderView] RingData is null in PopulateQuestion");
                return;
            }
            // The flag is true if at least one shuffled option contains a superscript or
            // subscript, and it is passed straight to dragAndOrder.Init.
            bool isSuperScript = RingDragAndOrderModel.RingData.ShuffleDragOptions.Any(x => x.ContainsSuperscriptOrSubscript());
            // The question's Options list passed here is the same list RingQuestionEnded later
            // compares, index by index, against the model's DropOptions.
            dragAndOrder.Init(RingDragAndOrderModel.RingData.ShuffleDragOptions, null, RingDragAndOrderModel.RingData.RingData.Options, canvas, AudioController, PhotonController, isSuperScript);
            textSizeUpdater.UpdateFontSize();
            // Submit starts disabled; it is enabled only when a drop update reports no -1 values.
            SubmitButton.SetState(UIButton.State.Disable);
            RingDragAndOrderController.PopulatedQuestion();
        }

        private void OnSelectedExtraTimeAssist()
        {
            // Cancels any pending Invoke of "TurnTimeOut" on PhotonController before the added
            // time is shown.
            PhotonController.CancelInvoke("TurnTimeOut");
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME).SetSelect();
            DisableFiftyFiftyAssist();
            AssistRewardAnimation.ResultText.text = "+15s";
            AssistRewardAnimation.Animate(() =>
            {
                ManageAssistsGroup(false);
            });
            AudioController.PlayMusic("Ring Timer 60 (Louder)");
            AudioController.StopSound("Ring Timer Ending (Louder)");
        }

        /// <summary>
        /// Only forwards to the base method, so that the model event has a handler in this class to
        /// add and remove.
        /// </summary>
        private void OnUpdateExtraTimeAssistAmount()
        {
            base.OnUpdateExtraTimeAssistAmount();
        }

        private void OnSkipQuestionAssist()
        {
            // Input is locked and submit is disabled at once, before the reward animation finishes
            // and the skip takes effect.
            dragAndOrder.SetDisableState();
            UpdateSubmitButtonState(false);
            UpdateAssists();
            uiAssists.GetAssist(Constants.ASSIST_SKIP).SetSelect();
            DisableFiftyFiftyAssist();
            AssistRewardAnimation.ResultText.text = LocalizationManager.GetTranslation("SKIP", true, 0, true, false, null, null, true);
            // Only after the reward animation does the question skip, with the model's
            // CompleteRingQuestion invoked by name 2 s later.
            AssistRewardAnimation.Animate(() =>
            {
                SkipQuestion();
                ManageAssistsGroup(false);
                RingDragAndOrderModel.Invoke("CompleteRingQuestion", 2f);
            });
            AudioController.StopSound("Ring Timer Ending (Louder)");
        }

        private void OnUpdateSkipAssistAmount()
        {
            base.OnUpdateSkipAssistAmount();
        }

        /// <summary>
        /// A value of -1 marks a slot that is still empty: {"a": 0, "b": -1} keeps submit disabled,
        /// and {"a": 0, "b": 1} enables it. The full map is then passed to the controller.
        /// </summary>
        private void OnUpdateDropedOptions(Dictionary<string, int> dropOptions)
        {
            var containsMinusOne = dropOptions.Values.Contains(-1);
            SubmitButton.SetState(containsMinusOne ? UIButton.State.Disable : UIButton.State.Normal);
            RingDragAndOrderController.UpdateDropOption(dropOptions);
        }

        /// <summary>
        /// Same submit gating as OnUpdateDropedOptions, but the map is not passed to the
        /// controller.
        /// </summary>
        private void OnSetDropedOptions(Dictionary<string, int> dropOptions)
        {
            var containsMinusOne = dropOptions.Values.Contains(-1);
            SubmitButton.SetState(containsMinusOne ? UIButton.State.Disable : UIButton.State.Normal);
        }

        public override void RingQuestionUpdated()
        {
            base.RingQuestionUpdated();
            // Pushes the model's current DropOptions into the drag component so the shown order
            // matches the shared state.
            dragAndOrder.UpdateAnswers(RingDragAndOrderModel.RingData.DropOptions.ToList());
        }

        public override void RingQuestionEnded()
        {
            base.RingQuestionEnded();
            // Input is locked before the reveal; currentPlayer is captured here for the callbacks
            // that run later.
            dragAndOrder.SetDisableState();

            Player currentPlayer = GameModel.GameData.Players.Find(x => x.UserId == RingDragAndOrderModel.RingData.PlayerId);

            // Kill(false) stops the old sequence without completing it, so its pending callbacks
            // do not run.
            if (sequence != null)
            {
                sequence.Kill(false);
            }
            sequence = DOTween.Sequence();
            // Common opening: the lock-in animation, a 1.5 s pause, then the reveal sound.
            sequence.Append(lockInButton.AnswerSelected());
            sequence.AppendInterval(1.5f);
            sequence.AppendCallback(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_ANSWER_REVEAL);
            });
            // Winner path: the ring video is loaded, and every drag option plays its correct
            // animation in parallel, because Join runs each tween alongside the previous item.
            if (RingDragAndOrderModel.RingData.IsWinner)
            {
                VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);
                sequence.AppendInterval(0.1f);
                foreach (var drag in dragAndOrder.DragOptions)
                {
                    sequence.Join(drag.AnimateCorrectAnswer());
                }
                sequence.AppendCallback(() =>
                {
                    uiGenius.AnimateCorrectAnswer();
                });
                
                sequence.AppendCallback(() =>
                {
                    lockInButton.AnswerCorrect();
                    AudioController.PlaySound("Ring Correct Answer");
                }).SetDelay(1f);

                // Holds 3 s on the correct state before the award chain.
                sequence.AppendInterval(3f);
                
                sequence.AppendCallback(() =>
                {
                    // A pre-question bonus adds the assists-awarded animation before the ring
                    // award; both branches then update the earned rings and, in Points games only,
                    // show the points earned before the explanation.
                    if (RingDragAndOrderModel.RingData.IsPreQuestionBonus)
                    {
                        AssistsAwardedView.Instance.AnimateView(() =>
                        {
                            RingAwardView.Instance.AnimateView(() =>
                            {
                                footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
                                ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);
                                if (GameModel.GameData.GameType == Game.Type.Points)
                                {
                                    PointsEarnedView.Instance.Animate(RingDragAndOrderModel.RingData.PointsToEarn, () =>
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
                                PointsEarnedView.Instance.Animate(RingDragAndOrderModel.RingData.PointsToEarn, () =>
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
                // Loser path: for each index i whose DropOptions[i] is not null, the drag option
                // with Id i animates correct when Options[i] equals DropOptions[i], and wrong
                // otherwise. With Options ["A","B","C"] and DropOptions ["A","C",null], Id 0 is
                // shown correct, Id 1 wrong and Id 2 is skipped.
                sequence.AppendInterval(0.1f);
                sequence.AppendCallback(() =>
                {
                    uiGenius.AnimateWrongAnswer();
                });
                for (int i = 0; i < RingDragAndOrderModel.RingData.RingData.Options.Count; i++)
                {
                    if (RingDragAndOrderModel.RingData.DropOptions[i] != null)
                    {
                        if (RingDragAndOrderModel.RingData.RingData.Options[i] == RingDragAndOrderModel.RingData.DropOptions[i])
                        {
                            sequence.Join(dragAndOrder.DragOptions.Find(x => x.dragAndDropData.Id == i).AnimateCorrectAnswer());
                        }
                        else
                        {
                            sequence.Join(dragAndOrder.DragOptions.Find(x => x.dragAndDropData.Id == i).AnimateWrongAnswer());
                        }
                    }
                }
                // The wrong-answer lock-in tween runs in parallel with a 1 s delay, followed by
                // 1.1 s of intervals.
                sequence.Join(lockInButton.WrongAnswer().SetDelay(1f));
                sequence.AppendInterval(1f);
                sequence.AppendInterval(0.1f);
                sequence.AppendCallback(() =>
                {
                    // The reorder happens when the sequence plays, but the IsCorrect filter in the
                    // loop below is read while the sequence is being built.
                    dragAndOrder.SwapToCorrectOrder();
                });
                foreach (var drag in dragAndOrder.DragOptions)
                {
                    if (!drag.dragAndDropData.IsCorrect)
                    {
                        sequence.Join(drag.AnimateDisplayCorrectAnswer());
                    }
                }
                sequence.AppendInterval(3f);
                sequence.AppendCallback(() =>
                {
                    // This path updates the points tab from currentPlayer.CollectedPoints, while
                    // the winner path uses GameModel.CollectedPoints.
                    uiPointsTab.UpdatePoints(currentPlayer.CollectedPoints);
                    ShowExplanation();
                });
            }
        }

        /// <summary>
        /// When time is up, every client locks input, but only the host client submits the answer.
        /// </summary>
        private void SendCloseTimesUpViewEvent()
        {
            dragAndOrder.SetDisableState();
            if (PhotonController.IsHost)
                RingDragAndOrderController.SubmitAnswer();
        }

        /// <summary>
        /// Completes the question on the model 1 s after the explanation closes, whatever the
        /// answer result was.
        /// </summary>
        private void SendCloseExplanationViewEvent(bool isCorrectAnswer)
        {
            RingDragAndOrderModel.Invoke("CompleteRingQuestion", 1f);
        }

        /// <summary>
        /// Two seconds after the view appears, the state is rebuilt unless the question is
        /// completed or there is no data. Saved drops are reapplied, and submit stays disabled
        /// while any saved drop is null or empty. A skip assist already used on this question is
        /// replayed, and if answers were already selected, RingDataUpdate is scheduled 2 s later
        /// with the turn timer stopped.
        /// </summary>
        private void ReconnectEvent()
        {
            reconnectSequence = DOTween.Sequence();
            reconnectSequence.AppendInterval(2).OnComplete(() =>
            {
                if (isCompleted || RingDragAndOrderModel.RingData == null)
                {
                    return;
                }

                if (RingDragAndOrderModel.RingData.DropOptions.Length > 0)
                {
                    RingQuestionUpdated();
                    bool isNull = RingDragAndOrderModel.RingData.DropOptions.Any(x => string.IsNullOrEmpty(x));
                    SubmitButton.SetState(isNull ? UIButton.State.Disable : UIButton.State.Normal);
                }

                if (GameModel.gameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP])
                {
                    GameController?.StopTurnTimer();
                    RingDragAndOrderModel.Invoke("SkipQuestionAssist", 0.1f);
                }
                
                if (RingDragAndOrderModel.RingData.IsAnswersSelected)
                {
                    GameController?.StopTurnTimer();
                    RingDragAndOrderModel.Invoke("RingDataUpdate", 2f);
                }
            });
        }

        public override void ButtonSubmitTapped()
        {
            base.ButtonSubmitTapped();
            // The base handler runs first, then the controller submits the current drop order.
            RingDragAndOrderController.SubmitAnswer();
        }

        public override void ButtonSkipAssistTapped()
        {
            // When the skip assist cannot be used, nothing happens: no base call, controller call
            // or input lock.
            if (!CanUseSkipAssist())
            {
                return;
            }

            base.ButtonSkipAssistTapped();
            RingDragAndOrderController.SelectSkipAssist();
            dragAndOrder.SetDisableState();
        }

        public override void ButtonExtraTimeAssistTapped()
        {
            base.ButtonExtraTimeAssistTapped();
            RingDragAndOrderController.SelectExtraTimeAssist();
        }

        /// <summary>
        /// After leaving the room the reveal sequence is completed rather than just stopped, and
        /// CancelInvoke clears only the Invokes scheduled on this view.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            RingDragAndOrderController.Reset();
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            sequence?.Kill(true);
            reconnectSequence?.Kill();
            CancelInvoke();
        }

        /// <summary>
        /// Unlike the room-leave path, this kills both sequences without completing them.
        /// </summary>
        protected override void KillSequences()
        {
            base.KillSequences();
            sequence?.Kill();
            reconnectSequence?.Kill();
            CancelInvoke();
        }

        /// <summary>
        /// On a host change the reveal sequence is completed before it is killed only when no
        /// answer has been selected yet; otherwise it is stopped where it is.
        /// </summary>
        private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
            AssistRewardAnimation.Reset();
            RingAwardView.Instance.Reset();
            if (sequence != null)
            {
                var skipSequence = !IsAnswerAlreadySelected();
                sequence.Kill(skipSequence);
            }
            CancelInvoke();
        }

        protected override bool IsAnswerAlreadySelected()
        {
            // Reports false when there is no RingData.
            return RingDragAndOrderModel.RingData?.IsAnswersSelected ?? false;
        }

        /// <summary>
        /// The turn-timer flag is read only when RingData is a RingGameDataBase; with null data
        /// both values are false.
        /// </summary>
        protected override (bool, bool) GetRingAnswerResult()
        {
            return (
                isWinner: RingDragAndOrderModel.RingData?.IsWinner ?? false,
                isTurnTimerRunning: (RingDragAndOrderModel.RingData as RingGameDataBase)?.IsTurnTimerRunning ?? false
            );
        }
    }
}
