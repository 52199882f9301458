/*
 * Runs the drag-and-match ring question. On appear it resets option visibility, subscribes to the
 * model, Photon and drag-component events, and initialises the shared question base; on disappear
 * it undoes those subscriptions and resets the controller. After the show animation it plays the
 * shuffle animation, and a reconnect check replays saved state two seconds later. Drops made on
 * the drag component go to the controller. The model's question-ended event builds one DOTween
 * reveal sequence, which on a win chains the assists-awarded, ring award and points views before
 * the explanation. Leaving the room, a host change and KillSequences stop the sequences and the
 * Invoke calls pending on this view.
 */
using System.Linq;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.UI
{
	public class RingDragAndMatchView : RingQuestionBaseView, IReconnectableView
	{
		[Header("Local")]
		public RingDragAndMatchModel RingDragAndMatchModel;

		public RingDragAndMatchController RingDragAndMatchController;

		[SerializeField]
		private UIDragAndMatch dragAndMatch;
		[SerializeField]
		private Canvas canvas;

		[SerializeField]
		private UIDragAndMatchAnswersAnimation shufflingAnimation;
		[SerializeField]
		private CanvasGroup dragOptionsCanvasGroup;

		private Sequence sequence;
		private Sequence reconnectSequence;

		/// <summary>
		/// This key is stored through ReconnectController so a reconnect can bring the player back
		/// to this view.
		/// </summary>
		public string StateName { get => "RingDragAndMatchView"; }
		
		public void UpdateReconnectData()
		{
			ReconnectController.Instance.SetReconnectState(StateName);
		}

		public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
		{
			// Returns before base.ViewWillAppear and before any subscription, so a view without
			// data stays unwired; the later unsubscriptions in ViewWillDissappear do nothing for
			// handlers that were never added.
			if (RingDragAndMatchModel.RingData == null)
			{
				Debug.LogError("[RingDragAndMatchView] RingData is null in ViewWillAppear");
				return;
			}

			base.ViewWillAppear(sourceView);

			// The shuffle overlay starts invisible and the real drag options are active until
			// ViewAppeared's show animation starts the shuffle.
			shufflingAnimation.SetUIDragAndMatchAnswersCanvasAlpha(0f);
			dragOptionsCanvasGroup.alpha = 1f;
			foreach (var option in dragAndMatch.DragOptions)
			{
				option.Root.SetActive(true);
			}

			RingDragAndMatchModel.OnRingQuestionUpdated += RingQuestionUpdated;
			RingDragAndMatchModel.OnRingQuestionEnded += RingQuestionEnded;

			RingDragAndMatchModel.OnCompleted += OnCompleted;
			RingDragAndMatchModel.OnRingDataUpdate += OnRingDataUpdate;

			RingDragAndMatchModel.OnSelectedExtraTimeAssist += OnSelectedExtraTimeAssist;
			RingDragAndMatchModel.OnUpdateExtraTimeAssistAmount += OnUpdateExtraTimeAssistAmount;

			RingDragAndMatchModel.OnSkipQuestionAssist += OnSkipQuestionAssist;
			RingDragAndMatchModel.OnUpdateSkipAssistAmount += OnUpdateSkipAssistAmount;

			dragAndMatch.OnUpdateDropedOptions += OnUpdateMatchOptions;

			// PhotonModel may be unassigned, so network events are wired only when it is present;
			// ViewWillDissappear uses the same guard.
			if (PhotonModel != null)
			{
				PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
				PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;

				PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
				PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
			}

			if (RingDragAndMatchModel.RingData != null)
			{
				BaseInit(RingDragAndMatchModel.RingData.RingData.Question);
			}

			// 50/50 is unsupported in this ring type — never let a shared
			// question-assist selection highlight this ring's 50/50 button.
			DisableFiftyFiftyAssist();
		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();

			RingDragAndMatchModel.OnRingQuestionUpdated -= RingQuestionUpdated;
			RingDragAndMatchModel.OnRingQuestionEnded -= RingQuestionEnded;

			RingDragAndMatchModel.OnCompleted -= OnCompleted;
			RingDragAndMatchModel.OnRingDataUpdate -= OnRingDataUpdate;

			RingDragAndMatchModel.OnSelectedExtraTimeAssist -= OnSelectedExtraTimeAssist;
			RingDragAndMatchModel.OnUpdateExtraTimeAssistAmount -= OnUpdateExtraTimeAssistAmount;

			RingDragAndMatchModel.OnSkipQuestionAssist -= OnSkipQuestionAssist;
			RingDragAndMatchModel.OnUpdateSkipAssistAmount -= OnUpdateSkipAssistAmount;

			dragAndMatch.OnUpdateDropedOptions -= OnUpdateMatchOptions;

			if (PhotonModel != null)
			{
				PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
				PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;

				PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
				PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
			}

			foreach (var item in dragAndMatch.DropArea)
				item.DisableRevealAnimator();

			foreach (var item in dragAndMatch.DragOptions)
				item.DisableRevealAnimator();

			textSizeUpdater.ResetFontSize();

			// Reactivates the shuffle animation object so it is active for the next appearance.
			shufflingAnimation.gameObject.SetActive(true);
			RingDragAndMatchController.Reset();
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			ShowAnimation(() =>
			{
				AudioController.PlaySound(Constants.SFX_RING_QUESTION_CHOICES_IN);
				foreach (var option in dragAndMatch.DragOptions)
					option.InitAnimation();

				foreach (var option in dragAndMatch.DropArea)
					option.InitAnimation();

				AnimateShuffling();
			});

			// Starts right away rather than inside the show callback, so its two-second timer
			// counts from the appearance.
			ReconnectEvent();
			UpdateReconnectData();
			UpdateSubmitButtonState(true);
		}

		private void AnimateShuffling()
		{
			// The real drag options are hidden while the shuffle plays and are reactivated in its
			// completion callback.
			foreach (var option in dragAndMatch.DragOptions)
				option.Root.SetActive(false);
			// Uses the same superscript/subscript check as PopulateQuestion, and the result is
			// passed to the shuffle as well.
			bool hasSuperscriptOrSubscript = RingDragAndMatchModel.RingData.DragOptions.Any(text => text.ContainsSuperscriptOrSubscript())
											|| RingDragAndMatchModel.RingData.DropOptions.Any(text => text.ContainsSuperscriptOrSubscript());

			shufflingAnimation.Show(RingDragAndMatchModel.RingData.MatchOptions.ToList(), RingDragAndMatchModel.RingData.DropOptions, RingDragAndMatchModel.RingData.RingData.Options, AudioController, hasSuperscriptOrSubscript, () =>
			{
				foreach (var option in dragAndMatch.DragOptions)
					option.Root.SetActive(true);
			});
		}

		private void OnUpdateMatchOptions(System.Collections.Generic.Dictionary<string, int> dropOptions)
		{
			RingDragAndMatchController.UpdateMatchOption(dropOptions);
		}

		public override void PopulateQuestion()
		{
			base.PopulateQuestion();

			if (RingDragAndMatchModel.RingData == null)
			{
				Debug.LogError("[RingDragAndMatchView] RingData is null in PopulateQuestion");
				return;
			}

			bool hasSuperscriptOrSubscript = RingDragAndMatchModel.RingData.DragOptions.Any(text => text.ContainsSuperscriptOrSubscript())
											|| RingDragAndMatchModel.RingData.DropOptions.Any(text => text.ContainsSuperscriptOrSubscript());

			dragAndMatch.Init(RingDragAndMatchModel.RingData.DragOptions, RingDragAndMatchModel.RingData.DropOptions, RingDragAndMatchModel.RingData.RingData.Options, canvas, AudioController, PhotonController, hasSuperscriptOrSubscript);
			textSizeUpdater.UpdateFontSize();
			// The controller is notified only after the drag component is initialised and the
			// fonts are sized.
			RingDragAndMatchController.PopulatedQuestion();
		}

		private void OnSelectedExtraTimeAssist()
		{
			// Cancels the TurnTimeOut Invoke pending on PhotonController, then restarts the timer
			// music and stops the ending sound.
			PhotonController.CancelInvoke("TurnTimeOut");
			UpdateAssists();
			uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME).SetSelect();
			DisableFiftyFiftyAssist();
			AssistRewardAnimation.ResultText.text = "+15s";
			AssistRewardAnimation.Animate(() => { ManageAssistsGroup(false); });
			AudioController.PlayMusic("Ring Timer 60 (Louder)");
			AudioController.StopSound("Ring Timer Ending (Louder)");
		}

		private void OnUpdateExtraTimeAssistAmount()
		{
			base.OnUpdateExtraTimeAssistAmount();
		}

		private void OnSkipQuestionAssist()
		{
			// Dragging and submit are turned off at once. After the reward animation the question
			// is skipped, and the model's CompleteRingQuestion runs 2 s later through Invoke.
			dragAndMatch.SetDisableState();
			UpdateSubmitButtonState(false);
			UpdateAssists();
			uiAssists.GetAssist(Constants.ASSIST_SKIP).SetSelect();
			DisableFiftyFiftyAssist();
			AssistRewardAnimation.ResultText.text = I2.Loc.LocalizationManager.GetTranslation("SKIP");
			AssistRewardAnimation.Animate(() =>
			{
				SkipQuestion();
				ManageAssistsGroup(false);
				RingDragAndMatchModel.Invoke("CompleteRingQuestion", 2);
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
			dragAndMatch.UpdateAnswers(RingDragAndMatchModel.RingData.MatchOptions);
		}

		public override void RingQuestionEnded()
		{
			base.RingQuestionEnded();

			dragAndMatch.SetDisableState();

			// The player is matched by the ring data's PlayerId and is captured by the win and
			// loss callbacks below.
			var currentPlayer = GameModel.GameData.Players.Find(x => x.UserId == RingDragAndMatchModel.RingData.PlayerId);

			if (sequence != null)
			{
				sequence.Kill();
			}
			// An earlier reveal sequence is killed, so a repeated end event restarts the reveal
			// instead of running it twice.
			sequence = DOTween.Sequence();

			// Shared start of the timeline: the lock-in animation, a 1.5 s pause, then the reveal
			// sound.
			sequence.Append(lockInButton.AnswerSelected());
			sequence.AppendInterval(1.5f);
			sequence.AppendCallback(() =>
			{
				AudioController.PlaySound(Constants.SFX_RING_QUESTION_ANSWER_REVEAL);
			});

			if (RingDragAndMatchModel.RingData.IsWinner)
			{
				// Starts loading the ring video as soon as the win is known, so
				// RingAwardView.AnimateView may later find it Loaded instead of Loading.
				VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);

				sequence.AppendInterval(.1f);
				// Join runs every option's correct-answer animation in parallel with the 0.1 s
				// interval appended just before.
				foreach (var answer in dragAndMatch.DragOptions)
					sequence.Join(answer.AnimateCorrectAnswer());

				sequence.AppendCallback(() =>
				{
					uiGenius.AnimateCorrectAnswer();
				});

				sequence.AppendCallback(() =>
				{
					lockInButton.AnswerCorrect();
					AudioController.PlaySound("Ring Correct Answer");
				}).SetDelay(1f);
				sequence.AppendInterval(3);

				sequence.AppendCallback(() =>
				{
					// Pre-question bonus wins show the assists-awarded view first. Both branches
					// then run the same ring award, ring count, points and explanation chain, and
					// Points games animate the points before the explanation.
					if (RingDragAndMatchModel.RingData.IsPreQuestionBonus)
					{
						AssistsAwardedView.Instance.AnimateView(() =>
						{
							RingAwardView.Instance.AnimateView(() =>
							{
								footer.Rings.UpdateEarnedRings(currentPlayer, GameModel.GameData.TargetedRings);
								ringsWonAnimation.Play(currentPlayer.CollectedRings.Count);

								if (GameModel.GameData.GameType == Data.Game.Type.Points)
								{
									PointsEarnedView.Instance.Animate(RingDragAndMatchModel.RingData.PointsToEarn, () =>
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

							if (GameModel.GameData.GameType == Data.Game.Type.Points)
							{
								PointsEarnedView.Instance.Animate(RingDragAndMatchModel.RingData.PointsToEarn, () =>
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
				sequence.AppendInterval(.1f);
				sequence.AppendCallback(() =>
				{
					uiGenius.AnimateWrongAnswer();
				});

				// On a loss every option is coloured correct or wrong in parallel.
				foreach (var answer in dragAndMatch.DragOptions)
				{
					// Toggle correct/incorrect colors first
					if (answer.dragAndDropData.IsCorrect)
						sequence.Join(answer.AnimateCorrectAnswer());
					else
						sequence.Join(answer.AnimateWrongAnswer());
				}

				// The lock-in wrong-answer animation joins with a 1 s delay; after that come 1 + 1
				// + 0.1 s of pauses before the options swap into the correct order.
				sequence.Join(lockInButton.WrongAnswer().SetDelay(1));
				sequence.AppendInterval(1);

				// Then swap items after the color has been shown for a short moment
				sequence.AppendInterval(1f);
				sequence.AppendInterval(.1f);
				sequence.AppendCallback(() =>
				{
					dragAndMatch.SwapToCorrectOrder();
				});

				// Don't override the final color when swapping
				foreach (var answer in dragAndMatch.DragOptions)
				{
					if (!answer.dragAndDropData.IsCorrect)
						sequence.Join(answer.AnimateDisplayCorrectAnswer());
				}

				sequence.AppendCallback(() =>
				{
					// The loss path reads the player's own CollectedPoints rather than
					// GameModel.CollectedPoints.
					uiPointsTab.UpdatePoints(currentPlayer.CollectedPoints);
					ShowExplanation();
				});
			}
		}

		private void SendCloseTimesUpViewEvent()
		{
			dragAndMatch.SetDisableState();

			// Every client stops dragging when time runs out, but only the host submits the
			// answer.
			if (PhotonController.IsHost)
			{
				RingDragAndMatchController.SubmitAnswer();
			}
		}

		private void SendCloseExplanationViewEvent(bool isCorrectAnswer)
		{
			// The isCorrectAnswer flag is ignored; the model completes the question 1 s after the
			// explanation closes.
			RingDragAndMatchModel.Invoke("CompleteRingQuestion", 1);
		}

		private void ReconnectEvent()
		{
			reconnectSequence = DOTween.Sequence();
			// Two seconds after appearing, unless the question is completed or the data is gone,
			// this replays saved matches, reapplies a skip assist flagged on the current question,
			// and reloads the ring data if answers were already selected. The last two cases stop
			// the turn timer first.
			reconnectSequence.AppendInterval(2).OnComplete(() =>
			{
				if (isCompleted || RingDragAndMatchModel.RingData == null)
					return;

				if (RingDragAndMatchModel.RingData.MatchOptions.Length != 0)
				{
					RingQuestionUpdated();
					dragAndMatch.DropOptionsUpdate(RingDragAndMatchModel.RingData.MatchOptions);
				}

				if (GameModel.gameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP])
				{
					GameController?.StopTurnTimer();
					RingDragAndMatchModel.Invoke("SkipQuestionAssist", 0.1f);
				}

				if (RingDragAndMatchModel.RingData.IsAnswersSelected)
				{
					GameController?.StopTurnTimer();
					RingDragAndMatchModel.Invoke("RingDataUpdate", 2f);
				}
			});
		}

		public override void ButtonSubmitTapped()
		{
			base.ButtonSubmitTapped();

			RingDragAndMatchController.SubmitAnswer();
		}

		public override void ButtonSkipAssistTapped()
		{
			// Returns before base handling, so when the skip can't be used neither the base class
			// nor the controller sees the tap.
			if (!CanUseSkipAssist())
				return;

			base.ButtonSkipAssistTapped();
			RingDragAndMatchController.SelectSkipAssist();

			dragAndMatch.SetDisableState();
		}

		public override void ButtonExtraTimeAssistTapped()
		{
			base.ButtonExtraTimeAssistTapped();

			RingDragAndMatchController.SelectExtraTimeAssist();
		}

		private void OnLeftRoomSuccessEvent()
		{
			RingDragAndMatchController.Reset();
			AssistRewardAnimation.Reset();
			RingAwardView.Instance.Reset();

			if (sequence != null)
			{
				// Kill(true) completes the reveal sequence and fires its remaining callbacks;
				// CancelInvoke then drops Invoke calls scheduled on this view, not those scheduled
				// on the model.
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

			if (sequence != null) sequence.Kill();
			if (reconnectSequence != null) reconnectSequence.Kill();

			CancelInvoke();
		}

		private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
		{
			AssistRewardAnimation.Reset();
			RingAwardView.Instance.Reset();

			if (sequence != null)
			{
				// The sequence is completed only if no answer has been selected yet; otherwise it
				// stops where it is.
				sequence.Kill(!IsAnswerAlreadySelected());
			}

			CancelInvoke();
		}

		protected override bool IsAnswerAlreadySelected()
		{
			// Null ring data counts as no answer selected.
			return RingDragAndMatchModel.RingData?.IsAnswersSelected ?? false;
		}

		protected override (bool, bool) GetRingAnswerResult()
		{
			// Returns the winner flag and the turn-timer flag, and both are false when RingData is
			// null.
			return (RingDragAndMatchModel.RingData?.IsWinner ?? false, ((RingGameDataBase)RingDragAndMatchModel.RingData)?.IsTurnTimerRunning ?? false);
		}
	}
}
