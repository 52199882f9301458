/*
 * Runs the on-screen question turn of a networked quiz: it shows the question, media, answers,
 * assists and turn timer, then plays the result and routes to the next screen. ViewWillAppear
 * subscribes to GameModel, PhotonModel, VideoModel and VoiceModel events, and ViewWillDissappear
 * removes them. Many GameModel handlers only forward to PhotonController, and the matching
 * PhotonModel handlers apply the outcome on each client, with host-only branches driving
 * GameController. An answer goes from AnswerQuestion through SubmitAnswer to SubmitAnswerEvent, is
 * judged by GameController, and comes back as SendAnswerResultEvent, which plays the reveal.
 * NextViewSegue is chosen by several network handlers but performed only later, by
 * MoveToNextTurnEvent or ContinueTurnEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Controllers;
using TMPro;
using Newtonsoft.Json;
using SoftMasking;
using Utilities;

namespace Meldaren.UI
{
	/// <summary>
	/// Also implements IReconnectableView: StateName and UpdateReconnectData let
	/// ReconnectController record that a question is on screen.
	/// </summary>
	public class QuestionView : SettingsView, IReconnectableView
	{
		public GameModel GameModel;
		public AudioModel AudioModel;
		public PhotonModel PhotonModel;
		public VideoModel VideoModel;

		public GameController GameController;
		public AudioController AudioController;
		public PhotonController PhotonController;
		public VideoController VideoController;

		public GeniusesCatalogue GeniusesCatalogue;
		
		public VoiceModel VoiceModel;
		public VoiceController VoiceController;
		
		public SettingsModel SettingsModel;

		// Question assistant components.
		
		[SerializeField] private TextSizeUpdater textSizeUpdater;
		/// <summary>
		/// Owns the three assist buttons; Init, Show, UpdateAssist, GetAssist and DisableAnimators
		/// are driven from the view lifecycle and the assist events.
		/// </summary>
		[SerializeField] private UIAssists uiAssists;
		/// <summary>
		/// Countdown display; its running-out threshold is set in Init and it is refreshed on every
		/// GameModel.OnTurnTimerUpdated tick.
		/// </summary>
		[SerializeField] private UIQuestionTimer questionTimer;
		/// <summary>
		/// Toggled only through ManageAssistsGroup, which switches blocksRaycasts and so lets or
		/// blocks taps on every assist at once.
		/// </summary>
		public CanvasGroup AssistsCanvasGroup;
		public RawImage QuestionImage;
		public RawImage VideoRawImage;

		public TMP_Text Question;
		public GameObject PlayerOverlay;
		public GameObject NextPlayerOverlay;
		public GameObject ContinueTurnOverlay;

		public TMP_Text QuestionDebugInfo;
		public TMP_Text AssistAwardText;
		public UIRewardAnimation AssistRewardAnimation;
		public UICustomTextFormat FormattedText;

		public RectTransform TopButtonsRect;
		public HorizontalLayoutGroup TopButtonsLayout;
		public CanvasGroup QuestionImageCanvasGroup;
		public CanvasGroup VideoCanvasGroup;
		public RectTransform NextPlayerIcon;
		public RectTransform NextPlayerRect;
		public RectTransform ContinueIcon;
		public RectTransform ContinueRect;
		public CanvasGroup NextPlayerOverlayCanvasGroup;
		public CanvasGroup ContinueTurnOverlayCanvasGroup;
		public Button ControllerViewSwitchingButton;

		public GameObject CategoryQuestionBanner;
		public TMP_Text CategoryName;
		public Image CategoryNameBackground;
		public Sprite RingCategoryStrip;
		public Sprite RandomCategoryStrip;
		public HorizontalLayoutGroup CategoryBannerLayout;
		public RectTransform CategoryBannerRect;

		// Individual items.

		[Header("Player")]
		public Image IndividualCharacterImage;
		public Text IndividualName;
		public UIRings Rings;
		[SerializeField] private RectTransform ringsRoot;

		// Questions and answers
		public List<UIAnswerButton> Answers;
		public GraphicRaycaster ViewRaycaster;
		public UIMicrophoneButton MicButton;

		/// <summary>
		/// True while any answer button carries IsSelected, which AnswerQuestion and
		/// SelectAnswerEvent set; it gates the skip assist, the timeout path and the assist
		/// re-enable after a reward animation.
		/// </summary>
		private bool IsAnswerSelected => Answers.Exists(x => x.IsSelected);

		private UIAnswerButton selectedButton;
		
		// Timer
		public UIGameTimer GameTimer;
		/// <summary>
		/// Set by TurnTimeOutEvent and cleared in ViewWillAppear; while true, ShowExplanation does
		/// not open the explanation or result overlay.
		/// </summary>
		private bool isQuestionTimeOut = false;

		[SerializeField] private UIPointsTab uiPointsTab;
		[SerializeField] private RectTransform questionImageRoot;
		[SerializeField] private Canvas questionImageCanvas;
		[SerializeField] private RectTransform imageSectionRoot;
		/// <summary>
		/// Enabled in ViewWillAppear and disabled in ViewWillDissappear, so the soft masks only run
		/// while the view is shown.
		/// </summary>
		[SerializeField] private List<SoftMask> masks;

		[Header("Show question animation fields")]
		[SerializeField] private UIQuestionAnimation questionAnimation;
		[SerializeField] private List<UIQuestionAnimation> answersAnimation;
		[SerializeField] private RectTransform playerNameMask;

		[SerializeField] private Animator questionRevealAnimation;
		[SerializeField] private List<UIAnswerRevealAnimations> answerRevealAnimations;
		/// <summary>
		/// Seconds added after the length of the "SelectAnswer" clip before the result sound plays;
		/// with a 0.8 s clip the sound starts 1.3 s into the answer sequence.
		/// </summary>
		public float revealAnswerDelay = 0.5f;

		private int assistSequenceTimeFactor = 5;

		[SerializeField] TMP_FontAsset defaultFont;
		[SerializeField] TMP_FontAsset goviaFont;
		
		#region State
		/// <summary>
		/// Each value matches exactly one overlay in SetState: the player panel, the next-player
		/// panel or the continue-turn panel.
		/// </summary>
		public enum State
		{
			Answering,
			NextPlayer,
			ContinueTurn
		}
		#endregion //State

		#region Segues

		public UISegue SegueToSelectQuestionView;
		public UISegue SeguetoLeaderboasrdView;
		public UISegue SegueToQuestionIntroView;
		public UISegue SegueToWinningView;
		public UISegue SegueToFinalRoundView;
		public UISegue SegueToTimesUpView;
		public UISegue SegueToSelectRingQuestionView;
		public UISegue SegueToSelectRemoteQuestionView;
		public UISegue SegueToControllerView;
		public UISegue SegueToExplanationView;
		public UISegue SegueToQuestionResultOverlayView;

		/// <summary>
		/// Picked by GoToSelectQuestionView, GoToLeaderboardView, GoToWinningView,
		/// GoToFinalRoundView and the video-load callbacks; its target view name is what the
		/// next/continue buttons send over the network.
		/// </summary>
		public UISegue NextViewSegue;

		#endregion

		/// <summary>
		/// Result reveal started by SendAnswerResultEvent; it is killed on disappear and when a
		/// turn moves on, so its later callbacks cannot fire after the view has changed.
		/// </summary>
		private Sequence answerSequence = null;
		private Sequence showQuestionSequence = null;
		private Sequence assistsSequence = null;
		/// <summary>
		/// Holds the one-second wait before an answer is judged; killing it before restarting means
		/// two submits within that second judge only the later answer.
		/// </summary>
		private Sequence sendAnswerSequence = null;
		/// <summary>
		/// Handle of the pending DelayedAssistBlock; kept so a new zero tick or an extra-time
		/// assist can cancel it.
		/// </summary>
		private Coroutine delayedAssistBlockCoroutine;
		
		/// <summary>
		/// Set from the network in SendAssistsAwardedEvent; when true a correct answer first plays
		/// AssistsAwardedView before the ring, points and explanation steps.
		/// </summary>
		private bool assistsAwarded;
		private bool isNewRoundStarted;
		
		/// <summary>
		/// Remaining seconds at or below which the timer-ending sound starts;
		/// hasPlayedTimeRunningOutSFX makes it fire once per countdown and is cleared again after
		/// extra time.
		/// </summary>
		private const int timeRunningOutSFXStart = 6;
		private bool hasPlayedTimeRunningOutSFX = false;
		/// <summary>
		/// Running-out threshold handed to the question timer, except for Fast turn time, where
		/// Init uses 5 instead.
		/// </summary>
		private const int timeRunningOutColorStart = 30;
		
		/// <summary>
		/// Lets the controller-view switch button show for non-host players; in the editor it
		/// forces the button on whenever set.
		/// </summary>
		public bool overrideUseControllerView;

		public string StateName => "QuestionView";
		
		/// <summary>
		/// Called from ViewAppeared; the flag set here is cleared again by every path that segues
		/// away from this view.
		/// </summary>
		public void UpdateReconnectData()
		{
			ReconnectController.Instance.SetReconnectState(StateName);
			ReconnectController.Instance.IsQuestionActive = true;
		}
		
		/// <summary>
		/// Resets per-question flags, re-binds all event handlers, then builds the content through
		/// Init; ViewAppeared later starts the reveal animation.
		/// </summary>
		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);
			Debug.Log("Question view ViewWillAppear");
			foreach (var bar in masks)
			{
				bar.enabled = true;
			}

			isQuestionTimeOut = false;
			hasPlayedTimeRunningOutSFX = false;
			QuestionImage.gameObject.SetActive(true);
			VideoRawImage.gameObject.SetActive(false);
			// Handlers are removed first so a second ViewWillAppear without a disappear does not
			// attach them twice; removing a handler that is not attached does nothing in C#.
			UnsubscribeEvents();
			GameModel.OnNextPlayerSet += OnNextPlayerSet;
			GameModel.OnTurnContinued += OnTurnContinued;
			GameModel.OnTurnStarted += OnTurnStarted;
			GameModel.OnCorrectAnswer += OnCorrectAnswer;
			GameModel.OnWrongAnswer += OnWrongAnswer;
			GameModel.OnRoundCompleted += OnRoundCompleted;
			GameModel.OnFinalRoundStarted += OnFinalRoundStarted;
			GameModel.OnFinalRoundContinued += OnFinalRoundContinued;
			GameModel.OnGameCompleted += OnGameCompleted;
			GameModel.OnRingCollected += OnRingCollected;
			GameModel.OnGameTimeout += GameTimedOut;
			GameModel.OnExtraTimeAssist += OnExtraTimeAssist;
			GameModel.OnSkipAssist += OnSkipAssist;
			GameModel.OnFiftyFiftyAssist += OnFiftyFiftyAssist;
			GameModel.OnGamePaused += OnGamePaused;
			GameModel.OnRoundStarted += OnRoundStart;
			GameModel.OnAssistsAwarded += OnAssistAwarded;
			GameModel.OnNextPlayerTurn += OnNextPlayerTurn;
			GameModel.OnAnswerFromVoice += OnAnswerFromVoice;
			
			VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessful;
			VideoModel.OnLoadIntroVideoError += OnLoadVideoError;
			
			PhotonModel.SubmitAnswerEvent += SubmitAnswerEvent;
			PhotonModel.SelectAnswerEvent += SelectAnswerEvent;
			PhotonModel.SendAnswerResultEvent += SendAnswerResultEvent;
			PhotonModel.SendRoundCompletedEvent += GoToLeaderboardView;
			PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;
			PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
			PhotonModel.SendTurnContinuedEvent += GoToSelectQuestionView;
			PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;
			PhotonModel.SendFinalRoundContinuedEvent += GoToFinalRoundView;
			PhotonModel.MoveToNextTurnEvent += MoveToNextTurnEvent;
			PhotonModel.ContinueTurnEvent += ContinueTurnEvent;
			PhotonModel.SelectTimeAssistEvent += SelectTimeAssistEvent;
			PhotonModel.SendTimeAssistEvent += SendTimeAssistEvent;
			PhotonModel.SelectSkipAssistEvent += SelectSkipAssistEvent;
			PhotonModel.SendSkipAssistEvent += SendSkipAssistEvent;
			PhotonModel.SelectFiftyFiftyAssistEvent += SelectFiftyFiftyAssistEvent;
			PhotonModel.SendFiftyFiftyAssistEvent += SendFiftyFiftyAssistEvent;
			PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;
			PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
			PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
			PhotonModel.SendAssistsAwardedEvent += SendAssistsAwardedEvent;
			PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
			PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
			PhotonModel.TurnTimeOutEvent += TurnTimeOutEvent;
			PhotonModel.SetControllerViewEvent += SetControllerViewEvent;

			GameModel.OnTurnTimerUpdated += UpdateQuestionTimer;

			this.VideoModel.OnPlayQuestionVideo += OnPlayVideo;
			this.VideoModel.OnStopQuestionVideo += OnStopVideo;

			VoiceModel.OnReceivingAudio += OnReceivingAudio;
			// Starts the mic button from the live voice state; Start only set it to off.
			MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
			MicButton.OnToggleSet += OnMicToggleSet;
			
			// Runs before Init, so resuming a question with 6 or fewer seconds left starts the
			// ending sound, and a time of 0 or less schedules the assist block.
			UpdateQuestionTimer(GameModel.TurnTime);
			
			GameTimer.Init(GameController);
			Init();

			foreach (var answer in Answers)
			{
				// Plain assignment replaces any earlier tap handler, so each button routes taps
				// only to AnswerQuestion.
				answer.OnTapped = AnswerQuestion;
			}

			isNewRoundStarted = false;
		}

		/// <summary>
		/// Undoes ViewWillAppear and stops every running animation, timer, sound and video;
		/// OnLeftRoomSuccessEvent also calls it directly.
		/// </summary>
		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();
			answerSequence?.Kill();
			UnsubscribeEvents();
			assistsSequence?.Kill();
			// The reveal animator objects stay off until ReconnectEvent turns them back on for an
			// unanswered question.
			foreach (var animations in answerRevealAnimations)
			{
				animations.gameObject.SetActive(false);
			}
			questionRevealAnimation.gameObject.SetActive(false);
			GameTimer.StopHourglassAnimation();
			PointsEarnedView.Instance.Reset();
			AssistsAwardedView.Instance.Reset();
			AssistRewardAnimation.Reset();
			textSizeUpdater.ResetFontSize();
			questionTimer.StopTimer();
			uiAssists.DisableAnimators();
			Rings.KillAnimation();

			foreach (var bar in masks)
			{
				bar.enabled = false;
			}
			
			bannerTween?.Kill();

			AudioController.StopQuestionMusic();
				
			VideoModel.QuestionVideoPlayer.Release();
		}

		/// <summary>
		/// Waits for the end of the frame so the content set this frame has sizes, then forces the
		/// three layouts to rebuild.
		/// </summary>
		private IEnumerator FixLayout()
		{
			yield return new WaitForEndOfFrame();
			LayoutRebuilder.ForceRebuildLayoutImmediate(NextPlayerRect);
			LayoutRebuilder.ForceRebuildLayoutImmediate(ContinueRect);
			LayoutRebuilder.ForceRebuildLayoutImmediate(TopButtonsRect);
			
			// dynamically set the left padding, we can't set it to 105 right away because
			// when player voice icon is off on smaller screens, it will cover the back button since
			// the screen won't have horizontal space for it. Because of this, left spacing will be set
			// to 10 only in such circumstances.
			TopButtonsLayout.padding.left = camera.aspect < 1.78f ? 10 : 105;
		}
		/// <summary>
		/// Mirror of the subscriptions in ViewWillAppear; it is called both before subscribing and
		/// when the view disappears.
		/// </summary>
		private void UnsubscribeEvents()
		{
			GameModel.OnNextPlayerSet -= OnNextPlayerSet;
			GameModel.OnTurnContinued -= OnTurnContinued;
			GameModel.OnTurnStarted -= OnTurnStarted;
			
			GameModel.OnCorrectAnswer -= OnCorrectAnswer;
			GameModel.OnWrongAnswer -= OnWrongAnswer;
			GameModel.OnRoundCompleted -= OnRoundCompleted;
			GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;			GameModel.OnFinalRoundContinued -= OnFinalRoundContinued;
			GameModel.OnGameCompleted -= OnGameCompleted;
  			GameModel.OnRingCollected -= OnRingCollected;
			GameModel.OnGameTimeout -= GameTimedOut;
  			GameModel.OnExtraTimeAssist -= OnExtraTimeAssist;
  			GameModel.OnFiftyFiftyAssist -= OnFiftyFiftyAssist;
  			GameModel.OnSkipAssist -= OnSkipAssist;
			GameModel.OnTurnTimerUpdated -= UpdateQuestionTimer;
			GameModel.OnGamePaused -= OnGamePaused;
			VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessful;
			VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;
			GameModel.OnRoundStarted -= OnRoundStart;
			GameModel.OnAssistsAwarded -= OnAssistAwarded;
			GameModel.OnNextPlayerTurn -= OnNextPlayerTurn;
			GameModel.OnAnswerFromVoice -= OnAnswerFromVoice;
			
			PhotonModel.SubmitAnswerEvent -= SubmitAnswerEvent;
			PhotonModel.SelectAnswerEvent -= SelectAnswerEvent;
			PhotonModel.SendAnswerResultEvent -= SendAnswerResultEvent;
			PhotonModel.SendRoundCompletedEvent -= GoToLeaderboardView;
			PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;
			PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;		
			PhotonModel.SendTurnContinuedEvent -= GoToSelectQuestionView;
			PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;
			PhotonModel.SendFinalRoundContinuedEvent -= GoToFinalRoundView;
			PhotonModel.MoveToNextTurnEvent -= MoveToNextTurnEvent;
			PhotonModel.ContinueTurnEvent -= ContinueTurnEvent;
			
			PhotonModel.SelectTimeAssistEvent -= SelectTimeAssistEvent;
			PhotonModel.SendTimeAssistEvent -= SendTimeAssistEvent;
			PhotonModel.SelectSkipAssistEvent -= SelectSkipAssistEvent;
			PhotonModel.SendSkipAssistEvent -= SendSkipAssistEvent;
			PhotonModel.SelectFiftyFiftyAssistEvent -= SelectFiftyFiftyAssistEvent;
			PhotonModel.SendFiftyFiftyAssistEvent -= SendFiftyFiftyAssistEvent;
			PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;
			PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
			PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
			PhotonModel.SendAssistsAwardedEvent -= SendAssistsAwardedEvent;
			PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
			PhotonModel.TurnTimeOutEvent -= TurnTimeOutEvent;
			PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
			PhotonModel.SetControllerViewEvent -= SetControllerViewEvent;

			VideoModel.OnPlayQuestionVideo -= OnPlayVideo;
			VideoModel.OnStopQuestionVideo -= OnStopVideo;
			
			MicButton.OnToggleSet -= OnMicToggleSet;
			VoiceModel.OnReceivingAudio -= OnReceivingAudio;
		}

		/// <summary>
		/// Fills the view from GameModel.GameData.CurrentPlayer and CurrentQuestion; it runs before
		/// the reveal animation, so everything is put into its hidden start pose here.
		/// </summary>
		private void Init()
		{
			ControllerViewSwitchingButton.interactable = true;
			// reset image root
			questionImageRoot.SetParent(viewContent, false);
			questionImageRoot.anchorMin = Vector2.zero;
			questionImageRoot.anchorMax = Vector2.one;
			questionImageRoot.offsetMin = Vector2.zero;
			questionImageRoot.offsetMax = Vector2.zero;
			questionImageCanvas.enabled = true;
			questionImageCanvas.overrideSorting = true;
			questionImageRoot.localScale = Vector3.one;

			uiAssists.Init(GameModel.GameData.CurrentPlayer);
			// Fast turn time starts the running-out look at 5 seconds; every other type starts at
			// 30.
			questionTimer.TimeToStartRunningOut = GameModel.gameData.TurnTimeType == TurnTime.Type.Fast ? 5 : timeRunningOutColorStart;
			questionTimer.Init(GameModel.TotalTurnTime, GameModel.TurnTime);
			uiPointsTab.SetVisibility(GameModel.GameData.GameType == Game.Type.Points);
			uiPointsTab.SetPoints(GameModel.CollectedPoints);
			SetState(State.Answering);

			PopulatePlayerData(GameModel.GameData.CurrentPlayer);
			AssistRewardAnimation.Init();
			UpdateAssists();
			
			// Assists accept taps again; answering, assists and the timeout coroutine block them
			// later.
			ManageAssistsGroup(false);

			PopulateAnswers();
			// The alternate font is used when the question text has superscript or subscript
			// characters.
			Question.font = GameModel.GameData.CurrentQuestion.Question.ContainsSuperscriptOrSubscript() ? goviaFont : defaultFont;
			// Raw text is set first so AdjustQuestionFont measures the real content; the
			// orphan-free text then replaces it at the size that was chosen.
			Question.text = GameModel.GameData.CurrentQuestion.Question;
			AdjustQuestionFont();
			Question.text = TextUtils.PreventOrphans(GameModel.GameData.CurrentQuestion.Question, Question);
			// Moved back to zero because AnimateBanner slides the banner off screen.
			CategoryBannerRect.anchoredPosition = Vector2.zero;
			
			// Random and ring categories show a banner with their own strip sprite and bottom
			// padding (42 versus 23); other categories hide it.
			if (GameModel.GameData.CurrentCategory.IsRandom)
			{
				FormattedText.Init(I2.Loc.LocalizationManager.GetTranslation("RANDOMS", true, 0, true, false, null, null, true));
				CategoryNameBackground.color = Color.white;
				CategoryNameBackground.sprite = RandomCategoryStrip;
				CategoryBannerLayout.padding.bottom = 42;
				CategoryQuestionBanner.SetActive(true);
			}
			else if(GameModel.GameData.CurrentCategory.IsRing)
			{
				string ringText = I2.Loc.LocalizationManager.GetTranslation("RING QUESTION", true, 0, true, false, null, null, true);
				CategoryName.text = ringText;
				CategoryNameBackground.color = Color.white;
				CategoryNameBackground.sprite = RingCategoryStrip;
				CategoryBannerLayout.padding.bottom = 23;
				CategoryQuestionBanner.SetActive(true);
			}
			else
			{
				CategoryQuestionBanner.SetActive(false);
			}
			
			QuestionImage.texture = null;
			QuestionImage.enabled = true;
			// The `as` cast yields null when Image is not a Texture, which leaves the image blank.
			QuestionImage.texture = GameModel.GameData.CurrentQuestion.Image as Texture;

			PlayQuestionVideoIfRequired();

			// Intro animations are reset only when no answer is stored; with a stored answer
			// ReconnectEvent resubmits it instead.
			if (string.IsNullOrEmpty(GameModel.GameData.CurrentQuestion.SelectedAnswer))
			{
				questionAnimation.Init();
				foreach (var answer in answersAnimation)
				{
					answer.Init();
				}
			}

			NextPlayerIcon.localScale = Vector3.zero;
			// A zero-duration tween places both panels at x = -900 at once; the answer sequence
			// later slides the chosen one to 0 while scaling its icon from 0 to 1.
			NextPlayerRect.DOLocalMoveX(-900f, 0f);
			ContinueIcon.localScale = Vector3.zero;
			ContinueRect.DOLocalMoveX(-900f, 0f);
			assistSequenceTimeFactor = 5;

			// Collapsed horizontally; ShowQuestionAnimation scales it back to 1 to reveal the
			// player name.
			playerNameMask.localScale = new Vector3(0, 1f, 1f);
			
			// Debug builds show the question's ids and pool data; release builds hide the label.
			if (Debug.isDebugBuild)
			{
				QuestionDebugInfo.gameObject.SetActive(true);
				var question = GameModel.GameData.CurrentQuestion;
				QuestionDebugInfo.text = $"Id: {question.QuestionMasterID}; " +
										 $"CatId: {question.CategoryID}; " +
										 $"Priority: {question.HigherPriority}; " +
										 $"Age IDs: {question.AgeID}; " +
										 $"Date created: {question.CreatedDate.ToShortDateString()}; " +
										 $"HPC: {GameModel.GameData.CurrentCategory.HighestPriorityChance}; " +
										 $"LPD: {GameModel.GameData.CurrentCategory.HighestPriorityChance}; " +
										 $"Pool: {GameModel.QuestionPool}; " +
										 $"Priorites : [{GameModel.QuestionPriorites}]; ";
			}
			else
			{
				QuestionDebugInfo.gameObject.SetActive(false);
			}

			// Restores answers hidden by a 50/50 and handles an answer already submitted before a
			// reconnect.
			ReconnectEvent();
			// The switch button appears only for a non-host player with the override set.
			UpdateControllerViewState(overrideUseControllerView && !PhotonController.IsHost);
			StartCoroutine(FixLayout());
		}

		private Tween bannerTween;
		private Vector2 originalOffsetMin;
		private Vector2 originalOffsetMax;
		private Vector2 originalAnchorMin;
		private Vector2 originalAnchorMax;
		private Transform fullScreenParent;

		/// <summary>
		/// Slides the banner left by its own width plus 300 over 0.3 s, so a 400-wide banner ends
		/// at x = -700, fully off screen; any earlier slide is killed first.
		/// </summary>
		private void AnimateBanner()
		{
			bannerTween?.Kill();
			bannerTween = CategoryBannerRect.DOAnchorPosX(-(CategoryBannerRect.sizeDelta.x + 300), 0.3f);
		}

		/// <summary>
		/// Screens with aspect below 1.74 use 95 and are not shrunk; wider screens start at 85 and
		/// drop 2 points per pass until the text fits in two lines, at most 10 passes, so the
		/// smallest size is 65.
		/// </summary>
		private void AdjustQuestionFont()
		{
			Question.fontSize = camera.aspect < 1.74 ? 95f : 85;
			
			if (camera.aspect >= 1.74)
			{
				Question.ForceMeshUpdate();
				int lineCount = Question.textInfo.lineCount;
				int counter = 0;

				while (counter < 10)
				{
					// The mesh must be rebuilt after each size change, otherwise lineCount still
					// reflects the old size.
					Question.ForceMeshUpdate();
					if (Question.textInfo.lineCount <= 2)
						break;
					Question.fontSize -= 2;
					counter++;
				}
			}
		}
		/// <summary>
		/// Subscribed in Start and removed in OnDestroy rather than per appearance, so the video
		/// texture is kept current even while the view is hidden.
		/// </summary>
		private void OnLoadQuestionVideoSuccessfull(Texture texture)
		{
			VideoRawImage.texture = texture;
		}

		/// <summary>
		/// Only sound-type questions get question music; other music is stopped first so the two do
		/// not overlap.
		/// </summary>
		private void PlayQuestionMusicIfRequired()
		{
			if (GameModel.GameData.CurrentQuestion.IsSoundType())
			{
				AudioController.StopAllMusic();
				AudioController.PlayQuestionMusic();
			}
		}

		/// <summary>
		/// Background music is stopped only when the question video has its own audio.
		/// </summary>
		private void PlayQuestionVideoIfRequired()
		{
			if (GameModel.GameData.CurrentQuestion.IsVideoType())
			{
				if (VideoController.QuestionVideoHasAudio)
				{
					AudioController.StopAllMusic();
				}
				VideoController.PlayQuestionVideo();
			}
		}

		/// <summary>
		/// Hides only the video surface; the question image stays as OnPlayVideo left it.
		/// </summary>
		private void OnStopVideo()
		{
			VideoRawImage.gameObject.SetActive(false);
		}

		private void OnPlayVideo()
		{
			VideoRawImage.gameObject.SetActive(true);
			QuestionImage.gameObject.SetActive(false);
		}

		/// <summary>
		/// Disabling the raycaster blocks every tap on the view while the game is paused.
		/// </summary>
		private void OnGamePaused(bool isPaused)
		{
			ViewRaycaster.enabled = !isPaused;
			if (isPaused)
			{
				AudioController.PauseAllMusic();
			}
			else
			{
				AudioController.ResumeAllMusic();
			}
		}

		/// <summary>
		/// The ring layout is rebuilt at once so the ring row is sized for the new earned-ring
		/// count before it is shown.
		/// </summary>
		private void PopulatePlayerData(Player player)
		{
			IndividualName.text = player.Name.ToUpper();
			IndividualCharacterImage.sprite = GeniusesCatalogue.GetGeniusHeadSprite(player.CharacterName);
			Rings.UpdateEarnedRings(player, GameModel.gameData.TargetedRings);
			LayoutRebuilder.ForceRebuildLayoutImmediate(ringsRoot);
		}

		/// <summary>
		/// Runs on every client when an answer result arrives; it syncs the player, lets the host
		/// advance the game, then builds one timed sequence that flashes the answers, shows the
		/// next-player or continue panel and chains the award views to ShowExplanation.
		/// </summary>
		private void SendAnswerResultEvent(AnswerResultData result)
		{
			Debug.Log("SendAnswerResultEvent");

			Player player = Serialization.DeserializePlayerData(result.CurrentPlayer);
			// The serialized player carries the state computed by whoever sent the result, so
			// every client applies the same rings, points and assists.
			GameController.SyncPlayer(player);
			// Only the host stops the turn timer and moves the game on: a wrong answer ends the
			// turn, a correct one continues it.
			if (PhotonController.IsHost)
			{
				GameController.StopTurnTimer();
				Debug.Log("SendAnswerResultEvent-> "+result.IsCorrectAnswer.ToString());
				if (result.IsCorrectAnswer == false)
				{
					GameController.TurnEnd();
				}
				else
				{
					GameController.ContinueTurn();
				}
			}

			State nextState;
			RectTransform turnIcon;
			RectTransform turnRect;

			if (result.IsCorrectAnswer == false)
			{
				nextState = State.NextPlayer;
				turnIcon = NextPlayerIcon;
				turnRect = NextPlayerRect;
			}
			else
			{
				nextState = State.ContinueTurn;
				turnIcon = ContinueIcon;
				turnRect = ContinueRect;
			}

			answerSequence?.Kill();
			uiAssists.DisableInteraction();
			ControllerViewSwitchingButton.interactable = false;
			questionTimer.StopTimer();
			var soundClip = result.IsCorrectAnswer ? "MainQuestionCorrectAnswer" : "MainQuestionWrongAnswer";
			// The true flag makes the sequence independent of Time.timeScale in DOTween, so it
			// keeps running if the time scale is set to zero.
			answerSequence = DOTween.Sequence().SetUpdate(UpdateType.Normal, true);
			// Wait is the "SelectAnswer" clip length plus revealAnswerDelay; if the clip is not in
			// the catalogue the wait is revealAnswerDelay alone.
			var soundData = 0f;
			if (AudioModel.SoundsCatalogue.GetSound("SelectAnswer", out var sound))
			{
				soundData = sound.Length;
			}
			answerSequence.AppendInterval(soundData + revealAnswerDelay);
			answerSequence.AppendCallback(() =>
			{
				AudioController.StopAllMusic();
				AudioController.PlaySound(soundClip);
			});

			// Correct answer: the chosen button turns to its correct colours, blinks four times at
			// 0.1 s per blink, then does a slower 0.49 s blink before the panel comes in.
			if (result.IsCorrectAnswer == true)
			{
				// The button marked by AnswerQuestion or SelectAnswerEvent; it shadows the
				// selectedButton field.
				var selectedButton = Answers.Find(b => b.IsSelected == true);
				answerSequence.AppendInterval(0.1f).
					AppendCallback(() =>
					{
						selectedButton.IndexBackground.color = selectedButton.IndexCorrect;
						selectedButton.AnswerBackground.color = selectedButton.AnswerCorrect;
					});
				
				for (int index = 0; index < 4; index++)
				{
					answerSequence.Append(selectedButton.IndexBackground.DOColor(selectedButton.IndexDefault, 0.05f))
						.Join(selectedButton.AnswerBackground.DOColor(selectedButton.AnswerDefault, 0.05f))
						.Join(selectedButton.Answer.DOFade(0f, 0.05f))
						 .Append(selectedButton.IndexBackground.DOColor(selectedButton.IndexCorrect, 0.05f))
						.Join(selectedButton.AnswerBackground.DOColor(selectedButton.AnswerCorrect, 0.05f))
						.Join(selectedButton.Answer.DOFade(1f, 0.05f));
				}
				answerSequence.Append(selectedButton.IndexBackground.DOColor(selectedButton.IndexDefault, 0.1f)).
					Join(selectedButton.AnswerBackground.DOColor(selectedButton.AnswerDefault, 0.1f)).
					Join(selectedButton.Answer.DOFade(0f, 0.1f)).
					Append(selectedButton.IndexBackground.DOColor(selectedButton.IndexCorrect, 0.1f)).
					Join(selectedButton.AnswerBackground.DOColor(selectedButton.AnswerCorrect, 0.1f)).
					Join(selectedButton.Answer.DOFade(1f, 0.1f)).
					Append(selectedButton.IndexBackground.DOColor(selectedButton.IndexDefault, 0.19f)).
					Join(selectedButton.AnswerBackground.DOColor(selectedButton.AnswerDefault, 0.19f)).
					Join(selectedButton.Answer.DOFade(0f, 0.19f)).
					Append(selectedButton.IndexBackground.DOColor(selectedButton.IndexCorrect, 0.1f)).
					Join(selectedButton.AnswerBackground.DOColor(selectedButton.AnswerCorrect, 0.1f)).
					Join(selectedButton.Answer.DOFade(1f, 0.1f)).
					AppendCallback(() =>
					{
						// Sets the final colours on all buttons, keeps the turn buttons inactive
						// until ShowExplanation turns them on, and switches to the continue or
						// next-player overlay.
						UpdateAnswersButtonOnAnswer();
						UpdateTurnButtons(false);
						SetState(nextState);
					}).
					Append(turnIcon.DOScale(Vector3.one, 0.5f)
						.SetEase(Ease.OutBack)).
					Join(turnRect.DOLocalMoveX(0, 0.5f)
						.SetEase(Ease.OutExpo)); 
				// Award chain: assist reward, then ring award for ring questions, then points for
				// Points games, and finally the explanation; each step starts from the previous
				// view's completion callback.
				if (assistsAwarded)
				{
					answerSequence.AppendCallback(() =>
					{
						AssistsAwardedView.Instance.AnimateView(() =>
						{
							
							if (GameModel.GameData.CurrentCategory.IsRing)
							{
								// The ring video for the selected colour is loaded before the ring
								// award view animates.
								VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);
								RingAwardView.Instance.AnimateView(() =>
								{

									if (GameModel.GameData.GameType == Game.Type.Points)
									{
										PointsEarnedView.Instance.Animate(result.EarnedPoints, () =>
										{
											ShowExplanation();
										});
									}
									else
									{
										ShowExplanation();
									}
								});
							}
							else
							{
								if (GameModel.GameData.GameType == Game.Type.Points)
								{
									PointsEarnedView.Instance.Animate(result.EarnedPoints, () =>
									{
										ShowExplanation();
										// In this non-ring Points path the points tab is also
										// refreshed once the points animation ends.
										uiPointsTab.UpdatePoints(GameModel.CollectedPoints);
									});
								}
								else
								{
									ShowExplanation();
								}
							}
						});
					});
				}
				else
				{
					// Here the ring video load starts when the sequence is built, while the award
					// view waits for its place in the sequence.
					if (GameModel.GameData.CurrentCategory.IsRing)
					{
						VideoController.LoadRingVideo(GameModel.gameData.SelectedRing.Color);
						answerSequence.AppendCallback(() =>
						{
							RingAwardView.Instance.AnimateView(() =>
							{
								if (GameModel.GameData.GameType == Game.Type.Points)
								{
									PointsEarnedView.Instance.Animate(result.EarnedPoints, () =>
									{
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
						if (GameModel.GameData.GameType == Game.Type.Points)
						{
							answerSequence.AppendCallback(() =>
							{
								PointsEarnedView.Instance.Animate(result.EarnedPoints, () =>
								{
									ShowExplanation();
									uiPointsTab.UpdatePoints(GameModel.CollectedPoints);
								});
							});
						}
						else
						{
							answerSequence.AppendCallback(ShowExplanation);
						}
					}
				}
			}
			else
			{
				// Wrong answer or no answer: the chosen button, if any, turns wrong and the
				// correct button is found by name and flashed so every player sees the right
				// answer.
				var selectedButton = Answers.Find(b => b.IsSelected == true);
				var correctButton = Answers.Find(b => b.ButtonName == GameModel.GameData.CurrentQuestion.CorrectAnswer);
				answerSequence.AppendInterval(0.1f).
					AppendCallback(() =>
					{
						// selectedButton can be null when no answer was chosen, so only the
						// correct button is coloured then.
						if (selectedButton != null)
						{
							selectedButton.IndexBackground.color = selectedButton.IndexWrong;
							selectedButton.AnswerBackground.color = selectedButton.AnswerWrong;
						}
						correctButton.IndexBackground.color = correctButton.IndexCorrect;
						correctButton.AnswerBackground.color = correctButton.AnswerCorrect;
					});
				
				for (int index = 0; index < 4; index++)
				{
					answerSequence.Append(correctButton.IndexBackground.DOColor(correctButton.IndexDefault, 0.05f)).
						Join(correctButton.AnswerBackground.DOColor(correctButton.AnswerDefault, 0.05f)).
						Join(correctButton.Answer.DOFade(0f, 0.05f)).
						Append(correctButton.IndexBackground.DOColor(correctButton.IndexCorrect, 0.05f)).
						Join(correctButton.AnswerBackground.DOColor(correctButton.AnswerCorrect, 0.05f)).
						Join(correctButton.Answer.DOFade(1f, 0.05f));
				}
				// Slower closing blink of 0.1 + 0.2 + 0.19 + 0.12 = 0.61 s, after four fast blinks
				// of 0.1 s each.
				answerSequence.Append(correctButton.IndexBackground.DOColor(correctButton.IndexDefault, 0.1f)).
					Join(correctButton.AnswerBackground.DOColor(correctButton.AnswerDefault, 0.1f)).
					Join(correctButton.Answer.DOFade(0f, 0.1f)).
					Append(correctButton.IndexBackground.DOColor(correctButton.IndexCorrect, 0.2f)).
					Join(correctButton.AnswerBackground.DOColor(correctButton.AnswerCorrect, 0.2f)).
					Join(correctButton.Answer.DOFade(1f, 0.2f)).
					Append(correctButton.IndexBackground.DOColor(correctButton.IndexDefault, 0.19f)).
					Join(correctButton.AnswerBackground.DOColor(correctButton.AnswerDefault, 0.19f)).
					Join(correctButton.Answer.DOFade(0f, 0.19f)).
					Append(correctButton.IndexBackground.DOColor(correctButton.IndexCorrect, 0.12f)).
					Join(correctButton.AnswerBackground.DOColor(correctButton.AnswerCorrect, 0.12f)).
					Join(correctButton.Answer.DOFade(1f, 0.12f)).
					AppendCallback(() =>
					{
						UpdateAnswersButtonOnAnswer();
						UpdateTurnButtons(false);
						SetState(nextState);
						// Wrong answers also stop the hourglass, since the turn passes to the next
						// player.
						GameTimer.StopHourglassAnimation();
					}).
					Append(turnIcon.DOScale(Vector3.one, 0.5f)
						.SetEase(Ease.OutBack)).
					Join(turnRect.DOLocalMoveX(0, 0.5f)
						.SetEase(Ease.OutExpo));
					answerSequence.AppendCallback(() =>
					{
						ShowExplanation();
						// Points come from the player synced at the start of this handler.
						uiPointsTab.UpdatePoints(player.CollectedPoints);
					});
			}
		}

		/// <summary>
		/// Only the active host opens an overlay: the explanation when the hint is not blank and
		/// not the literal "(NULL)", otherwise the result overlay, and neither after a timeout; it
		/// also enables the turn buttons. Other clients go back to the player overlay.
		/// </summary>
		private void ShowExplanation()
		{
			Debug.Log("ShowExplanation");
			if (PhotonController.IsHostActive)
			{
				if (string.IsNullOrWhiteSpace(GameModel.GameData.CurrentQuestion.Hint) == false &&
				    GameModel.GameData.CurrentQuestion.Hint != "(NULL)")
				{
					if (isQuestionTimeOut == false)
					{
						SegueToExplanationView.Perform();
					}
				}
				else
				{
					if (isQuestionTimeOut == false)
					{
						SegueToQuestionResultOverlayView.Perform();
					}
				}
				UpdateTurnButtons(true);                
			}
			else
			{
				SetState(State.Answering);
			}
		}

		/// <summary>
		/// Starts the reveal animation; when it ends the host starts the turn timer and a ring
		/// banner slides away.
		/// </summary>
		public override void ViewAppeared()
		{
			base.ViewAppeared();
			UpdateQuestionTimer(GameModel.TurnTime);
			ShowQuestionAnimation(() =>
			{
				if (PhotonController.IsHost)
				{
					GameController.StartTurnTimer();
				}

				if (GameModel.GameData.CurrentCategory.IsRing)
				{
					AnimateBanner();
				}
			});
			
			UpdateReconnectData();
		}

		/// <summary>
		/// Handles each timer tick from GameModel: at 6 seconds or fewer it starts the ending sound
		/// once, and at 0 or less it restarts a one-second delay that blocks the assists, so the
		/// block lands one second after the last such tick.
		/// </summary>
		private void UpdateQuestionTimer(int time)
		{
			if (time <= timeRunningOutSFXStart && !hasPlayedTimeRunningOutSFX)
			{
				hasPlayedTimeRunningOutSFX = true;
				ChangeMusicOnLastSeconds();
			}
			questionTimer.UpdateTimer(GameController.TotalTurnTime, time);
			if (time <= 0)
			{
				// Send delayed assist block event
				if (delayedAssistBlockCoroutine != null)
					StopCoroutine(delayedAssistBlockCoroutine);
				delayedAssistBlockCoroutine = StartCoroutine(DelayedAssistBlock());
			}
		}

		/// <summary>
		/// Clears its own handle when done so the extra-time paths know nothing is pending.
		/// </summary>
		private IEnumerator DelayedAssistBlock()
		{
			yield return new WaitForSeconds(1f);
			ManageAssistsGroup(true);
			delayedAssistBlockCoroutine = null;
		}

		/// <summary>
		/// Sound questions keep their music and add the lower ending sound; other questions stop
		/// the music and play the louder one.
		/// </summary>
		private void ChangeMusicOnLastSeconds()
		{
			if (GameModel.GameData.CurrentQuestion.IsSoundType())
			{
				AudioController.PlaySoundIfNotPlaying("Main Timer Ending (Lower)");
			}
			else
			{
				AudioController.StopAllMusic();
				AudioController.PlaySoundIfNotPlaying("Main Timer Ending (Louder)");
			}
		}

		/// <summary>
		/// Wrong and correct results are packed the same way, differing only in the flag;
		/// SendAnswerResultEvent handles them when they come back over the network.
		/// </summary>
		private void OnWrongAnswer(Player player, int earnedPoints)
		{
			var answerResult = new AnswerResultData(Serialization.SerializePlayerData(player), earnedPoints, false, GameController.IsTurnTimeRunning);
			PhotonController.SendAnswerResult(answerResult);
		}

		private void OnCorrectAnswer(Player player, int earnedPoints)
		{
			var answerResult = new AnswerResultData(Serialization.SerializePlayerData(player), earnedPoints, true, GameController.IsTurnTimeRunning);
			PhotonController.SendAnswerResult(answerResult);
		}
		
		/// <summary>
		/// Player tap on an answer. Taps when clicks are not allowed show the not-your-turn notice;
		/// a question that already has a stored answer ignores the tap; only the active host marks
		/// the buttons and submits.
		/// </summary>
		private void AnswerQuestion(string givenAnswer)
		{
			if (PhotonController.IsClickAllowed == false)
			{
				NotYourTurnView.Instance.Show();
				return;
			}
			
			if(string.IsNullOrEmpty(GameModel.GameData.CurrentQuestion.SelectedAnswer) == false) return;
			
			Debug.Log($"Is Host Active : {PhotonController.IsHostActive}");
			Debug.Log("Select Answer : " + givenAnswer);

			if (PhotonController.IsHostActive)
			{
				foreach (var answer in Answers)
				{
					if (givenAnswer != answer.ButtonName)
					{
						// Unselected buttons become not interactable and the chosen one is marked
						// selected, so IsAnswerSelected turns true here.
						answer.SetState(UIAnswerButton.State.NotIntractable);
					}

					if (givenAnswer == answer.ButtonName)
					{
						answer.SetState(UIAnswerButton.State.Selected);
						answer.IsSelected = true;
					}
				}
				// Assists are blocked once an answer is chosen.
				ManageAssistsGroup(true);
				ControllerViewSwitchingButton.interactable = false;
				AudioController.StopSound("Main Timer Ending (Louder)");
				AudioController.StopSound("Main Timer Ending (Lower)");
				if (GameModel.GameData.CurrentQuestion.IsSoundType())
				{
					AudioController.StopQuestionMusic();
				}
				// The answer is not judged here; SubmitAnswerEvent stores it and judges it after a
				// delay.
				PhotonController.SubmitAnswer(givenAnswer);
			}
		}

		private void OnRoundCompleted()
		{
			PhotonController.SendRoundCompleted();
		}

		private void OnNextPlayerSet(Player player)
		{
			PhotonController.SetNextPlayer(player);
		}

		/// <summary>
		/// Non-host clients adopt the player the host chose; the host itself starts the new turn.
		/// </summary>
		private void SetNextPlayerEvent(Player currentPlayer)
		{
			if (PhotonController.IsHost == false)
			{
				GameController.SetCurrentPlayer(currentPlayer);
			}
			else
			{
				GameController.StartNewTurn();
			}
		}

		private void OnTurnStarted(bool isFinalRound)
		{
			PhotonController.SendTurnStarted(isFinalRound);
		}

		private void OnTurnContinued(bool isFinalRound)
		{
			PhotonController.SendTurnContinued(isFinalRound);
		}

		private void OnFinalRoundStarted(bool isFinalRound)
		{
			PhotonController.SendFinalRoundStarted(isFinalRound);
		}

		private void OnFinalRoundContinued()
		{
			PhotonController.SendFinalRoundContinued();
		}

		/// <summary>
		/// Marks that a new round began before broadcasting it.
		/// </summary>
		private void OnRoundStart(Player player, bool isFinalRound)
		{
			isNewRoundStarted = true;
			PhotonController.SendStartNewRound(player, isFinalRound);
		}

		/// <summary>
		/// The host already has the round state, so only other clients apply it.
		/// </summary>
		private void SendStartNewRoundEvent(Player player, bool isFinalRound)
		{
			if (PhotonController.IsHost == false)
			{
				GameController.SetStartNewRoundEvent(player, isFinalRound);
			}
		}

		private void OnGameCompleted()
		{
			PhotonController.SendGameCompleted();
		}

		/// <summary>
		/// Every client adds the final-round completion points and queues the winning view, which
		/// opens on the next MoveToNextTurnEvent.
		/// </summary>
		private void SendGameCompletedEvent()
		{
			GameController.AddFinalRoundCompletionPoints();
			GoToWinningView();
		}

		private void OnRingCollected(int userId, string ringColor)
		{
			PhotonController.RingCollected(userId, ringColor);
		}

		/// <summary>
		/// Queues the next selection screen without opening it: a virtual board uses the remote
		/// screen, then a selected ring question uses the ring screen, otherwise the normal one.
		/// </summary>
		private void GoToSelectQuestionView(bool isFinalRound)
		{
			GameController.SetFinalRound(isFinalRound);
			if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
			{
				NextViewSegue = SegueToSelectRemoteQuestionView;
			}
			else if (GameController.IsSelectedRingQuestion)
			{
				NextViewSegue = SegueToSelectRingQuestionView;
			}
			else
			{
				NextViewSegue = SegueToSelectQuestionView;
			}
		}
		
		/// <summary>
		/// The host starts the next round right away; every client queues the leaderboard.
		/// </summary>
		private void GoToLeaderboardView()
		{
			if (PhotonController.IsHost)
			{
				GameController.StartNewRound();
			}
			NextViewSegue = SeguetoLeaderboasrdView;
		}
		/// <summary>
		/// Loads the final-round intro video; the load callbacks queue the intro view but do not
		/// open it for this name.
		/// </summary>
		private void GoToQuestionIntroView(bool isFinalRound)
		{
			GameController.SetFinalRound(isFinalRound);
			VideoController.LoadCategoryIntroVideo("FINALROUND",0);
		}

		/// <summary>
		/// Any other video name, such as a category intro after a skip, opens the intro view at
		/// once and saves; the error handler behaves the same so a failed load does not stall the
		/// game.
		/// </summary>
		private void OnLoadVideoSuccessful(Texture texture,string name)
		{
			NextViewSegue = SegueToQuestionIntroView;
			if (name != "FINALROUND")
			{
				NextViewSegue.Perform();
				ReconnectController.Instance.IsQuestionActive = false;
				GameController.SaveGame();
			}
		}
		
		private void OnLoadVideoError(string name)
		{
			NextViewSegue = SegueToQuestionIntroView;
			if (name != "FINALROUND")
			{
				NextViewSegue.Perform();
				ReconnectController.Instance.IsQuestionActive = false;
				GameController.SaveGame();
			}
		}

		private void GoToWinningView()
		{
			NextViewSegue = SegueToWinningView;
		}

		private void GoToFinalRoundView()
		{
			NextViewSegue = SegueToFinalRoundView;
		}

		/// <summary>
		/// Runs on every client when an answer is submitted: it cancels the pending timeout, stores
		/// the answer in the game data and saves it so a reconnect can resubmit it, then judges it
		/// through GameController after one second.
		/// </summary>
		private void SubmitAnswerEvent(string answer)
		{
			Debug.Log("SubmitAnswerEvent : "+answer);
			PhotonController.CancelInvoke("TurnTimeOut");
		    GameModel.gameData.CurrentQuestion.SelectedAnswer = answer;
			GameController.SaveGame();
			sendAnswerSequence?.Kill();
			sendAnswerSequence = DOTween.Sequence();
			sendAnswerSequence.AppendInterval(1.0f).
				OnComplete(()=>
				{
					GameController.AnswerQuestion(answer);
				});
			AudioController.StopSound("Main Timer Ending (Louder)");
			AudioController.StopSound("Main Timer Ending (Lower)");
		}
		

		/// <summary>
		/// Network echo of an answer choice: it silences audio, pauses the video, plays the tap
		/// sound and locks every other answer button.
		/// </summary>
		private void SelectAnswerEvent(string answer)
		{
			Debug.Log("SelectAnswerEvent : " + answer);
			AudioController.StopAllSounds();
			AudioController.StopAllMusic();
			VideoController.PauseQuestionVideo();
			AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_CHOICE_TAPPED);
			
			var selectedButton = Answers.Find(x=> x.ButtonName == answer);
			selectedButton.IsSelected = true;
			selectedButton.SetState(UIAnswerButton.State.Selected);


			foreach (var answerButton in Answers)
			{
				if(answer != answerButton.ButtonName)
				{
					answerButton.SetState(UIAnswerButton.State.NotIntractable);
				}

			}
			ManageAssistsGroup(true);
			AudioController.StopSound("Main Timer Ending (Louder)");
			AudioController.StopSound("Main Timer Ending (Lower)");
			AudioController.StopQuestionMusic();
		}

		/// <summary>
		/// Host records the turn player and timer for reconnects. A queued segue completes the
		/// question, opens the next view, saves, and is cleared so a repeated event does nothing.
		/// </summary>
		private void MoveToNextTurnEvent(string viewName)
		{
			Debug.Log("MoveToNextTurnEvent " + viewName);
			answerSequence?.Kill();
			if (PhotonController.IsHost)
			{
				ReconnectController.Instance.SetReconnectTurnPlayer(GameModel.GameData.CurrentPlayer.UserId);
				ReconnectController.Instance.SetTurnTimer(GameModel.GameData.TurnTimer);
			}
			if (NextViewSegue != null)
			{
				GameController.CompleteQuestion();
				NextViewSegue.Perform();
				ReconnectController.Instance.IsQuestionActive = false;
				GameController.SaveGame();
				NextViewSegue = null;
			}
		}

		/// <summary>
		/// Opens the queued view without completing the question and leaves NextViewSegue set.
		/// </summary>
		private void ContinueTurnEvent(string viewName)
		{
			answerSequence?.Kill();
			NextViewSegue.Perform();
			ReconnectController.Instance.IsQuestionActive = false;
			GameController.SaveGame();
		}

		private void SelectTimeAssistEvent()
		{
			UpdateTimeAssist();
		}

		/// <summary>
		/// Network result of an extra-time assist: it cancels a pending assist block, stores the
		/// new count in slot 0 and marks the assist used on this question, animates and saves, then
		/// restarts the timer music unless the question brings its own audio.
		/// </summary>
		private void SendTimeAssistEvent(int amount)
		{
			if (delayedAssistBlockCoroutine != null)
			{
				StopCoroutine(delayedAssistBlockCoroutine);
				delayedAssistBlockCoroutine = null;
			}
			GameModel.GameData.CurrentPlayer.Assists[0].Amount = amount;
			GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_EXTRA_TIME] = true;
			ExtraTimeAssistAnimation();
			GameController.SaveGame();
			uiAssists.UpdateAssist(new Assist
			{
				Type = Constants.ASSIST_EXTRA_TIME,
				Amount = GameModel.GameData.CurrentPlayer.Assists[0].Amount
			}, false);
			
			var extraTimeAssist = uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME);
			extraTimeAssist.SetSelect();
			UpdateControllerViewState(false);
			
			 UpdateControllerViewState(false);
			if (GameModel.GameData.CurrentQuestion.IsSoundType() == false)
			{
				if (GameModel.GameData.CurrentQuestion.IsVideoType() == false ||
				VideoController.QuestionVideoHasAudio == false)
				{
					AudioController.PlayMusic("Main Timer 30 (Louder)");
				}
			}
			AudioController.StopSound("Main Timer Ending (Louder)");
			AudioController.StopSound("Main Timer Ending (Lower)");
			// Cleared so the ending sound can play again once the extended timer reaches 6
			// seconds.
			hasPlayedTimeRunningOutSFX = false;
		}
		

		private void SelectSkipAssistEvent()
		{
			UpdateSkipAssist();
		}

		/// <summary>
		/// Network result of a skip: stores the count in slot 1, marks skip used, lets
		/// GameController skip, and locks the switch button and assists.
		/// </summary>
		private void SendSkipAssistEvent(int amount)
		{
			Debug.Log("QuestionView : SkipAssist button pressed");
			GameModel.GameData.CurrentPlayer.Assists[1].Amount = amount;
			GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP] = true;
			GameController.AssistSkip();

			uiAssists.UpdateAssist(new Assist
			{
				Type = Constants.ASSIST_SKIP,
				Amount = GameModel.GameData.CurrentPlayer.Assists[1].Amount
			}, false);
			var skipAssist = uiAssists.GetAssist(Constants.ASSIST_SKIP);
			skipAssist.SetSelect();

			ControllerViewSwitchingButton.interactable = false;
			AudioController.StopSound("Main Timer Ending (Louder)");
			AudioController.StopSound("Main Timer Ending (Lower)");
			
			ManageAssistsGroup(true);
		}

		/// <summary>
		/// Every client forwards the 50/50 request to GameController.
		/// </summary>
		private void SelectFiftyFiftyAssistEvent()
		{
			GameController.AssistFiftyFifty();
		}

		/// <summary>
		/// Network result of a 50/50: the payload is a JSON array of answer button names, and the
		/// code reads two entries, so at least two are needed.
		/// </summary>
		private void SendFiftyFiftyAssistEvent(string answers, int amount)
		{
			List<string> answersToRemove =
				JsonConvert.DeserializeObject<List<string>>(answers);

			GameModel.GameData.CurrentPlayer.Assists[2].Amount = amount;
			GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_HALFHALF] = true;
			// Stored on the question so ReconnectEvent and the reveal animation leave these
			// answers hidden.
			GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers = answersToRemove;

			AssistAwardText.text = "50/50";

			uiAssists.UpdateAssist(new Assist
			{
				Type = Constants.ASSIST_HALFHALF,
				Amount = GameModel.GameData.CurrentPlayer.Assists[2].Amount
			}, false);
			var halfAssist = uiAssists.GetAssist(Constants.ASSIST_HALFHALF);
			halfAssist.SetSelect();

			AssistRewardAnimation.Animate(() =>
			{
				// Assists reopen after the reward animation only if no answer has been chosen yet.
				ManageAssistsGroup(IsAnswerSelected);
			});

			AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_ASSIST_TAPPED);
			foreach (var answerButton in Answers)
			{
				if (answerButton.ButtonName == answersToRemove[0] || answerButton.ButtonName == answersToRemove[1])
					answerButton.SetState(UIAnswerButton.State.Hidden);
			}

			UpdateControllerViewState(false);
			GameController.SaveGame();
		}

		/// <summary>
		/// Leaving the room runs the normal disappear steps by hand and hides the view.
		/// </summary>
		private void OnLeftRoomSuccessEvent()
		{
			sendAnswerSequence?.Kill();
			showQuestionSequence?.Kill();
			ViewWillDissappear();
			SetVisible(false);
			ViewDisappeared();
		}

		/// <summary>
		/// One-time setup: the video surface starts hidden and the mic button starts off until
		/// ViewWillAppear sets its real state.
		/// </summary>
		void Start()
		{
			VideoRawImage.gameObject.SetActive(false);
			VideoModel.OnLoadQuestionVideoSuccessfull += OnLoadQuestionVideoSuccessfull;
			MicButton.Init(false,false);
		}
		
		/// <summary>
		/// Exactly one overlay is active; the shown panel's layout is rebuilt at once so its size
		/// is right before it slides in.
		/// </summary>
		public void SetState(State state)
		{
			PlayerOverlay.SetActive(state == State.Answering);
			NextPlayerOverlay.SetActive(state == State.NextPlayer);
			ContinueTurnOverlay.SetActive(state == State.ContinueTurn);
			if (state == State.ContinueTurn)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(ContinueRect);
			}
			else if(state == State.NextPlayer)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(NextPlayerRect);
			}
		}
		
		// --------------------------------- Assists ---------------------------------------
		
		public void ButtonTimeAssistTapped()
		{
			if (!PhotonController.IsClickAllowed)
			{
				NotYourTurnView.Instance.Show();
				return;
			}
			if (delayedAssistBlockCoroutine != null)
			{
				StopCoroutine(delayedAssistBlockCoroutine);
				delayedAssistBlockCoroutine = null;
			}
			ManageAssistsGroup(true);
			PhotonController.SelectTimeAssist();
		}

		/// <summary>
		/// Skip only works before an answer is chosen; it locks all answers and assists first and
		/// does nothing if an answer is already selected.
		/// </summary>
		public void ButtonSkipAssistTapped()
		{
			if (!PhotonController.IsClickAllowed)
			{
				NotYourTurnView.Instance.Show();
				return;
			}
			if (!IsAnswerSelected)
			{
				foreach (var answer in Answers)
				{
					answer.SetState(UIAnswerButton.State.NotIntractable);
				}
				ManageAssistsGroup(true);
				PhotonController.SelectSkipAssist();
			}
		}

		public void ButtonFiftyFiftyAssistTapped()
		{
			if (!PhotonController.IsClickAllowed)
			{
				NotYourTurnView.Instance.Show();
				return;
			}
			ManageAssistsGroup(true);
			PhotonController.SelectFiftyFiftyAssist();
		}

		/// <summary>
		/// Asks for confirmation; OK deletes the local save and then leaves through GoToHomeView.
		/// </summary>
		public void ButtonHomeTapped()
		{
			var data = new AlertData()
			{
				TitleTerm = Constants.TERM_WARNING,
				MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
				ButtonTerms = new List<string>()
				{
					Constants.TERM_OK,
					Constants.TERM_CANCEL
				}
			};
			ModalView.Instance.ShowAlert(data, true,(buttonTerm) =>
			{
				if (buttonTerm == Constants.TERM_OK)
				{
					GameController.DeleteGameSave();
					GoToHomeView();
				}
			});
		}

		/// <summary>
		/// Saves to the server behind a loading screen; success leaves the Photon room, which
		/// triggers OnLeftRoomSuccessEvent, and failure shows the returned alert and stays.
		/// </summary>
		public void GoToHomeView()
		{
			LoadingView.Instance.Show();
			GameController.SaveGameToServer(() =>
			{
				LoadingView.Instance.Hide();
				PhotonController.LeaveRoom();
			},
			(data) =>
			{
				LoadingView.Instance.Hide();
				ModalView.Instance.ShowAlert(data, false, (buttonTerm) =>
				{
					
				});
			});
		}

		private void OnDestroy()
		{
			VideoModel.OnLoadQuestionVideoSuccessfull -= OnLoadQuestionVideoSuccessfull;
			bannerTween?.Kill();
		}
		
		/// <summary>
		/// Sends the queued view's name; ShowExplanation turns this button on only after
		/// NextViewSegue has been set by the game flow.
		/// </summary>
		public void ButtonNextPlayerTapped()
		{
			Debug.Log("Next player tapped");
			AudioController.PlaySound("Button Tap");

			PhotonController.ButtonNextPlayerTappedEvent(NextViewSegue.targetView.name);
        }

		public void ButtonContinuePlayerTapped()
		{
			Debug.Log("Continue player tapped");
			AudioController.PlaySound("Button Tap");

			PhotonController.ButtonContinuePlayerTappedEvent(NextViewSegue.targetView.name);
        }
        
		/// <summary>
		/// Applies the controller-view choice locally and over the network, then opens the
		/// controller view.
		/// </summary>
		public void ButtonControllerViewSwitchedTapped()
		{
			if (!PhotonController.IsClickAllowed)
			{
				NotYourTurnView.Instance.Show();
				return;
			}
			AudioController.PlaySound("Button Tap");
			GameController.SetControllerView(true, PhotonController.MyPlayerId);
			PhotonController.SetControllerView(true, PhotonController.MyPlayerId);
			SegueToControllerView.Perform();
		}

		private void SetControllerViewEvent(bool value, int playerID)
		{
			GameController.SetControllerView(value, playerID);
		}
		
		/// <summary>
		/// Same request as the next-player button, but it returns with a warning when nothing has
		/// been queued yet.
		/// </summary>
		private void OnNextPlayerTurn()
		{
			Debug.Log("Next player Turn");
			if (NextViewSegue == null || NextViewSegue.targetView == null)
			{
				Debug.LogWarning("[skip-turn] OnNextPlayerTurn — NextViewSegue not set, skipping");
				return;
			}
			PhotonController.ButtonNextPlayerTappedEvent(NextViewSegue.targetView.name);
		}
		
		private void UpdateTimeAssist()
		{
			GameController.AssistExtraTime();
		}

		/// <summary>
		/// Cancels the pending timeout, spends one extra-time assist (for example 2 becomes 1) and
		/// broadcasts the new count, which SendTimeAssistEvent applies on every client.
		/// </summary>
		private void OnExtraTimeAssist()
		{
			PhotonController.CancelInvoke("TurnTimeOut");
			GameModel.GameData.CurrentPlayer.Assists[0].Amount--;
			PhotonController.SendTimeAssist(GameModel.GameData.CurrentPlayer.Assists[0].Amount);
			AudioController.StopSound("Main Timer Ending (Louder)");
			AudioController.StopSound("Main Timer Ending (Lower)");
			hasPlayedTimeRunningOutSFX = false;
		}

		/// <summary>
		/// Sends whether the question is a ring question together with the skip count left after
		/// GameController updates it.
		/// </summary>
		private void UpdateSkipAssist()
		{
			GameController.UpdateSkipAssist();
			PhotonController.SendSkipAssist(GameModel.GameData.CurrentCategory.IsRing, GameModel.GameData.CurrentPlayer.Assists[1].Amount);
		}
		
		/// <summary>
		/// Counts come from the player's assists in slots 0, 1 and 2, and the used flags from this
		/// question's dictionary, so a resumed question shows assists it already used.
		/// </summary>
		private void UpdateAssists()
		{
			var extraTimeAmount = GameModel.GameData.CurrentPlayer.Assists[0].Amount;
			var skipAmount = GameModel.GameData.CurrentPlayer.Assists[1].Amount;
			var halfHalfAmount = GameModel.GameData.CurrentPlayer.Assists[2].Amount;

			var halfUsed = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_HALFHALF];
			var extraUsed = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_EXTRA_TIME];
			var skipUsed = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP];

			uiAssists.UpdateAssist(new Assist { Type = Constants.ASSIST_EXTRA_TIME, Amount = extraTimeAmount }, extraUsed);
			uiAssists.UpdateAssist(new Assist { Type = Constants.ASSIST_SKIP, Amount = skipAmount }, skipUsed);
			uiAssists.UpdateAssist(new Assist { Type = Constants.ASSIST_HALFHALF, Amount = halfHalfAmount }, halfUsed);
		}
		
		/// <summary>
		/// Only raycast blocking changes; the assists stay visible.
		/// </summary>
		private void ManageAssistsGroup(bool isBlock)
		{
			AssistsCanvasGroup.blocksRaycasts = !isBlock;
		}

		/// <summary>
		/// Matches Answer1 to Answer4 by position to the Answers list; if any of the four has
		/// superscript or subscript, every button switches font so they match, and text sizes are
		/// fitted only after all are filled.
		/// </summary>
		private void PopulateAnswers()
		{
			int answerIndex = 0;
			var question = GameModel.GameData.CurrentQuestion;
			var rawAnswers = new List<string>
			{
				question.Answer1, 
				question.Answer2, 
				question.Answer3, 
				question.Answer4
			};
			var containsSuperscriptOrSubscript = rawAnswers[0].ContainsSuperscriptOrSubscript()
            				 					 || rawAnswers[1].ContainsSuperscriptOrSubscript() 
												 || rawAnswers[2].ContainsSuperscriptOrSubscript()
            				 					 || rawAnswers[3].ContainsSuperscriptOrSubscript();
			foreach (var answer in Answers)
			{
				answer.UpdateFont(containsSuperscriptOrSubscript);
				answer.Init(rawAnswers[answerIndex], question.CorrectAnswer);
				answerIndex++;
			}
			textSizeUpdater.UpdateFontSize();
		}
		
		/// <summary>
		/// With no answer chosen, asks PhotonController to run TurnTimeOut in 2 s;
		/// SubmitAnswerEvent and OnExtraTimeAssist cancel it if they run first.
		/// </summary>
		private void GameTimedOut()
		{
			if(!IsAnswerSelected)
				PhotonController.Invoke("TurnTimeOut", 2f);
		}

		/// <summary>
		/// Every client shows Times Up and zeroes the hourglass; the host records the timeout and
		/// saves only if nobody answered.
		/// </summary>
		private void TurnTimeOutEvent()
		{
			isQuestionTimeOut = true;
			GameTimer.StopHourglassAnimation();
			GameTimer.UpdatedTime(0);
			SegueToTimesUpView.Perform();
			if (PhotonController.IsHost && !IsAnswerSelected)
			{
				GameController.TimeOutCurrentQuestion();
				GameController.SaveGame();
			}
			if (GameModel.GameData.CurrentQuestion.IsSoundType())
			{
				AudioController.StopQuestionMusic();
			}
		}

		/// <summary>
		/// When Times Up closes, the host applies the game timeout if still unanswered, and every
		/// visible answer is locked while 50/50-hidden ones stay hidden.
		/// </summary>
		private void SendCloseTimesUpViewEvent()
		{
			if (PhotonController.IsHost && !IsAnswerSelected)
			{
				GameController.GameTimeOut();
			}
			foreach (var answer in Answers)
			{
				if (answer.CurrentState != UIAnswerButton.State.Hidden)
				{
					answer.SetState(UIAnswerButton.State.NotIntractable);
				}
			}
		}

		/// <summary>
		/// A correct answer maps to the continue request and a wrong one to the next-player
		/// request, carrying the queued view's name.
		/// </summary>
		private void SendCloseExplanationViewEvent(bool isCorrectAnswer)
		{
			Debug.Log("CLOSE EXPLANATION EVENT = "+isCorrectAnswer);
			if (NextViewSegue == null || NextViewSegue.targetView == null)
			{
				Debug.LogWarning("[skip-turn] SendCloseExplanationViewEvent — NextViewSegue not set, skipping");
				return;
			}
			if (isCorrectAnswer)
				PhotonController.ButtonContinuePlayerTappedEvent(NextViewSegue.targetView.name);
			else
				PhotonController.ButtonNextPlayerTappedEvent(NextViewSegue.targetView.name);
		}

		/// <summary>
		/// Final button states: the chosen answer shows correct or incorrect, an unchosen correct
		/// answer still shows correct, and all others are locked.
		/// </summary>
		private void UpdateAnswersButtonOnAnswer()
		{
			foreach (var answerButton in Answers)
			{
				if (answerButton.IsSelected)
				{
					if (answerButton.ButtonName == GameModel.GameData.CurrentQuestion.CorrectAnswer)
					{
						answerButton.SetState(UIAnswerButton.State.Correct);
					}
					else
					{
						answerButton.SetState(UIAnswerButton.State.Incorrect);
					}
				}
				else if(answerButton.ButtonName == GameModel.GameData.CurrentQuestion.CorrectAnswer)
				{
					answerButton.SetState(UIAnswerButton.State.Correct);
				}
				else
				{
					answerButton.SetState(UIAnswerButton.State.NotIntractable);
				}
			}
		}

		/// <summary>
		/// Keeps the next-player and continue buttons inactive during the reveal; ShowExplanation
		/// turns them back on for the host.
		/// </summary>
		private void UpdateTurnButtons(bool isActive)
		{
			NextPlayerOverlayCanvasGroup.interactable = isActive;
			ContinueTurnOverlayCanvasGroup.interactable = isActive;
		}

		// ---------------------- Assists Events ---------------------
		private void OnSkipAssist()
		{
			AssistAwardText.text = I2.Loc.LocalizationManager.GetTranslation("SKIP", true, 0, true, false, null, null, true);
			AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_ASSIST_TAPPED);
			AssistRewardAnimation.Animate(() =>
			{
				string folderName;
				if (GameModel.GameData.CurrentCategory.IsRing)
				{
					folderName = "RING";
				}
				else if (GameModel.GameData.CurrentCategory.IsRandom)
				{
					folderName = "RANDOM";
				}
				else
				{
					// Commas and spaces are removed from the category name, so "Art, Music" gives
					// "ArtMusic".
					folderName = GameModel.GameData.CurrentCategory.Category.Replace(",", "");
					folderName = folderName.Replace(" ", "");
				}
				VideoController.LoadCategoryIntroVideo(folderName, GameModel.GameData.CurrentCategory.Id);
			});
			
			AudioController.StopSound("Main Timer Ending (Louder)");
			AudioController.StopSound("Main Timer Ending (Lower)");
		}

		/// <summary>
		/// The list is sent as JSON, which SendFiftyFiftyAssistEvent reads back.
		/// </summary>
		private void OnFiftyFiftyAssist(List<string> answersToRemove, int amount)
		{
			var data = JsonConvert.SerializeObject(answersToRemove);
			PhotonController.SendFiftyFiftyAssist(data, amount);
		}

		private void ExtraTimeAssistAnimation()
		{
			AssistAwardText.text = "+15s";
			AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_ASSIST_TAPPED);

			AssistRewardAnimation.Animate(() =>
			{
				ManageAssistsGroup(IsAnswerSelected);
			});
		}
		
		/// <summary>
		/// Reveal timeline: after 1 s the image moves into its section over 0.3 s, then the timer,
		/// player name, question text, assists and answers come in, and at the end the rings
		/// animate, music starts and OnSuccess runs.
		/// </summary>
		private void ShowQuestionAnimation(Action OnSuccess)
		{
			showQuestionSequence?.Kill();
			showQuestionSequence = DOTween.Sequence();
			showQuestionSequence.AppendInterval(1f);
			showQuestionSequence.AppendCallback(() =>
			{
				// Moving the root with worldPositionStays true keeps it where it was on screen, so
				// the next tweens animate it from full screen into the section.
				questionImageRoot.SetParent(imageSectionRoot, true);
				AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_MEDIA_IN);
			});
			showQuestionSequence.Append(questionImageRoot.DOAnchorPos(Vector2.zero, 0.3f));
			showQuestionSequence
				.Join(questionImageRoot.DOAnchorMax(new Vector2(0.5f, 0.5f), 0.3f));
			showQuestionSequence
				.Join(questionImageRoot.DOAnchorMin(new Vector2(0.5f, 0.5f), 0.3f));
			showQuestionSequence
				.Join(questionImageRoot
					.DOSizeDelta(new Vector2(imageSectionRoot.rect.width, imageSectionRoot.rect.height), 0.3f));
			showQuestionSequence.AppendCallback(() =>
			{
				questionImageRoot.SetAsFirstSibling();

				// Once in place it is stretched to fill the section, moved to the first sibling
				// and stops overriding sorting, so it draws below the other section content.
				questionImageCanvas.overrideSorting = false;
				questionImageRoot.anchorMin = Vector2.zero;
				questionImageRoot.anchorMax = Vector2.one;
				questionImageRoot.offsetMin = Vector2.zero;
				questionImageRoot.offsetMax = Vector2.zero;
			}); 
			showQuestionSequence.AppendCallback(() => { questionTimer.AnimateShow(); });
			showQuestionSequence.Append(playerNameMask.DOScaleX(1f, 0.3f));
			showQuestionSequence.AppendCallback(() =>
			{
				AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_TEXT_IN);
			});
			showQuestionSequence.AppendCallback(() =>
			{
				questionRevealAnimation.Play("QuestionReveal");
			});
			showQuestionSequence.AppendInterval(0.1f);
			showQuestionSequence.Append(questionAnimation.Animate());

			// Evaluates to a one-second pause before the answers are revealed.
			showQuestionSequence.AppendInterval(1000f / 1000f);
			showQuestionSequence.AppendCallback(() =>
			{
				AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_CHOICES_IN);
			});
			showQuestionSequence.AppendCallback(() =>
			{
				uiAssists.Show(AudioController);
			});
			showQuestionSequence.AppendCallback(() =>
			{
				foreach (var animations in answerRevealAnimations)
				{
					// Answers removed by a 50/50 do not play their reveal animator.
					if (IsAnswerAvailable(GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers, animations.Name))
					{
						animations.PlayAnimation();
					}
				}
			});
			showQuestionSequence.AppendInterval(0.1f);
			showQuestionSequence.AppendInterval(0.1f);
			
			foreach (var answer in answersAnimation)
			{
				if (IsAnswerAvailable(GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers, answer.Name))
				{
					// Join attaches each answer's tween to the last 0.1 s interval, so all
					// remaining answers animate together; removed ones snap to their default
					// position.
					showQuestionSequence.Join(answer.Animate());
				}
				else
				{
					answer.SetDefaultPos();
				}
			}
			showQuestionSequence.AppendCallback(() =>
			{
				Rings.AnimateRings();
			});
			showQuestionSequence.AppendCallback(() =>
			{
				PlayMusic();
				OnSuccess?.Invoke();
			});
		}

		/// <summary>
		/// A null list means no 50/50 was used, so every answer counts as available.
		/// </summary>
		private bool IsAnswerAvailable(List<string> removedAnswers, string answer)
		{
			return removedAnswers == null || removedAnswers.Contains(answer) == false;
		}

		private void OnAssistAwarded(bool isPreQuestionBonus)
		{
			PhotonController.SendAssistsAwarded(isPreQuestionBonus);
		}

		/// <summary>
		/// Every client stores the flag that the next correct-answer sequence reads.
		/// </summary>
		private void SendAssistsAwardedEvent(bool isPreQuestionBonus)
		{
			assistsAwarded = isPreQuestionBonus;
		}
		/// <summary>
		/// Restores a question after a reconnect: it hides the two 50/50 answers, and either
		/// resubmits an answer already stored after 3 s or turns the reveal animators back on for
		/// an unanswered question.
		/// </summary>
		private void ReconnectEvent()
		{
			var removedAnswers = GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers;
			if (removedAnswers != null && removedAnswers.Count > 0)
			{
				foreach (var answerButton in Answers)
				{
					// Reads the first two entries whenever the list is not empty, matching the two
					// names a 50/50 stores.
					if (answerButton.ButtonName == removedAnswers[0] || answerButton.ButtonName == removedAnswers[1])
						answerButton.SetState(UIAnswerButton.State.Hidden);
				}
			}
			if (!string.IsNullOrEmpty(GameModel.gameData.CurrentQuestion.SelectedAnswer))
			{
				DOTween.Sequence().AppendInterval(3.0f).
				OnComplete(() =>
				{
					Debug.Log("ReconnectEvent :: SubmitAnswer" + GameModel.gameData.CurrentQuestion.SelectedAnswer);
					PhotonController.SubmitAnswer(GameModel.gameData.CurrentQuestion.SelectedAnswer);
				});
			}
			else
			{
				foreach (var animations in answerRevealAnimations)
				{
					animations.gameObject.SetActive(true);
				}

				questionRevealAnimation.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// In the editor, the override forces the button visible even when isActive is false.
		/// </summary>
		private void UpdateControllerViewState(bool isActive)
		{
			ControllerViewSwitchingButton.gameObject.SetActive(isActive);
			if (Application.isEditor && overrideUseControllerView)
			{
				ControllerViewSwitchingButton.gameObject.SetActive(true);
			}
		}
		#region Voice
		private void OnReceivingAudio(bool receiving)
		{
			if (receiving)
			{
				MicButton.AnimateMicrophone(true);
			}
			else
			{
				MicButton.AnimateMicrophone(false);
			}
		}

		private void OnMicToggleSet(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			VoiceController.ManageTrasmitVoice(isOn);
		}
		#endregion
		/// <summary>
		/// Voice tokens "SKIP", "50/50" and "EXTRA_TIME" go to the matching assist handlers, with
		/// the same turn check; any other text is treated as an answer button name.
		/// </summary>
		private void OnAnswerFromVoice(string answer)
		{
			if (answer == "SKIP")
			{
				ButtonSkipAssistTapped();
				return;
			}

			if (answer == "50/50")
			{
				ButtonFiftyFiftyAssistTapped();
				return;
			}

			if (answer == "EXTRA_TIME")
			{
				ButtonTimeAssistTapped();
				return;
			}
			AnswerQuestion(answer);
		}

		/// <summary>
		/// Chooses the music when the reveal ends: sound questions get question music; others
		/// without video audio get the ending sound if 6 seconds or fewer remain, otherwise the
		/// normal timer music.
		/// </summary>
		private void PlayMusic()
		{
			if (GameModel.GameData.CurrentQuestion.IsSoundType())
			{
				PlayQuestionMusicIfRequired();
			}
			else
			{
				if (GameModel.GameData.CurrentQuestion.IsVideoType() == false ||
				    VideoController.QuestionVideoHasAudio == false)
				{
					if(GameModel.TurnTime <= timeRunningOutSFXStart)
					{
						ChangeMusicOnLastSeconds();
					}
					else
					{
						AudioController.PlayMusic("Main Timer 30 (Louder)");
					}
				}
			}
		}
    }
}
