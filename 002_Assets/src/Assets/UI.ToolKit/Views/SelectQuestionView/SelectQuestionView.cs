/*
 * Runs the turn screen, where the player whose turn it is picks a category, a ring question or a
 * random question, rolls the dice or opens the virtual board. ViewWillAppear sets up buttons, dice
 * state and layout, and subscribes handlers to GameModel, PhotonModel, DiceModel, VideoModel,
 * VoiceModel and the two turn overlays. ViewWillDissappear removes the same handlers and kills
 * running animations, so the two lists must stay paired. Local GameModel events are mostly passed
 * on through PhotonController send calls, while PhotonModel events call GameController or perform
 * a segue. Taps check PhotonController.IsClickAllowed first; while no board is assigned, the
 * choice is kept in selectedCategory and SelectBoardTypeEvent replays it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Febucci.TextAnimatorForUnity;
using Febucci.TextAnimatorForUnity.TextMeshPro;
using I2.Loc;
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Interfaces;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class SelectQuestionView : SettingsView, IReconnectableView
    {
        public VoiceModel VoiceModel;

        /// <summary>
        /// Scene references used by the handlers below. None of them is null-checked, so each must
        /// be assigned before the view appears.
        /// </summary>
        public GameModel GameModel;
        public DiceModel DiceModel;
        public PhotonController PhotonController;
        public PhotonModel PhotonModel;
        public DiceController DiceController;
        public VoiceController VoiceController;
        public VideoModel VideoModel;
        public VideoController VideoController;
        public GameRegistrationController GameRegistrationController;
        public GameController GameController;
        public AudioController AudioController;

        public TMP_Text Title;
        public TMP_Text Message;
        /// <summary>
        /// Localized roll-the-dice description, picked in ViewWillAppear by players type.
        /// OnPlayerSet shows it in Message, and NewTurnAnimation types it out again.
        /// </summary>
        private string info;

        /// <summary>
        /// Bound by index to GameModel.GameData.Categories in UpdateCategories, so that list needs
        /// at least as many entries as there are buttons. FixLayout also reads element 0 to size
        /// the board button.
        /// </summary>
        public List<UISelectCategoryButton> CategoryButtons;

        public UIUserFooter Footer;
        public UIGameTimer GameTimer;
        public GraphicRaycaster ViewRaycaster;
        public UIDice Dice;
        public RectTransform CategoriesRow1Rect;
        public RectTransform CategoriesRow2Rect;
        public UICustomTextFormat RandomCategoryLabel;

        /// <summary>
        /// True while it is this client's turn and GameController.IsBoardAssign() returns false,
        /// that is, a board still has to be picked. While it holds, the category, ring, random and
        /// dice taps go to the board-type view instead of sending a request.
        /// </summary>
        public bool IsBoardAssign => PhotonController.IsMyTurn && !GameController.IsBoardAssign();
        /// <summary>
        /// Read in ViewWillAppear to hide the board button once the current player on this client
        /// has chosen a physical board.
        /// </summary>
        private bool IsPhysicalBoardAssign => PhotonController.IsMyTurn && GameController.GetPlayerSelectBoardType() == Board.Type.Physical;

        public RectTransform TopButtonsRect;
        public Button RingQuestionButton;
        public CanvasGroup RingButtonCanvasGroup;
        public Button RandomsCategoryButton;

        public RectTransform BoardButton;
        public Button VirtualBoardButton;

        public UINewTurnOverlay TeamNewTurnOverlay;
        public UINewTurnOverlay PlayerTurnOverlay;

        public UIMicrophoneButton MicButton;

        /// <summary>
        /// Enabled in ViewWillAppear and disabled in ViewWillDissappear.
        /// </summary>
        [SerializeField] private List<SoftMasking.SoftMask> masks;

        /// <summary>
        /// OnLoadVideoSuccessfull and OnLoadVideoError look one up by a Tag equal to categoryTag.
        /// UpdateCategories initialises each one from the category name at its index.
        /// </summary>
        [SerializeField] List<UICategoryButtonAnimation> animatedButtons;
        [SerializeField] UIRingButtonAnimation ringAnimatedButton;
        [SerializeField] UICategoryButtonAnimation randomAnimatedButton;
        [SerializeField] private UIPointsTab uiPointsTab;

        [SerializeField] UnityEngine.RectTransform topButtonsRect;

        [SerializeField] private TextAnimator_TMP textAnimatorTitle;
        [SerializeField] private TypewriterComponent titleTextAnimation;
        [SerializeField] private TMP_Text titleTxt;
        [SerializeField] private TextAnimator_TMP textAnimatorMessage;
        [SerializeField] private TypewriterComponent messageAnimation;

        /// <summary>
        /// PrepareForNewTurnAnimation scales these to zero, and AnimateCategories grows them back
        /// one after another.
        /// </summary>
        [SerializeField] private List<RectTransform> categoriesRect;
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private List<UIRing> rings;
        [SerializeField] private UIDiceAnimations diceAnimations;
        [SerializeField] private UIArrowsAnimation arrowsAnimation;
        [SerializeField] private CanvasGroup viewCanvasGroup;

        /// <summary>
        /// Multiplies every duration and delay in the new-turn sequences, and is reset to 1 when
        /// the view disappears. At 0 those steps take no time, and AnimateCategories skips its
        /// per-category sound.
        /// </summary>
        [HideInInspector] public float AnimationTimeScale = 1f;

        /// <summary>
        /// Upper-cased name from the last OnPlayerSet, reused when NewTurnAnimation types the
        /// title.
        /// </summary>
        private string playerName;
        /// <summary>
        /// Category name with commas and spaces stripped, or "RANDOM". It is compared with animated
        /// button tags when the intro video result comes back.
        /// </summary>
        private string categoryTag;
        /// <summary>
        /// Choice kept while a board is still unassigned. SelectBoardTypeEvent replays it, and it
        /// is cleared on disappear.
        /// </summary>
        private CategoryData selectedCategory;

        /// <summary>
        /// Player whose new-turn overlay last started. OnPlayerSet compares against it so the
        /// overlay does not start again for the same player.
        /// </summary>
        private Player player;

        #region reconnect
        /// <summary>
        /// Records StateName with ReconnectController; ViewAppeared calls it each time the view is
        /// shown.
        /// </summary>
        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }
        #endregion reconnect


        #region segues
        /// <summary>
        /// Transitions performed by the handlers below. SegueNext is used after a category or
        /// final-round intro video has loaded or failed.
        /// </summary>
        public UISegue SegueToRollADiceView;
        public UISegue SegueBack;
        public UISegue SegueNext;
        public UISegue SegueToSelectRingCategory;
        public UISegue SegueToTimesUpView;
        public UISegue SegueToVirtualBoardView;
        public UISegue SegueToWinningView;
        public UISegue SegueToLeaderboardView;
        public UISegue SegueToSelectRingQuestionView;
        public UISegue SegueToSelectBoardTypeView;
        #endregion segues

        /// <summary>
        /// Fixed state name for reconnects. Once a category is chosen, OnCategorySelected replaces
        /// the stored state with "QuestionIntroView".
        /// </summary>
        public string StateName { get { return "SelectQuestionView"; } }

        /// <summary>
        /// Prepares the view and attaches every handler. If the view is still visible, Hide first
        /// runs the full disappear path, which detaches the handlers, so a repeated appear does not
        /// subscribe them twice.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            if (IsVisible)
            {
                Hide();
            }

            // Started by name. It sets wide-screen margins for the category rows, then sizes the
            // board button after the frame has been laid out.
            StartCoroutine(nameof(FixLayout));

            foreach (SoftMasking.SoftMask mask in masks)
            {
                mask.enabled = true;
            }

            info = GameModel.GameData.PlayersType == Players.Type.Individual
                ? LocalizationManager.GetTranslation(Constants.TERM_ROLL_THE_DICE_DESCRIPTION_INDIVIDUAL)
                : LocalizationManager.GetTranslation(Constants.TERM_ROLL_THE_DICE_DESCRIPTION_TEAM);

            GameModel.OnPlayerSet += OnPlayerSet;
            GameModel.OnCategorySelected += OnCategorySelected;
            GameModel.OnRandomCategorySelected += OnRandomCategorySelected;

            // Every category button's selection goes to the one-argument SelectCategory.
            foreach (UISelectCategoryButton categoryButton in CategoryButtons)
            {
                categoryButton.OnCategorySelected += SelectCategory;
            }

            GameTimer.Init(GameController);

            diceAnimations.Reset();
            // A previous selection may have left the buttons blocked, so they are re-enabled on
            // each appear.
            EnableCategoryButtonsInteraction();

            RandomCategoryLabel.Init(LocalizationManager.GetTranslation("RANDOMS"));

            // Binds the buttons to the current category list before the player is set up.
            UpdateCategories();

            // Runs after the GameModel handlers above are attached, so any GameModel event it
            // raises reaches this view.
            GameController.SetupPlayer();

            // Rebuilds the top button row once the frame has finished, when its children have
            // their sizes.
            StartCoroutine(FixTopButtonLayout());

            GameModel.OnGameCompleted += OnGameCompleted;
            GameModel.OnGamePaused += OnGamePaused;

            GameModel.OnRoundCompleted += OnRoundCompleted;
            GameModel.OnRoundStarted += OnRoundStart;

            GameModel.OnNextPlayerSet += OnNextPlayerSet;
            GameModel.OnTurnStarted += OnTurnStarted;
            GameModel.OnFinalRoundStarted += OnFinalRoundStarted;

            PhotonModel.SelectCategoryEvent += SelectCategoryEvent;
            PhotonModel.SetCurrentCategoryDataEvent += SetCurrentCategoryDataEvent;

            PhotonModel.MoveToRingQuestionEvent += MoveToRingQuestionEvent;
            PhotonModel.SelectRandomQuestionEvent += SelectRandomQuestionEvent;

            PhotonModel.MoveToVirtualBoardEvent += MoveToVirtualBoardEvent;
            PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;

            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;

            PhotonModel.SendRoundCompletedEvent += GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;

            PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;

            PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;

            PhotonModel.SelectRollADiceEvent += SelectRollADiceEvent;
            PhotonModel.SelectBoardTypeEvent += SelectBoardTypeEvent;
            PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;

            DiceModel.OnInitialized += RollADiceInitialized;
            DiceModel.OnRollADiceCompleted += RollADiceCompleted;

            TeamNewTurnOverlay.OnAnimationCompleted += NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted += NewTurnAnimation;

            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError += OnLoadVideoError;

            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;

            AudioController.StopAllSounds();
            // The second argument is false only when the current player uses a virtual board and a
            // result already exists. For example, virtual board with Result 4 gives false,
            // physical board with Result 4 gives true, and Result 0 gives true.
            Dice.UpdateState(DiceController.Result, !(GameModel.GameData.CurrentPlayer.BoardType == Board.Type.Virtual && DiceController.Result != 0));

            // A ring question on a virtual board leaves the dice disabled.
            if (GameModel.GameData.CurrentPlayer.IsSelectedRingQuestion && GameModel.GameData.CurrentPlayer.BoardType == Board.Type.Virtual)
            {
                Dice.SetDisableState();
            }

            // Once every ring is collected the ring button stops responding, and its alpha drops
            // to 0.35 to show it is dimmed.
            RingQuestionButton.interactable = !GameModel.GameData.CurrentPlayer.AreAllRingsCollected();
            RingButtonCanvasGroup.alpha = RingQuestionButton.interactable ? 1f : 0.35f;

            BoardButton.gameObject.SetActive(!IsPhysicalBoardAssign);

            // The points tab is shown only in a points game, but its value is set in every game.
            uiPointsTab.SetVisibility(GameModel.GameData.GameType == Game.Type.Points);
            uiPointsTab.SetPoints(GameModel.CollectedPoints);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            UpdateReconnectData();
        }

        /// <summary>
        /// Mirrors ViewWillAppear. Any handler added there must be removed here, or it keeps firing
        /// while other views are shown and is added again on the next appear.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            AnimationTimeScale = 1f;

            GameModel.OnPlayerSet -= OnPlayerSet;
            GameModel.OnCategorySelected -= OnCategorySelected;
            GameModel.OnRandomCategorySelected -= OnRandomCategorySelected;
            GameModel.OnGamePaused -= OnGamePaused;

            foreach (UISelectCategoryButton categoryButton in CategoryButtons)
            {
                categoryButton.OnCategorySelected -= SelectCategory;
            }

            GameModel.OnGameCompleted -= OnGameCompleted;

            GameModel.OnRoundCompleted -= OnRoundCompleted;
            GameModel.OnRoundStarted -= OnRoundStart;

            GameModel.OnNextPlayerSet -= OnNextPlayerSet;
            GameModel.OnTurnStarted -= OnTurnStarted;
            GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;

            PhotonModel.SelectCategoryEvent -= SelectCategoryEvent;
            PhotonModel.SetCurrentCategoryDataEvent -= SetCurrentCategoryDataEvent;

            PhotonModel.MoveToRingQuestionEvent -= MoveToRingQuestionEvent;
            PhotonModel.SelectRandomQuestionEvent -= SelectRandomQuestionEvent;

            PhotonModel.MoveToVirtualBoardEvent -= MoveToVirtualBoardEvent;
            PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;

            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;

            PhotonModel.SendRoundCompletedEvent -= GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;

            PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;

            PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;

            PhotonModel.SelectRollADiceEvent -= SelectRollADiceEvent;
            PhotonModel.SelectBoardTypeEvent -= SelectBoardTypeEvent;
            PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;

            DiceModel.OnInitialized -= RollADiceInitialized;
            DiceModel.OnRollADiceCompleted -= RollADiceCompleted;

            TeamNewTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;

            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;

            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            MicButton.OnToggleSet -= OnMicToggleSet;

            diceAnimations.Reset();
            Footer.Rings.KillAnimation();
            arrowsAnimation.KillAnimation();

            ringAnimatedButton.ClearRing();

            // Cleared so a later SelectBoardTypeEvent cannot replay a choice from an earlier
            // visit.
            selectedCategory = null;

            foreach (SoftMasking.SoftMask mask in masks)
            {
                mask.enabled = false;
            }

            TeamNewTurnOverlay.DisableMasks();
            TeamNewTurnOverlay.KillAnimation();

            PlayerTurnOverlay.DisableMasks();
            PlayerTurnOverlay.KillAnimation();

             // Kill(false) stops the sequence without completing it, so its remaining callbacks do
             // not start music or animations on a hidden view.
             if (newTurnAnimation != null)
             {
                 newTurnAnimation.Kill(false);
             }
        }

        /// <summary>
        /// Waits until the end of the frame, then forces a layout rebuild so the top buttons are
        /// placed with their final sizes.
        /// </summary>
        IEnumerator FixTopButtonLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(TopButtonsRect);
        }

        /// <summary>
        /// When the host changes, the dice state is worked out again with the same rule as in
        /// ViewWillAppear, and any roll animation is reset.
        /// </summary>
        private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
         Debug.Log("OnHostPlayerUpdatedEvent");
            Dice.UpdateState(DiceController.Result, !(GameModel.GameData.CurrentPlayer.BoardType == Board.Type.Virtual && DiceController.Result != 0));
            diceAnimations.Reset();
        }

        #region GameModel events
        /// <summary>
        /// While paused the raycaster is off, so no tap reaches the buttons; music is paused and
        /// resumed to match.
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
        /// Builds the tag from the category name, for example "Arts, Music" becomes "ArtsMusic",
        /// and a random category always becomes "RANDOM". It then requests that intro video. The
        /// next state and category are stored with ReconnectController ahead of the transition.
        /// </summary>
        private void OnCategorySelected(CategoryData category)
        {
            categoryTag = category.IsRandom ? "RANDOM" : category.Category.Replace(",", "").Replace(" ", "");
            VideoController.LoadCategoryIntroVideo(categoryTag, category.Id);

            ReconnectController.Instance.SetReconnectState("QuestionIntroView");
            ReconnectController.Instance.SetReconnectCategory(category);
        }

        /// <summary>
        /// Hides the view content and clears the ring button. RANDOM plays the random button
        /// animation and FINALROUND goes straight on. Any other name plays the animated button
        /// whose Tag equals categoryTag, which must exist; SegueNext runs when the animation ends.
        /// </summary>
        private void OnLoadVideoSuccessfull(Texture texture, string name)
        {
            viewCanvasGroup.alpha = 0f;
            ringAnimatedButton.ClearRing();

            if (name == "RANDOM")
            {
                randomAnimatedButton.Animate(() => SegueNext.Perform());
            }
            else if (name == "FINALROUND")
            {
                SegueNext.Perform();
            }
            else
            {
                animatedButtons.Find(b => b.Tag == categoryTag).Animate(() => SegueNext.Perform());
            }
        }

        /// <summary>
        /// Handles a failed load exactly like a successful one, so the flow reaches SegueNext even
        /// without a video.
        /// </summary>
        private void OnLoadVideoError(string name)
        {
            viewCanvasGroup.alpha = 0f;
            ringAnimatedButton.ClearRing();

            if (name == "RANDOM")
            {
                randomAnimatedButton.Animate(() => SegueNext.Perform());
            }
            else if (name == "FINALROUND")
            {
                SegueNext.Perform();
            }
            else
            {
                animatedButtons.Find(b => b.Tag == categoryTag).Animate(() => SegueNext.Perform());
            }
        }

        /// <summary>
        /// A random category chosen by GameModel is sent on with the random flag set to true.
        /// </summary>
        private void OnRandomCategorySelected(CategoryData category)
        {
            PhotonController.SelectCategory(category.Id, true);
        }

        /// <summary>
        /// Button path for a category. Off-turn taps show NotYourTurnView. When the host is active
        /// and no board is assigned, the category is kept as a plain category and the board-type
        /// view opens. Otherwise the id is sent and the buttons are blocked against a second pick.
        /// With no active host, only the sound and diagnostics run.
        /// </summary>
        private void SelectCategory(CategoryData category)
        {
            AudioController.PlaySound("Select Question Category_r8b");

            PhotonController.LogTurnDiagnostics("SelectQuestionView.SelectCategory");

            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (PhotonController.IsHostActive)
            {
                if (IsBoardAssign)
                {
                    SelectCategory(category, false, false);
                    
                    ShowSelectBoardTypeView();
                    return;
                }

                PhotonController.SelectCategory(category.Id, false);
                BlockCategoryButtonsInteraction();
            }
        }

        /// <summary>
        /// Looks up the id in GameData.Categories and ignores unknown ids. The color travels as
        /// JsonUtility JSON text of the Color32, which SetCurrentCategoryDataEvent reads back with
        /// JsonUtility.FromJson. The packet itself is serialized with Newtonsoft.
        /// </summary>
        private void SelectCategoryEvent(int id, bool isRandom)
        {
            CategoryData category = GameModel.GameData.Categories.Find(x => x.Id == id);

            if (category != null)
            {
                string hexColor = JsonUtility.ToJson(category.CategoryColor);
                SendCategoryData sendCategorySendData = new SendCategoryData(category, hexColor, string.Empty, isRandom);

                PhotonController.SendCurrentCategoryData(JsonConvert.SerializeObject(sendCategorySendData));
            }
        }

        /// <summary>
        /// Reverses SelectCategoryEvent: it deserializes the packet, restores the color, then calls
        /// either the random or the plain GameController selection depending on IsRandom.
        /// </summary>
        private void SetCurrentCategoryDataEvent(string categoryData)
        {
            SendCategoryData sendCategorySendData = JsonConvert.DeserializeObject<SendCategoryData>(categoryData);
            CategoryData receivedCatData = sendCategorySendData.Category;
            receivedCatData.CategoryColor = JsonUtility.FromJson<Color32>(sendCategorySendData.CategoryColor);

            if (sendCategorySendData.IsRandom)
            {
                GameController.SelectRandomCategory(receivedCatData);
                return;
            }

            GameController.SelectCategory(receivedCatData);
        }

        private void SelectRandomQuestionEvent()
        {
            GameController.GetRandomCategory();
        }

        /// <summary>
        /// Hides the content, then plays the ring button animation before moving to the ring
        /// category view.
        /// </summary>
        private void MoveToRingQuestionEvent()
        {
            viewCanvasGroup.alpha = 0f;
            ringAnimatedButton.Animate(() => SegueToSelectRingCategory.Perform());
        }

        private void MoveToVirtualBoardEvent()
        {
            SegueToVirtualBoardView.Perform();
        }

        /// <summary>
        /// Closing the times-up view, as reported from the network, ends the turn.
        /// </summary>
        private void SendCloseTimesUpViewEvent()
        {
            GameController.TurnEnd();
        }

        private void OnRoundCompleted()
        {
            PhotonController.SendRoundCompleted();
        }

        /// <summary>
        /// Handles the network round-completed message. Only the host calls StartNewRound; the
        /// leaderboard segue happens later, in SendStartNewRoundEvent.
        /// </summary>
        private void GoToLeaderboardView()
        {
            if (PhotonController.IsHost)
            {
                GameController.StartNewRound();
            }
        }

        private void OnRoundStart(Player player, bool isFinalRound)
        {
            PhotonController.SendStartNewRound(player, isFinalRound);
        }

        /// <summary>
        /// Non-hosts apply the new round state from the message. Each client that has this view
        /// visible then moves to the leaderboard.
        /// </summary>
        private void SendStartNewRoundEvent(Player player, bool isFinalRound)
        {
            if (!PhotonController.IsHost)
            {
                GameController.SetStartNewRoundEvent(player, isFinalRound);
            }

            if (!IsVisible) return;

            SegueToLeaderboardView.Perform();
        }

        private void OnNextPlayerSet(Player player)
        {
            PhotonController.SetNextPlayer(player);
        }

        /// <summary>
        /// Non-hosts adopt the player sent by the host, and the host starts the new turn.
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
        /// A pending ring question moves to the ring question view. Otherwise the view hides and
        /// shows itself again after one second, which reruns the whole appear setup for the new
        /// turn.
        /// </summary>
        private void GoToSelectQuestionView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);

            if (GameController.IsSelectedRingQuestion)
            {
                SegueToSelectRingQuestionView.Perform();
            }
            else
            {
                Hide();
                DOTween.Sequence().AppendInterval(1f).OnComplete(() => Show());
            }
        }

        private void OnFinalRoundStarted(bool isFinalRound)
        {
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }

        /// <summary>
        /// The "FINALROUND" video name makes the video handlers perform SegueNext directly, with no
        /// button animation.
        /// </summary>
        private void GoToQuestionIntroView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            VideoController.LoadCategoryIntroVideo("FINALROUND");
        }
        #endregion GameModel events

        #region Photon events
        private void SelectRollADiceEvent()
        {
            DiceController.InitRollADice();
        }
        #endregion Photon events

        #region Dice events
        /// <summary>
        /// Resets the dice animation and plays the roll intro; the roll-a-dice view opens when it
        /// finishes.
        /// </summary>
        private void RollADiceInitialized()
        {
            AudioController.PlaySound("Button Tap");

            diceAnimations.Reset();
            diceAnimations.ShowRollDice(() => SegueToRollADiceView.Perform());
        }

        /// <summary>
        /// Updates the dice with the same virtual-board rule as ViewWillAppear, hides the roll
        /// animation and enables board movement.
        /// </summary>
        private void RollADiceCompleted()
        {
            Dice.UpdateState(DiceController.Result, !(GameModel.GameData.CurrentPlayer.BoardType == Board.Type.Virtual && DiceController.Result != 0));
            diceAnimations.HideRollDice();

            GameController.SetBoardPlayerMovement(true);
        }
        #endregion Dice events

        /// <summary>
        /// Every client records the board type. Only the player whose turn it is hides the loading
        /// view and acts on it. A physical board hides the board button and replays the stored
        /// choice as a random, ring or category request; if nothing was stored, as after a dice
        /// tap, no request is sent. A virtual board opens the virtual board.
        /// </summary>
        private void SelectBoardTypeEvent(Board.Type board)
        {
            GameController.SelectBoardType(board);

            if (PhotonController.IsMyTurn)
            {
                Debug.Log("SelectBoardTypeEvent : " + GameController.GetPlayerSelectBoardType());
                LoadingView.Instance.Hide();

                if (GameController.GetPlayerSelectBoardType() == Board.Type.Physical)
                {
                    BoardButton.gameObject.SetActive(false);

                    if (selectedCategory != null)
                    {
                        if (selectedCategory.IsRandom)
                        {
                            PhotonController.SelectRandomQuestion();
                        }
                        else if (selectedCategory.IsRing)
                        {
                            PhotonController.SelectRingQuestion();
                        }
                        else
                        {
                            PhotonController.SelectCategory(selectedCategory.Id, false);
                        }

                        BlockCategoryButtonsInteraction();
                    }
                }
                else if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
                {
                    PhotonController.SelectVitualBoard();
                }
            }
        }

        /// <summary>
        /// Leaving the room runs the disappear sequence in place, without a segue, after stopping
        /// the ring animation.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            ringAnimatedButton.KillAnimation();

            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Frees assets no longer referenced once the view is gone.
            Resources.UnloadUnusedAssets();
        }

        #region MonoBehavior methods
        /// <summary>
        /// The mic button starts off and unavailable; ViewWillAppear re-initialises it from
        /// VoiceController.
        /// </summary>
        private void Start()
        {
            MicButton.Init(false, false);
        }
        #endregion MonoBehavior methods

        #region Update UI stuff
        /// <summary>
        /// Fills the footer, title and message. The overlay plays only when the player has answered
        /// nothing, differs from the stored player and has no pending ring question. Its completion
        /// then triggers NewTurnAnimation, and PrepareForNewTurnAnimation hides the content until
        /// then. In every other case, for example when AnsweredCounter is 1 after a question, music
        /// and animations start at once and the content is shown.
        /// </summary>
        private void OnPlayerSet(Player player)
        {
            Footer.Init(player, GameModel.GameData.TargetedRings);
            arrowsAnimation.Init();

            playerName = player.Name.ToUpper();
            Title.text = GameModel.GameData.PlayersType == Players.Type.Individual ? playerName + ", " + LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_INDIVIDUAL) : playerName + ", " + LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_TEAM);
            Message.text = info;

            if (player.AnsweredCounter == 0 && this.player != player && !player.IsSelectedRingQuestion)
            {
                if (GameModel.GameData.PlayersType == Players.Type.Team)
                {
                    TeamNewTurnOverlay.gameObject.SetActive(true);
                    PlayerTurnOverlay.gameObject.SetActive(false);

                    TeamNewTurnOverlay.PlayAnimation(player, AudioController, GameModel.gameData.PlayersType, AnimationTimeScale);
                }
                else if (GameModel.GameData.PlayersType == Players.Type.Individual)
                {
                    PlayerTurnOverlay.gameObject.SetActive(true);
                    TeamNewTurnOverlay.gameObject.SetActive(false);

                    PlayerTurnOverlay.PlayAnimation(player, AudioController, GameModel.gameData.PlayersType, AnimationTimeScale);
                }

                PrepareForNewTurnAnimation(player);
            }
            else
            {
                AudioController.PlayMusic("Select Question");

                TeamNewTurnOverlay.gameObject.SetActive(false);
                PlayerTurnOverlay.gameObject.SetActive(false);

                diceAnimations.AnimateDice();
                Footer.Rings.AnimateRings();
                arrowsAnimation.Animate();

                viewCanvasGroup.alpha = 1f;
            }
        }

        /// <summary>
        /// Each button gets the category at its own index. IndexOf returns the first match, so each
        /// button may appear only once in its list. The ring and random buttons get the fixed tags
        /// that the video handlers check.
        /// </summary>
        private void UpdateCategories()
        {
            foreach (UISelectCategoryButton button in CategoryButtons)
            {
                button.Init(GameModel.GameData.Categories[CategoryButtons.IndexOf(button)]);
            }

            foreach (UICategoryButtonAnimation button in animatedButtons)
            {
                button.Init(GameModel.GameData.Categories[animatedButtons.IndexOf(button)].Category);
            }

            ringAnimatedButton.Init("RING");
            randomAnimatedButton.Init("RANDOM");
        }

        /// <summary>
        /// Sets the flags on the passed object itself, which for the category-button path is the
        /// CategoryData from the game's list.
        /// </summary>
        private void SelectCategory(CategoryData category, bool isRandom, bool isRing)
        {
            selectedCategory = category;
            selectedCategory.IsRandom = isRandom;
            selectedCategory.IsRing = isRing;
        }
        #endregion Update UI stuff

        #region Button events
        /// <summary>
        /// Asks for confirmation. Only the OK term deletes the game save and starts GoToHomeView;
        /// cancel does nothing.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

            var data = new AlertData() { TitleTerm = Constants.TERM_WARNING, MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME, ButtonTerms = new List<string>() { Constants.TERM_OK, Constants.TERM_CANCEL } };

            ModalView.Instance.ShowAlert(data, true, delegate (string buttonTerm)
            {
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        public void GoHome()
        {
            SegueBack.Perform();
        }

        /// <summary>
        /// Same guards as a category pick, but nothing is stored before the board-type view opens,
        /// so the player rolls again after choosing.
        /// </summary>
        public void ButtonRollDiceTapped()
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (IsBoardAssign)
            {
                ShowSelectBoardTypeView();
                return;
            }

            PhotonController.SelectRollADice();
        }

        public void ButtonMicTapped(bool isPressed)
        {
            VoiceController.ManageTrasmitVoice(isPressed);
        }

        /// <summary>
        /// Unlike the other taps, this does not check IsBoardAssign before sending.
        /// </summary>
        public void ButtonVirtualBoardTapped()
        {
            AudioController.PlaySound("Button Tap");

            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            PhotonController.SelectVitualBoard();
        }
        #endregion Button events

        #region Go to Home View
        /// <summary>
        /// Shows the loading view while the game is saved to the server. On success it leaves the
        /// room; on failure it shows the returned alert, whose buttons do nothing.
        /// </summary>
        public void GoToHomeView()
        {
            Debug.Log("Go To Home View");

            LoadingView.Instance.Show();
            GameController.SaveGameToServer(() =>
            {
                Debug.Log("SaveGameToServer");
                LoadingView.Instance.Hide();
                PhotonController.LeaveRoom();
            }, (data) =>
            {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(data, false, delegate (string buttonTerm)
                {
                });
            });
        }

        private void OnDestroy()
        {
        }
        #endregion Go to Home View

        #region Ring question
        /// <summary>
        /// A new CategoryData flagged as ring stands for the choice, so SelectBoardTypeEvent sends
        /// a ring request after a physical board is chosen.
        /// </summary>
        public void ButtonRingQuestionTapped()
        {
            AudioController.PlaySound("Select Question Category_r8b");

            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (IsBoardAssign)
            {
                SelectCategory(new CategoryData(), false, true);
                
                ShowSelectBoardTypeView();
                return;
            }

            PhotonController.SelectRingQuestion();
            BlockCategoryButtonsInteraction();
        }

        #endregion Ring question

        #region Random Question
        /// <summary>
        /// As for the ring button, but the placeholder is flagged random, so the replay sends a
        /// random question request.
        /// </summary>
        public void ButtonRandomQuestionTapped()
        {
            AudioController.PlaySound("Select Question Category_r8b");

            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (IsBoardAssign)
            {
                SelectCategory(new CategoryData(), true, false);
                
                ShowSelectBoardTypeView();
                return;
            }

            PhotonController.SelectRandomQuestion();
            BlockCategoryButtonsInteraction();
        }
        #endregion Random Question

        #region Final Round
        private void OnGameCompleted()
        {
            PhotonController.SendGameCompleted();
        }

        /// <summary>
        /// Adds the final-round completion points before moving to the winning view.
        /// </summary>
        private void SendGameCompletedEvent()
        {
            GameController.AddFinalRoundCompletionPoints();
            SegueToWinningView.Perform();
        }
        #endregion Final Round

        /// <summary>
        /// When the camera aspect is wider than 1.78, Remap is given that aspect with the ranges
        /// 1.77–2.162 and 300–500, and the result becomes equal left and right insets on both
        /// category rows. After the frame, the board button height is set to two category-button
        /// heights plus 37; for example, 200-high buttons give 437.
        /// </summary>
        IEnumerator FixLayout()
        {
            float ratio = camera.aspect;

            // if ration is > 16:9
            if (ratio > 1.78f)
            {
                float offset = global::ExtenssionMethods.Remap(ratio, 1.77f, 2.162f, 300f, 500f);

                CategoriesRow1Rect.offsetMin = new Vector2(offset, CategoriesRow1Rect.offsetMin.y);
                CategoriesRow1Rect.offsetMax = new Vector2(-offset, CategoriesRow1Rect.offsetMax.y);

                CategoriesRow2Rect.offsetMin = new Vector2(offset, CategoriesRow2Rect.offsetMin.y);
                CategoriesRow2Rect.offsetMax = new Vector2(-offset, CategoriesRow2Rect.offsetMax.y);
            }

            yield return new WaitForEndOfFrame();
            
            float size = CategoryButtons[0].GetComponent<RectTransform>().sizeDelta.y * 2 + 37f;
            BoardButton.sizeDelta = new Vector2(BoardButton.sizeDelta.x, size);
        }

        #region Custom Category
        /// <summary>
        /// Opens the board-type view; its choice comes back through SelectBoardTypeEvent.
        /// </summary>
        private void ShowSelectBoardTypeView()
        {
            SegueToSelectBoardTypeView.Perform();
        }
        #endregion Custom Category

        #region New Turn Animation
        /// <summary>
        /// Stores the player and places everything in the start state that NewTurnAnimation
        /// animates from. Content is transparent, the top buttons are shifted right by their width
        /// plus 300, the texts are blank spaces, and the genius, category and ring rects are scaled
        /// to zero.
        /// </summary>
        private void PrepareForNewTurnAnimation(Player player)
        {
            this.player = player;

            viewCanvasGroup.alpha = 0f;
            topButtonsRect.anchoredPosition = new Vector3(topButtonsRect.sizeDelta.x + 300f, 0f);

            titleTxt.text = " ";
            Message.text = " ";

            geniusRect.localScale = Vector3.zero;
            diceAnimations.Init(AudioController);

            foreach (RectTransform rect in categoriesRect)
            {
                rect.localScale = Vector3.zero;
            }

            foreach (UIRing ring in rings)
            {
                ring.GetComponent<RectTransform>().localScale = Vector3.zero;
            }
        }

        private Sequence newTurnAnimation;

        /// <summary>
        /// Kills any earlier sequence, then runs in order: type the title and message, show the
        /// dice and arrows, slide the top buttons in over 0.5 s, and start AnimateCategories as its
        /// own sequence. The rings are joined to the 0.4 s interval, each starting i × 0.1 s later,
        /// so with three rings they start at 0, 0.1 and 0.2 s. After a 0.5 s pause the genius rect
        /// scales in over 0.3 s, then music and ring animations start. All times are scaled by
        /// AnimationTimeScale.
        /// </summary>
        private void NewTurnAnimation()
        {
            viewCanvasGroup.alpha = 1f;

            if (newTurnAnimation != null)
            {
                newTurnAnimation.Kill(false);
            }

            newTurnAnimation = DOTween.Sequence();
            newTurnAnimation.AppendCallback(() =>
            {
                if (GameModel.GameData.PlayersType == Players.Type.Individual)
                {
                    titleTextAnimation.ShowText(playerName + ", " + LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_INDIVIDUAL));
                }
                else
                {
                    titleTextAnimation.ShowText(playerName + ", " + LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_TEAM));
                }

                messageAnimation.ShowText(info);
            });

            newTurnAnimation.AppendCallback(() =>
            {
                diceAnimations.Show();
                arrowsAnimation.Animate();
            });

            newTurnAnimation.Append(topButtonsRect.DOAnchorPosX(0f, 0.5f * AnimationTimeScale));
            newTurnAnimation.AppendCallback(AnimateCategories);

            newTurnAnimation.AppendInterval(0.4f * AnimationTimeScale);

            for (int i = 0; i < rings.Count; i++)
            {
                newTurnAnimation.Join(rings[i].Show(i * 0.1f * AnimationTimeScale));
            }

            newTurnAnimation.AppendInterval(0.5f * AnimationTimeScale);
            newTurnAnimation.Append(geniusRect.DOScale(1f, 0.3f * AnimationTimeScale)).SetEase(Ease.OutBack);
            newTurnAnimation.AppendCallback(() =>
            {
                AudioController.PlayMusic("Select Question");
                Footer.Rings.AnimateRings();
            });
        }

        /// <summary>
        /// Builds a separate sequence that scales each category rect in after the previous one, 0.2
        /// s each, so n rects take n × 0.2 s at scale 1. A sound plays before each one unless the
        /// time scale is 0.
        /// </summary>
        void AnimateCategories()
        {
            var animation = DOTween.Sequence();

            for (int i = 0; i < categoriesRect.Count; i++)
            {
                if (AnimationTimeScale > 0f)
                {
                    animation.AppendCallback(() => { AudioController.PlaySound(Constants.SFX_QUESTION_SELECT_CATEGORY_IN); });
                }

                animation.Append(categoriesRect[i].DOScale(1f, 0.2f * AnimationTimeScale).SetEase(Ease.OutBack));
            }
        }

        /// <summary>
        /// Runs the full disappear lifecycle by hand. ViewWillAppear and GoToSelectQuestionView use
        /// it to refresh the view in place.
        /// </summary>
        void Hide()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Runs the full appear lifecycle by hand after Hide, reattaching handlers and rebuilding
        /// the screen.
        /// </summary>
        void Show()
        {
            ViewWillAppear(null);
            SetVisible(true);
            ViewAppeared();
        }
        #endregion New Turn Animation

        /// <summary>
        /// Blocks further picks after a request is sent. The ring, random and virtual board buttons
        /// are blocked by disabling the Button component, not through interactable.
        /// </summary>
        void BlockCategoryButtonsInteraction()
        {
            foreach (UISelectCategoryButton categoryButton in CategoryButtons)
            {
                categoryButton.DisableInteraction();
            }

            RingQuestionButton.enabled = false;
            RandomsCategoryButton.enabled = false;
            VirtualBoardButton.enabled = false;
        }

        /// <summary>
        /// Reverses BlockCategoryButtonsInteraction; ViewWillAppear calls it on each appear.
        /// </summary>
        void EnableCategoryButtonsInteraction()
        {
            foreach (UISelectCategoryButton categoryButton in CategoryButtons)
            {
                categoryButton.EnableInteraction();
            }

            RingQuestionButton.enabled = true;
            RandomsCategoryButton.enabled = true;
            VirtualBoardButton.enabled = true;
        }


        #region VoiceRecord

        /// <summary>
        /// Animates the mic icon while voice audio is being received and stops it when reception
        /// ends.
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
        /// The mic toggle sets transmission directly to the toggle state after a tap sound.
        /// </summary>
        void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");

            VoiceController.ManageTrasmitVoice(isOn);
        }
        #endregion
    }
}
