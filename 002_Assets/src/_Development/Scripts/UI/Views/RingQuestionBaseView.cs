/*
 * Runs the ring question screen of a networked turn-based game. When it appears it subscribes to
 * events from the room, game, video, voice and reconnect models, and when it disappears it
 * unsubscribes all of them. BaseInit prepares the timer, footer, assists, question text and
 * character model, and ShowAnimation then reveals the question with a DOTween sequence. GameModel
 * events are forwarded through PhotonController, and the matching PhotonModel events are handled
 * here to sync player data, assists and turn state and to choose SegueClose. Navigation happens
 * once SegueClose is set and OnCompleted has set isCompleted, in whichever order these arrive;
 * instead of navigating, the host may end the turn through shouldEndTurnAfterRingComplete.
 */
namespace Meldaren.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using Constants = global::Constants;
    using DG.Tweening;
    using Meldaren.Controllers;
    using Meldaren.Data;
    using Meldaren.Models;
    using UIToolkit.UI;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;

    /// <summary>
    /// The base ring question view which also include view logic related to handling player mic and loading <see cref="Genius"/>
    /// In this class there is two important abstract function which provide base-support about whether an answer was already selected
    /// and also ring-question's answer submission.
    /// </summary>
    public abstract class RingQuestionBaseView : SettingsView
    {
        #region Views

        /// <summary>
        /// Most handlers dereference these references directly, so they must be assigned before the
        /// view appears; only the model subscriptions in ViewWillAppear check for null.
        /// </summary>
        [Header("Base")] public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public GameModel GameModel;
        public GameController GameController;
        public AudioController AudioController;
        public VideoController VideoController;
        public VideoModel VideoModel;
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;
        public GeniusesCatalogue GeniusCatalogue;

        [SerializeField] protected TextSizeUpdater textSizeUpdater;
        [SerializeField] private UIGeniusRenderTexture uiGeniusRenderTexture;
        [SerializeField] protected UIRingLockInButtonAnimation lockInButton;

        [SerializeField] private TMPro.TMP_Text question;
        [SerializeField] protected UIQuestionTimer questionTimer;
        [SerializeField] protected UIUserFooter footer;
        [SerializeField] private UIQuestionRing ring;
        [SerializeField] protected UIRewardAnimation AssistRewardAnimation;
        [SerializeField] protected UIButton SubmitButton;
        [SerializeField] private CanvasGroup assistsCanvasGroup;
        [SerializeField] protected UIAssists uiAssists;
        
        /// <summary>
        /// Instance spawned through Addressables for the current player's character; it is released
        /// with Addressables.ReleaseInstance in DestroyGenius, not destroyed directly.
        /// </summary>
        private GameObject genius; 

        /// <summary>
        /// UIGenius component of the spawned instance; it is null until the spawn completes and
        /// again after DestroyGenius, which is why callers reach it through ?.
        /// </summary>
        protected UIGenius uiGenius;
        [SerializeField] private RectTransform geniusRect;
        /// <summary>
        /// Multiplied with the catalogue's per-character scale factor; for example, a factor of 1.2
        /// with a base of 0.5 gives a local scale of 0.6 on each axis.
        /// </summary>
        [SerializeField] private float geniusRootBaseScale;
        /// <summary>
        /// Handle of the latest spawn; the completion callback compares against it so that the
        /// result of an older spawn is released instead of shown.
        /// </summary>
        private AsyncOperationHandle<GameObject> geniusSpawnHandle;
        /// <summary>
        /// True from SpawnGenius until its callback accepts the result; DestroyGenius clears it, so
        /// a spawn still loading releases its instance when it arrives.
        /// </summary>
        private bool isGeniusSpawnPending;
        
        [SerializeField] private Febucci.TextAnimatorForUnity.TextMeshPro.TextAnimator_TMP textAnimator;
        [SerializeField] private Febucci.TextAnimatorForUnity.TypewriterComponent title;
        [SerializeField] private Animator questionRevealAnimation;
        [SerializeField] private CanvasGroup mainCanvasGroup;

        [SerializeField] private UIRings footerRings;

        [SerializeField] private UIMicrophoneButton MicButton;

        /// <summary>
        /// Holds question metadata and is shown only in debug builds; BaseInit hides it otherwise.
        /// </summary>
        [SerializeField] private TMPro.TMP_Text QuestionDebugInfo;

        [SerializeField] protected UIPointsTab uiPointsTab;

        [SerializeField] protected UIRingsWonAnimation ringsWonAnimation;

        //List of all the masks on this page
        [SerializeField]
        List<SoftMasking.SoftMask> masks;

        #endregion

        #region Segues

        /// <summary>
        /// Segue chosen by the room and host-state handlers for leaving this view; while it is
        /// null, PerformSegueAndComplete does nothing and OnCompleted only marks completion.
        /// </summary>
        [SerializeField] protected UISegue SegueClose;

        [SerializeField] protected UISegue SegueToSelectQuestionView;

        [SerializeField] protected UISegue SegueToQuestionIntroView;

        [SerializeField] protected UISegue SeguetoLeaderboasrdView;

        [SerializeField] protected UISegue SegueToSelectRingQuestionView;

        [SerializeField] protected UISegue SegueToTimesUpView;

        [SerializeField] protected UISegue SegueToSelectRemoteQuestionView;

        [SerializeField] protected UISegue SegueToExplanationView;

        [SerializeField]
        protected UISegue SegueToQuestionResultOverlayView;

        #endregion
        private int assistSequenceTimeFactor = 5;  
        private Sequence assistsSequence,showSequence;
        /// <summary>
        /// Seconds left at or below which the ending sound replaces the timer music, at most once
        /// per run of the timer.
        /// </summary>
        private const int timeRunningOutSFX = 6;
        /// <summary>
        /// Limits that switch to once; it is reset when the view appears and when extra time is
        /// granted, so the ending sound can trigger again after the timer is extended.
        /// </summary>
        private bool hasPlayedTimeRunningOutSFX = false;
        /// <summary>
        /// Value given to the timer's TimeToStartRunningOut for timed turns; turns with no limit
        /// use 5 instead.
        /// </summary>
        private const int timeRunningOutColorStart = 30;
        /// <summary>
        /// Handle of the running DelayedAssistBlock, kept so that a new timeout or an extra-time
        /// tap can stop it before it blocks the assists.
        /// </summary>
        private Coroutine delayedAssistBlockCoroutine;
        /// <summary>
        /// Reset to 0 by BaseInit for each new ring question.
        /// </summary>
        private int waitingIndex = 0;
        /// <summary>
        /// Host-side decision that the turn ends after this ring question, set by a wrong answer or
        /// by a timed turn whose timer stopped; OnCompleted consumes it and calls TurnEnd instead
        /// of segueing.
        /// </summary>
        private bool shouldEndTurnAfterRingComplete;
        /// <summary>
        /// Set once by OnCompleted; when it is already true, the navigation handlers perform
        /// SegueClose immediately, otherwise OnCompleted performs it later.
        /// </summary>
        protected bool isCompleted;  
        /// <summary>
        /// Lets ShowExplanation act only between ViewWillAppear and ViewWillDissappear.
        /// </summary>
        private bool allowExplanation = false;


        #region Abstract Functions

        /// <summary>
        /// Whether an answer has already been selected for the ring question.
        /// </summary>
        protected abstract bool IsAnswerAlreadySelected();

        /// <summary>
        /// Mark out whether ring question is answered correctly or not,
        /// also pass if turn timer is running to <see cref="PhotonController.SendAnswerResult(AnswerResultData)"/>
        /// </summary>
        protected abstract (bool, bool) GetRingAnswerResult();

        #endregion


        #region Life cycle functions

        /// <summary>
        /// Resets the per-question flags before base.ViewWillAppear and then subscribes the
        /// handlers. Every += here has a matching -= in ViewWillDissappear, so any new subscription
        /// must also be removed there, or handlers accumulate across appearances and fire several
        /// times.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            hasPlayedTimeRunningOutSFX = false;
            isCompleted = false;
            shouldEndTurnAfterRingComplete = false;
            allowExplanation = true;
            base.ViewWillAppear(sourceView);

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
                PhotonModel.SendTurnContinuedEvent += GoToSelectQuestionView;
                PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;
                PhotonModel.SendRoundCompletedEvent += GoToLeaderboardView;
                PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;
                PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
                PhotonModel.SendAnswerResultEvent += SendAnswerResultEvent;
                PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
                PhotonModel.TurnTimeOutEvent += TurnTimeOutEvent;
                PhotonModel.SendFiftyFiftyAssistEvent += SendFiftyFiftyAssistEvent;
                PhotonModel.SendTimeAssistEvent += SendTimeAssistEvent;
                PhotonModel.SendSkipAssistEvent += SendSkipAssistEvent;
                PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
            }

            if (GameModel != null)
            {
                GameModel.OnTurnStarted += OnTurnStarted;
                GameModel.OnTurnContinued += OnTurnContinued;
                GameModel.OnFinalRoundStarted += OnFinalRoundStarted;
                GameModel.OnRoundStarted += OnRoundStart;
                GameModel.OnRoundCompleted += OnRoundCompleted;
                GameModel.OnNextPlayerSet += OnNextPlayerSet;
                GameModel.OnCorrectAnswer += OnCorrectAnswer;
                GameModel.OnWrongAnswer += OnWrongAnswer;
                GameModel.OnTurnTimerUpdated += OnTurnTimerUpdated;
                GameModel.OnGameTimeout += OnGameTimeout;
                GameModel.OnUpdateFiftyFiftyAssist += OnUpdateFiftyFiftyAssist;
                GameModel.OnUpdateExtraTimeAssist += OnUpdateExtraTimeAssist;
                GameModel.OnUpdateSkipAssist += OnUpdateSkipAssist;
            }
            
            if (VideoModel != null)
            {
                VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessful;
                VideoModel.OnLoadIntroVideoError += OnLoadVideoError;
            }

            if (VoiceModel != null)
            {
                VoiceModel.OnReceivingAudio += OnReceivingAudio;
                // The mic button takes the voice controller's current state on each appearance;
                // Start and OnDestroy set it back to off.
                MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
                MicButton.OnToggleSet += OnMicToggleSet;
            }

            // ReconnectController may be absent, hence the null-conditional check; its reconnect
            // data updates drive OnHostStateChanged.
            if (ReconnectController.Instance?.ReconnectModel != null)
            {
                ReconnectController.Instance.ReconnectModel.OnUpdateReconnectData += OnHostStateChanged;
            }
            // Masks are enabled here and disabled in ViewWillDissappear, so they stay on only
            // while the view is shown.
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }
            // Subclass hook that fills the question content; the base implementation only logs.
            PopulateQuestion();
            footer.Rings.AnimateRings();
            questionRevealAnimation.gameObject.SetActive(true);
            lockInButton.Init();
            // The points tab is visible only in points games and shows the points collected so
            // far.
            uiPointsTab.SetVisibility(GameModel.GameData.GameType == Data.Game.Type.Points);
            uiPointsTab.SetPoints(GameModel.CollectedPoints);
            AudioController.ResetMusicVolumeScale();
        }

        /// <summary>
        /// Tears down what ViewWillAppear and BaseInit set up: handlers, animations, the genius
        /// instance and its render texture, the timer and the masks. Clearing allowExplanation
        /// stops ShowExplanation from acting once teardown has begun.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            allowExplanation = false;
            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
                PhotonModel.SendTurnContinuedEvent -= GoToSelectQuestionView;
                PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;
                PhotonModel.SendRoundCompletedEvent -= GoToLeaderboardView;
                PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;
                PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;
                PhotonModel.SendAnswerResultEvent -= SendAnswerResultEvent;
                PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
                PhotonModel.TurnTimeOutEvent -= TurnTimeOutEvent;
                PhotonModel.SendFiftyFiftyAssistEvent -= SendFiftyFiftyAssistEvent;
                PhotonModel.SendTimeAssistEvent -= SendTimeAssistEvent;
                PhotonModel.SendSkipAssistEvent -= SendSkipAssistEvent;
                PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
            }

            if (GameModel != null)
            {
                GameModel.OnTurnStarted -= OnTurnStarted;
                GameModel.OnTurnContinued -= OnTurnContinued;
                GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;
                GameModel.OnRoundStarted -= OnRoundStart;
                GameModel.OnRoundCompleted -= OnRoundCompleted;
                GameModel.OnNextPlayerSet -= OnNextPlayerSet;
                GameModel.OnCorrectAnswer -= OnCorrectAnswer;
                GameModel.OnWrongAnswer -= OnWrongAnswer;
                GameModel.OnTurnTimerUpdated -= OnTurnTimerUpdated;
                GameModel.OnGameTimeout -= OnGameTimeout;
                GameModel.OnUpdateFiftyFiftyAssist -= OnUpdateFiftyFiftyAssist;
                GameModel.OnUpdateExtraTimeAssist -= OnUpdateExtraTimeAssist;
                GameModel.OnUpdateSkipAssist -= OnUpdateSkipAssist;
            }
            
            if (VideoModel != null)
            {
                VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessful;
                VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;
            }

            if (VoiceModel != null)
            {
                MicButton.OnToggleSet -= OnMicToggleSet;
                VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            }
            if (ReconnectController.Instance?.ReconnectModel != null)
            {
                ReconnectController.Instance.ReconnectModel.OnUpdateReconnectData -= OnHostStateChanged;
            }
            footer.Rings.KillAnimation();
            questionRevealAnimation.gameObject.SetActive(false);
            ring.KillAnimation();
            footerRings.KillAnimation();
            uiGeniusRenderTexture.Cleanup();
            // This also clears isGeniusSpawnPending, so a genius that is still loading is released
            // when its load completes instead of being attached to a hidden view.
            DestroyGenius();
            ringsWonAnimation.Hide();
            AssistRewardAnimation.Reset();
            uiAssists.DisableAnimators();
            questionTimer.StopTimer();
            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
        }

        /// <summary>
        /// Sets the mic button to off before any appearance gives it the real voice state.
        /// </summary>
        private void Start()
        {
            if (VoiceModel != null)
            {
                MicButton.Init(false, false);
            }
        }
        #endregion
        #region PhotonView Overrides

        /// <summary>
        /// Runs the view's own disappear steps directly, without a segue, so that handlers,
        /// animations and assists are stopped and the view is hidden after leaving the room.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            ManageAssistsGroup(false);
            AudioController.StopAllSounds();
            AudioController.StopAllMusic();

            //there is a mesh issue when returning after questionResult
            //says because of repetaed animations/renders not stopping etc. 
            //not done gracefully
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Saves the game to the server behind the loading overlay and leaves the room only if the
        /// save succeeds; on failure the alert shows the returned data and the player stays in the
        /// room.
        /// </summary>
        private void GoToHomeView()
        {
            LoadingView.Instance.Show();
            GameController.SaveGameToServer(() =>
            {
                LoadingView.Instance.Hide();
                PhotonController.LeaveRoom();
            }, (data) =>
            {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(data, false, (buttonTerm) => { });
            });
        }
        #endregion
        /// <summary>
        /// Only toggles raycast blocking, not visibility: true stops taps on all assists and false
        /// allows them again. Assist and submit taps block the group straight away.
        /// </summary>
        protected void ManageAssistsGroup(bool isBlock)
        {
            assistsCanvasGroup.blocksRaycasts = !isBlock;
        }

        #region Public Functions

        /// <summary>
        /// Prepares the view with the given question text before ShowAnimation runs: timer, hidden
        /// text, footer, ring colour, genius spawn, assist state and debug info.
        /// </summary>
        public void BaseInit(string question)
        {
            Debug.Log("Init View");
            uiAssists.Init(GameModel.GameData.CurrentPlayer);
            // For example, a 60-second turn enters the running-out state at 30 seconds left, while
            // a no-limit turn does so at 5.
            questionTimer.TimeToStartRunningOut = GameModel.gameData.TurnTimeType == TurnTime.Type.NoLimit ? 5 : timeRunningOutColorStart;
            questionTimer.Init(GameModel.TotalTurnTime, GameModel.TurnTime);
            this.question.text = global::Utilities.TextUtils.PreventOrphans(question, this.question);
            // The question text and the main group start invisible; ShowAnimation fades them in.
            this.question.alpha = 0;
            mainCanvasGroup.alpha = 0;
            if(GameModel != null)
            {
                footer.Init(GameModel.GameData.CurrentPlayer, GameModel.gameData.TargetedRings);
                ring.SetColor(GameModel.GameData.SelectedRing);
                footerRings.AnimateRings(); 
                //genius is spawned when the question loads
                SpawnGenius(GameModel.GameData.CurrentPlayer.CharacterName);
                waitingIndex = 0;//start new ring question
            }
            AssistRewardAnimation.Init();
            ManageAssistsGroup(false);
            // Assist buttons show the player's remaining counts and which assists are already used
            // on this question.
            UpdateAssists();
            // Cleared so that a destination chosen for an earlier question cannot carry over; a
            // room or host-state handler must set it again before OnCompleted can navigate.
            SegueClose = null;
            if (Debug.isDebugBuild)
            {
                QuestionDebugInfo.gameObject.SetActive(true);
                QuestionData current = GameModel.GameData.CurrentQuestion;
                QuestionDebugInfo.text = $"Id: {current.QuestionMasterID}; "
                                       + $"CatId: {current.CategoryID}; "
                                       + $"Priority: {current.HigherPriority}; "
                                       + $"Age IDs: {current.AgeID} ; Date created: {current.CreatedDate.ToShortDateString()}; "
                                       + $"HPC: {GameModel.GameData.CurrentCategory.HighestPriorityChance}; "
                                       + $"LPD: {GameModel.GameData.CurrentCategory.HighestPriorityChance}; "
                                       + $"Pool: " + GameModel.QuestionPool + "; "
                                       + $"Priorites : [" + GameModel.QuestionPriorites + "]; ";
            }
            else
            {
                QuestionDebugInfo.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Plays the reveal as one DOTween sequence and kills any earlier one first, so two never
        /// overlap. Timeline: title and ring at 0s, question reveal at 1s, text shown at 1.2s, fade
        /// to half from 1.4s to 1.65s, then the timer appears and onComplete runs, full fade until
        /// 1.9s when the assists show, and the timer music check at 2.4s.
        /// </summary>
        public virtual void ShowAnimation(System.Action onComplete)
        {
        
            if (showSequence != null)
            { showSequence.Kill(); }
            showSequence = DOTween.Sequence();
            showSequence.AppendCallback(() => {
            AudioController.PlaySound(Constants.SFX_RING_QUESTION_TITLE_IN);
            title.ShowText(I2.Loc.LocalizationManager.GetTranslation("RING QUESTION"));
            ring.RingAnimation();
            });
            showSequence.AppendInterval(1);
            showSequence.AppendCallback(() =>
            {
                AudioController.PlaySound(Constants.SFX_RING_QUESTION_TEXT_IN);
                questionRevealAnimation.Play("QuestionReveal");
            });
            showSequence.AppendInterval(0.2f);
            showSequence.AppendCallback(() => { question.alpha = 1; });
            showSequence.AppendInterval(0.2f);

            showSequence.Append(mainCanvasGroup.DOFade(0.5f, 0.25f));
            showSequence.AppendCallback(() =>
            {
                questionTimer.AnimateShow();
            });

            // onComplete runs partway through the sequence, after the timer shows but before the
            // full fade and the assists; the genius may still be loading, hence the ?.
            showSequence.AppendCallback(() => { onComplete?.Invoke(); uiGenius?.AnimateThinking(); });
            
            showSequence.Append(mainCanvasGroup.DOFade(1, 0.25f));
            showSequence.AppendCallback(() => { uiAssists.Show(AudioController); });
            showSequence.AppendInterval(0.5f);
            showSequence.AppendCallback(() =>
            {
                // Timer music starts only if skip is unused, no answer is selected, the ending
                // sound has not taken over, and the timer has time left or no limit; for example,
                // a timed turn that reached 0 during the reveal stays silent.
                bool isSkipAssistActive = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP];
                bool hasTimerStarted = (GameModel.gameData.TurnTimeType == TurnTime.Type.NoLimit || GameModel.TurnTime > 0);
                if(!isSkipAssistActive && !IsAnswerAlreadySelected() && !hasPlayedTimeRunningOutSFX && hasTimerStarted)
                { AudioController.PlayMusic("Ring Timer 60 (Louder)"); } 
            });
        }

        public virtual void PopulateQuestion()
        {
            Debug.Log("PopulateQuestion");
        }

        /// <summary>
        /// Subclass hook for ring data changes; the base implementation only logs.
        /// </summary>
        public virtual void RingQuestionUpdated()
        {
            Debug.Log("RingQuestionUpdated");
        }

        /// <summary>
        /// Cancels any pending TurnTimeOut invoke, then, on the host, records that the turn ends
        /// after this ring question when GetRingAnswerResult reports a wrong answer or a timed turn
        /// whose timer stopped. Once set, the flag is not recomputed on later updates until
        /// OnCompleted or a host reconnect clears it.
        /// </summary>
        public virtual void OnRingDataUpdate()
        {
            PhotonController.CancelInvoke("TurnTimeOut");
            if (PhotonController.IsHost && !shouldEndTurnAfterRingComplete)
            {
                var (isAnswerCorrect, isTurnTimerRunning) = GetRingAnswerResult();
                bool isUnlimitedTime = GameModel.gameData.TurnTimeType == TurnTime.Type.NoLimit;
                
                // For example, a correct answer in a 60-second turn whose timer is no longer
                // running still sets the flag, while a correct answer under no limit never does.
                if (!isAnswerCorrect || (!isUnlimitedTime && !isTurnTimerRunning))
                {
                    shouldEndTurnAfterRingComplete = true;
                }
            }
        }
        
        /// <summary>
        /// Stops the reveal sequence and resets any award overlays; OnHostStateChanged calls it
        /// before forced navigation so that nothing keeps animating over the next view.
        /// </summary>
        protected virtual void KillSequences()
        {
            if (showSequence != null)
            { showSequence.Kill(); }
            
            RingAwardView.Instance?.HideIfActive();
            PointsEarnedView.Instance?.Reset();
            AssistsAwardedView.Instance?.Reset();
        }

        /// <summary>
        /// Plays the locked-in sound, stops all music and the ending sound, and returns the genius
        /// to idle.
        /// </summary>
        public virtual void RingQuestionEnded()
        {
            AudioController?.PlaySound(Constants.SFX_RING_QUESTION_LOCKED_IN);
            AudioController?.StopAllMusic();
            AudioController?.StopSound("Ring Timer Ending (Louder)");
            uiGenius?.AnimateIdle();
            Debug.Log("RingQuestionEnded");
        }

        /// <summary>
        /// Runs at most once per question because of isCompleted. On the host with
        /// shouldEndTurnAfterRingComplete set, it consumes the flag and ends the turn instead of
        /// navigating. Otherwise it performs SegueClose if a handler already chose it; if none has,
        /// the later handler sees isCompleted and performs it.
        /// </summary>
        public virtual void OnCompleted()
        {
            if (isCompleted) return;

            isCompleted = true;

            if (shouldEndTurnAfterRingComplete && PhotonController.IsHost)
            {
                shouldEndTurnAfterRingComplete = false;
                GameController.TurnEnd();
                return;
            }

            if (SegueClose != null)
            {
                PerformSegueAndComplete();
            }
        }

        /// <summary>
        /// The steps run in order: the controller completes the question, the segue runs, then the
        /// game is saved. With no SegueClose the method does nothing, so calling it before a
        /// destination is known has no effect.
        /// </summary>
        private void PerformSegueAndComplete()
        {
            if (SegueClose == null) return;
            
            GameController.CompleteQuestion();
            SegueClose.Perform();
            GameController.SaveGame();
        }
        #endregion

        #region Private Functions

        #region Timer

        /// <summary>
        /// Ignored when an answer is already selected or skip was used on this question; otherwise
        /// the genius shows a wrong answer and the view goes to the times-up view.
        /// </summary>
        protected void TurnTimeOutEvent()
        {
            Debug.Log("OnTurnTimeOutEvent");
            if (IsAnswerAlreadySelected())
            {
                Debug.Log("[TurnTimeOutEvent] Skipping - answer already selected");
                return;
            }
            if (GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP])
            {
                Debug.Log("[TurnTimeOutEvent] Skipping - skip assist was used");
                return;
            }
            uiGenius?.AnimateWrongAnswer();
            SegueToTimesUpView.Perform();
        }

        /// <summary>
        /// totalTime is the number of seconds left. With a 60-second turn, at 6 seconds the ending
        /// sound replaces the timer music once, and at 0 the assists are blocked one second later.
        /// Each update at or below 0 restarts that delay instead of adding another coroutine.
        /// </summary>
        protected void OnTurnTimerUpdated(int totalTime)
        {
            questionTimer.UpdateTimer(GameController.TotalTurnTime, totalTime);

            if (totalTime <= timeRunningOutSFX && !hasPlayedTimeRunningOutSFX)
            {
                hasPlayedTimeRunningOutSFX = true;
                ChangeMusicOnLastSeconds();
            }

            if(totalTime <= 0)
            {
                if (delayedAssistBlockCoroutine != null)
                {
                    StopCoroutine(delayedAssistBlockCoroutine);
                }
                delayedAssistBlockCoroutine = StartCoroutine(DelayedAssistBlock());
            }
        }

        /// <summary>
        /// Clears its own handle when it finishes, so later checks see no running coroutine.
        /// </summary>
        private IEnumerator DelayedAssistBlock()
        {

            yield return new WaitForSeconds(1); // letting the timer view animate out before disabling assists.
            ManageAssistsGroup(true);
            delayedAssistBlockCoroutine = null;
        }

        #endregion

        /// <summary>
        /// Stops all music and starts the ending sound, which the skip and extra-time paths and
        /// RingQuestionEnded later stop by name.
        /// </summary>
        private void ChangeMusicOnLastSeconds()
        {
            AudioController?.StopAllMusic();
            AudioController?.PlaySoundIfNotPlaying("Ring Timer Ending (Louder)");
        }

        /// <summary>
        /// Schedules PhotonController's TurnTimeOut two seconds later unless skip was used.
        /// OnRingDataUpdate and the extra-time and skip paths cancel that invoke by the same
        /// string, which Unity matches to the method name.
        /// </summary>
        private void OnGameTimeout()
        {
            if (GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP])
            {
                Debug.Log("[OnGameTimeout] Skipping - skip assist was used");
                return;
            }
            PhotonController.Invoke("TurnTimeOut", 2);
        }

        /// <summary>
        /// Reads the current player's assists by fixed position (0 extra time, 1 skip, 2
        /// fifty-fifty), the same positions the handlers below write. The question's Assists
        /// dictionary must contain all three keys, or the indexer throws KeyNotFoundException.
        /// </summary>
        protected void UpdateAssists()
        {
            Dictionary<string, bool> Assists = GameModel.gameData.CurrentQuestion.Assists;

            int extraTimeAmount = GameModel.GameData.CurrentPlayer.Assists[0].Amount;
            int skipAmount = GameModel.GameData.CurrentPlayer.Assists[1].Amount;
            int fiftyFiftyAmount = GameModel.GameData.CurrentPlayer.Assists[2].Amount;

            bool isFiftyFiftyAssistActive = Assists[Constants.ASSIST_HALFHALF];
            bool extraTimeAssistActive = Assists[Constants.ASSIST_EXTRA_TIME];
            bool skipAssistActive = Assists[Constants.ASSIST_SKIP];

            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_EXTRA_TIME, Amount = extraTimeAmount }, extraTimeAssistActive);
            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_SKIP, Amount = skipAmount }, skipAssistActive);
            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_HALFHALF, Amount = fiftyFiftyAmount }, isFiftyFiftyAssistActive);
        }

        protected void DisableFiftyFiftyAssist()
        {
            // Disables only the fifty-fifty button in the assists group.
            uiAssists.GetAssist(Constants.ASSIST_HALFHALF).SetDisable();
        }

        /// <summary>
        /// Asks GameController to update the fifty-fifty count; the GameModel and PhotonModel
        /// handlers below send the new count to the room and apply the echoed value.
        /// </summary>
        protected void OnUpdateFiftyFiftyAssistAmount()
        {
            GameController.UpdateFiftyFiftyAssist();
        }

        private void OnUpdateFiftyFiftyAssist()
        {
            // Sends the count stored at position 2 of the current player's assists.
            PhotonController.SendFiftyFiftyAssist(GameModel.GameData.CurrentPlayer.Assists[2].Amount);
        }

        /// <summary>
        /// Overwrites the count with the received value instead of decrementing it, marks
        /// fifty-fifty as used on the current question and saves.
        /// </summary>
        private void SendFiftyFiftyAssistEvent(string answer, int amount)
        {
            GameModel.GameData.CurrentPlayer.Assists[2].Amount = amount;
            GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_HALFHALF] = true;
            GameController.SaveGame();
        }


        protected void OnUpdateExtraTimeAssistAmount()
        {
            GameController.UpdateExtraTimeAssist();
        }

        /// <summary>
        /// Cancels the pending TurnTimeOut before sending, so a timeout scheduled before the extra
        /// time cannot fire afterwards.
        /// </summary>
        private void OnUpdateExtraTimeAssist()
        {
            PhotonController.CancelInvoke("TurnTimeOut");
            PhotonController.SendTimeAssist(GameModel.GameData.CurrentPlayer.Assists[0].Amount);
        }

        /// <summary>
        /// Besides recording the assist, stops the ending sound and clears
        /// hasPlayedTimeRunningOutSFX, so the ending sound triggers again when the extended timer
        /// drops to 6 seconds.
        /// </summary>
        private void SendTimeAssistEvent(int amount)
        {
            GameModel.GameData.CurrentPlayer.Assists[0].Amount = amount;
            GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_EXTRA_TIME] = true;
            GameController.SaveGame();
            AudioController?.StopSound("Ring Timer Ending (Louder)");
            hasPlayedTimeRunningOutSFX = false;
        }


        protected void OnUpdateSkipAssistAmount()
        {
            GameController.UpdateSkipAssist();
        }

        private void OnUpdateSkipAssist()
        {
            Debug.Log("[OnUpdateSkipAssist] Cancelling pending TurnTimeOut and sending skip assist");
            PhotonController.CancelInvoke("TurnTimeOut");
            // Also sends whether the current category is a ring category, along with the skip
            // count from position 1.
            PhotonController.SendSkipAssist(GameModel.GameData.CurrentCategory.IsRing, GameModel.GameData.CurrentPlayer.Assists[1].Amount);
        }

        /// <summary>
        /// Stops the turn timer and both timer sounds before recording the assist; once the skip
        /// flag is set, TurnTimeOutEvent, OnGameTimeout and the music check in ShowAnimation all
        /// ignore this question.
        /// </summary>
        private void SendSkipAssistEvent(int amount)
        {
            Debug.Log($"[SendSkipAssistEvent] amount={amount}, cancelling pending TurnTimeOut");
            PhotonController.CancelInvoke("TurnTimeOut");
            GameController.StopTurnTimer();
            AudioController.StopMusic("Ring Timer 60 (Louder)");
            AudioController.StopSound("Ring Timer Ending (Louder)");

            GameModel.GameData.CurrentPlayer.Assists[1].Amount = amount;
            GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP] = true;
            GameController.SaveGame();
        }

        /// <summary>
        /// Reuses the room navigation handler with the current final-round flag; as that handler
        /// does, it chooses a segue only on the host.
        /// </summary>
        protected void SkipQuestion()
        {
            GoToSelectQuestionView(GameModel.GameData.IsFinalRound);
        }

        /// <summary>
        /// true shows the submit button as Normal, false as Disable.
        /// </summary>
        protected void UpdateSubmitButtonState(bool isAvailable)
        {
            var buttonState = isAvailable ? UIButton.State.Normal : UIButton.State.Disable;
            SubmitButton.SetState(buttonState);
        }

        #endregion

        #region IBUTTONS

        /// <summary>
        /// The base implementation only blocks the assists; subclasses add the submission itself.
        /// </summary>
        public virtual void ButtonSubmitTapped()
        {
            ManageAssistsGroup(true);
        }

        /// <summary>
        /// Only OK deletes the local save and starts the trip home; Cancel or any other button does
        /// nothing.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AudioController?.PlaySound("Button Tap");
            var alertData = new AlertData()
            {
                TitleTerm = Constants.TERM_WARNING, MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>() {Constants.TERM_OK, Constants.TERM_CANCEL}
            };

            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                {
                    // The local save is deleted before GoToHomeView starts the server save.
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        /// <summary>
        /// When clicks are not allowed, the not-your-turn view shows and nothing else happens.
        /// </summary>
        public virtual void ButtonFiftyFiftyAssistTapped()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            AudioController?.PlaySound("Lifeline 50-50 ");
            ManageAssistsGroup(true);
        }

        /// <summary>
        /// Returns false, and shows the not-your-turn view, when clicks are not allowed. It also
        /// returns false when a timed turn has no time left: TurnTime 0 with a 60-second limit is
        /// refused, while a no-limit turn allows skip at any TurnTime.
        /// </summary>
        protected bool CanUseSkipAssist()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return false;
            }
            
            bool isUnlimitedTime = GameModel.gameData.TurnTimeType == TurnTime.Type.NoLimit;
            
            if (!isUnlimitedTime && GameModel.TurnTime <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops the timer and the timer sounds locally at once and disables submit;
        /// SendSkipAssistEvent repeats the stops when the room echoes the skip.
        /// </summary>
        public virtual void ButtonSkipAssistTapped()
        {
            if (!CanUseSkipAssist())
            {
                return;
            }

            AudioController?.PlaySound("Lifeline Skip Question");
            GameController.StopTurnTimer();
            AudioController?.StopMusic("Ring Timer 60 (Louder)");
            AudioController?.StopSound("Ring Timer Ending (Louder)");
            ManageAssistsGroup(true);
            SubmitButton.SetState(UIButton.State.Disable);
        }

        /// <summary>
        /// Resets hasPlayedTimeRunningOutSFX so that the ending sound can play again once the added
        /// time runs low.
        /// </summary>
        public virtual void ButtonExtraTimeAssistTapped()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            // Stop any pending delayed assist block since we're granting time again
            if (delayedAssistBlockCoroutine != null)
            {
                StopCoroutine(delayedAssistBlockCoroutine);
                delayedAssistBlockCoroutine = null;
            }

            AudioController?.PlaySound("Lifeline Extra 30");
            ManageAssistsGroup(true);
            AudioController?.StopSound("Ring Timer Ending (Louder)");
            hasPlayedTimeRunningOutSFX = false;
        }

        #endregion

        #region PhotonController

        /// <summary>
        /// In each such pair, a GameModel event is forwarded to the room through PhotonController,
        /// and the matching PhotonModel handler applies the effect.
        /// </summary>
        private void OnTurnContinued(bool isFinalRound)
        {
            PhotonController.SendTurnContinued(isFinalRound);
        }

        /// <summary>
        /// Every player records the final-round flag, but only the host picks a destination: the
        /// remote select view for virtual boards, otherwise the ring or normal select view. If
        /// OnCompleted already ran, navigation happens now. Non-host players get their segue from
        /// OnHostStateChanged instead.
        /// </summary>
        private void GoToSelectQuestionView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            Debug.Log("GoToSelectQuestionView " + isFinalRound.ToString());
            if (!PhotonController.IsHost) return;
            if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
            {
                Debug.Log("GoToSelectQuestionView :: Virtual Board");
                SegueClose = SegueToSelectRemoteQuestionView;
            }
            else
            {
                Debug.Log("GoToSelectQuestionView : IsSelected Ring Question " + GameController.IsSelectedRingQuestion.ToString());
                if (GameController.IsSelectedRingQuestion)
                {
                    SegueClose = SegueToSelectRingQuestionView;
                }
                else
                {
                    SegueClose = SegueToSelectQuestionView;
                }
            }
            if (isCompleted)
            {
                PerformSegueAndComplete();
            }
        }

        private void OnFinalRoundStarted(bool isFinalRound)
        {
            Debug.Log("OnFinalRoundStarted " + isFinalRound.ToString());
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }

        /// <summary>
        /// Unlike the select handler, this runs for every player. It starts loading the final round
        /// intro video, and both the success and the error handler set this same segue, so leaving
        /// does not depend on the video.
        /// </summary>
        private void GoToQuestionIntroView(bool isFinalRound)
        {
            Debug.Log("GoToQuestionIntroView " + isFinalRound.ToString());
            GameController.SetFinalRound(isFinalRound);
            SegueClose = SegueToQuestionIntroView;

            VideoController.LoadCategoryIntroVideo("FINALROUND", 0);

            if (isCompleted)
            {
                PerformSegueAndComplete();
            }
        }

        private void OnLoadVideoSuccessful(Texture texture, string name)
        {
            Debug.Log("OnLoadVideoSuccessful " + name);
            SegueClose = SegueToQuestionIntroView;
        }

        private void OnLoadVideoError(string name)
        {
            Debug.Log("OnLoadVideoError " + name);
            SegueClose = SegueToQuestionIntroView;
        }

        private void OnRoundCompleted()
        {
            PhotonController.SendRoundCompleted();
        }

        /// <summary>
        /// Only the host starts the new round, but every player sets the leaderboard segue.
        /// OnHostStateChanged calls this with isCompleted already true, so it navigates immediately
        /// in that case.
        /// </summary>
        private void GoToLeaderboardView()
        {
            Debug.Log("GoToLeaderboardView ");
            if (PhotonController.IsHost)
            {
                GameController.StartNewRound();
            }
            SegueClose = SeguetoLeaderboasrdView;
            if (isCompleted)
            {
                PerformSegueAndComplete();
            }
        }

        private void OnNextPlayerSet(Player player)
        {
            PhotonController.SetNextPlayer(player);
        }


        /// <summary>
        /// Non-host players adopt the player received from the room; the host ignores the argument
        /// and starts the new turn.
        /// </summary>
        private void SetNextPlayerEvent(Player currentPlayer)
        {
            if (!PhotonController.IsHost)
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

        /// <summary>
        /// Only the timer part of GetRingAnswerResult is used; correctness comes from which
        /// GameModel event fired.
        /// </summary>
        private void OnCorrectAnswer(Player player, int earnedPoints)
        {
            bool isTurnTimerRunning = GetRingAnswerResult().Item2;
            AnswerResultData result = new AnswerResultData(Serialization.SerializePlayerData(player), earnedPoints, true, isTurnTimerRunning);
            PhotonController.SendAnswerResult(result);
        }
        private void OnWrongAnswer(Player player, int earnedPoints)
        {
            bool isTurnTimerRunning = GetRingAnswerResult().Item2;
            AnswerResultData result = new AnswerResultData(Serialization.SerializePlayerData(player), earnedPoints, false, isTurnTimerRunning);
            PhotonController.SendAnswerResult(result);
        }

        /// <summary>
        /// Each receiver syncs the sent player and stops its timer display and assist interaction.
        /// The host also stops the turn timer and decides: a wrong answer, or a timed turn whose
        /// timer had stopped, marks the turn to end after the ring completes; otherwise the turn
        /// continues.
        /// </summary>
        private void SendAnswerResultEvent(AnswerResultData result)
        {
            Player player = Serialization.DeserializePlayerData(result.CurrentPlayer);
            GameController.SyncPlayer(player);
            if (PhotonController.IsHost)
            {
                GameController.StopTurnTimer();
                bool isUnlimitedTime = GameModel.gameData.TurnTimeType == TurnTime.Type.NoLimit;
                if (!result.IsCorrectAnswer || (!isUnlimitedTime && !result.IsTurnTimerRunning))
                {
                    shouldEndTurnAfterRingComplete = true;
                }
                else
                {
                    GameController.ContinueTurn();
                }
            }
            questionTimer.StopTimer();
            uiAssists.DisableInteraction();
        }

        /// <summary>
        /// Acts only while the view is shown and the host is active. It raises the answer-result
        /// event locally with 0 earned points, so SendAnswerResultEvent runs here, then records the
        /// explanation state with ReconnectController and performs the matching segue.
        /// </summary>
        public void ShowExplanation()
        {
            if (!allowExplanation) return;
            if (!PhotonController.IsHostActive) return;
            var (isAnswerCorrect, isTurnTimerRunning) = GetRingAnswerResult();
            AnswerResultData result = new AnswerResultData(
                Serialization.SerializePlayerData(GameModel.GameData.CurrentPlayer), 0, isAnswerCorrect, isTurnTimerRunning);
            PhotonModel.SendAnswerResultEvent?.Invoke(result);
            
            // A hint that is empty, whitespace or the literal text (NULL) counts as no hint and
            // leads to the result overlay.
            if (!string.IsNullOrWhiteSpace(GameModel.GameData.CurrentQuestion.Hint) && GameModel.GameData.CurrentQuestion.Hint != "(NULL)")
            {
                ReconnectController.Instance.SetExplanationState("ExplanationView");
                SegueToExplanationView.Perform();
            }
            else
            {
                ReconnectController.Instance.SetExplanationState("QuestionResultOverlayView");
                SegueToQuestionResultOverlayView.Perform();
            }
        }

        private void OnRoundStart(Player player, bool isFinalRound)
        {
            PhotonController.SendStartNewRound(player, isFinalRound);
        }

        /// <summary>
        /// The host skips this; only non-host players apply the new round's player and final-round
        /// flag.
        /// </summary>
        private void SendStartNewRoundEvent(Player player, bool isFinalRound)
        {
            if (!PhotonController.IsHost)
            {
                GameController.SetStartNewRoundEvent(player, isFinalRound);
            }
        }
        #endregion
        #region Genius
        /// <summary>
        /// Releases any previous instance, then instantiates the character's addressable under
        /// geniusRect. The callback keeps the result only if it comes from the latest handle, the
        /// pending flag is still set and the view is visible; otherwise a successful instance is
        /// released. For example, with two quick spawns, the first callback sees a newer handle and
        /// releases its instance.
        /// </summary>
        private void SpawnGenius(Data.CharacterData.CharacterName Id)
        {
            DestroyGenius();
            isGeniusSpawnPending = true;
            geniusSpawnHandle = Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(Id), geniusRect, false);
            // Local copy captured by the callback, compared with the field that a later spawn
            // overwrites.
            var currentHandle = geniusSpawnHandle;
            geniusSpawnHandle.Completed += (AsyncOperationHandle<GameObject> handle) =>
            {
                if (!currentHandle.Equals(geniusSpawnHandle) || !isGeniusSpawnPending || !IsVisible)
                {
                    if (handle.Status == AsyncOperationStatus.Succeeded && handle.Result != null)
                    {
                        Addressables.ReleaseInstance(handle.Result);
                    }
                    return;
                }
                isGeniusSpawnPending = false;
                genius = handle.Result;
                // Parent and position are set again once the instance loads; scale is the
                // catalogue factor times geniusRootBaseScale.
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                genius.transform.localScale = Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale;

                uiGenius = genius.GetComponent<UIGenius>();
                //because genious will be created after the ringQuestion view is initialized. So genious's first ring question 
                //emotion will be faile from ViewApper() call of modelers
                uiGenius.AnimateIdle();
                //since genious created after ringquestion view and hide and show of ring question view is much faster then
                // one time creation of Genious then we have to specify its init mannully
                uiGeniusRenderTexture.Init();
            };


        }
        #endregion

        #region Mic Button

        /// <summary>
        /// The mic animation follows incoming audio: true starts it and false stops it.
        /// </summary>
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

        /// <summary>
        /// Plays the tap sound and turns this player's voice transmission on or off to match the
        /// toggle.
        /// </summary>
        private void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            VoiceController.ManageTrasmitVoice(isOn);
        }

        private void OnDestroy()
        {//toggle it off
            if (VoiceModel != null)
            {
                MicButton.Init(false, false);
            }
        }
        #endregion
        /// <summary>
        /// Always clears the pending flag, even when there is no instance, which makes a spawn
        /// still loading release itself when it completes.
        /// </summary>
        public void DestroyGenius()
        {
            isGeniusSpawnPending = false;
            if (genius != null)
            {
                Addressables.ReleaseInstance(genius.gameObject);
                genius = null;
                uiGenius = null;

            }
        }
        /// <summary>
        /// When the host reconnects and ReconnectController reports ring data available, clears the
        /// navigation state so this question can complete again: no segue, no pending turn end, not
        /// completed, and the controller's turn-ended guard reset.
        /// </summary>
        private void OnHostPlayerUpdatedEvent(bool isConnected, bool isGameStart)
        {
            if (isConnected && ReconnectController.Instance.IsRingDataAvailable)
            {
                SegueClose = null;
                shouldEndTurnAfterRingComplete = false;
                isCompleted = false;                
                GameController.ResetTurnEndedGuard();
            }
        }
        /// <summary>
        /// Non-host players follow the view name reported for the host. The checks run in order,
        /// and the first that matches returns: host, hidden view, ring or explanation sub-state,
        /// completed with a segue. The leaderboard and select states then navigate immediately, and
        /// QuestionIntroView navigates only once an answer is selected.
        /// </summary>
        private void OnHostStateChanged(string newState)
        {
            Debug.Log($"[OnHostStateChanged] newState={newState}, IsHost={PhotonController.IsHost}, isCompleted={isCompleted}, SegueClose={SegueClose?.name ?? "null"}, IsVisible={IsVisible}");
            if (PhotonController.IsHost)
            {
                // All client probbably already moved to appropiate view ,so this event comes due to rejoining as host
                // which means host is not aware about current state. so to update stuff only client should move to appropiate
                // view based on LastState of Host
                return;
            }

            // Only process navigation if this view is still actually visible
            // This prevents stale segues when players complete their views at slightly different times
            if (!IsVisible)
            {
                return;
            }

            // Skip if we're in a sub-state of this ring question (Ring or Explanation)
            bool isRingOrExplanationState = newState.StartsWith("Ring") ||
                                            newState == "ExplanationView" ||
                                            newState == "QuestionResultOverlayView";
            if (isRingOrExplanationState)
            {
                Debug.Log("[OnHostStateChanged] Skipping - isRingOrExplanationState");
                return;
            }

            // If we've already completed our flow and have a SegueClose set,
            // don't override it with an event that arrived before OnCompleted() was called.
            // The natural flow will handle navigation when OnCompleted() is called.
            if (isCompleted && SegueClose != null)
            {
                Debug.Log("[OnHostStateChanged] Skipping - already completed with SegueClose set");
                return;
            }

            // Explicitly navigate based on the new state
            // This ensures clients follow the host's navigation even if natural flow events are missed
            if (newState == "LeaderboardView")
            {
                Debug.Log("[OnHostStateChanged] Handling LeaderboardView");
                // Host has moved to leaderboard - we should too
                KillSequences();
                // isCompleted is set before GoToLeaderboardView so that it performs the segue at
                // once instead of waiting for OnCompleted.
                isCompleted = true;
                GoToLeaderboardView();
                return;
            }

            if (newState == "SelectQuestionView" || 
                newState == "SelectRingQuestionView" ||
                newState == "SelectRemoteQuestionView")
            {
                Debug.Log("[OnHostStateChanged] Handling SelectQuestionView/SelectRingQuestionView/SelectRemoteQuestionView");
                // Host has moved to question selection - we should too
                KillSequences();
                isCompleted = true;
                // The final round is cleared, and a virtual board always uses the remote select
                // view, whatever select state name arrived.
                GameController.SetFinalRound(false);
                if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
                {
                    SegueClose = SegueToSelectRemoteQuestionView;
                }
                else if (newState == "SelectRingQuestionView")
                {
                    SegueClose = SegueToSelectRingQuestionView;
                }
                else
                {
                    SegueClose = SegueToSelectQuestionView;
                }
                PerformSegueAndComplete();
                return;
            }

            if (newState == "QuestionIntroView" && IsAnswerAlreadySelected())
            {
                Debug.Log("[OnHostStateChanged] Handling QuestionIntroView (Final Round)");
                // Transition to final round (usually triggered after skill question selection)
                // This should only be processed after the ring question is actually completed
                KillSequences();
                isCompleted = true;
                // The final round flag is set before the segue, so the intro view opens with
                // final-round state.
                GameController.SetFinalRound(true);
                SegueClose = SegueToQuestionIntroView;
                PerformSegueAndComplete();
            }
        }
    }
}
