/*
 * Drives the final-round question screen: it shows each served question with its two answers,
 * sends the player's tap to the final-round controller, and plays the right or wrong result before
 * asking the model to move on. When the view appears it subscribes to final-round, game and
 * network events, and it unsubscribes when it disappears. Local game events are forwarded through
 * PhotonController, and the matching network events decide which segue SegueClose will run once
 * the round completes. It also loads the player's genius character as an Addressables instance,
 * drives the countdown timer and its music, and handles the voice-chat microphone button.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UI;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utilities;

namespace Meldaren.UI
{
    public class FinalRoundQuestionView : SettingsView, IReconnectableView
    {
        /// <summary>
        /// Name written to ReconnectController by UpdateReconnectData, so a reconnecting client can
        /// be routed back to this screen.
        /// </summary>
        public string StateName => "FinalRoundView";
        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        public PhotonModel PhotonModel;
        public PhotonController PhotonController;

        public GameController GameController;
        public GameModel GameModel;

        public FinalRoundController FinalRoundController;
        public FinalRoundModel FinalRoundModel;
        public AudioController AudioController;
        public GeniusesCatalogue GeniusCatalogue;

        public VoiceModel VoiceModel;
        public VoiceController VoiceController;

        public UIMicrophoneButton MicButton;

        /// <summary>
        /// Resized after new question text is set: PopulateQuestion resets it before writing the
        /// text and updates it once both answers are filled.
        /// </summary>
        [SerializeField] private TextSizeUpdater textSizeUpdater;

        [SerializeField] private TMP_Text question;
        /// <summary>
        /// PopulateQuestion and Init index this list as [0] and [1] for Answer1 and Answer2, so it
        /// needs at least two entries.
        /// </summary>
        [SerializeField] private List<UIFinalRoundAnswerButton> answerButtons;
        /// <summary>
        /// One progress marker per possible question. Only the first TotalQuestions markers are
        /// shown, and the first TotalCorrectAnswer of them read as correct.
        /// </summary>
        [SerializeField] private List<UIFinalRoundCorrectAnswer> correctAnswers;
        [SerializeField] private List<Animator> animators;
        [SerializeField] private List<SoftMasking.SoftMask> masks;
        [SerializeField] private TMP_Text questionDebugInfo;
        [SerializeField] private UIDigitalTimer QuestionTimer;
        [SerializeField] private UIUserFooter footer;
        [SerializeField] private UIGeniusRenderTexture uIGeniusRenderTexture;
        [SerializeField] private UIPointsTab uiPointsTab;

        [SerializeField] private Febucci.TextAnimatorForUnity.TextMeshPro.TextAnimator_TMP textAnimator;
        [SerializeField] private Febucci.TextAnimatorForUnity.TypewriterComponent titleAnimation;
        [SerializeField] private TextParticle questionTextParticle;

        // Animations
        Sequence showQuestion;
        const float animationScale = 0.5f;
        int waitingIndex = 0;

        // Genius in Window
        GameObject genius;
        UIGenius uiGenius;
        [SerializeField] private RectTransform geniusRect;
        /// <summary>
        /// Remaining seconds at or below which OnSyncTimer switches to the ending music track.
        /// </summary>
        const int timeRunningOutSFXStart = 6;
        /// <summary>
        /// Handed to QuestionTimer as TimeToStartRunningOut when the view appears.
        /// </summary>
        const int timeRunningOutColorStart = 30;
        [SerializeField] private float geniusRootBaseScale;

        /// <summary>
        /// Handle of the most recent genius load. The completion callback compares it with the
        /// handle it captured, so a stale load can be spotted.
        /// </summary>
        private AsyncOperationHandle<GameObject> geniusSpawnHandle;
        /// <summary>
        /// True from the start of SpawnGenius until the load completes or DestroyGenius runs. A
        /// load that finishes while this is false is released instead of shown.
        /// </summary>
        bool isGeniusSpawnPending = false;

        /// <summary>
        /// Segue run by OnCompleted. The network handlers below replace it with one of the other
        /// segues, so the last event handled picks where the view goes.
        /// </summary>
        [SerializeField] protected UISegue SegueClose;
        [SerializeField] protected UISegue SegueToSelectQuestionView;
        [SerializeField] protected UISegue SeguetoLeaderboardView;
        [SerializeField] protected UISegue SegueToWinningView;
        [SerializeField] protected UISegue SegueToTimesUpView;
        [SerializeField] protected UISegue SegueToQuestionIntroView;
        [SerializeField] protected UISegue SegueToSelectRingQuestionView;
        [SerializeField] protected UISegue SegueToSelectRemoteQuestionView;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            // Removes any handlers left from an earlier appearance first. C# events accept the
            // same handler twice, so without this each event would fire the handlers twice.
            UnsubscribeEvents();

            AudioController.StopAllMusic();
            AudioController.PlayMusic("Final Question Timer 60 (Louder)");

            FinalRoundModel.OnFinalRoundStarted += FinalRoundStarted;
            FinalRoundModel.OnFinalRoundUpdated += FinalRoundUpdated;
            FinalRoundModel.OnFinalRoundEnded += FinalRoundEnded;
            FinalRoundModel.OnCompleted += OnCompleted;
            FinalRoundModel.OnSyncTimer += OnSyncTimer;
            FinalRoundModel.OnServedQuestion += OnServedQuestion;
            FinalRoundModel.OnSelectedAnswer += OnSelectedAnswer;
            FinalRoundModel.OnCompletedQuestion += OnCompletedQuestion;
            FinalRoundModel.OnFinalRoundTimeOut += FinalRoundTimeOut;

            if(PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
                PhotonModel.SendAnswerResultEvent += SendAnswerResultEvent;
                PhotonModel.SendRoundCompletedEvent += SendRoundCompletedEvent;
                PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;
                PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
                PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;
                PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
                PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;
                PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
            }

            if(GameModel != null)
            {
                GameModel.OnTurnStarted += OnTurnStarted;
                GameModel.OnRoundCompleted += OnRoundCompleted;
                GameModel.OnNextPlayerSet += OnNextPlayerSet;
                GameModel.OnGameCompleted += OnGameCompleted;
                GameModel.OnFinalRoundStarted += OnFinalRoundStarted;
                GameModel.OnRoundStarted += OnRoundStart;
            }

            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            // Re-initialises the button with the live transmit and availability state, replacing
            // the off state set in Start.
            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;

            // Masks are disabled in ViewWillDissappear and turned back on here.
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }

            foreach (UIFinalRoundAnswerButton finalRoundAnswerButton in answerButtons)
            {                
                finalRoundAnswerButton.OnTapped = AnswerQuestion;
            }

            // Shows marker i only when i < TotalQuestions. For example, with 5 markers and 3
            // questions, indices 0–2 are shown and Init is called on them, while 3–4 are hidden.
            for (int i = 0; i < correctAnswers.Count; i++)
            {
                var show = i <= FinalRoundModel.FinalRoundData.TotalQuestions - 1;
                correctAnswers[i].gameObject.SetActive(show);
                if (show)
                {
                    correctAnswers[i].Init();
                }
            }

            // Restores progress already made, such as after a reconnect. With TotalCorrectAnswer
            // 2, markers 0 and 1 are set to Correct.
            for (int i = 0; i < FinalRoundModel.FinalRoundData.TotalCorrectAnswer; i++)
            {
                correctAnswers[i].SetState(UIFinalRoundCorrectAnswer.State.Correct);
            }

            QuestionTimer.TimeToStartRunningOut = timeRunningOutColorStart;
            QuestionTimer.UpdateTimer(FinalRoundModel.FinalRoundData.TotalTime);
            if (GameModel != null)
            {
                footer.Init(GameModel.GameData.CurrentPlayer, GameModel.GameData.TargetedRings);
            }

            // Question Init
            Init();
            // Both calls are scheduled by method name through Unity's Invoke, so renaming
            // PopulateQuestion, or StartFinalRound on the model, breaks them without a compile
            // error.
            Invoke("PopulateQuestion", 0.5f);
            FinalRoundModel.Invoke("StartFinalRound", 0);

            SpawnGenius(GameModel.GameData.CurrentPlayer.CharacterName);

            waitingIndex = 0;

            uiPointsTab.SetVisibility(GameModel.GameData.GameType == Game.Type.Points);
            uiPointsTab.SetPoints(GameModel.CollectedPoints);
        }

        /// <summary>
        /// Runs once the view is on screen: types out the localised title, animates the footer
        /// rings, and records this view as the reconnect state.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            titleAnimation.ShowText(I2.Loc.LocalizationManager.GetTranslation(Constants.FINAL_ROUND));
            
            footer.Rings.AnimateRings();

            UpdateReconnectData();
        }

        /// <summary>
        /// Mirrors every subscription made in ViewWillAppear. A handler added there must also be
        /// removed here, or it keeps firing after the view has closed.
        /// </summary>
        private void UnsubscribeEvents()
        {
            FinalRoundModel.OnFinalRoundStarted -= FinalRoundStarted;
            FinalRoundModel.OnFinalRoundUpdated -= FinalRoundUpdated;
            FinalRoundModel.OnFinalRoundEnded -= FinalRoundEnded;
            FinalRoundModel.OnCompleted -= OnCompleted;
            FinalRoundModel.OnSyncTimer -= OnSyncTimer;
            FinalRoundModel.OnServedQuestion -= OnServedQuestion;
            FinalRoundModel.OnSelectedAnswer -= OnSelectedAnswer;
            FinalRoundModel.OnCompletedQuestion -= OnCompletedQuestion;
            FinalRoundModel.OnFinalRoundTimeOut -= FinalRoundTimeOut;

            if(PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
                PhotonModel.SendAnswerResultEvent -= SendAnswerResultEvent;
                PhotonModel.SendRoundCompletedEvent -= SendRoundCompletedEvent;
                PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;
                PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;
                PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;
                PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
                PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;
                PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
            }

            if(GameModel != null)
            {
                GameModel.OnTurnStarted -= OnTurnStarted;
                GameModel.OnRoundCompleted -= OnRoundCompleted;
                GameModel.OnNextPlayerSet -= OnNextPlayerSet;
                GameModel.OnGameCompleted -= OnGameCompleted;
                GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;
                GameModel.OnRoundStarted -= OnRoundStart;
            }

            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            MicButton.OnToggleSet -= OnMicToggleSet;
        }

        /// <summary>
        /// Tears down what ViewWillAppear set up: handlers, controller state, animators, the genius
        /// instance and its render texture, masks and tweens. OnLeftRoomSuccessEvent also calls
        /// this directly.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            UnsubscribeEvents();

            FinalRoundController.Reset();

            footer.Rings.KillAnimation();
            foreach (Animator animator in animators)
            {
                animator.enabled = false;
            }

            uIGeniusRenderTexture.Cleanup();
            DestroyGenius();

            textSizeUpdater.ResetFontSize();
            QuestionTimer.DisableFlashAnimation();

            foreach (SoftMasking.SoftMask mask in masks)
            {
                mask.enabled = false;
            }

            showQuestion?.Kill();

            foreach (UIFinalRoundAnswerButton finalRoundAnswerButton in answerButtons)
            {
                finalRoundAnswerButton.KillAnimations();
            }
        }

        /// <summary>
        /// Gives the microphone button an off state at startup. ViewWillAppear re-initialises it
        /// with the voice controller's real state.
        /// </summary>
        private void Start()
        {
            MicButton.Init(false, false);
        }

        /// <summary>
        /// Fills the screen from FinalRoundData.SelectQuestionData. It runs 0.5 s after the view
        /// appears and again on each served question.
        /// </summary>
        private void PopulateQuestion()
        {
            questionTextParticle.Init();

            textSizeUpdater.ResetFontSize();

            question.text = TextUtils.PreventOrphans(FinalRoundModel.FinalRoundData.SelectQuestionData.Question,question);

            // Each button gets the correct answer text along with its own text, so it can tell on
            // its own whether it holds the right answer.
            answerButtons[0].Init(FinalRoundModel.FinalRoundData.SelectQuestionData.Answer1, FinalRoundModel.FinalRoundData.SelectQuestionData.CorrectAnswer);
            answerButtons[1].Init(FinalRoundModel.FinalRoundData.SelectQuestionData.Answer2, FinalRoundModel.FinalRoundData.SelectQuestionData.CorrectAnswer);
            // Resets both buttons to Default and stops their running animations, so the previous
            // question's result doesn't carry over.
            foreach (UIFinalRoundAnswerButton finalRoundAnswerButton in answerButtons)
            {
                finalRoundAnswerButton.SetState(UIFinalRoundAnswerButton.State.Default);
                finalRoundAnswerButton.KillAnimations();
            }

            textSizeUpdater.UpdateFontSize();

            // Animations
            ShowQuestionAnimation();

            // Highlights the marker of the question now in play. With 2 correct answers so far,
            // marker 2 is Selected. This needs TotalCorrectAnswer to be less than the marker
            // count.
            correctAnswers[FinalRoundModel.FinalRoundData.TotalCorrectAnswer].SetState(UIFinalRoundCorrectAnswer.State.Selected);

            // Question metadata is shown only in development builds. Release builds hide the
            // label.
            if (Debug.isDebugBuild)
            {
                questionDebugInfo.gameObject.SetActive(true);
                QuestionData questionData = FinalRoundModel.FinalRoundData.SelectQuestionData;
                questionDebugInfo.text = $"Id: {questionData.QuestionMasterID}; " +
                    $"CatId: {questionData.CategoryID}; " +
                    $"Priority: {questionData.HigherPriority}; " +
                    $"Age IDs: {questionData.AgeID}; " +
                    $"Date created: {FinalRoundModel.FinalRoundData.SelectQuestionData.CreatedDate.ToShortDateString()}; " +
                    $"HPC: {GameModel.GameData.CurrentCategory.HighestPriorityChance}; " +
                    $"LPD: {GameModel.GameData.CurrentCategory.HighestPriorityChance}; " +
                    $"Pool: {GameModel.QuestionPool}; " +
                    $"Priorites : [{GameModel.QuestionPriorites}]; ";
            }
            else
            {
                questionDebugInfo.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Raised by the model for each new question and redraws the whole screen for it.
        /// </summary>
        private void OnServedQuestion()
        {
            Debug.Log("OnServedQuestion");
            PopulateQuestion();
        }

        /// <summary>
        /// Hands control back to the model by name, so it runs its FinalRoundReconnect step.
        /// </summary>
        private void FinalRoundStarted()
        {
            FinalRoundModel.Invoke("FinalRoundReconnect",0);
        }

        private void FinalRoundUpdated()
        {
            Debug.Log(FinalRoundModel.FinalRoundData.TotalCorrectAnswer);
        }

        /// <summary>
        /// Only the host reports the outcome to GameController (GameOver for a win, TurnEnd
        /// otherwise) and logs the attempt to analytics. Every client then asks the model to
        /// complete the round.
        /// </summary>
        private void FinalRoundEnded()
        {
            var isWinner = FinalRoundModel.FinalRoundData.IsWinner;

            if (PhotonModel.IsHost)
            {
                if(isWinner)
                {
                    GameController?.GameOver();
                }
                else
                {
                    GameController?.TurnEnd(FinalRoundModel.FinalRoundData.FinalRoundId);
                }

                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogFinalRoundAttemptFinished(GameModel.GameData.GameId,
                                                                                                         GameModel.GameData.CurrentPlayer.UserId,
                                                                                                         isWinner,
                                                                                                         FinalRoundModel.FinalRoundData.TotalQuestions,
                                                                                                         FinalRoundModel.FinalRoundData.TotalCorrectAnswer,
                                                                                                         FinalRoundModel.FinalRoundData.TotalIncorrectAnswer,
                                                                                                         FinalRoundModel.FinalRoundData.TotalTime,
                                                                                                         FinalRoundModel.FinalRoundData.FinalRoundId);
            }

            // A win waits 2 s before CompleteFinalRound, and a loss proceeds at once.
            int waitTime = isWinner ? 2 : 0;
            DOTween.Sequence()
                .AppendInterval(waitTime)
                .OnComplete(() =>
                {
                    FinalRoundModel.Invoke("CompleteFinalRound", 0);
                });
        }

        /// <summary>
        /// Marks the chosen button as Selected and asks the controller to grade it. It needs a
        /// button whose ButtonName equals SelectedAnswer, because Find returns null otherwise.
        /// </summary>
        private void OnSelectedAnswer()
        {
            AudioController?.PlaySound(Constants.SFX_FINAL_ROUND_QUESTION_CHOICE_TAPPED);
            if (uiGenius != null)
            {
                uiGenius.AnimateIdle();
            }

            answerButtons
            .Find(x => x.ButtonName == FinalRoundModel.FinalRoundData.SelectedAnswer)
            .SetState(UIFinalRoundAnswerButton.State.Selected);

            FinalRoundController.CompleteQuestion();
        }

        /// <summary>
        /// Plays the result on the button the player chose and then updates the progress markers
        /// and the genius reaction.
        /// </summary>
        private void OnCompletedQuestion(bool isCorrectAnswer)
        {

            if (isCorrectAnswer)
            {
                // PlayCorrectAnswer takes two callbacks. The first refreshes the markers and
                // animates the genius, and the second calls UpdateFinalRound directly.
                answerButtons
                    .Find(x => x.ButtonName == FinalRoundModel.FinalRoundData.SelectedAnswer)
                    .PlayCorrectAnswer(AudioController, () =>
                    {
                        UpdateCorrectAnswers(isCorrectAnswer);

                        uiGenius?.AnimateCorrectAnswer();

                        
                    }, () =>
                    {
                        FinalRoundModel.UpdateFinalRound();
                    });
            }
            else
            {
                // For a wrong answer, the button holding the correct answer is revealed as
                // Correct. UpdateFinalRound then follows one second later through Invoke by name.
                answerButtons
                    .Find(x => x.ButtonName == FinalRoundModel.FinalRoundData.SelectedAnswer)
                    .PlayWrongAnswer(AudioController, () =>
                    {
                        UpdateCorrectAnswers(isCorrectAnswer);

                        uiGenius?.AnimateWrongAnswer();

                        answerButtons
                            .Find(x => x.ButtonName == FinalRoundModel.FinalRoundData.SelectQuestionData.CorrectAnswer)
                            .SetState(UIFinalRoundAnswerButton.State.Correct);

                        FinalRoundModel.Invoke("UpdateFinalRound", 1);
                    });
            }

        }

        /// <summary>
        /// Saves the game, stops the music and leaves through whichever segue SegueClose points to
        /// by now.
        /// </summary>
        private void OnCompleted()
        {
            GameController.SaveGame();
            AudioController.StopAllMusic();
            SegueClose.Perform();
        }

        /// <summary>
        /// Called on each timer sync with the seconds left. At 7 nothing changes; from 6 down, the
        /// music switches to the ending track.
        /// </summary>
        private void OnSyncTimer(int totalTime)
        {
            QuestionTimer.UpdateTimer(totalTime);

            if (totalTime <= timeRunningOutSFXStart)
            {
                ChangeMusicOnLastSeconds();
            }

            // Stores the remaining time so a reconnect can resume the countdown.
            ReconnectController.Instance.SetFinalRoundTimer(totalTime);
        }

        private void ChangeMusicOnLastSeconds()
        {
            AudioController?.StopAllMusic();
            // PlaySoundIfNotPlaying stops the ending track from restarting on every sync tick once
            // it has begun.
            AudioController?.PlaySoundIfNotPlaying("Final Question Timer Ending (Louder)");
        }

        /// <summary>
        /// Stops the music, runs the times-up segue and plays the genius's wrong-answer animation.
        /// </summary>
        private void FinalRoundTimeOut()
        {
            AudioController.StopAllMusic();
            SegueToTimesUpView.Perform();
            uiGenius?.AnimateWrongAnswer();
        }

        /// <summary>
        /// The network signal that the times-up screen closed ends the round through the model,
        /// which leads on to FinalRoundEnded.
        /// </summary>
        private void SendCloseTimesUpViewEvent()
        {
            FinalRoundModel.Invoke("EndFinalRound", 0);
        }

        /// <summary>
        /// Tap handler set on both answer buttons. A player whose turn it isn't sees the
        /// not-your-turn view, and nothing is submitted unless the host is active.
        /// </summary>
        private void AnswerQuestion(string givenAnswer)
        {
            PhotonController.LogTurnDiagnostics("FinalRoundQuestionView.AnswerQuestion");

            if(!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (PhotonController.IsHostActive)
            {
                FinalRoundController.SubmitAnswer(givenAnswer);
                // Setting IsSelected on every button blocks further taps until the next reveal
                // finishes; the last step of ShowQuestionAnimation clears it.
                answerButtons.ForEach(x => { x.IsSelected = true; });
            }
        }

        /// <summary>
        /// Syncs the current player from the serialized data in the answer result.
        /// </summary>
        private void SendAnswerResultEvent(AnswerResultData result)
        {
            Player player = Serialization.DeserializePlayerData(result.CurrentPlayer);
            GameController.SyncPlayer(player);
        }

        /// <summary>
        /// The handlers from here down come in pairs. The GameModel handler broadcasts through
        /// PhotonController, and the matching network handler acts on every client.
        /// </summary>
        private void OnRoundStart(Player player, bool isFinalRound)
        {
            PhotonController.SendStartNewRound(player, isFinalRound);
        }
        /// <summary>
        /// Non-hosts apply the new round locally, since the host already did. Every client records
        /// the final-round flag and will go to the leaderboard.
        /// </summary>
        private void SendStartNewRoundEvent(Player player, bool isFinalRound)
        {
            if (!PhotonController.IsHost)
            {
                GameController.SetStartNewRoundEvent(player, isFinalRound);
            }
            GameController.SetFinalRound(isFinalRound);
            SegueClose = SeguetoLeaderboardView;
        }

        private void OnRoundCompleted()
        {
            PhotonController.SendRoundCompleted();
        }
        /// <summary>
        /// Only the host advances to the next round. The others wait for the round-start event.
        /// </summary>
        private void SendRoundCompletedEvent()
        {
            if (PhotonController.IsHost)
            {
                GameController.StartNewRound();
            }
        }
        private void OnNextPlayerSet(Player player)
        {
            PhotonController.SetNextPlayer(player);
        }
        /// <summary>
        /// Non-hosts adopt the player the host chose, and the host then starts the new turn.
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
        /// Picks the next screen from the board type. A virtual board goes to remote selection, a
        /// ring question goes to ring selection, and anything else goes to the standard selection
        /// view.
        /// </summary>
        private void GoToSelectQuestionView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);

            if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
            {
                SegueClose = SegueToSelectRemoteQuestionView;
            }
            else if (GameController.IsSelectedRingQuestion)
            {
                SegueClose = SegueToSelectRingQuestionView;
            }
            else
            {
                SegueClose = SegueToSelectQuestionView;
            }
        }

        private void OnFinalRoundStarted(bool isFinalRound)
        {
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }
        /// <summary>
        /// The network signal that a final round started routes the exit to the question intro
        /// view.
        /// </summary>
        private void GoToQuestionIntroView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            SegueClose = SegueToQuestionIntroView;
        }

        private void OnGameCompleted()
        {
            PhotonController.SendGameCompleted();
        }
        private void SendGameCompletedEvent()
        {
            GoToWinningView();
        }

        private void GoToWinningView()
        {
            SegueClose = SegueToWinningView;
        }

        /// <summary>
        /// Asks for confirmation first. Only OK deletes the local save and goes home; Cancel leaves
        /// the game as it is.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AlertData alertData = new AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>()
                {
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                }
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
        /// Saves to the server behind a loading overlay. On success it leaves the room, which
        /// raises OnLeftRoomSuccessEvent. On failure it shows the returned alert and stays.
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
                ModalView.Instance.ShowAlert(data, false, (buttonTerm) =>
                {
                });
            });
        }

        /// <summary>
        /// Closes the view by hand through the usual lifecycle calls, since no segue runs after
        /// leaving the room. It also stops coroutines on the final-round model.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            AudioController.StopAllMusic();
            FinalRoundModel.StopAllCoroutines();
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Sets the pre-reveal state: the question is transparent, both answers are empty, and the
        /// shine effects are reset for PlayShine.
        /// </summary>
        private void Init()
        {
            question.alpha = 0f;
            answerButtons[0].Answer.text = string.Empty;
            answerButtons[1].Answer.text = string.Empty;

            answerButtons[0].ShineInit();
            answerButtons[1].ShineInit();
        }

        /// <summary>
        /// Builds the reveal timeline. Question particles start at 0 s, answer 1's particles at
        /// 0.25 s, and the text-in sound with answer 2's particles at 0.5 s. After a 0.3 s pause
        /// the two shines play one after the other.
        /// </summary>
        private void ShowQuestionAnimation()
        {
            // Killing the old sequence first keeps an unfinished reveal from an earlier question
            // from running over the new one.
            showQuestion?.Kill();
            showQuestion = DOTween.Sequence();

            showQuestion.AppendCallback(() =>
            {
                questionTextParticle.Play();
            });

            showQuestion.AppendInterval(0.25f);


            showQuestion.AppendCallback(() =>
            {
                answerButtons[0].TextParticle.Play();
            });

            showQuestion.AppendInterval(0.25f);

            showQuestion.AppendCallback(() =>
            {
                AudioController.PlaySound(Constants.SFX_FINAL_ROUND_QUESTION_TEXT_IN);
            });


            showQuestion.AppendCallback(() =>
            {
                answerButtons[1].TextParticle.Play();
            });

            showQuestion.AppendInterval(0.3f);
            showQuestion.Append(answerButtons[0].PlayShine(0.4f));
            showQuestion.Append(answerButtons[1].PlayShine(0.4f));

            // Last step of the reveal: the genius switches to thinking and the buttons accept taps
            // again, undoing the lock set in AnswerQuestion.
            showQuestion.AppendCallback(() =>
            {
                if (uiGenius != null)
                {
                    uiGenius.AnimateThinking();
                }

                answerButtons.ForEach(delegate (UIFinalRoundAnswerButton x)
                {
                    if (x != null)
                    {
                        x.IsSelected = false;
                    }
                });
            });
        }

        /// <summary>
        /// Repaints every marker from TotalCorrectAnswer alone. With a total of 3, markers 0–2 are
        /// Correct, the rest are Default, and after a correct answer only marker 2 animates.
        /// </summary>
        private void UpdateCorrectAnswers(bool isCorrect)
        {
            for (int i = 0; i < correctAnswers.Count; i++)
            {
                if (i < FinalRoundModel.FinalRoundData.TotalCorrectAnswer)
                {
                    correctAnswers[i].SetState(UIFinalRoundCorrectAnswer.State.Correct);
                }
                else if(i >= FinalRoundModel.FinalRoundData.TotalCorrectAnswer)
                {
                    correctAnswers[i].SetState(UIFinalRoundCorrectAnswer.State.Default);
                }

                if (isCorrect && i == FinalRoundModel.FinalRoundData.TotalCorrectAnswer - 1)
                {
                    correctAnswers[i].Animate(AudioController);
                }
            }
        }

        /// <summary>
        /// Loads the character's prefab under geniusRect after releasing any current one. The
        /// completion callback keeps the result only if this is still the latest load, it is still
        /// pending, and the view is visible.
        /// </summary>
        private void SpawnGenius(CharacterData.CharacterName Id)
        {
            DestroyGenius();

            Debug.Log($"FinalRoundView:SpawnGenius()");
            isGeniusSpawnPending = true;
            geniusSpawnHandle = Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(Id), geniusRect, false, true);
            // The handle is captured so the callback can compare it with the field, which a later
            // SpawnGenius call overwrites.
            AsyncOperationHandle<GameObject> currentHandle = geniusSpawnHandle;

            geniusSpawnHandle.Completed += (handle) => 
            {
                if(currentHandle.Equals(geniusSpawnHandle) && isGeniusSpawnPending && IsVisible)
                {
                    isGeniusSpawnPending = false;
                    genius = handle.Result;
                    genius.transform.SetParent(geniusRect);
                    genius.transform.localPosition = Vector3.zero;
                    // The final scale is the catalogue factor times the base scale, so a factor of
                    // 1.2 with a base of 0.5 gives 0.6.
                    genius.transform.localScale = Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale;
                    uiGenius = genius.GetComponent<UIGenius>();
                    uIGeniusRenderTexture.Init();
                }
                else if(handle.Status == AsyncOperationStatus.Succeeded && handle.Result != null)
                {
                    Addressables.ReleaseInstance(handle.Result);
                }                
            };
        }

        /// <summary>
        /// Clearing the pending flag makes any load still in progress release itself when it
        /// completes. A loaded genius is released and its references are cleared.
        /// </summary>
        public void DestroyGenius()
        {
            isGeniusSpawnPending = false;
            if(genius != null)
            {
                Addressables.ReleaseInstance(genius.gameObject);
                genius = null;
                uiGenius = null;
            }
        }

        /// <summary>
        /// Animates the microphone icon while audio is arriving and stops it when audio stops.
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
        /// Plays the tap sound and turns voice transmission on or off to match the toggle.
        /// </summary>
        private void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            VoiceController.ManageTrasmitVoice(isOn);
        }

        void OnDestroy()
        {

        }
    }
}
