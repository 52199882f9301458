/*
 * Popup shown after an answer, with the question's hint, a correctness percentage bar,
 * like/dislike buttons and a Next button. The answer-result handler is attached for the object's
 * whole lifetime, so the result is recorded even while the view is hidden. The timeout, close,
 * leave-room, disconnect and host-change handlers are attached only while the view is visible, and
 * all of them call AnimateHide, which closes through segueClose. Next sends the close request and
 * logs the chosen feedback. Show and hide share one DOTween sequence, and each one kills whatever
 * is running.
 */
using System.Collections;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class ExplanationView : UIView
	{
		public GameModel GameModel;
		public PhotonModel PhotonModel;
		public PhotonController PhotonController;
		public AudioController AudioController;

		[SerializeField] private QuestionStatisticsModel questionStatistics;
		[SerializeField] private UIThumbsButtons uiThumbsButtons;
		[SerializeField] private TMP_Text explanation;
		[SerializeField] private TMP_Text buttonNextLabel;
		[SerializeField] private UISegue segueClose;
		[SerializeField] private UIPercentageBar correctnessPercentageBar;
		[SerializeField] private CanvasGroup background;
		[SerializeField] private RectTransform popupRect;
		[SerializeField] private AnimationCurve popupCurve;
		[SerializeField] private AnimationCurve hideCurve;
		[SerializeField] private CanvasGroup nextButtonCanvasGroup;
		[SerializeField] private UIArrowsAnimation arrowsAnimation;

		/// <summary>
		/// Written by the answer-result event. It is read when Init picks the button label and when
		/// Next is tapped, so the label matches only if the result arrived before appearance.
		/// </summary>
		private bool wasCorrectAnswer;
		private Sequence sequence;
		/// <summary>
		/// Reset to NON_VISIBLE on every Init. The last like or dislike tap wins and is logged on
		/// Next.
		/// </summary>
		private QuestionFeedbackType questionFeedback;

		void Start()
		{
			PhotonModel.SendAnswerResultEvent += SendAnswerResultEvent;
		}

		void OnDestroy()
		{
			PhotonModel.SendAnswerResultEvent -= SendAnswerResultEvent;
		}

		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);

			Debug.Log("ExplanationView -> sourceView " + sourceView?.name);

			PhotonModel.TurnTimeOutEvent += OnTimeOut;
			PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
			PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected += OnServerDisconnected;
			PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
			uiThumbsButtons.OnLikeTapped += OnLikeTapped;
			uiThumbsButtons.OnDislikeTapped += OnDislikeTapped;
			Init();
		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();

			PhotonModel.TurnTimeOutEvent -= OnTimeOut;
			PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
			PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected -= OnServerDisconnected;
			PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
			uiThumbsButtons.OnLikeTapped -= OnLikeTapped;
			uiThumbsButtons.OnDislikeTapped -= OnDislikeTapped;
			// Killing and then re-initializing leaves the arrows at their start state for the next
			// appearance.
			arrowsAnimation.KillAnimation();
			arrowsAnimation.Init();
			correctnessPercentageBar.KillAnimation();
		}

		private void Init()
		{
			uiThumbsButtons.Init();

			explanation.text = GameModel.GameData.CurrentQuestion.Hint;

			QuestionData currentQuestion = GameModel.GameData.CurrentQuestion;
			explanation.text = currentQuestion.Hint;
			// A correct answer labels the button as next question; otherwise it names the next
			// player's turn.
			buttonNextLabel.text = I2.Loc.LocalizationManager.GetTranslation(wasCorrectAnswer ? Constants.NEXT_QUESTION : Constants.NEXT_PLAYERS_TURN);
			questionFeedback = QuestionFeedbackType.NON_VISIBLE;
			SetUpStatistics();

			AnimateShow();
			arrowsAnimation.Init();
			arrowsAnimation.Animate();
			StartCoroutine(FixLayout());
		}

		private void SetUpStatistics()
		{
			var corectness = GameModel.gameData.questionCorrectnessData;
			// A correctness value of -1 or below hides the bar, while 0 still shows an empty bar.
			correctnessPercentageBar.SetVisibility(corectness > -1);
			correctnessPercentageBar.Set(corectness);
		}


		public void ButtonNextTapped()
		{
			AudioController.PlaySound("Button Tap");
			// This does not hide the popup itself; hiding runs from the close, timeout, leave,
			// disconnect or host events.
			PhotonController.CloseExplanationView(wasCorrectAnswer);
			AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogQuestionFeedback(GameModel.GameData.CurrentQuestion, questionFeedback, wasCorrectAnswer, GameModel.gameData.CurrentPlayer);
		}

		private void OnTimeOut()
		{
			AnimateHide();
		}

		private void SendAnswerResultEvent(AnswerResultData result)
		{
			Debug.Log("ExplanationView -> SendAnswerResultEvent");
			wasCorrectAnswer = result.IsCorrectAnswer;
		}

		private void SendCloseExplanationViewEvent(bool isCorrect)
		{
			AnimateHide();
		}

		private void OnServerDisconnected(Photon.Realtime.DisconnectCause cause)
		{
			AnimateHide();
		}

		private void OnLeftRoomSuccessEvent()
		{
			AnimateHide();
		}

		private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
		{
			// Only a true status hides the popup.
			if (status)
			{
				AnimateHide();
			}
		}

		private void AnimateShow()
		{
			// Start hidden so the sequence animates from nothing.
			popupRect.localScale = Vector3.zero;
			background.alpha = 0;
			nextButtonCanvasGroup.alpha = 0;

			if (sequence != null)
			{
				sequence.Kill();
			}

			sequence = DOTween.Sequence();
			sequence.AppendInterval(0.1f);
			sequence.Append(background.DOFade(1, 0.2f));
			sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));
			sequence.AppendInterval(0.1f);
			// The host's Next button is fully visible at 0.9 s (0.1 + 0.2 + 0.25 + 0.1 + 0.25).
			// Other players wait an extra 3 s, reaching 3.9 s.
			if (!PhotonController.IsHost)
			{
				sequence.AppendInterval(3f);
			}
			sequence.Append(nextButtonCanvasGroup.DOFade(1, 0.25f));
		}

		private void AnimateHide()
		{
			if (sequence != null)
			{
				sequence.Kill();
			}

			sequence = DOTween.Sequence();
			// Join runs both fades alongside the scale, so the whole hide takes 0.2 s before the
			// close segue fires.
			sequence.Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve));
			sequence.Join(background.DOFade(0, 0.2f));
			sequence.Join(nextButtonCanvasGroup.DOFade(0, 0.2f));
			sequence.AppendCallback(() =>
			{
				segueClose.Perform();
			});
		}

		private void OnLikeTapped()
		{
			AudioController.PlaySound("Button Tap");
			questionFeedback = QuestionFeedbackType.LIKE;
		}

		private void OnDislikeTapped()
		{
			AudioController.PlaySound("Button Tap");
			questionFeedback = QuestionFeedbackType.DISLIKE;
		}

		IEnumerator FixLayout()
		{
			yield return new WaitForEndOfFrame();
			// Rebuilt one frame later so the popup's size accounts for the new hint text.
			LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
		}
	}
}
