/*
 * Runs the bonus pitfall round: an intro transition reveals a two-answer question, a shared timer
 * bar fills, and the player's answer or a timeout leads to a win or lose timeline. Visibility
 * callbacks subscribe to the pitfall, network and voice events and then undo those subscriptions.
 * They also load and release the three localized banners. Model events drive the end of the round
 * in order: BonusGameUpdated, then BonusGameEnded, then EndBonusAnimation after one second, then
 * OnCompleted, which closes the view and either moves on to ring questions or ends the turn.
 * Leaving the room tears the view down directly.
 */
using System.Collections.Generic;
using DG.Tweening;
using Febucci.TextAnimatorForUnity;
using Febucci.TextAnimatorForUnity.TextMeshPro;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class BonusPitfallView : SettingsView
	{ 
		public PhotonModel PhotonModel;
		public PitfallModel PitfallModel;
		public AudioController AudioController;
		public GameController GameController;
		public PitfallController PitfallController;
		public PhotonController PhotonController;
		public GameRegistrationController GameRegistrationController;
		public GameModel GameModel;
		public SettingsModel SettingsModel;
		public VoiceModel VoiceModel;
		public VoiceController VoiceController;
		public UIMicrophoneButton MicButton;

		[SerializeField] private TextAnimator_TMP textAnimatorQuestion;
		[SerializeField] private TypewriterComponent questionTypeWriter;
		[SerializeField] private List<UIPitfallAnswerButton> answerButtons;
		[SerializeField] private Image timerProgress;
		[SerializeField] private GameObject loseOverlay;
		[SerializeField] private GameObject winOverlay;
		[SerializeField] private TextAnimator_TMP textAnimatorReward;
		[SerializeField] private TypewriterComponent rewardTypeWriter;
		[SerializeField] private TMP_Text winMessage;
		[SerializeField] private RectTransform contentRect;

		[SerializeField] private Transform bannerRoot;
		[SerializeField] private Transform loseBannerRoot;
		[SerializeField] private Transform winBannerRoot;
		[SerializeField] private PlayableDirector loseTimeline;
		[SerializeField] private PlayableDirector winTimeline;
		[SerializeField] private UIBonusIntroTransition bonusIntroTransition;
		[SerializeField] private List<PlayableDirector> timelines;
		[SerializeField] private List<Animator> animators;
		[SerializeField] private GameObject animatedBackground;

		public UISegue SegueClose;
		Sequence reconnectSequence;
		Sequence timerSequence;

		private GameObject banner, loseBanner, winBanner;

		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);
			// Hides the view this one was opened from.
			sourceView.SetVisible(false);
			
			AudioController.PlayMusic("PitfallMusic");
			animatedBackground.SetActive(true);

			// These subscriptions are paired one for one with the removals in ViewWillDissappear,
			// so a handler is not added twice when the view reopens.
			PitfallModel.OnBonusGameUpdated += BonusGameUpdated;
			PitfallModel.OnBonusGameEnded += BonusGameEnded;
			PitfallModel.OnCompleted += OnCompleted;
			PitfallModel.OnSyncTimer += OnSyncTimer;

			if (PhotonModel != null)
			{
				PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
				PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
			}

			VoiceModel.OnReceivingAudio += OnReceivingAudio;
			MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
			MicButton.OnToggleSet += OnMicToggleSet;

			timerProgress.fillAmount = 0;
			loseOverlay.SetActive(false);
			winOverlay.SetActive(false);

			// Banners load asynchronously, with English or "_OTHER" variants chosen by
			// SettingsModel.IsEnglishUser. Only the main banner is activated on load; the lose and
			// win banners are just stored. Until each callback runs, its field stays null or keeps
			// its previous value.
			Addressables.InstantiateAsync(SettingsModel.IsEnglishUser ? "PitfallBanner.prefab" : "PitfallBanner_OTHER.prefab", bannerRoot, false, true).Completed += (handle) =>
			{
				banner = handle.Result;
				banner.SetActive(true);
			};

			Addressables.InstantiateAsync(SettingsModel.IsEnglishUser ? "PitfallBannerWrong.prefab" : "PitfallBannerWrong_OTHER.prefab", loseBannerRoot, false, true).Completed += (handle) =>
			{
				loseBanner = handle.Result;
			};

			Addressables.InstantiateAsync(SettingsModel.IsEnglishUser ? "PitfallBannerCorrect.prefab" : "PitfallBannerCorrect_OTHER.prefab", winBannerRoot, false, true).Completed += (handle) =>
			{
				winBanner = handle.Result;
			};

			bonusIntroTransition.Init(AudioController);

			foreach(Animator animator in animators){
				animator.enabled = true;
			}
			winMessage.text = " ";
			contentRect.localScale = Vector3.one;
			// PopulateQuestion runs only after the intro transition finishes, so the question and
			// answers stay blank until then.
			bonusIntroTransition.Animate(PopulateQuestion);
			// Starts the two-second check that resumes a round whose answer was already chosen.
			ReconnectEvent();
			foreach(UIPitfallAnswerButton btn in answerButtons){
				btn.SetDefaultState();
			}
			// Clears both labels and the question text so text from an earlier round does not show
			// during the intro.
			answerButtons[0].Text.text = string.Empty;
			answerButtons[1].Text.text = string.Empty;
			questionTypeWriter.ShowText("");
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			GameController.SaveGame();
		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();

			PitfallModel.OnBonusGameUpdated -= BonusGameUpdated;
			PitfallModel.OnBonusGameEnded -= BonusGameEnded;
			PitfallModel.OnCompleted -= OnCompleted;
			PitfallModel.OnSyncTimer -= OnSyncTimer;

			if (PhotonModel != null)
			{
				PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
				PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
			}
				
			VoiceModel.OnReceivingAudio -= OnReceivingAudio;
			MicButton.OnToggleSet -= OnMicToggleSet;
		
			foreach(PlayableDirector timeline in timelines){
				timeline.Stop();
			}

			foreach(Animator anim in animators){
				anim.enabled = false;
			}

			if (banner != null) {
				Addressables.ReleaseInstance(banner);
			}

			if (loseBanner != null) {
				Addressables.ReleaseInstance(loseBanner);
			}

			if (winBanner != null) {
				Addressables.ReleaseInstance(winBanner);
			}

			AudioController.StopAllMusic();
			animatedBackground.SetActive(false);
			bonusIntroTransition.Reset();
		}

		/// <summary>
		/// Fills the question and both answer labels from PitfallModel.GameData.QuestionData, then
		/// notifies PitfallController that the question is on screen. In debug builds the label
		/// matching CorrectAnswer gets " (c)" appended.
		/// </summary>
		void PopulateQuestion()
		{
			questionTypeWriter.ShowText(PitfallModel.GameData.QuestionData.Question);
			answerButtons[0].Text.text = PitfallModel.GameData.QuestionData.Answer1;
			answerButtons[1].Text.text = PitfallModel.GameData.QuestionData.Answer2;

			if(Debug.isDebugBuild){
				answerButtons.Find(b => b.Answer == PitfallModel.GameData.QuestionData.CorrectAnswer).Text.text += " (c)";
			}
			
			PitfallController.PopulatedQuestion();
		}

		/// <summary>
		/// Handles a chosen answer. It freezes the timer bar where it is, asks the model to end the
		/// round, and starts the question text's disappearing effect one second later.
		/// </summary>
		void BonusGameUpdated()
		{
			timerSequence.Pause();

			PitfallModel.EndBonusGame();
			questionTypeWriter.Invoke("StartDisappearingText", 1f);
		}

		/// <summary>
		/// Kill(true) completes the timer tween before killing it. The bar is then forced full and
		/// the result animation starts one second later.
		/// </summary>
		void BonusGameEnded()
		{
			timerSequence?.Kill(true);
			timerProgress.fillAmount = 1;
	
			Invoke("EndBonusAnimation", 1);
		}

		/// <summary>
		/// Hides the main banner and chooses one of three outcomes. A winner gets the win state on
		/// the selected button. A wrong selected answer gets the lose state on that button. With no
		/// answer selected (a timeout), both buttons are disabled. Each branch plays its sound,
		/// overlay and timeline.
		/// </summary>
		void EndBonusAnimation()
		{
			banner.SetActive(false);

			if(PitfallModel.GameData.IsWinner){
				AudioController.StopAllMusic();
				AudioController.PlaySound("Pitfall win");
				winOverlay.SetActive(true);
				answerButtons.Find(b => b.Answer == PitfallModel.GameData.SelectedAnswer).SetWinState();

				winTimeline.Play();

				return;
			}
			else if (PitfallModel.GameData.SelectedAnswer != null)
			{
				AudioController.StopAllMusic();
				AudioController.PlaySound("Pitfall lose");
				loseOverlay.SetActive(true);
				
				answerButtons.Find(b => b.Answer == PitfallModel.GameData.SelectedAnswer).SetLoseState();

				loseTimeline.Play();

				return;
			}
			else {
				AudioController.StopAllMusic();
				AudioController.PlaySound("Pitfall lose");
				foreach(UIPitfallAnswerButton btn in answerButtons)
				{
					btn.IsActive = false;
				}
				loseOverlay.SetActive(true);
				loseTimeline.Play();
			}
		}

		/// <summary>
		/// Closes the view first. A winner then goes to ring questions; otherwise the turn ends.
		/// </summary>
		void OnCompleted()
		{
			SegueClose.Perform();
			if(PitfallModel.GameData.IsWinner)
			{
				GameController?.GoToRingQuestions();
			}
			else
			{
				TurnEnd();
			}
		}

		/// <summary>
		/// Only the host ends the turn. Without a PhotonModel, nothing happens.
		/// </summary>
		void TurnEnd(){
			if (PhotonModel != null && PhotonModel.IsHost)
			{
				GameController?.TurnEnd();
			}
		}

		public void PlayFallingSound()
		{
			AudioController.PlaySound("Pitfall falling");
		}

		/// <summary>
		/// currentTime is used directly as the fill fraction. The bar tweens from there to 1 over
		/// totalTime seconds, linearly. For example, (10, 0.3) starts the bar at 30% and fills it
		/// over 10 seconds. Each call replaces timerSequence with a new sequence.
		/// </summary>
		void OnSyncTimer(int totalTime, float currentTime)
		{
			timerSequence = DOTween.Sequence();
			timerProgress.fillAmount = currentTime;
			timerSequence.Append(DOTween.To(()=>timerProgress.fillAmount, x => timerProgress.fillAmount = x, 1, totalTime).SetEase(Ease.Linear));
		}

		/// <summary>
		/// After a two-second delay, if the model already records a selected answer, the round
		/// continues through BonusGameUpdated as though the answer had just arrived.
		/// </summary>
		void ReconnectEvent()
		{
			reconnectSequence = DOTween.Sequence();

			reconnectSequence.AppendInterval(2)
				.OnComplete(()=>{
					if(PitfallModel.GameData.IsAnswerSelected){
						BonusGameUpdated();
					}
				});
		}

		/// <summary>
		/// Resets the controller, stops timelines and tweens, then runs the disappear steps itself
		/// so that all subscriptions and banners are released.
		/// </summary>
		private void OnLeftRoomSuccessEvent()
		{
			PitfallController.Reset();

			foreach(PlayableDirector timeline in timelines){
				timeline.Stop();
			}
          
			reconnectSequence?.Kill();
			timerSequence?.Kill();
			
			ViewWillDissappear();
			SetVisible(false);
			ViewDisappeared();
		}

		/// <summary>
		/// When status is true, the running timer is killed without completing, so the bar stays at
		/// its current fill.
		/// </summary>
		private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
		{
			if (status && timerSequence != null)
			{
				timerSequence.Kill();
			}
		}

		public void OnAnimationCompleted(){
			PitfallModel.CompleteBonus();
		}

		public void RewardTextAnimation(){
			rewardTypeWriter.ShowText(LocalizationManager.GetTranslation(Constants.TERM_ADVANCE_TO_ANY_RING));
		}

		/// <summary>
		/// Only the OK button acts: it deletes the local save and then saves to the server before
		/// leaving.
		/// </summary>
		public void ButtonHomeTapped()
		{
			AudioController.PlaySound("Button Tap");

			AlertData alertData = new AlertData
			{
				TitleTerm = Constants.TERM_WARNING,
				MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
				ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL }
			};

			ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
			{
				if (buttonTerm == Constants.TERM_OK)
				{
					GameController.DeleteGameSave();
					GoToHomeView();
				}
			});
		}

		/// <summary>
		/// Both buttons are disabled after submitting, so a second answer cannot be sent.
		/// </summary>
		public void ButtonAnswerTapped(string answer)
		{
			AudioController.PlaySound("Button Tap");

			PitfallController.SubmitAnswer(answer);

			foreach(UIPitfallAnswerButton btn in answerButtons)
			{
				btn.IsActive = false;
			}
		}

		/// <summary>
		/// The room is left only after the server save succeeds. On failure the loading view is
		/// hidden and the returned alert is shown.
		/// </summary>
		public void GoToHomeView()
		{
			LoadingView.Instance.Show();

			GameController.SaveGameToServer(
				() => {
					LoadingView.Instance.Hide();
					PhotonController.LeaveRoom();
				}, 
				(AlertData data) => {
					LoadingView.Instance.Hide();
					ModalView.Instance.ShowAlert(data, false, (buttonTerm) => {});
				}
			);
		}

		public void OnWinAnimationStart()
		{
			AudioController.PlaySound("PitfallWinText");
		}

		public void OnLoseAnimationStart()
		{
			AudioController.PlaySound("PitfallLoseText");
		}

		/// <summary>
		/// Starts the mic button as off and unavailable. ViewWillAppear later initializes it with
		/// the actual voice state.
		/// </summary>
		void Start()
		{
			 MicButton.Init(false, false);
		}

		void OnReceivingAudio(bool receiving)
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

		void OnMicToggleSet(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			VoiceController.ManageTrasmitVoice(isOn);
		}

		void OnDestroy()
		{
		}
	}
}
