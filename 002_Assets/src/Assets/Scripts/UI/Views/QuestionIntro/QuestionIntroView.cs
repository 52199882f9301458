/*
 * Runs the screen shown between choosing a question and answering it. It styles the category
 * banner for a normal, random, ring or final-round question, plays intro music and the category
 * video, and then waits out any bonus, boost or final-round step before moving to the question.
 * ViewWillAppear subscribes to many model and PhotonModel events, and UnsubscribeEvents removes
 * each of them again, both on the way in and on the way out. Many GameModel and BoostsModel
 * handlers only forward to a PhotonController send method, and the view changes state or segues
 * when separate PhotonModel events arrive. Only the host chooses questions and starts rounds and
 * turns. Timed steps are DOTween sequences kept in fields, so later calls can kill them or check
 * whether they are still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Data;
using UIToolkit.UI;
using I2.Loc;
using DG.Tweening;
using SoftMasking;
using System.Globalization;
using Meldaren.Bonuses.Jackpot;
using Meldaren.Controllers;
using Meldaren.Models;
using TMPro;

namespace Meldaren.UI
{
    /// <summary>
    /// A view with reconnect support: StateName and UpdateReconnectData come from
    /// IReconnectableView. The appear/disappear overrides, SetVisible and IsVisible used throughout
    /// come from the inherited SettingsView chain.
    /// </summary>
    public class QuestionIntroView : SettingsView, IReconnectableView
    {
        /// <summary>
        /// Fixed name that UpdateReconnectData hands to ReconnectController as the reconnect state.
        /// </summary>
        public string StateName => "QuestionIntroView";

        /// <summary>
        /// Stores this view's StateName and the current category with ReconnectController.
        /// ViewAppeared calls it on every appearance.
        /// </summary>
        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
            ReconnectController.Instance.SetReconnectCategory(GameModel.CurrentCategory);
        }
        #region Models

        /// <summary>
        /// Collaborators are public fields and are never null-checked in this class, so every one
        /// that ViewWillAppear dereferences must be assigned before the view appears.
        /// </summary>
        public GameModel GameModel;
        public BoostsModel BoostsModel;
        public AudioModel AudioModel;
        public GameController GameController;
        public BoostsController BoostsController;
        public RingsController RingsController;
        public PhotonController PhotonController;
        public PhotonModel PhotonModel;
        public VideoModel VideoModel;
        public VideoController VideoController;
        public AudioController AudioController;
        public GameRegistrationController GameRegistrationController;
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;
        public SpinWheelModel SpinWheelModel;
        public BonusJackpotModel BonusJackpotModel;
        public QuizBombModel QuizBombModel;
        public PitfallModel PitfallModel;
        public PointsGrabModel PointsGrabModel;

        public RingMultipleChoiceTextModel RingMultipleChoiceTextModel;
        public RingSingleChoiceTextModel RingSingleChoiceTextModel;
        public RingMultipleChoiceImagesModel RingMultipleChoiceImagesModel;
        public RingSliderRangeModel RingSliderRangeModel;
        public RingDragAndOrderModel RingDragAndOrderModel;
        public RingDragAndMatchModel RingDragAndMatchModel;

        public FinalRoundModel FinalRoundModel;
        #endregion

        #region UI
        /// <summary>
        /// Turned on in ViewWillAppear and off in ViewWillDissappear, so these soft masks only work
        /// while the view is on screen.
        /// </summary>
        [SerializeField] private List<SoftMask> masks;
        public TMP_Text CategoryName;
        public UICategoryBannerLayoutFitter CategoryBannerLayoutFitter;
        public Image CategoryNameBackground;
        public Sprite DefalutCategoryStrip;
        public Sprite RingCategoryStrip;
        public Sprite RandomCategoryStrip;
        public HorizontalLayoutGroup BannerHorizontaLayout;
        public UICustomTextFormat CustomTextFormat;
        public UIMicrophoneButton MicButton;
        public UIGameTimer GameTimer;
        public UIUserFooter UserFooter;
        public GameObject ButtonBack;
        public GameObject PreQuestionBoostOverlay;
        public GameObject PointsWorthOverlay;

        public TMP_Text PointsWorth;
        public CanvasGroup PointsWorthCanvasGroup;
        public RectTransform TopButtonsRect;
        public RectTransform CategoryBar;
        public RawImage VideoRawImage;
        public UINewTurnOverlay TeamNewTurnOverlay;
        public UINewTurnOverlay PlayerTurnOverlay;
        /// <summary>
        /// PrepareForNewTurnAnimation hides the genius rect, view canvas group and video canvas
        /// group (scale 0, alpha 0). NewTurnAnimation brings them back; the normal path in Init
        /// resets the alphas to 1.
        /// </summary>
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private CanvasGroup viewCanvasGroup;
        [SerializeField] private CanvasGroup videoCanvasGroup;
        /// <summary>
        /// PrepareForNewTurnAnimation scales each ring to zero, and NewTurnAnimation shows them
        /// again with a staggered argument.
        /// </summary>
        [SerializeField] private List<UIRing> rings;
        public GraphicRaycaster ViewRaycaster;
        #endregion

        #region Segues
        /// <summary>
        /// ViewWillAppear reassigns this to the ring, remote or normal select segue, and
        /// GoToBackViewEvent performs it.
        /// </summary>
        public UISegue SegueBack;
        public UISegue SegueToQuestionView;
        public UISegue SegueToTimesUpView;
        public UISegue SegueToWinningView;
        public UISegue SegueToRingQuestionView;
        public UISegue SegueToSpinTheWheelView;
        public UISegue SegueToJackpotView;
        public UISegue SegueToQuizBombView;
        public UISegue SegueToPitfallView;
        public UISegue SegueToGrabBucksView;
        public UISegue SegueToSelectQuestionView;
        public UISegue SegueToLeaderboardView;
        public UISegue SegueToSelectRingQuestionView;
        public UISegue SegueToQuestionIntroView;
        public UISegue SegueToRingMultipleChoiceTextView;
        public UISegue SegueToRingSingleChoiceTextView;
        public UISegue SegueToRingMultipleChoiceImagesView;
        public UISegue SegueToRingSliderRangeView;
        public UISegue SegueToRingDragAndOrderView;
        public UISegue SegueToRingDragAndMatchView;
        public UISegue SegueToFinalRoundQuestionView;
        public UISegue SegueToSelectRemoteQuestionView;
        public UISegue SegueToControllerView;
        #endregion

        #region Variables
        /// <summary>
        /// Running sequences are kept so they can be killed before being rebuilt. moveToQuestion
        /// also acts as the duplicate guard in ShowQuestion, and getBonusData is killed when the
        /// room is left so its delayed bonus lookup never runs.
        /// </summary>
        DG.Tweening.Sequence preQuestionAnimation;
        DG.Tweening.Sequence pointsWorthAnimation;
        DG.Tweening.Sequence newTurnAnimation;
        DG.Tweening.Sequence moveToQuestion;
        DG.Tweening.Sequence getBonusData;
        private Meldaren.Data.Player player;
        /// <summary>
        /// Moved up and down by PreQuestionAnimation while the pre-question boost overlay is shown.
        /// </summary>
        public RectTransform Assist1Rect;
        public RectTransform Assist2Rect;
        public RectTransform Assist3Rect;
        GameObject finalRoundOverlay;
        /// <summary>
        /// Set by the first bonus Initialized event of an appearance, so only one bonus segue
        /// happens per appearance. Cleared in ViewWillAppear and ViewWillDissappear.
        /// </summary>
        bool IsBonusIntialized;
        /// <summary>
        /// Becomes true when the category video reports completion, or when PlayCategoryVideo finds
        /// no loaded video. ShowFinalRound waits on it, so without the fallback a video that never
        /// loaded would hold the final round forever.
        /// </summary>
        bool finalRoundVideoCompleted;
        #endregion
        /// <summary>
        /// Resets the view's visual state, picks the back target, rewires every event handler and
        /// then runs Init, which decides whether the intro plays a new-turn overlay, waits for
        /// bonuses or goes straight toward a question.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }

            // Cleared so a completion from an earlier appearance cannot let ShowFinalRound pass
            // before this appearance's video has played.
            finalRoundVideoCompleted = false;
            // The bar starts at x = 0. Init moves it to -2500 in the branches that slide it back
            // in.
            CategoryBar.anchoredPosition = new Vector3(0, CategoryBar.anchoredPosition.y);
            PreQuestionBoostOverlay.SetActive(false);
            PointsWorthOverlay.SetActive(false);

            // A ring category goes back to the ring question view. Otherwise a virtual board goes
            // to the remote select view and anything else to the normal select view. A null
            // CurrentCategory falls through to the board-type test.
            if (GameModel.GameData.CurrentCategory != null && GameModel.GameData.CurrentCategory.IsRing)
            {
                SegueBack = SegueToRingQuestionView;
            }
            else if (GameController.GetPlayerSelectBoardType() == Data.Board.Type.Virtual)
            {
                SegueBack = SegueToSelectRemoteQuestionView;
            }
            else
            {
                SegueBack = SegueToSelectQuestionView;
            }

            // Handlers are removed before being added. Removing a handler that is not attached
            // does nothing in C#, so this matters only if the view appears again without
            // disappearing first; then it stops each handler from being attached, and fired,
            // twice.
            UnsubscribeEvents();

            GameTimer.Init(GameController);

            // Local game and boost events. Several of these handlers only relay the event to
            // PhotonController.
            GameModel.OnQuestionChoose += OnQuestionChoose;
            GameModel.OnQuestionAsked += OnQuestionAsked;
            GameModel.OnQuestionChooseFailed += OnQuestionChooseFailed;
            BoostsModel.OnNoBoostGiven += NoBoostGiven;
            BoostsModel.OnPreQuestionBoost += OnPreQuestionBoost;
            GameModel.OnGoToRingReward += GoToRingQuestions;
            GameModel.OnGamePaused += OnGamePaused;

            // Network events delivered through PhotonModel. Their handlers ask questions, apply
            // the host's state on clients and perform most of the segues.
            PhotonModel.SelectQuestionEvent += SelectQuestionEvent;
            PhotonModel.SetQuestionDataEvent += SetQuestionDataEvent;
            PhotonModel.SelectFinalRoundQuestionEvent += SelectFinalRoundQuestionEvent;
            PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;
            PhotonModel.GoToBackViewEvent += GoToBackViewEvent;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.SendRoundCompletedEvent += GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;
            PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;
            PhotonModel.SendNoBoostGivenEvent += SendNoBoostGivenEvent;
            PhotonModel.SendPreQuestionBoostEvent += SendPreQuestionBoostEvent;
            PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
            PhotonModel.SelectBoardTypeEvent += SelectBoardTypeEvent;
            PhotonModel.ShowQuestionEvent += ShowQuestionEvent;
            PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
            GameModel.OnGameCompleted += OnGameCompleted;
            GameModel.OnRoundCompleted += OnRoundCompleted;
            GameModel.OnRoundStarted += OnRoundStart;
            GameModel.OnNextPlayerSet += OnNextPlayerSet;
            GameModel.OnTurnStarted += OnTurnStarted;
            GameModel.OnFinalRoundStarted += OnFinalRoundStarted;

            // Question video results lead to CheckForLastQuestion or the skip path. Intro video
            // results reopen this view after a final-round start. Play, stop and completed track
            // the category video's RawImage and the final-round wait flag.
            VideoModel.OnLoadQuestionVideoSuccessfull += OnLoadQuestionVideoSuccessfull;
            VideoModel.OnErrorLoadingQuestionVideo += OnErrorLoadingQuestionVideo;
            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessful;
            VideoModel.OnLoadIntroVideoError += OnLoadVideoError;
            VideoModel.OnPlayCategoryVideo += OnPlayVideo;
            VideoModel.OnStopCategoryVideo += OnStopVideo;
            VideoModel.OnCompletedCategoryVideo += OnFinalRoundVideoCompleted;

            // Audio for sound questions. Success goes on to fetch the question image; failure goes
            // to the skip path.
            AudioModel.OnQuestionAudioLoaded += OnQuestionAudioLoaded;
            AudioModel.OnErrorLoadingAudio += OnErrorLoadingAudio;

            // Both overlays call NewTurnAnimation when their own animation ends. That resumes the
            // final-round intro that Init held back while the overlay played.
            TeamNewTurnOverlay.OnAnimationCompleted += NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted += NewTurnAnimation;
            // The footer is rebuilt for the current player and targeted rings on every appearance.
            UserFooter.Init(GameModel.GameData.CurrentPlayer, GameModel.GameData.TargetedRings);

            // The back button stays hidden unless OnQuestionChooseFailed shows it, so the user can
            // leave a category with no question to offer.
            ButtonBack.SetActive(false);

            // Bonus models: Initialized segues to the bonus view, and Completed, Skipped or Ended
            // bring the flow back here to schedule the question.
            SpinWheelModel.OnInitialized += BonusSpinWheelInitialized;
            SpinWheelModel.OnCompleted += BonusSpinWheelCompleted;
            BonusJackpotModel.OnInitialized += BonusJackpotInitialized;
            BonusJackpotModel.OnCompleted += BonusJackpotCompleted;

            QuizBombModel.OnInitialized += BonusQuizBombInitialized;
            QuizBombModel.OnCompleted += BonusQuizBombCompleted;
            QuizBombModel.OnSkipBonus += BonusQuizBombSkipped;
            QuizBombModel.OnBonusGameEnded += BonusQuizBombEnded;
            PitfallModel.OnInitialized += BonusPitfallInitialized;
            PitfallModel.OnCompleted += BonusPitfallCompleted;
            PitfallModel.OnBonusGameEnded += BonusPitfallEnded;
            PointsGrabModel.OnInitialized += BonusGrabBucksInitialized;
            PointsGrabModel.OnCompleted += BonusGrabBucksCompleted;

            // Ring question models: Initialized opens the matching ring view once RingData exists,
            // and Completed returns to the select view.
            RingMultipleChoiceTextModel.OnInitialized += RingMultipleChoiceTextInitialized;
            RingMultipleChoiceTextModel.OnCompleted += RingMultipleChoiceTextCompleted;

            RingSingleChoiceTextModel.OnInitialized += RingSingleChoiceTextInitialized;
            RingSingleChoiceTextModel.OnCompleted += RingSingleChoiceTextCompleted;

            RingMultipleChoiceImagesModel.OnInitialized += RingMultipleChoiceImagesInitialized;
            RingMultipleChoiceImagesModel.OnCompleted += RingMultipleChoiceImagesCompleted;

            RingSliderRangeModel.OnInitialized += RingSliderRangeInitialized;
            RingSliderRangeModel.OnCompleted += RingSliderRangeCompleted;

            RingDragAndOrderModel.OnInitialized += RingDragAndOrderInitialized;
            RingDragAndOrderModel.OnCompleted += RingDragAndOrderCompleted;

            RingDragAndMatchModel.OnInitialized += RingDragAndMatchInitialized;
            RingDragAndMatchModel.OnCompleted += RingDragAndMatchCompleted;

            FinalRoundModel.OnInitialized += FinalRoundInitialized;

            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            // The mic is set from the voice controller's current state, replacing the false/false
            // placeholder set in Start.
            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;

            // The layout is rebuilt at the end of the frame, after the UI has laid itself out
            // once, so the top buttons are measured with their final content.
            StartCoroutine(FixTopButtonLayout());

            IsBonusIntialized = false;

            Debug.Log("ViewWillAppear QuestionIntroView");

            // Init runs after every subscription, so any handler reached from within Init is
            // already attached.
            Init();

            CategoryBannerLayoutFitter.Reset();
        }
        /// <summary>
        /// A failed question video is treated like any other media failure: the host drops the
        /// question and picks another.
        /// </summary>
        void OnErrorLoadingQuestionVideo(string videoPath)
        {
            Debug.LogError("[QuestionIntroView] Error loading video: " + videoPath + ". Selecting another question.");
            SkipQuestionDueToLoadingError();
        }
        /// <summary>
        /// Shows the points overlay in a points game outside the final round, records reconnect
        /// data and, outside the final round, replaces all music with the category intro track.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (GameModel.GameData.GameType == Data.Game.Type.Points && !GameModel.GameData.IsFinalRound)
            {
                ShowPointsWorthOverlay();
            }

            UpdateReconnectData();

            if (!GameModel.GameData.IsFinalRound)
            {
                AudioController.StopAllMusic();
                PlayCategoryIntroMusic();
            }
        }

        /// <summary>
        /// Coroutine that waits for the end of the current frame before forcing an immediate layout
        /// rebuild of the top button row.
        /// </summary>
        IEnumerator FixTopButtonLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(TopButtonsRect);
        }

        #region Bonus Events
        /// <summary>
        /// Each bonus Initialized handler pauses music and segues to its bonus view, but only for
        /// the first bonus of the appearance. Later Initialized events are dropped by
        /// IsBonusIntialized.
        /// </summary>
        void BonusSpinWheelInitialized()
        {
            if (!IsBonusIntialized)
            {
                IsBonusIntialized = true;
                AudioController.PauseAllMusic();
                SegueToSpinTheWheelView.Perform();
            }
        }
        /// <summary>
        /// The spin wheel is done: the view becomes visible again, music resumes and, after 2
        /// seconds, the host selects the question through ShowQuestion.
        /// </summary>
        void BonusSpinWheelCompleted()
        {
            SetVisible(true);
            AudioController.ResumeAllMusic();
            ShowQuestion(2);
        }

        void BonusJackpotInitialized()
        {
            if (!IsBonusIntialized)
            {
                IsBonusIntialized = true;
                AudioController.PauseAllMusic();
                SegueToJackpotView.Perform();
            }
        }
        /// <summary>
        /// Same return path as the spin wheel: visible, music resumed, question after 2 seconds.
        /// </summary>
        void BonusJackpotCompleted()
        {
            SetVisible(true);
            AudioController.ResumeAllMusic();
            ShowQuestion(2);
        }

        void BonusQuizBombInitialized()
        {
            if (!IsBonusIntialized)
            {
                IsBonusIntialized = true;
                AudioController.PauseAllMusic();
                SegueToQuizBombView.Perform();
            }
        }
        /// <summary>
        /// The quiz bomb splits its return across two events. Completed or Skipped resumes music
        /// and schedules the question, while BonusQuizBombEnded is what makes this view visible
        /// again.
        /// </summary>
        void BonusQuizBombCompleted()
        {
            AudioController.ResumeAllMusic();
            ShowQuestion(2);
        }
        void BonusQuizBombSkipped()
        {
            AudioController.ResumeAllMusic();
            ShowQuestion(2);
        }
        void BonusQuizBombEnded()
        {
            SetVisible(true);
        }
        /// <summary>
        /// Pitfall follows the same single-segue guard as the other bonuses.
        /// </summary>
        void BonusPitfallInitialized()
        {
            if (!IsBonusIntialized)
            {
                IsBonusIntialized = true;
                AudioController.PauseAllMusic();
                SegueToPitfallView.Perform();
            }
        }
        /// <summary>
        /// Like the quiz bomb, the pitfall's Completed event only resumes music and schedules the
        /// question; visibility comes back in BonusPitfallEnded.
        /// </summary>
        void BonusPitfallCompleted()
        {
            AudioController.ResumeAllMusic();
            ShowQuestion(2);
        }
        void BonusPitfallEnded()
        {
            SetVisible(true);
        }

        void BonusGrabBucksInitialized()
        {
            if (!IsBonusIntialized)
            {
                IsBonusIntialized = true;
                AudioController.PauseAllMusic();
                SegueToGrabBucksView.Perform();
            }
        }
        /// <summary>
        /// Grab bucks returns like the spin wheel: visible, music resumed, question after 2
        /// seconds.
        /// </summary>
        void BonusGrabBucksCompleted()
        {
            SetVisible(true);
            AudioController.ResumeAllMusic();
            ShowQuestion(2);
        }
        #endregion

        #region Ring Events
        #region Ring General
        /// <summary>
        /// Opens the ring view only when the model holds RingData. With null data an error alert is
        /// shown, music is not paused and the view stays where it is.
        /// </summary>
        void RingMultipleChoiceTextInitialized()
        {
            Debug.Log("RingMultipleChoiceTextInitialized");
            if (RingMultipleChoiceTextModel.RingData == null)
            {
                Debug.LogError("[QuestionIntroView] RingMultipleChoiceTextModel.RingData is null");
                ShowRingDataError();
                return;
            }
            AudioController.PauseAllMusic();
            SegueToRingMultipleChoiceTextView.Perform();
        }
        /// <summary>
        /// Every ring Completed handler performs SegueToSelectQuestionView, regardless of the board
        /// type that SegueBack would choose.
        /// </summary>
        void RingMultipleChoiceTextCompleted()
        {
            Debug.Log("RingMultipleChoiceTextCompleted");
            SegueToSelectQuestionView.Perform();
        }

        void RingSingleChoiceTextInitialized()
        {
            Debug.Log("RingSingleChoiceTextInitialized");
            if (RingSingleChoiceTextModel.RingData == null)
            {
                Debug.LogError("[QuestionIntroView] RingSingleChoiceTextModel.RingData is null");
                ShowRingDataError();
                return;
            }
            AudioController.PauseAllMusic();
            SegueToRingSingleChoiceTextView.Perform();
        }
        void RingSingleChoiceTextCompleted()
        {
            Debug.Log("RingSingleChoiceTextCompleted");
            SegueToSelectQuestionView.Perform();
        }

        void RingMultipleChoiceImagesInitialized()
        {
            Debug.Log("RingMultipleChoiceImagesInitialized");
            if (RingMultipleChoiceImagesModel.RingData == null)
            {
                Debug.LogError("[QuestionIntroView] RingMultipleChoiceImagesModel.RingData is null");
                ShowRingDataError();
                return;
            }
            AudioController.PauseAllMusic();
            SegueToRingMultipleChoiceImagesView.Perform();
        }
        void RingMultipleChoiceImagesCompleted()
        {
            Debug.Log("RingMultipleChoiceImagesCompleted");
            SegueToSelectQuestionView.Perform();
        }

        void RingSliderRangeInitialized()
        {
            Debug.Log("RingSliderRangeInitialized");
            if (RingSliderRangeModel.RingData == null)
            {
                Debug.LogError("[QuestionIntroView] RingSliderRangeModel.RingData is null");
                ShowRingDataError();
                return;
            }
            AudioController.PauseAllMusic();
            SegueToRingSliderRangeView.Perform();
        }
        void RingSliderRangeCompleted()
        {
            Debug.Log("RingSliderRangeCompleted");
            SegueToSelectQuestionView.Perform();
        }

        void RingDragAndOrderInitialized()
        {
            Debug.Log("RingDragAndOrderInitialized");
            if (RingDragAndOrderModel.RingData == null)
            {
                Debug.LogError("[QuestionIntroView] RingDragAndOrderModel.RingData is null");
                ShowRingDataError();
                return;
            }
            AudioController.PauseAllMusic();
            SegueToRingDragAndOrderView.Perform();
        }
        void RingDragAndOrderCompleted()
        {
            Debug.Log("RingDragAndOrderCompleted");
            SegueToSelectQuestionView.Perform();
        }

        void RingDragAndMatchInitialized()
        {
            Debug.Log("RingDragAndMatchInitialized");
            if (RingDragAndMatchModel.RingData == null)
            {
                Debug.LogError("[QuestionIntroView] RingDragAndMatchModel.RingData is null");
                ShowRingDataError();
                return;
            }
            AudioController.PauseAllMusic();
            SegueToRingDragAndMatchView.Perform();
        }
        void RingDragAndMatchCompleted()
        {
            Debug.Log("RingDragAndMatchCompleted");
            SegueToSelectQuestionView.Perform();
        }

        /// <summary>
        /// The alert's callback does nothing, so dismissing it leads to no retry or segue.
        /// </summary>
        private void ShowRingDataError()
        {
            ModalView.Instance.ShowAlert(new AlertData()
            {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.TERM_UNKNOWN_ERROR_DESCRIPTION,
                ButtonTerms = new List<string>() { Constants.TERM_OK }
            }, true, (string buttonTerm) =>
            {

            });
        }

        #endregion

        /// <summary>
        /// Starts ShowFinalRound, which defers the segue to the final-round question until the
        /// category video has finished or was never loaded.
        /// </summary>
        void FinalRoundInitialized()
        {
            Debug.Log("FinalRoundInitialized");
            StartCoroutine(ShowFinalRound());
        }

        #endregion

        /// <summary>
        /// Tears down what ViewWillAppear set up: stops the category video, removes every handler,
        /// clears the bonus guard, disables the masks and stops both new-turn overlays.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            VideoController.StopCategoryVideo();
            UnsubscribeEvents();

            IsBonusIntialized = false;

            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
            // The overlays' own masks and animations are stopped too, so a new-turn animation
            // cannot complete and call NewTurnAnimation after the view is gone.
            PlayerTurnOverlay.DisableMasks();
            PlayerTurnOverlay.KillAnimation();
            TeamNewTurnOverlay.DisableMasks();
            TeamNewTurnOverlay.KillAnimation();
        }

        /// <summary>
        /// Removes each handler ViewWillAppear adds. The intro-video pair attached in Start stays,
        /// because OnDestroy owns it for the object's whole life.
        /// </summary>
        private void UnsubscribeEvents()
        {
            GameModel.OnQuestionChoose -= OnQuestionChoose;
            GameModel.OnQuestionAsked -= OnQuestionAsked;
            GameModel.OnQuestionChooseFailed -= OnQuestionChooseFailed;
            GameModel.OnGameCompleted -= OnGameCompleted;
            PhotonModel.SelectQuestionEvent -= SelectQuestionEvent;
            PhotonModel.SetQuestionDataEvent -= SetQuestionDataEvent;
            PhotonModel.SelectFinalRoundQuestionEvent -= SelectFinalRoundQuestionEvent;
            PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;
            PhotonModel.GoToBackViewEvent -= GoToBackViewEvent;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.SendRoundCompletedEvent -= GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;
            PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;
            PhotonModel.SendNoBoostGivenEvent -= SendNoBoostGivenEvent;
            PhotonModel.SendPreQuestionBoostEvent -= SendPreQuestionBoostEvent;
            PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
            PhotonModel.SelectBoardTypeEvent -= SelectBoardTypeEvent;
            PhotonModel.ShowQuestionEvent -= ShowQuestionEvent;
            PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
            GameModel.OnGoToRingReward -= GoToRingQuestions;
            GameModel.OnGamePaused -= OnGamePaused;
            GameModel.OnRoundCompleted -= OnRoundCompleted;
            GameModel.OnRoundStarted -= OnRoundStart;
            GameModel.OnNextPlayerSet -= OnNextPlayerSet;
            GameModel.OnTurnStarted -= OnTurnStarted;
            GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;
            BoostsModel.OnNoBoostGiven -= NoBoostGiven;
            BoostsModel.OnPreQuestionBoost -= OnPreQuestionBoost;

            VideoModel.OnLoadQuestionVideoSuccessfull -= OnLoadQuestionVideoSuccessfull;
            VideoModel.OnErrorLoadingQuestionVideo -= OnErrorLoadingQuestionVideo;
            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessful;
            VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;
            VideoModel.OnPlayCategoryVideo -= OnPlayVideo;
            VideoModel.OnStopCategoryVideo -= OnStopVideo;
            VideoModel.OnCompletedCategoryVideo -= OnFinalRoundVideoCompleted;

            AudioModel.OnQuestionAudioLoaded -= OnQuestionAudioLoaded;
            AudioModel.OnErrorLoadingAudio -= OnErrorLoadingAudio;

            SpinWheelModel.OnInitialized -= BonusSpinWheelInitialized;
            SpinWheelModel.OnCompleted -= BonusSpinWheelCompleted;
            BonusJackpotModel.OnInitialized -= BonusJackpotInitialized;
            BonusJackpotModel.OnCompleted -= BonusJackpotCompleted;
            QuizBombModel.OnInitialized -= BonusQuizBombInitialized;
            QuizBombModel.OnCompleted -= BonusQuizBombCompleted;
            QuizBombModel.OnSkipBonus -= BonusQuizBombSkipped;
            QuizBombModel.OnBonusGameEnded -= BonusQuizBombEnded;
            PitfallModel.OnInitialized -= BonusPitfallInitialized;
            PitfallModel.OnCompleted -= BonusPitfallCompleted;
            PitfallModel.OnBonusGameEnded -= BonusPitfallEnded;
            PointsGrabModel.OnInitialized -= BonusGrabBucksInitialized;
            PointsGrabModel.OnCompleted -= BonusGrabBucksCompleted;

            RingMultipleChoiceTextModel.OnInitialized -= RingMultipleChoiceTextInitialized;
            RingMultipleChoiceTextModel.OnCompleted -= RingMultipleChoiceTextCompleted;
            RingSingleChoiceTextModel.OnInitialized -= RingSingleChoiceTextInitialized;
            RingSingleChoiceTextModel.OnCompleted -= RingSingleChoiceTextCompleted;
            RingMultipleChoiceImagesModel.OnInitialized -= RingMultipleChoiceImagesInitialized;
            RingMultipleChoiceImagesModel.OnCompleted -= RingMultipleChoiceImagesCompleted;

            RingSliderRangeModel.OnInitialized -= RingSliderRangeInitialized;
            RingSliderRangeModel.OnCompleted -= RingSliderRangeCompleted;
            RingDragAndOrderModel.OnInitialized -= RingDragAndOrderInitialized;
            RingDragAndOrderModel.OnCompleted -= RingDragAndOrderCompleted;
            RingDragAndMatchModel.OnInitialized -= RingDragAndMatchInitialized;
            RingDragAndMatchModel.OnCompleted -= RingDragAndMatchCompleted;
            FinalRoundModel.OnInitialized -= FinalRoundInitialized;

            TeamNewTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;

            MicButton.OnToggleSet -= OnMicToggleSet;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
        }
        /// <summary>
        /// Handler for VideoModel.OnCompletedCategoryVideo that releases the wait in
        /// ShowFinalRound.
        /// </summary>
        void OnFinalRoundVideoCompleted()
        {
            finalRoundVideoCompleted = true;
        }
        /// <summary>
        /// Pausing turns off the raycaster so taps on the view are ignored, pauses music and pauses
        /// the category video only if it is playing. Resuming restores the raycaster and music and
        /// calls PlayCategoryVideo.
        /// </summary>
        void OnGamePaused(bool isPaused)
        {
            ViewRaycaster.enabled = !isPaused;
            if (isPaused)
            {
                AudioController.PauseAllMusic();

                if (VideoModel.CategoryVideoPlayer.isPlaying)
                {
                    VideoController.PauseCategoryVideo();
                }
            }
            else
            {
                AudioController.ResumeAllMusic();
                // If no intro video is loaded, PlayCategoryVideo marks the final-round video as
                // finished instead of playing.
                PlayCategoryVideo();
            }
        }

        /// <summary>
        /// Chooses the intro for this appearance. The first final-round question of the current
        /// player gets a new-turn overlay, and the rest of the intro waits for NewTurnAnimation.
        /// Every other case checks bonuses at once and styles the banner for final round, random,
        /// ring or general.
        /// </summary>
        private void Init()
        {
            AdjustBannerSize(GameModel.GameData.IsFinalRound);
            // AnsweredCounter == 0 limits the overlay to the player's first final-round question.
            // A later final-round question takes the else branch and goes straight to
            // CheckForBonuses.
            if (GameModel.GameData.IsFinalRound && GameModel.GameData.CurrentPlayer.AnsweredCounter == 0)
            {
                // Team games use the team overlay and all other player types use the single-player
                // overlay. The unused overlay is deactivated so only one can call
                // NewTurnAnimation.
                if (GameModel.GameData.PlayersType == Meldaren.Data.Players.Type.Team)
                {
                    TeamNewTurnOverlay.gameObject.SetActive(true);
                    PlayerTurnOverlay.gameObject.SetActive(false);
                    TeamNewTurnOverlay.PlayAnimation(GameModel.GameData.CurrentPlayer, AudioController, GameModel.gameData.PlayersType);
                }
                else
                {
                    TeamNewTurnOverlay.gameObject.SetActive(false);
                    PlayerTurnOverlay.gameObject.SetActive(true);
                    PlayerTurnOverlay.PlayAnimation(GameModel.GameData.CurrentPlayer, AudioController, GameModel.gameData.PlayersType);
                }
                // The bar is parked at x = -2500 while the overlay plays. ShowFinalRoundQuestion,
                // called from NewTurnAnimation, slides it back to 0.
                CategoryBar.anchoredPosition = new UnityEngine.Vector3(-2500, CategoryBar.anchoredPosition.y);
                PrepareForNewTurnAnimation(GameModel.GameData.CurrentPlayer);
            }
            else
            {
                // In the final round this schedules ShowQuestion(5); otherwise it handles bonuses
                // or schedules the question after 2 seconds.
                CheckForBonuses();

                // Alphas are restored here because PrepareForNewTurnAnimation may have left them
                // at 0 on an earlier final-round appearance.
                viewCanvasGroup.alpha = 1f;
                videoCanvasGroup.alpha = 1f;

                TeamNewTurnOverlay.gameObject.SetActive(false);
                PlayerTurnOverlay.gameObject.SetActive(false);

                // For a points game the text is PointsToEarn with "n0" formatting (group
                // separators, no decimals in the current culture; for example 1500 gives "1,500"
                // in an English culture) followed by the translated POINTS! term. Alpha starts at
                // 0 so ShowPointsWorthOverlay can fade it in.
                if (GameModel.GameData.GameType == Data.Game.Type.Points && !GameModel.GameData.IsFinalRound)
                {
                    PointsWorth.text = GameModel.PointsToEarn().ToString("n0") + " " + LocalizationManager.GetTranslation("POINTS!", true, 0, true, false, null, null, true);
                    PointsWorthCanvasGroup.alpha = 0f;
                }

                // Branch order sets the banner: final round first, then random, then ring, then
                // general. A category flagged as both random and ring is shown as random.
                if (GameModel.GameData.IsFinalRound)
                {
                    AudioController.StopAllMusic();
                    AudioController.PlayMusic("Final Round Music");
                    ShowFinalRoundQuestion();
                    CategoryBar.anchoredPosition = new UnityEngine.Vector3(-2500, CategoryBar.anchoredPosition.y);
                }
                else if (GameModel.GameData.CurrentCategory.IsRandom)
                {
                    ShowRandomQuestion();
                }
                else if (GameModel.GameData.CurrentCategory.IsRing)
                {
                    AudioController.PlayMusic("Intro Ring Question");
                    ShowRingQuestion();
                }
                else
                {
                    ShowGeneralQuestion();
                    // When PhotonController reports the host state as QuestionView and a current
                    // question id is known, that question is asked directly here instead of
                    // waiting for SetQuestionDataEvent.
                    if(PhotonController.CurrentHostState == "QuestionView")
                    {
                        string questionID = PhotonController.CurrentQuestion;
                        if (questionID != null)
                        {
                            GameController.AskQuestion(questionID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In the final round the host selects after 5 seconds. Outside it, with bonuses active,
        /// bonus state is read from ReconnectController after a 2-second wait; with bonuses off,
        /// the question follows after 2 seconds.
        /// </summary>
        void CheckForBonuses()
        {
            if (GameModel.GameData.IsFinalRound)
            {
                ShowQuestion(5);
            }
            else
            {
                Debug.Log( String.Format("Bonuses Status : {0}", GameModel.GameData.IsBonusesActive));


                if (GameModel.GameData.IsBonusesActive)
                {
                    // getBonusData holds the 2-second wait so OnLeftRoomSuccessEvent can kill it.
                    // A killed sequence does not run its OnComplete, so the lookup is skipped.
                    getBonusData = DOTween.Sequence();
                    getBonusData.AppendInterval(2f).OnComplete(() =>
                    {
                        // Stored bonus data has three outcomes: unfinished data is applied through
                        // BoostsController, finished data goes straight to the question after 2
                        // seconds, and no data leaves the boost check to the host.
                        Meldaren.Data.BonusData data = ReconnectController.Instance.GetBonusData();

                        if (data != null)
                        {
                            Debug.Log("SetBoostData");

                            if (!data.IsCompleted)
                            {
                                // The host flag is passed along, so the same data can be applied
                                // differently on host and clients.
                                BoostsController.SetBoostData(data, PhotonController.IsHost);
                            }
                            else
                            {
                                ShowQuestion(2);
                            }

                        }
                        else if (PhotonController.IsHost)
                        {
                            // With no stored data only the host checks for boosts, using the
                            // questions answered so far. Non-hosts take no action in this
                            // callback.
                            BoostsController.CheckForBoosts(GameModel.GameData, GameModel.GameData.QuestionsAnswered);
                        }

                        // Cleared once the callback has run, so a later room leave does not kill a
                        // spent sequence.
                        getBonusData = null;
                    });
                }
                else
                {
                    // With bonuses off, the host selects the question after 2 seconds.
                    ShowQuestion(2);
                }


            }
        }

        /// <summary>
        /// Sets up the new-turn entrance: the top buttons are moved right to x = width + 300 (a
        /// 600-wide row goes to 900), the genius rect and every ring are scaled to 0, and both
        /// canvas groups are made transparent. NewTurnAnimation then brings each one back.
        /// </summary>
        private void PrepareForNewTurnAnimation(Meldaren.Data.Player player)
        {
            TopButtonsRect.anchoredPosition = new Vector3(TopButtonsRect.sizeDelta.x + 300, 0);
            geniusRect.localScale = Vector3.zero;
            viewCanvasGroup.alpha = 0f;
            videoCanvasGroup.alpha = 0f;

            foreach (var ring in rings)
            {
                var rect = ring.GetComponent<RectTransform>();
                rect.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Called when a new-turn overlay finishes. It restores the view, starts final-round music,
        /// banner and video, schedules the question through CheckForBonuses (5 seconds in the final
        /// round) and animates the hidden elements back in.
        /// </summary>
        private void NewTurnAnimation()
        {
            viewCanvasGroup.alpha = 1f;
            videoCanvasGroup.alpha = 1f;
            AudioController.PlayMusic("Final Round Music");
            ShowFinalRoundQuestion();
            PlayCategoryVideo();
            CheckForBonuses();

            // Any earlier entrance sequence is killed so two cannot move the same elements.
            if (newTurnAnimation != null)
            {
                newTurnAnimation.Kill();
            }

            newTurnAnimation = DOTween.Sequence();
            // The top buttons slide back to x = 0 over 0.5 seconds.
            newTurnAnimation.Append(TopButtonsRect.DOAnchorPosX(0f, 0.5f));

            for (int i = 0; i < rings.Count; i++)
            {
                // Ring i gets i * 0.1 as its argument (the third ring gets 0.2). Join places every
                // ring tween at the start of the button slide.
                newTurnAnimation.Join(rings[i].Show(i * .1f));
            }

            // After a further 0.5 seconds the genius rect scales to 1 over 0.3 seconds, then the
            // footer rings animate.
            newTurnAnimation.AppendInterval(.5f).Append(geniusRect.DOScale(1f, 0.3f)).SetEase(Ease.OutBack).AppendCallback(() =>
            {
                UserFooter.Rings.AnimateRings();
            });
        }
        /// <summary>
        /// Picks the intro track from the category name, then from IsRandom, falling back to the
        /// "OTHER" track.
        /// </summary>
        private void PlayCategoryIntroMusic()
        {
            // Names are compared with exact, case-sensitive Equals, so a name spelled any other
            // way falls through to the IsRandom test and then to "OTHER".
            if (GameModel.GameData.CurrentCategory.Category.Equals("PUB QUIZ"))
            {
                AudioController.PlayMusic("Intro Pub Category");
            }
            else if (GameModel.GameData.CurrentCategory.Category.Equals("BACK TO SCHOOL"))
            {
                AudioController.PlayMusic("Intro Back To School Category");
            }
            else if (GameModel.GameData.CurrentCategory.Category.Equals("QUICK THINKING"))
            {
                AudioController.PlayMusic("Intro IQ Category");
            }
            else if (GameModel.GameData.CurrentCategory.Category.Equals("SOUND AND MUSIC"))
            {
                AudioController.PlayMusic("Intro Music Category");
            }
            else if (GameModel.GameData.CurrentCategory.Category.Equals("TV, FILM AND BOOKS"))
            {
                AudioController.PlayMusic("Intro Book Category");
            }
            else if (GameModel.GameData.CurrentCategory.Category.Equals("BREAKING NEWS"))
            {
                AudioController.PlayMusic("Intro News Category");
            }
            else if (GameModel.GameData.CurrentCategory.IsRandom)
            {
                AudioController.PlayMusic("Intro Random Question");
            }
            else
            {
                AudioController.PlayMusic("OTHER");
            }
        }

        /// <summary>
        /// Runs once for the object: the video image starts hidden and the intro-video handlers
        /// attached here stay until OnDestroy, independent of the per-appearance subscriptions.
        /// </summary>
        void Start()
        {
            VideoRawImage.gameObject.SetActive(false);
            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadIntroVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError += OnLoadIntroVideoError;
            MicButton.Init(false, false);
        }
        /// <summary>
        /// Only a non-null texture replaces the RawImage's current texture.
        /// </summary>
        void OnLoadIntroVideoSuccessfull(Texture texture, string name)
        {
            if (texture != null)
            {
                VideoRawImage.texture = texture;
            }
        }
        void OnLoadIntroVideoError(string name) { }
        /// <summary>
        /// Stopping the category video hides its RawImage; OnPlayVideo shows it again.
        /// </summary>
        void OnStopVideo()
        {
            VideoRawImage.gameObject.SetActive(false);
        }
        void OnPlayVideo()
        {
            VideoRawImage.gameObject.SetActive(true);
        }

        #region Controller / Host Events
        /// <summary>
        /// Picks the next question. A normal category uses GameController.ChooseQuestion. A ring
        /// category uses RingsController.ChooseRings, unless ring questions are overridden, in
        /// which case a normal question is chosen and logged to analytics as a ring fallback.
        /// </summary>
        void SelectQuestionEvent()
        {
            Debug.Log("SelectQuestionEvent");
            if (!GameController.IsRingCategory)
            {
                GameController.ChooseQuestion();
            }
            else
            {
                // The override path returns right after ChooseQuestion, so ChooseRings is not
                // reached.
                if (RingsController.OverrideNormalRingQuestions)
                {
                    Debug.Log($"[RingOverride] OverrideNormalRingQuestions is {RingsController.OverrideNormalRingQuestions}, selecting standard question as ring.");
                    AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(false, "fallback_to_normal_question", GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                    GameController.ChooseQuestion();
                    return;
                }
                Debug.Log($"[RingOverride] OverrideNormalRingQuestions is {RingsController.OverrideNormalRingQuestions}");
                RingsController.ChooseRings();
            }
        }
        /// <summary>
        /// The chosen question is serialized and handed to PhotonController.SendQuestionData.
        /// Asking it happens only when SetQuestionDataEvent arrives.
        /// </summary>
        void OnQuestionChoose(QuestionData questionData)
        {
            PhotonController.SendQuestionData(Serialization.SerializeObject(questionData));
        }
        /// <summary>
        /// No question could be chosen, so the back button is shown to let the player leave.
        /// </summary>
        void OnQuestionChooseFailed()
        {
            ButtonBack.SetActive(true);
        }
        /// <summary>
        /// Question data received from the network is handed to GameController.AskQuestion, which
        /// leads on to OnQuestionAsked.
        /// </summary>
        void SetQuestionDataEvent(string question)
        {
            GameController.AskQuestion(question);
        }

        /// <summary>
        /// Starts the final round from the global final-round config, the host flag and the current
        /// player's id. FinalRoundModel.OnInitialized then leads to FinalRoundInitialized.
        /// </summary>
        void SelectFinalRoundQuestionEvent()
        {
            FinalRoundModel.InitFinalRound(GlobalConfigModel.GlobalConfig.FinalRoundConfigs, PhotonModel.IsHost, GameModel.GameData.CurrentPlayer.UserId);
        }

        /// <summary>
        /// The selected category is reset before going back, using the segue chosen in
        /// ViewWillAppear.
        /// </summary>
        void GoToBackViewEvent()
        {
            GameController.ResetSelectedCategory();
            SegueBack.Perform();
        }

        /// <summary>
        /// Loads the media a non-ring question needs before showing it: video through
        /// VideoController, sound through AudioController (then its image in
        /// OnQuestionAudioLoaded), otherwise the image directly. Each success ends in
        /// CheckForLastQuestion and each failure in SkipQuestionDueToLoadingError.
        /// </summary>
        void OnQuestionAsked(QuestionData questionData)
        {
            // Ring questions load no media here and do not go on to the question view from this
            // handler.
            if (!GameModel.GameData.CurrentQuestion.IsRingQuestion)
            {
                if (GameModel.GameData.CurrentQuestion.IsVideoType())
                {
                    VideoController.LoadQuestionVideo(GameModel.GameData.CurrentQuestion);
                }
                else if (GameModel.GameData.CurrentQuestion.IsSoundType())
                {
                    AudioController.LoadAudioFromURL(GameModel.GameData.CurrentQuestion);
                }
                else
                {
                    Debug.Log(String.Format("[QuestionIntroView] Loading image for question {0}", questionData.QuestionMasterID));
                    // The image arrives through a callback. A null texture counts as a failed
                    // load.
                    GameModel.GetQuestionImage((Texture2D imageTexture2D) =>
                    {
                        Debug.Log(String.Format("[QuestionIntroView] GetQuestionImage callback received. Texture is null: {0}", imageTexture2D == null));
                        if (imageTexture2D != null)
                        {
                            GameModel.GameData.CurrentQuestion.Image = imageTexture2D;
                            // The texture is named after the question's master id, so it can be
                            // identified among loaded textures.
                            GameModel.GameData.CurrentQuestion.Image.name = String.Format("texture_for_question_{0}", questionData.QuestionMasterID);
                            CheckForLastQuestion();
                        }
                        else
                        {
                            Debug.LogError(String.Format("[QuestionIntroView] Error loading image for question {0}. Selecting another question.", questionData.QuestionMasterID));
                            SkipQuestionDueToLoadingError();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Waits until finalRoundVideoCompleted is set by the video's completion or by
        /// PlayCategoryVideo's fallback, then opens the final-round question view.
        /// </summary>
        private IEnumerator ShowFinalRound()
        {
            yield return new WaitUntil(() => finalRoundVideoCompleted);
            SegueToFinalRoundQuestionView.Perform();
        }
        /// <summary>
        /// A successful question video only needs the last-question check; the texture argument is
        /// not used here.
        /// </summary>
        void OnLoadQuestionVideoSuccessfull(Texture texture)
        {
            CheckForLastQuestion();
        }

        /// <summary>
        /// Sound questions also show an image, so the image is fetched after the audio loads, and
        /// the last-question check waits for both.
        /// </summary>
        void OnQuestionAudioLoaded()
        {
            GameModel.GetQuestionImage((Texture2D imageTexture2D) =>
            {
                if (imageTexture2D != null)
                {
                    GameModel.GameData.CurrentQuestion.Image = imageTexture2D;
                    GameModel.GameData.CurrentQuestion.Image.name = "texture_for_audio_question";
                    CheckForLastQuestion();
                }
                else
                {
                    Debug.LogError("[QuestionIntroView] Error loading image. Selecting another question.");
                    SkipQuestionDueToLoadingError();
                }
            });
        }

        /// <summary>
        /// Only the host recovers from a media failure: it removes the current question and runs
        /// the same selection as SelectQuestionEvent. Clients only log and stay on this view.
        /// </summary>
        void SkipQuestionDueToLoadingError()
        {
            Debug.LogError(String.Format("[QuestionIntroView] SkipQuestionDueToLoadingError called. IsHost: {0}", PhotonController.IsHost));
            if (PhotonController.IsHost)
            {
                // The broken question is removed before choosing, so the next choice is made
                // without it.
                GameModel.RemoveCurrentQuestion();
                SelectQuestionEvent();
            }
            else
            {
                Debug.LogError("[QuestionIntroView] Not host - cannot skip question. Waiting for host to handle error.");
            }
        }

        void OnErrorLoadingAudio()
        {
            Debug.LogError("[QuestionIntroView] Error loading audio. Selecting another question.");
            SkipQuestionDueToLoadingError();
        }

        /// <summary>
        /// Leaving the room kills the pending bonus lookup, then runs the same three teardown steps
        /// as Dismiss.
        /// </summary>
        void OnLeftRoomSuccessEvent()
        {
            if (getBonusData != null)
            {
                getBonusData.Kill();
            }

            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Plays the back sound. Only when PhotonController allows clicks is the back request sent;
        /// otherwise the not-your-turn view is shown.
        /// </summary>
        public void ButtonBackTapped()
        {
            AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
            }
            else
            {
                PhotonController.ButtonBackTappedEvent();

                // The pending question sequence is killed so the host does not select a question
                // after the player has asked to go back.
                if (moveToQuestion != null)
                {
                    moveToQuestion.Kill();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before going home. Choosing OK deletes the game save and then goes
        /// home; Cancel does nothing.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            AlertData data = new AlertData()
            {

                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>() { Constants.TERM_OK, Constants.TERM_CANCEL }
            };

            ModalView.Instance.ShowAlert(data, true, (string buttonTerm) =>
            {
                // Compared with the raw term, because this alert's button terms are passed
                // untranslated.
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }
        /// <summary>
        /// Shows the loading view while the game is saved to the server. On success it hides the
        /// loading view, leaves the room and kills any pending question sequence. On failure it
        /// hides the loading view and shows the returned alert, and the player stays in the room.
        /// </summary>
        public void GoToHomeView()
        {
            LoadingView.Instance.Show();
            GameController.SaveGameToServer(()
            =>
            {
                LoadingView.Instance.Hide();
                PhotonController.LeaveRoom();
                if (moveToQuestion != null)
                {
                    moveToQuestion.Kill();
                }
            },
            (AlertData data) =>
            {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(data, false, (String buttonTerm) =>
                {
                });
            }
            );
        }

        /// <summary>
        /// Removes the pair attached in Start. The other subscriptions are handled by
        /// UnsubscribeEvents.
        /// </summary>
        private void OnDestroy()
        {
            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadIntroVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError -= OnLoadIntroVideoError;
        }

        /// <summary>
        /// The random banner text goes through CustomTextFormat with the RANDOMS translation
        /// instead of being set on CategoryName directly, and uses the random strip in white.
        /// </summary>
        private void ShowRandomQuestion()
        {
            CustomTextFormat.Init(LocalizationManager.GetTranslation("RANDOMS"));
            CategoryName.color = Color.white;
            CategoryNameBackground.color = Color.white;
            CategoryNameBackground.sprite = RandomCategoryStrip;
            CategoryBannerLayoutFitter.FixLayout(false);
            AnimateCategoryBar();
            PlayCategoryVideo();
        }

        /// <summary>
        /// The general banner shows the category's own name on the default strip, tinted with the
        /// category color.
        /// </summary>
        private void ShowGeneralQuestion()
        {
            CategoryName.text = GameModel.GameData.CurrentCategory.Category;
            CategoryName.color = Color.white;
            CategoryNameBackground.sprite = DefalutCategoryStrip;
            CategoryNameBackground.color = GameModel.GameData.CurrentCategory.CategoryColor;
            PlayCategoryVideo();
            CategoryBannerLayoutFitter.FixLayout(false);
            AnimateCategoryBar();

        }

        /// <summary>
        /// Jumps to x = -2500 and tweens to 0 over 1 second. The jump makes every call replay the
        /// same slide, whatever position the bar was left at.
        /// </summary>
        private void AnimateCategoryBar()
        {
            CategoryBar.anchoredPosition = new UnityEngine.Vector3(-2500, CategoryBar.anchoredPosition.y);
            CategoryBar.DOAnchorPosX(0, 1);
        }

        /// <summary>
        /// The final-round banner uses the translated FINAL ROUND text in purple on a black default
        /// strip, with the final-round layout fit.
        /// </summary>
        private void ShowFinalRoundQuestion()
        {
            string categoryName = LocalizationManager.GetTranslation("FINAL ROUND");
            CategoryName.text = categoryName;
            CategoryName.color = Constants.COLOR_PURPLE;
            CategoryBannerLayoutFitter.FixLayout(true);
            CategoryNameBackground.color = Color.black;
            CategoryNameBackground.sprite = DefalutCategoryStrip;
            AnimateCategoryBar();
            PlayCategoryVideo();
        }

        /// <summary>
        /// The ring banner uses the translated RING QUESTION text on the ring strip. Unlike the
        /// other banners, it does not call FixLayout.
        /// </summary>
        private void ShowRingQuestion()
        {
            string categoryName = LocalizationManager.GetTranslation("RING QUESTION");
            CategoryName.text = categoryName;
            CategoryName.color = Color.white;
            CategoryNameBackground.color = Color.white;
            CategoryNameBackground.sprite = RingCategoryStrip;
            AnimateCategoryBar();
            PlayCategoryVideo();
        }

        /// <summary>
        /// Relays game completion over the network. The winning view opens in
        /// SendGameCompletedEvent.
        /// </summary>
        private void OnGameCompleted()
        {
            PhotonController.SendGameCompleted();
        }
        /// <summary>
        /// Final-round completion points are added before the winning view opens, so that view sees
        /// the final totals.
        /// </summary>
        void SendGameCompletedEvent()
        {
            GameController.AddFinalRoundCompletionPoints();
            SegueToWinningView.Perform();
        }
        /// <summary>
        /// Handler for GameModel.OnGoToRingReward.
        /// </summary>
        private void GoToRingQuestions()
        {
            SegueToRingQuestionView.Perform();
        }
        /// <summary>
        /// Relays "no boost" over the network. SendNoBoostGivenEvent then schedules the question
        /// after 1 second.
        /// </summary>
        private void NoBoostGiven()
        {
            PhotonController.SendNoBoostGiven();
        }

        void SendNoBoostGivenEvent()
        {
            ShowQuestion(1);
        }
        /// <summary>
        /// The boost is recorded with GameController first and then relayed. The animation runs
        /// only when SendPreQuestionBoostEvent arrives.
        /// </summary>
        private void OnPreQuestionBoost()
        {
            Debug.Log("OnPreQuestionBoost");
            GameController.SetPreQuestionBoost();
            PhotonController.SendPreQuestionBoost();
        }
        /// <summary>
        /// Plays the boost animation, then lets the host select the question after 1 more second.
        /// </summary>
        void SendPreQuestionBoostEvent()
        {
            Debug.Log("SendPreQuestionBoostEvent");
            PreQuestionBoost(() => { ShowQuestion(1); });
        }

        /// <summary>
        /// Swaps the points overlay for the boost overlay, plays PreQuestionAnimation three times,
        /// holds for 1.5 seconds, then hides the overlay and calls onComplete. Any earlier run is
        /// killed first, so only the latest onComplete fires.
        /// </summary>
        private void PreQuestionBoost(Action onComplete)
        {
            AudioController.PlaySound("Bonus popup");
            PointsWorthOverlay.SetActive(false);
            PreQuestionBoostOverlay.SetActive(true);

            if (preQuestionAnimation != null)
            {
                preQuestionAnimation.Kill();
            }
            preQuestionAnimation = DOTween.Sequence();
            preQuestionAnimation.Append(PreQuestionAnimation().SetLoops(3, LoopType.Restart));
            preQuestionAnimation.AppendInterval(1.5f);
            preQuestionAnimation.AppendCallback(() =>
            {
                PreQuestionBoostOverlay.SetActive(false);
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// One bounce of the three assist rects: each moves to local y 247 with OutQuad easing and
        /// then back to 147 with InQuad, over 0.3 seconds per move. Assist2Rect and Assist3Rect
        /// each carry a 0.1-second delay.
        /// </summary>
        private Sequence PreQuestionAnimation()
        {
            var animation = DOTween.Sequence();
            animation.Append(
                Assist1Rect.DOLocalMoveY(247, 0.3f).SetEase(Ease.OutQuad)
            );

            animation.Join(
                Assist2Rect.DOLocalMoveY(247, 0.3f).SetDelay(0.1f).SetEase(Ease.OutQuad)
            );

            animation.Join(
                Assist3Rect.DOLocalMoveY(247, 0.3f).SetDelay(0.1f).SetEase(Ease.OutQuad)
            );

            animation.Append(
                Assist1Rect.DOLocalMoveY(147, 0.3f).SetEase(Ease.InQuad)
            );

            animation.Join(
                Assist2Rect.DOLocalMoveY(147, 0.3f).SetDelay(0.1f).SetEase(Ease.InQuad)
            );

            animation.Join(
                Assist3Rect.DOLocalMoveY(147, 0.3f).SetDelay(0.1f).SetEase(Ease.InQuad)
            );

            return animation;
        }

        /// <summary>
        /// Fades the points overlay in over 0.5 seconds, holds it for 2, fades it out over 0.5 and
        /// deactivates it, so it is gone after about 3 seconds. A previous run is killed so two
        /// fades cannot fight.
        /// </summary>
        private void ShowPointsWorthOverlay()
        {
            PointsWorthOverlay.SetActive(true);

            if (pointsWorthAnimation != null)
            {
                pointsWorthAnimation.Kill();
            }
            pointsWorthAnimation = DOTween.Sequence();
            pointsWorthAnimation.Append(PointsWorthCanvasGroup.DOFade(1.0f, 0.5f));
            pointsWorthAnimation.AppendInterval(2.0f);
            pointsWorthAnimation.Append(PointsWorthCanvasGroup.DOFade(0.0f, 0.5f));
            pointsWorthAnimation.AppendCallback(() =>
            {
                PointsWorthOverlay.SetActive(false);
            });
        }

        /// <summary>
        /// Relays round completion over the network; the follow-up runs in GoToLeaderboardView.
        /// </summary>
        private void OnRoundCompleted()
        {
            PhotonController.SendRoundCompleted();
        }

        /// <summary>
        /// Despite its name, this handler only makes the host start a new round; it performs no
        /// segue.
        /// </summary>
        void GoToLeaderboardView()
        {
            if (PhotonController.IsHost)
            {
                GameController.StartNewRound();
            }
        }
        /// <summary>
        /// Relays the new round's player and final-round flag over the network.
        /// </summary>
        private void OnRoundStart(Meldaren.Data.Player player, bool isFinalRound)
        {
            PhotonController.SendStartNewRound(player, isFinalRound);
        }
        /// <summary>
        /// Clients apply the host's new-round state. Every peer then opens the leaderboard, but
        /// only while this view is visible.
        /// </summary>
        void SendStartNewRoundEvent(Meldaren.Data.Player player, bool isFinalRound)
        {
            if (!PhotonController.IsHost)
            {
                GameController.SetStartNewRoundEvent(player, isFinalRound);
            }

            // The state is applied before the visibility check, so a hidden client still records
            // the round without segueing.
            if (!IsVisible)
            {
                return;
            }

            SegueToLeaderboardView.Perform();
        }


        /// <summary>
        /// Relays the next player over the network.
        /// </summary>
        private void OnNextPlayerSet(Meldaren.Data.Player player)
        {
            PhotonController.SetNextPlayer(player);
        }
        /// <summary>
        /// Clients adopt the host's current player, while the host starts the new turn itself. This
        /// split keeps turn changes on the host.
        /// </summary>
        void SetNextPlayerEvent(Meldaren.Data.Player currentPlayer)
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
        /// Closing the times-up view ends the turn through GameController.
        /// </summary>
        void SendCloseTimesUpViewEvent()
        {
            GameController.TurnEnd();
        }
        /// <summary>
        /// Relays the turn start; the view change happens in GoToSelectQuestionView.
        /// </summary>
        void OnTurnStarted(bool isFinalRound)
        {
            PhotonController.SendTurnStarted(isFinalRound);
        }

        /// <summary>
        /// Stores the final-round flag, then picks the select view: the remote one for a virtual
        /// board, otherwise the ring select view when a ring question was selected, else the normal
        /// select view.
        /// </summary>
        void GoToSelectQuestionView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            Debug.Log("GoToSelectQuestionView " +isFinalRound.ToString());
            if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
            {
                Debug.Log("GoToSelectQuestionView : Virtual Board");
                SegueToSelectRemoteQuestionView.Perform();
            }
            else
            {
                Debug.Log("GoToSelectQuestionView :" + GameController.IsSelectedRingQuestion);

                if(GameController.IsSelectedRingQuestion)
                {
                    SegueToSelectRingQuestionView.Perform();
                }
                else
                {
                    SegueToSelectQuestionView.Perform();
                }
            }
        }

        /// <summary>
        /// Relays the final-round start; GoToQuestionIntroView handles it.
        /// </summary>
        void OnFinalRoundStarted(bool isFinalRound)
        {
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }
        /// <summary>
        /// Stores the final-round flag, starts loading the FINALROUND intro video and hides this
        /// view. The reload of the view happens when the video load succeeds or fails.
        /// </summary>
        void GoToQuestionIntroView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            VideoController.LoadCategoryIntroVideo("FINALROUND", 0);
            SetVisible(false);
        }
        /// <summary>
        /// Success and error both reopen this view, so the final round goes ahead whether or not
        /// the video loaded. PlayCategoryVideo then covers a missing video.
        /// </summary>
        void OnLoadVideoSuccessful(Texture texture, string name)
        {
            SegueToQuestionIntroView.Perform();
        }
        void OnLoadVideoError(string name)
        {
            SegueToQuestionIntroView.Perform();
        }

        /// <summary>
        /// Builds the no-questions message. The player's WeightedAge name is lower-cased,
        /// title-cased in the current culture (ABC becomes Abc), translated and upper-cased, then
        /// put in place of [PLAYER AGE].
        /// </summary>
        private string GetNoAvailableQuestionPopupMessage()
        {
            string noQuestionsTerm = LocalizationManager.GetTranslation(Constants.NO_QUESTIONS_POPUP);
            string ageTerm = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(GameModel.GameData.CurrentPlayer.WeightedAge.ToString().ToLower());
            ageTerm = LocalizationManager.GetTranslation(ageTerm).ToUpper();
            return noQuestionsTerm.Replace("[PLAYER AGE]", ageTerm);
        }

        /// <summary>
        /// A question that is not the last unanswered one goes straight to the question view. For
        /// the last one the back button is hidden and only the host gets a warning. Its OK sends
        /// PhotonController.ShowQuestion, and every peer moves on through ShowQuestionEvent.
        /// </summary>
        void CheckForLastQuestion()
        {
            if (!GameModel.GameData.CurrentQuestion.IsLastUnansweredQuestion)
            {
                GoToQuestionView();
            }
            else
            {
                ButtonBack.SetActive(false);

                if (PhotonModel.IsHost)
                {
                    AlertData data = new AlertData()
                    {
                        TitleTerm = LocalizationManager.GetTranslation(Constants.TERM_WARNING),
                        MessageTerm = GetNoAvailableQuestionPopupMessage(),
                        ButtonTerms = new List<string>() { LocalizationManager.GetTranslation(Constants.TERM_OK) }
                    };
                    ModalView.Instance.ShowAlert(data, false, (string term) =>
                    {
                        // Compared with the translated OK, because this alert's button terms were
                        // translated when it was built.
                        if (term == LocalizationManager.GetTranslation(Constants.TERM_OK))
                        {
                            PhotonController.ShowQuestion();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Network signal to open the question view, sent after the host confirms the last-question
        /// warning.
        /// </summary>
        void ShowQuestionEvent()
        {
            GoToQuestionView();
        }

        /// <summary>
        /// Schedules the question choice: it waits delay seconds, optionally shows the out-of-time
        /// overlay for 2 more seconds, and then the host selects either a normal or a final-round
        /// question. Non-hosts run the same timing but select nothing.
        /// </summary>
        private void ShowQuestion(int delay)
        {
            // Prevent duplicate calls — guard against multiple race conditions
            if (moveToQuestion != null && moveToQuestion.IsActive() && moveToQuestion.IsPlaying())
            {
                Debug.LogWarning("[QuestionIntroView] ShowQuestion called while sequence already active — ignoring duplicate call");
                return;
            }

            // A finished, killed or paused sequence passes the guard and is killed here and
            // replaced.
            if (moveToQuestion != null)
            {
                moveToQuestion.Kill();
            }

            moveToQuestion = DOTween.Sequence();
            // delay is whole seconds: 2 after bonuses, 1 after boost events, 5 in the final round.
            moveToQuestion.AppendInterval(delay);

            // Outside the final round with a timed turn under 10 seconds, the overlay is added.
            // For example, delay 2 with TurnTimer 8 gives 2 seconds, the overlay, 2 more seconds,
            // then the selection at about 4 seconds.
            if (!GameModel.GameData.IsFinalRound && GameModel.gameData.TurnTimer < 10 && GameModel.gameData.TurnTimeType != Data.TurnTime.Type.NoLimit)
            {
                moveToQuestion.AppendCallback(() =>
                {
                    OutOfTimeOverlayView.Instance.Show();
                });
                moveToQuestion.AppendInterval(2.0f);
            }

            // Only the host selects; clients get the question through the network events that
            // follow.
            moveToQuestion.AppendCallback(() =>
            {
                if (PhotonController.IsHost)
                {
                    if (!GameModel.GameData.IsFinalRound)
                    {
                        PhotonController.SelectQuestion();
                    }
                    else
                    {
                        PhotonController.SelectFinalRoundQuestion();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing unless the host is active. Otherwise it stops music and opens the
        /// controller view for a non-host that chose it, or the question view for everyone else.
        /// </summary>
        void GoToQuestionView()
        {
            if (PhotonController.IsHostActive)
            {
                AudioController.StopAllMusic();
                if (!PhotonController.IsHost && GameController.IsControllerViewSelected(PhotonController.MyPlayerId))
                {
                    SegueToControllerView.Perform();
                }
                else
                {
                    SegueToQuestionView.Perform();
                }
            }
        }

        /// <summary>
        /// Applies the board type received from the network.
        /// </summary>
        void SelectBoardTypeEvent(Board.Type board)
        {
            GameController.SelectBoardType(board);
        }
        #endregion
        #region Voice
        /// <summary>
        /// Mirrors whether voice audio is being received onto the mic button's animation.
        /// </summary>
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
        /// <summary>
        /// Plays the tap sound and turns voice transmission on or off to match the toggle.
        /// </summary>
        void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            VoiceController.ManageTrasmitVoice(isOn);
        }
        #endregion
        /// <summary>
        /// The final round uses a taller banner (640 instead of 515), different horizontal padding
        /// and a larger maximum font (184 instead of 150). Init applies this before styling.
        /// </summary>
        private void AdjustBannerSize(bool isFinalRound)
        {
            if (isFinalRound)
            {
                CategoryBar.sizeDelta = new Vector2(CategoryBar.sizeDelta.x, 640);
                BannerHorizontaLayout.padding.left = 102;
                BannerHorizontaLayout.padding.right = 420;
                CategoryName.fontSizeMax = 184;
            }
            else
            {
                CategoryBar.sizeDelta = new Vector2(CategoryBar.sizeDelta.x, 515);
                BannerHorizontaLayout.padding.left = 155;
                BannerHorizontaLayout.padding.right = 300;
                CategoryName.fontSizeMax = 150;
            }
        }
        /// <summary>
        /// Plays the category video only when its intro video is loaded. Otherwise it sets
        /// finalRoundVideoCompleted, so ShowFinalRound does not wait for a video that cannot play.
        /// </summary>
        private void PlayCategoryVideo()
        {
            if (VideoModel.CategoryIntroVideoState == global::VideoModel.VideoState.Loaded)
            {
                VideoController.PlayCategoryVideo();
            }
            else
            {
                finalRoundVideoCompleted = true;
            }
        }

        /// <summary>
        /// During the final round, a false status rewinds the category video to 0 and plays it
        /// again. In any other case nothing happens.
        /// </summary>
        void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {

            if (GameModel.GameData.IsFinalRound && !status)
            {
                VideoModel.CategoryVideoPlayer.time = 0;
                VideoController.PlayCategoryVideo();
            }
        }

        /// <summary>
        /// Hides the view through the same three steps used when the room is left, without killing
        /// the bonus lookup.
        /// </summary>
        public void Dismiss()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }
    }
}
