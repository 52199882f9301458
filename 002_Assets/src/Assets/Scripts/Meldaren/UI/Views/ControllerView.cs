/*
 * Runs the in-game answer screen for the player holding the controller. It shows four answer
 * buttons, a question timer and the assist buttons, and reacts to game, network and video events.
 * ViewWillAppear subscribes handlers to GameModel, PhotonModel and VideoModel events and then
 * calls Init. ViewWillDissappear removes the same handlers and resets the widgets, so the two
 * lists must stay in step. GameModel handlers mostly pass their data to PhotonController, while
 * PhotonModel handlers update the shared GameModel data, play sounds and animations, and on the
 * host drive GameController. Flow handlers only store a destination in nextViewSegue; a later
 * MoveToNextTurnEvent or ContinueTurnEvent performs it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Newtonsoft.Json;
using UIToolkit.UI;
using DG.Tweening;
using Meldaren.Utilities;
using Meldaren.Controllers;
using Meldaren.Models;
using Meldaren.Data;

namespace Meldaren.UI
{
    public class ControllerView : SettingsView
    {
        /// <summary>
        /// These model and controller references are public fields assigned from outside this
        /// class. No handler null-checks any of them.
        /// </summary>
        public GameModel GameModel;
        public GameController GameController;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public AudioModel AudioModel;
        public AudioController AudioController;
        public VideoModel VideoModel;
        public VideoController VideoController;
        [SerializeField] GameObject background;
        [SerializeField] UIGameTimer gameTimer;
        [SerializeField] UIQuestionTimer questionTimer;
        [SerializeField] UIUserFooter userFooter;
        [SerializeField] CanvasGroup assistsCanvasGroup;
        /// <summary>
        /// ShowAnimation indexes entries 0 to 3 directly, so the list needs at least four buttons.
        /// Answers, the correct answer and fifty-fifty removals are all matched against each
        /// button's ButtonName.
        /// </summary>
        [SerializeField] List<UIControllerViewAnswerButton> answerButtons;
        [SerializeField] UIAssists uiAssists;
        [SerializeField] UIRewardAnimation assistRewardAnimation;
        [SerializeField] Button controllerViewButton;
        /// <summary>
        /// The masks are enabled when the view is about to appear and disabled when it is about to
        /// disappear.
        /// </summary>
        [SerializeField] List<SoftMasking.SoftMask> masks;
        [SerializeField] TMP_Text assistAwardText;
        [SerializeField] UIPointsTab uiPointsTab;
        /// <summary>
        /// Holds the pending destination. SendGameCompletedEvent, GoToFinalRoundView,
        /// GoToSelectQuestionView, GoToLeaderboardView and the video load handlers overwrite it.
        /// MoveToNextTurnEvent performs it and then sets it to null. OnNextPlayerTurn and
        /// ContinueTurnEvent dereference it with no null check.
        /// </summary>
        [SerializeField] UISegue nextViewSegue;
        [SerializeField] UISegue segueToTimesUpView;
        [SerializeField] UISegue segueToQuestionView;
        [SerializeField] UISegue segueToWinningView;
        [SerializeField] UISegue segueToFinalRoundView;
        [SerializeField] UISegue segueToSelectRemoteQuestionView;
        [SerializeField] UISegue segueToSelectRingQuestionView;
        [SerializeField] UISegue segueToSelectQuestionView;
        [SerializeField] UISegue seguetoLeaderboasrdView;
        [SerializeField] UISegue segueToQuestionIntroView;
        /// <summary>
        /// Kept in a field so that a second ShowAnimation call can kill the running reveal before
        /// building a new one.
        /// </summary>
        Sequence show;
        /// <summary>
        /// True when any answer button has isSelected set. ButtonSkipAssistTapped uses it to refuse
        /// a skip after an answer has been picked.
        /// </summary>
        bool IsAnswerSelected
        {
            get
            {
                return answerButtons.Exists((x) => x.isSelected);
            }
        }
        /// <summary>
        /// Cleared in Init and set in OnRoundStart when the model reports a new round.
        /// </summary>
        bool isNewRoundStarted;
        /// <summary>
        /// Holds the flag from the most recent SendAssistsAwardedEvent.
        /// </summary>
        bool assistsAwarded;
        /// <summary>
        /// UpdateQuestionTimer starts the ending sound when the remaining time equals this value.
        /// Init also uses it as the running-out threshold for fast turns: a Fast turn gets 5, any
        /// other turn type gets 30.
        /// </summary>
        const int timeRunningOutSFXStart = 5;
        /// <summary>
        /// The answer result animation is kept here so that a second result kills the previous
        /// timeline before it starts its own.
        /// </summary>
        Sequence answerSequence;

        /// <summary>
        /// Every handler added here must have a matching removal in ViewWillDissappear. A C# -=
        /// removes only one instance, so a view that appears twice without disappearing would run
        /// its handlers twice.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            foreach (var mask in masks)
            {
                mask.enabled = true;
            }

            // The timer is subscribed to and then refreshed at once with the current TurnTime, so
            // the display is correct before the first tick arrives.
            GameModel.OnTurnTimerUpdated += UpdateQuestionTimer;
            UpdateQuestionTimer(GameModel.TurnTime);

            // Add Game events
            GameModel.OnExtraTimeAssist += OnExtraTimeAssist;
            GameModel.OnSkipAssist += OnSkipAssist;
            GameModel.OnFiftyFiftyAssist += OnFiftyFiftyAssist;
            GameModel.OnAssistsAwarded += OnAssistAwarded;
            GameModel.OnCorrectAnswer += OnCorrectAnswer;
            GameModel.OnWrongAnswer += OnWrongAnswer;
            GameModel.OnGameCompleted += OnGameCompleted;
            GameModel.OnFinalRoundContinued += OnFinalRoundContinued;
            GameModel.OnFinalRoundStarted += OnFinalRoundStarted;
            GameModel.OnTurnContinued += OnTurnContinued;
            GameModel.OnRoundCompleted += OnRoundCompleted;
            GameModel.OnNextPlayerSet += OnNextPlayerSet;
            GameModel.OnTurnStarted += OnTurnStarted;
            GameModel.OnNextPlayerTurn += OnNextPlayerTurn;
            GameModel.OnRoundStarted += OnRoundStart;
            GameModel.OnGamePaused += OnGamePaused;
            GameModel.OnGameTimeout += GameTimedOut;

            // Add Photon events
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.TurnTimeOutEvent += TurnTimeOutEvent;
            PhotonModel.SelectTimeAssistEvent += SelectTimeAssistEvent;
            PhotonModel.SendTimeAssistEvent += SendTimeAssistEvent;
            PhotonModel.SelectSkipAssistEvent += SelectSkipAssistEvent;
            PhotonModel.SendSkipAssistEvent += SendSkipAssistEvent;
            PhotonModel.SelectFiftyFiftyAssistEvent += SelectFiftyFiftyAssistEvent;
            PhotonModel.SendFiftyFiftyAssistEvent += SendFiftyFiftyAssistEvent;
            PhotonModel.SendAssistsAwardedEvent += SendAssistsAwardedEvent;
            PhotonModel.SubmitAnswerEvent += SubmitAnswerEvent;
            PhotonModel.SelectAnswerEvent += SelectAnswerEvent;
            PhotonModel.SendAnswerResultEvent += SendAnswerResultEvent;
            PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;
            PhotonModel.SendFinalRoundContinuedEvent += GoToFinalRoundView;
            PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;
            PhotonModel.SendTurnContinuedEvent += GoToSelectQuestionView;
            PhotonModel.SendRoundCompletedEvent += GoToLeaderboardView;
            PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;
            PhotonModel.MoveToNextTurnEvent += MoveToNextTurnEvent;
            PhotonModel.ContinueTurnEvent += ContinueTurnEvent;
            PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
            PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
            PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;

            // A successful intro video load and a failed one are both handled, so a video error
            // still moves the flow on.
            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessful;
            VideoModel.OnLoadIntroVideoError += OnLoadVideoError;

            // Init runs after the subscriptions and resets every widget from the current GameData.
            Init();
        }

        /// <summary>
        /// The timer is refreshed again here because TurnTime may have changed since
        /// ViewWillAppear. Only the host starts the turn timer, and it does so in the completion
        /// callback, after all answers and assists have been revealed.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Update time
            UpdateQuestionTimer(GameModel.TurnTime);

            // Show question view animation
            ShowAnimation(() =>
            {
                // start turn timer on host after animation
                if (PhotonController.IsHost)
                {
                    GameController.StartTurnTimer();
                }
            });
        }

        /// <summary>
        /// Removes the handlers added in ViewWillAppear and resets the widgets.
        /// OnLeftRoomSuccessEvent also calls this method directly, outside the normal view
        /// transition.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            // Remove Game events
            GameModel.OnTurnTimerUpdated -= UpdateQuestionTimer;
            GameModel.OnExtraTimeAssist -= OnExtraTimeAssist;
            GameModel.OnSkipAssist -= OnSkipAssist;
            GameModel.OnFiftyFiftyAssist -= OnFiftyFiftyAssist;
            GameModel.OnAssistsAwarded -= OnAssistAwarded;
            GameModel.OnCorrectAnswer -= OnCorrectAnswer;
            GameModel.OnWrongAnswer -= OnWrongAnswer;
            GameModel.OnGameCompleted -= OnGameCompleted;
            GameModel.OnFinalRoundContinued -= OnFinalRoundContinued;
            GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;
            GameModel.OnTurnContinued -= OnTurnContinued;
            GameModel.OnRoundCompleted -= OnRoundCompleted;
            GameModel.OnNextPlayerSet -= OnNextPlayerSet;
            GameModel.OnTurnStarted -= OnTurnStarted;
            GameModel.OnNextPlayerTurn -= OnNextPlayerTurn;
            GameModel.OnRoundStarted -= OnRoundStart;
            GameModel.OnGamePaused -= OnGamePaused;
            GameModel.OnGameTimeout -= GameTimedOut;

            // Remove Photon events
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.TurnTimeOutEvent -= TurnTimeOutEvent;
            PhotonModel.SelectTimeAssistEvent -= SelectTimeAssistEvent;
            PhotonModel.SendTimeAssistEvent -= SendTimeAssistEvent;
            PhotonModel.SelectSkipAssistEvent -= SelectSkipAssistEvent;
            PhotonModel.SendSkipAssistEvent -= SendSkipAssistEvent;
            PhotonModel.SelectFiftyFiftyAssistEvent -= SelectFiftyFiftyAssistEvent;
            PhotonModel.SendFiftyFiftyAssistEvent -= SendFiftyFiftyAssistEvent;
            PhotonModel.SendAssistsAwardedEvent -= SendAssistsAwardedEvent;
            PhotonModel.SubmitAnswerEvent -= SubmitAnswerEvent;
            PhotonModel.SelectAnswerEvent -= SelectAnswerEvent;
            PhotonModel.SendAnswerResultEvent -= SendAnswerResultEvent;
            PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;
            PhotonModel.SendFinalRoundContinuedEvent -= GoToFinalRoundView;
            PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;
            PhotonModel.SendTurnContinuedEvent -= GoToSelectQuestionView;
            PhotonModel.SendRoundCompletedEvent -= GoToLeaderboardView;
            PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;
            PhotonModel.MoveToNextTurnEvent -= MoveToNextTurnEvent;
            PhotonModel.ContinueTurnEvent -= ContinueTurnEvent;
            PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;
            PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
            PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;

            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessful;
            VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;

            // The background was turned on in Init. The reward animation, the animators and the
            // timer are stopped so that nothing keeps running while the view is hidden.
            background.SetActive(false);
            assistRewardAnimation.Reset();

            uiAssists.DisableAnimators();
            answerButtons.ForEach(e => e.DisableAnimator());
            questionTimer.StopTimer();

            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
        }

        /// <summary>
        /// Prepares the view from the current GameData. It expects CurrentPlayer and
        /// CurrentQuestion to be set already, because the footer, the assists and UpdateAssists all
        /// read them.
        /// </summary>
        void Init()
        {
            // Show background
            background.SetActive(true);

            // Set game timer
            gameTimer.Init(GameController);

            // User 
            userFooter.Init(GameModel.GameData.CurrentPlayer, GameModel.GameData.TargetedRings);

            // Assists
            uiAssists.Init(GameModel.GameData.CurrentPlayer);

            // Load timer settings from game model
            questionTimer.TimeToStartRunningOut = GameModel.gameData.TurnTimeType == TurnTime.Type.Fast ? timeRunningOutSFXStart : 30;

            // The timer receives both the total turn length and the time remaining, so a view that
            // opens partway through a turn starts from the correct position.
            questionTimer.Init(GameModel.TotalTurnTime, GameModel.TurnTime);

            // Set Points
            uiPointsTab.SetVisibility(GameModel.GameData.GameType == Game.Type.Points);
            uiPointsTab.SetPoints(GameModel.CollectedPoints);

            // Button
            controllerViewButton.interactable = true;

            // Set Assists
            UpdateAssists();

            // Hide answers and set tap handler
            answerButtons.ForEach(e =>
            {
                e.SetHide();
                e.OnTapped = AnswerQuestion;
            });

            // Reset user points animation
            assistRewardAnimation.Init();

            // This clears the new round flag for the fresh question.
            isNewRoundStarted = false;

            // Passing false sets blocksRaycasts to true, so the assist buttons accept taps again.
            ManageAssistsGroup(false);
        }

        // Updates question data on view
        public void ShowAnimation(Action OnSuccess)
        {
            // Kill previous DoTween Sequence
            if (show != null) show.Kill();

            show = DOTween.Sequence();

            // Add Delay
            show.AppendInterval(0.5f);

            // Show the first answer
            show.AppendCallback(() =>
            {
                // Answers removed by fifty-fifty are skipped here, so they keep the hidden state
                // that Init set.
                if (IsAnswerAvailable(GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers, answerButtons[0].ButtonName))
                    answerButtons[0].Init(GameModel.GameData.CurrentQuestion.CorrectAnswer);
            });

            // Set Delay between answers
            show.AppendInterval(0.15f);

            // Show the second answer
            show.AppendCallback(() =>
            {
                if (IsAnswerAvailable(GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers, answerButtons[1].ButtonName))
                    answerButtons[1].Init(GameModel.GameData.CurrentQuestion.CorrectAnswer);
            });

            // Set Delay between answers
            show.AppendInterval(0.15f);

            // Show the third answer
            show.AppendCallback(() =>
            {
                if (IsAnswerAvailable(GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers, answerButtons[2].ButtonName))
                    answerButtons[2].Init(GameModel.GameData.CurrentQuestion.CorrectAnswer);
            });

            // Set Delay between answers
            show.AppendInterval(0.15f);

            // Show the fourth
            show.AppendCallback(() =>
            {
                if (IsAnswerAvailable(GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers, answerButtons[3].ButtonName))
                    answerButtons[3].Init(GameModel.GameData.CurrentQuestion.CorrectAnswer);
            });

            // Set Delay to show question timer  : Animate Timer
            show.AppendInterval(0.15f);

            // Show Timer
            show.AppendCallback(() =>
            {
                // The timer appears only after all four answer slots have been handled.
                questionTimer.AnimateShow();
            });

            // Set Delay To Preview
            show.AppendInterval(0.25f);

            // Execute preview
            show.AppendCallback(() =>
            {
                // OnSuccess runs last, so the host's turn timer starts only once the whole reveal
                // has finished.
                uiAssists.Show(AudioController);
                OnSuccess?.Invoke();
            });
        }

        /// <summary>
        /// A null list means no answers have been removed, so every answer is available. Otherwise
        /// an answer is available only if it is not in the list.
        /// </summary>
        bool IsAnswerAvailable(List<string> removedAnswers, string answer)
        {
            return removedAnswers == null || !removedAnswers.Contains(answer);
        }

        // Time Out on host
        void GameTimedOut()
        {
            // Execute Once
            PhotonController.Invoke("TurnTimeOut", 2.0f);
        }

        /// <summary>
        /// This leaves for the times-up view straight away. It does not go through nextViewSegue.
        /// </summary>
        void TurnTimeOutEvent()
        {
            // Load the next question view
            segueToTimesUpView.Perform();
        }

        /// <summary>
        /// The ending sound starts only when time equals 5 exactly, so a tick that jumps past 5
        /// plays no sound. After an extra-time assist, a countdown through 5 plays it again. At
        /// zero or below, the assists are made untappable.
        /// </summary>
        void UpdateQuestionTimer(int time)
        {
            if (time == timeRunningOutSFXStart)
            {
                ChangeMusicOnLastSeconds();
            }

            questionTimer.UpdateTimer(GameController.TotalTurnTime, time);

            if (time <= 0)
            {
                ManageAssistsGroup(true);
            }
        }

        /// <summary>
        /// Sound questions get the quieter ending sound and keep their music. Other questions get
        /// the louder sound, and all music stops.
        /// </summary>
        void ChangeMusicOnLastSeconds()
        {
            // Change the music when the last seconds start
            if (GameModel.GameData.CurrentQuestion.IsSoundType())
            {
                AudioController.PlaySound("Main Timer Ending (Lower)");
            }
            else
            {
                AudioController.PlaySound("Main Timer Ending (Louder)");
                AudioController.StopAllMusic();
            }
        }

        /// <summary>
        /// Locks every answer button, including one that is already selected.
        /// </summary>
        void SendCloseTimesUpViewEvent()
        {
            // Disable clicks on times up view CloseTimesUpViewEvent
            foreach (var answerButton in answerButtons)
            {
                answerButton.DisableClick();
            }
        }

        /// <summary>
        /// Because the room has been left, this runs the disappear steps by hand: it unsubscribes,
        /// resets the widgets, hides the view and then fires the disappeared step.
        /// </summary>
        void OnLeftRoomSuccessEvent()
        {
            // Disable assists after left the game
            ViewWillDissappear();

            // Hide View 
            SetVisible(false);

            // Execute dismiss event after animation
            ViewDisappeared();
        }

        /// <summary>
        /// A tap from a player who is not allowed to click shows the not-your-turn popup. When the
        /// host is not active the tap is ignored with no feedback. Otherwise the tapped button is
        /// marked and every button is locked. The assists and the switch button are disabled before
        /// the answer is submitted.
        /// </summary>
        void AnswerQuestion(string givenAnswer)
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (PhotonController.IsHostActive)
            {
                // Manage the buttons selection locally
                foreach (var answerButton in answerButtons)
                {
                    answerButton.DisableClick();
                    if (givenAnswer == answerButton.ButtonName)
                    {
                        answerButton.isSelected = true;
                        answerButton.SetSelected();
                    }
                }

                ManageAssistsGroup(true);
                controllerViewButton.interactable = false;

                // Submit clicked button
                PhotonController.SubmitAnswer(givenAnswer);
            }
        }

        // Executed from host to sync answer selection
        void SubmitAnswerEvent(string answer)
        {
            Debug.Log("SubmitAnswerEvent : " + answer);

            // This cancels the delayed TurnTimeOut that GameTimedOut scheduled by name. An answer
            // that arrives within those 2 seconds therefore stops the time-out.
            PhotonController.CancelInvoke("TurnTimeOut");

            // The answer is stored on the question first, so it is already set when
            // GameController.AnswerQuestion runs 0.5s later.
            GameModel.gameData.CurrentQuestion.SelectedAnswer = answer;

            DOTween.Sequence().AppendInterval(0.5f).OnComplete(() =>
            {
                GameController.AnswerQuestion(answer);
            });
        }

        /// <summary>
        /// The answer must equal the ButtonName of some button, because the button found here is
        /// used without a null check. Question sound and music stop before the selection sound
        /// plays.
        /// </summary>
        void SelectAnswerEvent(string answer)
        {
            Debug.Log("SelectAnswerEvent : " + answer);

            // Stop all sounds from question
            AudioController.StopAllSounds();

            // Stop all music from question
            AudioController.StopAllMusic();

            // Play answer selection sound
            AudioController.PlaySound("SelectAnswer");

            var answerButton = answerButtons.Find(x => x.ButtonName == answer);
            // Manage the buttons selection locally
            answerButton.isSelected = true;
            answerButton.SetSelected();

            // Disable the other answers
            foreach (var answerB in answerButtons)
            {
                // The selected button stays clickable and the others are locked. Assist taps and
                // the switch button are disabled as well.
                if (answer != answerB.ButtonName)
                {
                    answerB.DisableClick();
                }
            }

            ManageAssistsGroup(true);
            uiAssists.DisableInteraction();
            controllerViewButton.interactable = false;
        }

        /// <summary>
        /// This sends a result with the player serialized, the points earned, false for
        /// correctness, and whether the turn timer is still running.
        /// </summary>
        void OnWrongAnswer(Player player, int earnedPoints)
        {
            var data = new AnswerResultData(Models.Serialization.SerializePlayerData(player), earnedPoints, false, GameController.IsTurnTimeRunning);
            PhotonController.SendAnswerResult(data);
        }

        /// <summary>
        /// This is the same as OnWrongAnswer except that correctness is sent as true.
        /// </summary>
        void OnCorrectAnswer(Player player, int earnedPoints)
        {
            var data = new AnswerResultData(Models.Serialization.SerializePlayerData(player), earnedPoints, true, GameController.IsTurnTimeRunning);
            PhotonController.SendAnswerResult(data);
        }

        /// <summary>
        /// Every client syncs the received player. Only the host stops the timer and moves on:
        /// ContinueTurn after a correct answer, TurnEnd after a wrong one. All clients then play
        /// the result animation.
        /// </summary>
        void SendAnswerResultEvent(AnswerResultData result)
        {
            Debug.Log("SendAnswerResultEvent");

            var player = Models.Serialization.DeserializePlayerData(result.CurrentPlayer);

            GameController.SyncPlayer(player);

            if (PhotonController.IsHost)
            {
                // Stop timeout
                GameController.StopTurnTimer();

                Debug.Log("SendAnswerResultEvent-> " + result.IsCorrectAnswer);
                
                // Start new turn
                if (result.IsCorrectAnswer)
                {
                    // Call continue turn
                    GameController.ContinueTurn();
                }
                else
                {
                    // Call turn end
                    GameController.TurnEnd();
                }
            }

            // The result sound is chosen here but played in a later callback of the sequence.
            string soundClip = result.IsCorrectAnswer ? "MainQuestionCorrectAnswer" : "MainQuestionWrongAnswer";

            // Stop the timer
            questionTimer.StopTimer();
            controllerViewButton.interactable = false;

            // Kill previous DoTween Sequence
            if (answerSequence != null) answerSequence.Kill();

            answerSequence = DOTween.Sequence();

            // Add Delay
            answerSequence.AppendInterval(0.1f);

            // The pause lasts as long as the SelectAnswer clip, so the result sound does not
            // overlap it. If the clip is missing from the catalogue the pause is 0.
            float selectAnswerSFXLength = 0;

            // get the sound length so after that play soundclip
            if (AudioModel.SoundsCatalogue.GetSound("SelectAnswer", out var selectAudioData))
            {
                selectAnswerSFXLength = selectAudioData.Length;
            }

            // Add Delay after play method
            answerSequence.AppendInterval(selectAnswerSFXLength);

            // Play sound and show correct or wrong answer
            answerSequence.AppendCallback(() =>
            {
                AudioController.StopAllMusic();
                AudioController.PlaySound(soundClip);
            });


            // Example: with a 0.8s select clip, the result sound plays at 0.9s. A correct answer
            // flashes at 0.9s and turns correct at 1.9s, and points update at 3.9s. A wrong answer
            // marks both buttons at 0.9s, and points update at 2.9s.
            if (result.IsCorrectAnswer)
            {
                // The button is found when the sequence is built, not when the callback fires.
                var selectedButton = answerButtons.Find(x => x.isSelected);
                // Flash Selected button
                answerSequence.AppendCallback(() =>
                {
                    selectedButton.SetFlash();
                });

                // Delay after select flash animation
                answerSequence.AppendInterval(1.0f);

                answerSequence.AppendCallback(() =>
                {
                    selectedButton.SetCorrect();
                });
            }
            else
            {
                var selectedButton = answerButtons.Find(b => b.isSelected);
                // The correct button is found from CorrectAnswer. The selected button may be null
                // when no answer was picked, and the callback checks for that.
                var correctButton = answerButtons.Find(b => b.ButtonName == GameModel.GameData.CurrentQuestion.CorrectAnswer);
                answerSequence.AppendCallback(() =>
                {
                    if (selectedButton != null)
                    {
                        selectedButton.SetIncorrect();
                    }
                    correctButton.SetCorrect();
                });
            }

            // Add Delay
            answerSequence.AppendInterval(2.0f);

            // Update Points after animation
            answerSequence.AppendCallback(() =>
            {
                // Points come from the deserialized player in the result, not from GameModel.
                if (GameModel.GameData.GameType == Game.Type.Points)
                    uiPointsTab.UpdatePoints(player.CollectedPoints);
            });
        }

        /// <summary>
        /// This forwards the model's game completion to PhotonController.
        /// </summary>
        void OnGameCompleted()
        {
            PhotonController.SendGameCompleted();
        }

        /// <summary>
        /// Final round points are added and the winning view becomes the pending destination.
        /// Nothing moves until MoveToNextTurnEvent runs.
        /// </summary>
        void SendGameCompletedEvent()
        {
            GameController.AddFinalRoundCompletionPoints();
            nextViewSegue = segueToWinningView;
        }

        /// <summary>
        /// This forwards the model's final round continuation to PhotonController.
        /// </summary>
        void OnFinalRoundContinued()
        {
            PhotonController.SendFinalRoundContinued();
        }

        /// <summary>
        /// This only records the final round view as the pending destination.
        /// </summary>
        void GoToFinalRoundView()
        {
            nextViewSegue = segueToFinalRoundView;
        }

        /// <summary>
        /// The final round flag is passed through unchanged.
        /// </summary>
        void OnFinalRoundStarted(bool isFinalRound)
        {
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }

        /// <summary>
        /// This marks the final round and loads the FINALROUND intro video. The video handlers then
        /// set the intro segue but do not perform it for this name, so the move waits for
        /// MoveToNextTurnEvent.
        /// </summary>
        void GoToQuestionIntroView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            VideoController.LoadCategoryIntroVideo("FINALROUND", 0);
        }

        /// <summary>
        /// This forwards the turn continuation and its final round flag.
        /// </summary>
        void OnTurnContinued(bool isFinalRound)
        {
            PhotonController.SendTurnContinued(isFinalRound);
        }

        /// <summary>
        /// This forwards the model's round completion to PhotonController.
        /// </summary>
        void OnRoundCompleted()
        {
            PhotonController.SendRoundCompleted();
        }

        /// <summary>
        /// A Virtual board goes to the remote selection view. Otherwise a selected ring question
        /// goes to the ring selection view, and anything else goes to the standard selection view.
        /// </summary>
        void GoToSelectQuestionView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
            {
                nextViewSegue = segueToSelectRemoteQuestionView;
            }
            else
            {
                if (GameController.IsSelectedRingQuestion)
                {
                    nextViewSegue = segueToSelectRingQuestionView;
                }
                else
                {
                    nextViewSegue = segueToSelectQuestionView;
                }
            }
        }

        /// <summary>
        /// Only the host starts the new round, but every client records the leaderboard as the next
        /// destination.
        /// </summary>
        void GoToLeaderboardView()
        {
            if (PhotonController.IsHost)
            {
                GameController.StartNewRound();
            }
            nextViewSegue = seguetoLeaderboasrdView;
        }

        /// <summary>
        /// This passes the chosen player to PhotonController.
        /// </summary>
        void OnNextPlayerSet(Player player)
        {
            PhotonController.SetNextPlayer(player);
        }

        /// <summary>
        /// Non-host clients adopt the received player, and the host starts the new turn instead.
        /// </summary>
        void SetNextPlayerEvent(Player currentPlayer)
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

        /// <summary>
        /// This sends the pending destination's view name. nextViewSegue must be set by the time
        /// this runs.
        /// </summary>
        void OnNextPlayerTurn()
        {
            PhotonController.ButtonNextPlayerTappedEvent(nextViewSegue.targetView.name);
        }

        /// <summary>
        /// Acts only when a destination is pending. It completes the question, moves on, clears the
        /// reconnect question flag and saves. It then clears the segue so that a repeated event
        /// does nothing.
        /// </summary>
        void MoveToNextTurnEvent(string viewName)
        {
            if (nextViewSegue != null)
            {
                GameController.CompleteQuestion();

                nextViewSegue.Perform();

                ReconnectController.Instance.IsQuestionActive = false;

                GameController.SaveGame();
                nextViewSegue = null;
            }
        }

        /// <summary>
        /// Unlike MoveToNextTurnEvent, this performs the pending segue without completing or saving
        /// the question and without clearing the segue.
        /// </summary>
        void ContinueTurnEvent(string viewName)
        {
            nextViewSegue.Perform();
        }

        /// <summary>
        /// This forwards the turn start and its final round flag.
        /// </summary>
        void OnTurnStarted(bool isFinalRound)
        {
            PhotonController.SendTurnStarted(isFinalRound);
        }

        /// <summary>
        /// Any video other than FINALROUND moves to the intro view at once. FINALROUND only sets
        /// the intro view as the pending destination.
        /// </summary>
        void OnLoadVideoSuccessful(Texture texture, string name)
        {
            nextViewSegue = segueToQuestionIntroView;
            if (name != "FINALROUND")
            {
                nextViewSegue.Perform();
            }
        }

        /// <summary>
        /// A failed load takes the same path as a successful one, so a missing video does not stall
        /// the game.
        /// </summary>
        void OnLoadVideoError(string name)
        {
            nextViewSegue = segueToQuestionIntroView;
            if (name != "FINALROUND")
            {
                nextViewSegue.Perform();
            }
        }

        /// <summary>
        /// This sets the new round flag before forwarding the player and the final round flag.
        /// </summary>
        void OnRoundStart(Player player, bool isFinalRound)
        {
            isNewRoundStarted = true;
            PhotonController.SendStartNewRound(player, isFinalRound);
        }

        /// <summary>
        /// The host already started this round itself, so only the other clients apply it.
        /// </summary>
        void SendStartNewRoundEvent(Player player, bool isFinalRound)
        {
            if (!PhotonController.IsHost)
            {
                GameController.SetStartNewRoundEvent(player, isFinalRound);
            }
        }

        /// <summary>
        /// Only music is paused and resumed here; sounds are left as they are.
        /// </summary>
        void OnGamePaused(bool isPaused)
        {
            if (isPaused)
            {
                AudioController.PauseAllMusic();
            }
            else
            {
                AudioController.ResumeAllMusic();
            }
        }

        // Update assists
        void UpdateAssists()
        {
            var assist = GameModel.GameData.CurrentPlayer.Assists[0].Amount;
            var skip = GameModel.GameData.CurrentPlayer.Assists[1].Amount;
            var fiftyFifty = GameModel.GameData.CurrentPlayer.Assists[2].Amount;

            var isFiftyFiftyActive = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_HALFHALF];
            var timeAssist = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_EXTRA_TIME];
            var skipAssist = GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP];

            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_EXTRA_TIME, Amount = assist }, timeAssist);
            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_SKIP, Amount = skip }, skipAssist);
            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_HALFHALF, Amount = fiftyFifty }, isFiftyFiftyActive);
        }

        /// <summary>
        /// Passing true sets blocksRaycasts to false, so the assist group stops receiving taps.
        /// Passing false restores them.
        /// </summary>
        void ManageAssistsGroup(bool isBlock)
        {
            if (isBlock)
            {
                assistsCanvasGroup.blocksRaycasts = false;
            }
            else
            {
                assistsCanvasGroup.blocksRaycasts = true;
            }
        }

        // Time Assist
        void SelectTimeAssistEvent()
        {
            GameController.AssistExtraTime();
        }

        /// <summary>
        /// The player's extra-time count is decremented locally, and the new count is sent rather
        /// than the change.
        /// </summary>
        void OnExtraTimeAssist()
        {
            GameModel.GameData.CurrentPlayer.Assists[0].Amount--;
            PhotonController.SendTimeAssist(GameModel.GameData.CurrentPlayer.Assists[0].Amount);
        }

        /// <summary>
        /// The received count overwrites the local one, so every client shows the same value, and
        /// the assist is marked as used on this question. Assists become tappable again only when
        /// the reward animation finishes.
        /// </summary>
        void SendTimeAssistEvent(int amount)
        {
            GameModel.GameData.CurrentPlayer.Assists[0].Amount = amount;
            GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_EXTRA_TIME] = true;

            assistAwardText.text = "+15s";
            assistRewardAnimation.Animate(() =>
            {
                ManageAssistsGroup(false);
            });

            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_EXTRA_TIME, Amount = GameModel.GameData.CurrentPlayer.Assists[0].Amount }, false);
            uiAssists.GetAssist(Constants.ASSIST_EXTRA_TIME).SetSelect();

            // Timer music plays for questions that are not sound questions. For a video question
            // it plays only when the video has no audio.
            if (!GameModel.GameData.CurrentQuestion.IsSoundType())
            {
                // play timer music unless the question video has its own audio
                if (!GameModel.GameData.CurrentQuestion.IsVideoType() || !VideoController.QuestionVideoHasAudio)
                {
                    AudioController.PlayMusic("Main Timer 30 (Louder)");
                }
            }

            // Both ending sounds are stopped because extra time takes the timer out of its last
            // seconds.
            AudioController.StopSound("Main Timer Ending (Louder)");
            AudioController.StopSound("Main Timer Ending (Lower)");
        }

        // Skip Assist
        void SelectSkipAssistEvent()
        {
            GameController.UpdateSkipAssist();
            PhotonController.SendSkipAssist(GameModel.GameData.CurrentCategory.IsRing, GameModel.GameData.CurrentPlayer.Assists[1].Amount);
        }

        /// <summary>
        /// The received count is stored and the skip is marked as used before AssistSkip runs. The
        /// switch button is disabled because the question is being left.
        /// </summary>
        void SendSkipAssistEvent(int amount)
        {
            Debug.Log("QuestionView : SkipAssist button pressed");

            GameModel.GameData.CurrentPlayer.Assists[1].Amount = amount;
            GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_SKIP] = true;

            GameController.AssistSkip();

            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_SKIP, Amount = GameModel.GameData.CurrentPlayer.Assists[1].Amount }, false);

            controllerViewButton.interactable = false;
        }

        /// <summary>
        /// When the reward animation ends, a category intro video loads. The name is RING for ring
        /// categories and RANDOM for random ones. Otherwise it is the category with commas and
        /// spaces removed: "Arts, Film" becomes "ArtsFilm". The video handlers then move to the
        /// intro view.
        /// </summary>
        void OnSkipAssist()
        {
            assistAwardText.text = I2.Loc.LocalizationManager.GetTranslation("SKIP");
            uiAssists.GetAssist(Constants.ASSIST_SKIP).SetSelect();

            // Animation When appear
            assistRewardAnimation.Animate(() =>
            {
                string category;
                if (GameModel.GameData.CurrentCategory.IsRing == true)
                {
                    category = "RING";
                }
                else if (GameModel.GameData.CurrentCategory.IsRandom == true)
                {
                    category = "RANDOM";
                }
                else
                {
                    category = GameModel.GameData.CurrentCategory.Category.Replace(",", "");
                    category = category.Replace(" ", "");
                }
                VideoController.LoadCategoryIntroVideo(category, GameModel.GameData.CurrentCategory.Id);
            });

            AudioController.StopSound("Main Timer Ending (Louder)");
            AudioController.StopSound("Main Timer Ending (Lower)");
        }

        // Fifty Fifty Assist
        void SelectFiftyFiftyAssistEvent()
        {
            GameController.AssistFiftyFifty();
        }

        /// <summary>
        /// The removed answers go out as a JSON string together with the new assist count.
        /// </summary>
        void OnFiftyFiftyAssist(List<string> answersToRemove, int amount)
        {
            var removedAnswerString = JsonConvert.SerializeObject(answersToRemove);

            PhotonController.SendFiftyFiftyAssist(removedAnswerString, amount);
        }

        void SendFiftyFiftyAssistEvent(string answers, int amount)
        {
            // The JSON is decoded back into the list of answers to remove.
            var removedAssistAnswers = JsonConvert.DeserializeObject<List<string>>(answers);

            GameModel.GameData.CurrentPlayer.Assists[2].Amount = amount;
            GameModel.GameData.CurrentQuestion.Assists[Constants.ASSIST_HALFHALF] = true;
            // The removal list is stored on the question, so a later ShowAnimation also keeps
            // these answers hidden.
            GameModel.GameData.CurrentQuestion.RemoveFiftyAssistAnswers = removedAssistAnswers;

            assistAwardText.text = "50/50";

            uiAssists.UpdateAssist(new Assist() { Type = Constants.ASSIST_HALFHALF, Amount = GameModel.GameData.CurrentPlayer.Assists[2].Amount }, false);
            uiAssists.GetAssist(Constants.ASSIST_HALFHALF).SetSelect();

            // Animation When appear
            assistRewardAnimation.Animate(() =>
            {
                ManageAssistsGroup(false);
            });

            foreach (var answer in answerButtons)
            {
                // Exactly the first two entries are read, so the list must hold at least two
                // answers. Each matching button is hidden.
                if (answer.ButtonName == removedAssistAnswers[0] || answer.ButtonName == removedAssistAnswers[1])
                    answer.SetHide();
            }
        }

        // Awards
        void OnAssistAwarded(bool isPreQuestionBonus)
        {
            PhotonController.SendAssistsAwarded(isPreQuestionBonus);
        }

        /// <summary>
        /// This records whether the award was a pre-question bonus.
        /// </summary>
        void SendAssistsAwardedEvent(bool isPreQuestionBonus)
        {
            assistsAwarded = isPreQuestionBonus;
        }

        /// Actions
        public void ButtonTimeAssistTapped()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            ManageAssistsGroup(true);

            AudioController.PlaySound("Lifeline Extra 30");
            PhotonController.SelectTimeAssist();
        }

        public void ButtonSkipAssistTapped()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            // dont let use skip assist while any option is selected
            if (!IsAnswerSelected)
            {
                ManageAssistsGroup(true);

                AudioController.PlaySound("Lifeline Skip Question");
                PhotonController.SelectSkipAssist();
            }
        }

        /// <summary>
        /// Assists are locked here and unlocked by the reward animation callback in
        /// SendFiftyFiftyAssistEvent.
        /// </summary>
        public void ButtonFiftyFiftyAssistTapped()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            ManageAssistsGroup(true);
            
            AudioController.PlaySound("Lifeline 50-50 ");
            PhotonController.SelectFiftyFiftyAssist();
        }

        // Called by Button : Return Board
        public void ButtonControllerViewSwitchedTapped()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            AudioController.PlaySound("Button Tap");

            GameController.SetControllerView(false, PhotonController.MyPlayerId);
            PhotonController.SetControllerView(false, PhotonController.MyPlayerId);
            segueToQuestionView.Perform();
        }

        // Called by button : Home
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

            var alertData = new AlertData()
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>() { Constants.TERM_OK, Constants.TERM_CANCEL }
            };

            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                {        
                    // Remove game save before going home
                    GameController.DeleteGameSave();

                    GoToHomeView();
                }
            });
        }

        // called by board view and confirmation post panel delegate
        public void GoToHomeView()
        {
            LoadingView.Instance.Show();

            GameController.SaveGameToServer(() =>
            {
                LoadingView.Instance.Hide();
                PhotonController.LeaveRoom();
            },
            (data) => {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(data, false, (buttonTerm) =>{});
            });
        }
    }
}
