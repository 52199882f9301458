/*
 * Runs the screen where the player whose turn it is rolls a die, picks a reachable space on a
 * virtual board, and ends up with a question category, while every client in the networked game
 * shows the same result. Local taps and GameModel events are relayed through PhotonController; the
 * matching PhotonModel events arrive back on each client and drive GameController, the board
 * buttons, the die and the segues to other views. Per-appearance subscriptions are added in
 * ViewWillAppear and removed in ViewWillDissappear; the few that must outlive visibility are added
 * in Start and removed in OnDestroy. The fields diceRolled, isBoardZoomedIn, isPlayerMoving and
 * lastAvailableCells are shared by the move, zoom and pinch methods and decide when the board may
 * zoom in or out.
 */
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
#region Namespaces
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
#endregion

namespace Meldaren.UI
{
    /// <summary>
    /// Also implements IReconnectableView, so a reconnect can store this view's StateName and
    /// replay the current turn state through ReconnectEvent.
    /// </summary>
    public class SelectRemoteQuestionView : SettingsView, IReconnectableView
    {
        #region Public Serialize Variables

        /// <summary>
        /// All of these references are used directly in ViewWillAppear and the event handlers, so
        /// each must be assigned in the inspector before the view is first shown.
        /// </summary>
        [Header("Models and Controllers")]
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;
        public DiceModel DiceModel;
        public DiceController DiceController;
        public GameModel GameModel;
        public GameController GameController;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public VideoModel VideoModel;
        public VideoController VideoController;
        public AudioController AudioController;
        public GameRegistrationController GameRegistrationController;
        public BoardModel BoardModel;
        public BoardController BoardController;
        public PinchController PinchController;

        [Header("UI Elements")]
        public UIMicrophoneButton MicButton;
        public TMP_Text Title;
        public TMP_Text Message;
        /// <summary>
        /// Localized roll-the-dice hint, picked by players type on every appearance and copied into
        /// Message.
        /// </summary>
        private string info;
        public UISelectCategoryButton RingButton;
        public UISelectCategoryButton RandomButton;
        public UICustomTextFormat RandomCategoryLabel;
        /// <summary>
        /// Button i is initialized with GameData.Categories[i] in UpdateCategories, so this list's
        /// order must follow the category order and Categories needs at least as many entries as
        /// there are buttons.
        /// </summary>
        public List<UISelectCategoryButton> CategoryButtons;
        /// <summary>
        /// Indexed directly by board space index (BoardSpace.Index, BoardIndex, path indexes), so
        /// each button's position in this list must equal the index of the space it stands for.
        /// </summary>
        public List<UISelectVirtualBoardCategoryButton> VirtualBoardCategoryButtons;
        public UIUserFooter Footer;
        public GraphicRaycaster ViewRaycaster;
        public UIUserBoard UserBoard;
        public UIList Players;
        /// <summary>
        /// Start position for the player cell at the same index, used while that player's
        /// BoardIndex is -1; needs at least one entry per player cell.
        /// </summary>
        public List<RectTransform> BoardStartsPos;
        public UIDice Dice;
        public Image BoardImage;
        public UIButton BackButton;
        public UINewTurnOverlay TeamNewTurnOverlay;
        public UINewTurnOverlay PlayerTurnOverlay;

        /// <summary>
        /// Enabled when the view appears and disabled when it disappears.
        /// </summary>
        [SerializeField] List<SoftMasking.SoftMask> masks;
        #endregion
        #region Private Serialize Variables
        /// <summary>
        /// Length in seconds of the zoom-in, zoom-out and tint tweens; also used as the wait before
        /// a move onto a RESETPOSITIONBONUS space.
        /// </summary>
        [SerializeField] private float zoomDuration = 0.2f;
        [SerializeField] private UIPointsTab uiPointsTab;
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private List<UIRing> rings;
        [SerializeField] private CanvasGroup viewCanvasGroup;
        [SerializeField] private CanvasGroup boardTint;
        [SerializeField] private RectTransform boardRoot;
        [SerializeField] private RectTransform boardMask;
        #endregion

        #region Private Variables

        /// <summary>
        /// True only on the client whose turn it is and only while GameController reports no board
        /// assigned yet.
        /// </summary>
        public bool IsBoardAssign
        {
            get {
                return PhotonController.IsMyTurn && !GameController.IsBoardAssign();
            }
        }
        private bool IsVirtualBoardAssign {
            get {
                return PhotonController.IsMyTurn && GameController.GetPlayerSelectBoardType() == Board.Type.Virtual;
            }
        }
        /// <summary>
        /// Last player the new-turn intro ran for, or who picked the virtual board; OnPlayerSet
        /// compares against it so the intro is not replayed for the same player.
        /// </summary>
        Player player = null;
        Sequence newTurnAnimation;
        /// <summary>
        /// Handle of the most recent auto-select coroutine, kept so ViewWillDissappear can stop a
        /// pending selection.
        /// </summary>
        Coroutine autoCategorySelection = null;
        /// <summary>
        /// True while the board is zoomed onto the reachable spaces; read by the pinch handlers to
        /// avoid zooming twice in the same direction.
        /// </summary>
        bool isBoardZoomedIn = false;
        /// <summary>
        /// Reachable space rects from the last GetPossibleMoves; OnPinchIn re-zooms onto these, and
        /// null means there is nothing to zoom to.
        /// </summary>
        List<RectTransform> lastAvailableCells = null;
        /// <summary>
        /// True while the current player's token is walking along its path; both pinch handlers
        /// ignore gestures during that time.
        /// </summary>
        bool isPlayerMoving = false;
        #endregion

        /// <summary>
        /// Set once reachable spaces have been worked out for this turn; gates the tap feedback on
        /// board buttons and pinch-in.
        /// </summary>
        bool diceRolled = false;
        [SerializeField] private RectTransform topButtonsRect;
        [SerializeField] private UIDiceAnimations diceAnimations;
        [SerializeField] private UIGameTimer gameTimer;

        [Header("Segue")]
        public UISegue SegueBack;
        public UISegue SegueNext;
        public UISegue SegueToTimesUpView;
        public UISegue SegueToSelectRingCategory;
        public UISegue SegueToLeaderboardView;
        public UISegue SegueToRollADiceView;
        public UISegue SegueToWinningView;

        /// <summary>
        /// Key under which ReconnectController records that the game was on this view.
        /// </summary>
        public string StateName => "SelectRemoteQuestionView";

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        /// <summary>
        /// Resets every button and flag for a fresh turn, subscribes to all models and controllers,
        /// and fills the board; event subscriptions are made before GameController.SetupPlayer, so
        /// any GameModel events raised during setup reach this view's handlers.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            foreach (var mask in masks)
                mask.enabled = true;

            // Individual games get the individual wording; any other players type gets the team
            // wording.
            info = GameModel.GameData.PlayersType == Meldaren.Data.Players.Type.Individual ? LocalizationManager.GetTranslation(Constants.TERM_ROLL_THE_DICE_DESCRIPTION_INDIVIDUAL) : LocalizationManager.GetTranslation(Constants.TERM_ROLL_THE_DICE_DESCRIPTION_TEAM);
            Message.text = info;
            boardTint.alpha = 0;

            diceRolled = false;

            // Every category, ring and random button starts enabled but inactive and without
            // pulse; ChooseBoardCategoryEvent later activates the one that applies.
            foreach (var item in CategoryButtons)
            {
                item.SetState(true);
                item.isActive = false;
                item.DisablePulse();
            }
            RingButton.SetState(true);
            RingButton.isActive = false;
            RingButton.DisablePulse();

            RandomButton.SetState(true);
            RandomButton.isActive = false;
            RandomButton.DisablePulse();

            // Each += here has a matching -= in ViewWillDissappear; without it, handlers would
            // stack up and run several times after the view is shown again.
            foreach (UISelectCategoryButton button in CategoryButtons)
            {
                button.OnCategorySelected += SelectCategory;
            }

            foreach (var button in VirtualBoardCategoryButtons)
            {
                button.OnCategorySelected += SelectBoardCategory;
                button.OnTapped += OnVirtualBoardButtonTapped;
            }

            gameTimer.Init(GameController);

            GameModel.OnCategorySelected += OnCategorySelected;
            GameModel.OnRandomCategorySelected += OnRandomCategorySelected;
            GameModel.OnGamePaused += OnGamePaused;
            GameModel.OnRoundCompleted += OnRoundCompleted;
            GameModel.OnRoundStarted += OnRoundStart;
            GameModel.OnNextPlayerSet += OnNextPlayerSet;
            GameModel.OnTurnStarted += OnTurnStarted;
            GameModel.OnFinalRoundStarted += OnFinalRoundStarted;
            GameModel.OnGameCompleted += OnGameCompleted;
            GameModel.OnPlayerSet += OnPlayerSet;

            PinchController.OnPinchIn += OnPinchIn;
            PinchController.OnPinchOut += OnPinchOut;

            // These are the receiving side of the network relay: each handler runs on every client
            // that gets the message, and several only act when PhotonController.IsHost is true.
            PhotonModel.SelectCategoryEvent += SelectCategoryEvent;
            PhotonModel.SetCurrentCategoryDataEvent += SetCurrentCategoryDataEvent;
            PhotonModel.SelectRingQuestionEvent += SelectRingQuestionEvent;
            PhotonModel.SelectRandomQuestionEvent += SelectRandomQuestionEvent;
            PhotonModel.ChooseBoardCategoryEvent += ChooseBoardCategoryEvent;
            PhotonModel.GoToBackViewEvent += GoToBackViewEvent;
            PhotonModel.SendRoundCompletedEvent += GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;
            PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;
            PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
            PhotonModel.SelectRollADiceEvent += SelectRollADiceEvent;
            PhotonModel.SelectRingCategoryEvent += SelectRingCategoryEvent;
            PhotonModel.SetCurrentRingCategoryDataEvent += SetCurrentRingCategoryDataEvent;
            PhotonModel.SelectBoardTypeEvent += SelectBoardTypeEvent;
            PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;
            PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;

            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;

            VoiceModel.OnReceivingAudio += OnReceivingAudio;

            DiceModel.OnInitialized += RollADiceInitialized;
            DiceModel.OnRollADiceCompleted += RollADiceCompleted;

            TeamNewTurnOverlay.OnAnimationCompleted += NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted += NewTurnAnimation;

            // The die is drawn disabled while no result exists (Result 0) or while the current
            // player has no board type.
            Dice.UpdateState(DiceController.Result, DiceController.Result == 0 || GameModel.GameData.CurrentPlayer.BoardType == Board.Type.None);
            diceAnimations.Reset();
            diceAnimations.Init(AudioController);

            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError += OnLoadVideoError;

            UpdateCategories();
            GameController.SetupPlayer();

            // Both coroutines wait for the end of the frame so layout sizes and player cells are
            // valid before they are read.
            StartCoroutine(FixTopButtonLayout());
            StartCoroutine(UpdatePlayers());
            RandomCategoryLabel.Init(LocalizationManager.GetTranslation("RANDOMS"));

            BackButton.gameObject.SetActive(true);

            // Sizes the board root to the mask now; FixTopButtonLayout repeats this after layout
            // has settled.
            boardRoot.sizeDelta = new Vector2(boardMask.rect.width, boardMask.rect.height);

            uiPointsTab.SetVisibility(GameModel.GameData.GameType == Game.Type.Points);
            uiPointsTab.SetPoints(GameModel.CollectedPoints);

            PinchController.AllowScroll = true;
        }

        /// <summary>
        /// Shows the dice prompt only while no result exists, records this view as the reconnect
        /// state, then replays any turn already in progress through ReconnectEvent.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            diceAnimations.Show(DiceController.Result == 0 );
            UpdateReconnectData();
            ReconnectEvent();
        }

        /// <summary>
        /// Undoes every per-appearance subscription from ViewWillAppear, then stops animations, the
        /// pending auto-selection and board tweens so nothing keeps running on a hidden view.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            foreach (UISelectCategoryButton button in CategoryButtons)
            {
                button.OnCategorySelected -= SelectCategory;
            }
            foreach (var button in VirtualBoardCategoryButtons)
            {
                button.OnCategorySelected -= SelectBoardCategory;
                button.OnTapped -= OnVirtualBoardButtonTapped;
            }

            GameModel.OnCategorySelected -= OnCategorySelected;
            GameModel.OnRandomCategorySelected -= OnRandomCategorySelected;
            GameModel.OnGamePaused -= OnGamePaused;
            GameModel.OnRoundCompleted -= OnRoundCompleted;
            GameModel.OnRoundStarted -= OnRoundStart;
            GameModel.OnNextPlayerSet -= OnNextPlayerSet;
            GameModel.OnTurnStarted -= OnTurnStarted;
            GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;
            GameModel.OnGameCompleted -= OnGameCompleted;
            GameModel.OnPlayerSet -= OnPlayerSet;

            PhotonModel.SelectCategoryEvent -= SelectCategoryEvent;
            PhotonModel.SetCurrentCategoryDataEvent -= SetCurrentCategoryDataEvent;
            PhotonModel.SelectRingQuestionEvent -= SelectRingQuestionEvent;
            PhotonModel.SelectRandomQuestionEvent -= SelectRandomQuestionEvent;
            PhotonModel.ChooseBoardCategoryEvent -= ChooseBoardCategoryEvent;
            PhotonModel.GoToBackViewEvent -= GoToBackViewEvent;
            PhotonModel.SendRoundCompletedEvent -= GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;
            PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;
            PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
            PhotonModel.SelectRollADiceEvent -= SelectRollADiceEvent;
            PhotonModel.SelectRingCategoryEvent -= SelectRingCategoryEvent;
            PhotonModel.SetCurrentRingCategoryDataEvent -= SetCurrentRingCategoryDataEvent;
            PhotonModel.SelectBoardTypeEvent -= SelectBoardTypeEvent;
            PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;
            PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;

            PinchController.OnPinchIn -= OnPinchIn;
            PinchController.OnPinchOut -= OnPinchOut;

            MicButton.OnToggleSet -= OnMicToggleSet;

            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            DiceModel.OnInitialized -= RollADiceInitialized;
            DiceModel.OnRollADiceCompleted -= RollADiceCompleted;

            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;

            TeamNewTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;

            diceAnimations.Reset();
            Footer.Rings.KillAnimation();
            // Snaps the board back to centered and unscaled so the next appearance starts from a
            // neutral layout.
            ResetBoard();
            if (autoCategorySelection != null)
                StopCoroutine(autoCategorySelection);

            foreach (var mask in masks)
                mask.enabled = false;
            TeamNewTurnOverlay.DisableMasks();
            TeamNewTurnOverlay.KillAnimation();
            PlayerTurnOverlay.DisableMasks();
            PlayerTurnOverlay.KillAnimation();
            // Kills zoom tweens still running on the board root before scrolling is turned off.
            boardRoot.DOKill();
            PinchController.AllowScroll = false;
        }

        /// <summary>
        /// Subscriptions made here live for the whole component lifetime and keep firing while the
        /// view is hidden; OnDestroy removes them.
        /// </summary>
        void Start()
        {
            MicButton.Init(false, false);
            PhotonModel.OnJoinedRoomSuccessEvent += OnJoinedRoomSuccessEvent;

            DiceModel.OnRollADiceResultReset += OnRollADiceResultReset;
            GameModel.OnSetAutoRingCategory += OnSetAutoRingCategory;
            GameModel.OnSetBoardType += OnSetBoardType;
        }

        /// <summary>
        /// Waits one frame, forces the top button row to rebuild its layout, then re-sizes the
        /// board root to the mask's settled size.
        /// </summary>
        IEnumerator FixTopButtonLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(topButtonsRect);

            boardRoot.sizeDelta = new Vector2(boardMask.rect.width, boardMask.rect.height);
        }

        /// <summary>
        /// Clears board state left from an earlier room, then listens for leaving;
        /// OnLeftRoomSuccessEvent removes that subscription again, so each join adds exactly one.
        /// </summary>
        void OnJoinedRoomSuccessEvent(string roomName)
        {
            ResetPlayers();
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
        }

        /// <summary>
        /// Refreshes the die (disabled unless a result exists and the current player is on the
        /// virtual board), hides Back, and re-shows reachable spaces when status is true and the
        /// current player is mid-move on a board.
        /// </summary>
        void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
            Debug.Log("OnHostPlayerUpdatedEvent");
            Dice.UpdateState(DiceController.Result, DiceController.Result == 0 || GameModel.GameData.CurrentPlayer.BoardType != Board.Type.Virtual);
            diceAnimations.Reset();
            BackButton.gameObject.SetActive(false);
            if (status && GameModel.GameData.CurrentPlayer.IsMomentActiveOnBoard && GameModel.GameData.CurrentPlayer.BoardType != Board.Type.None)
            {
                GetPossibleMoves();
            }
        }

        /// <summary>
        /// Disabling the raycaster blocks all touches on this view while paused, and music is
        /// paused or resumed with it.
        /// </summary>
        void OnGamePaused(bool isPaused)
        {
            ViewRaycaster.enabled = !isPaused;
            if (isPaused)
            {
                AudioController.PauseAllMusic();
            }else
            {
                AudioController.ResumeAllMusic();
            }
        }

        /// <summary>
        /// Relays the local round end; the broadcast comes back as GoToLeaderboardView on every
        /// client.
        /// </summary>
        void OnRoundCompleted()
        {
            PhotonController.SendRoundCompleted();
        }

        /// <summary>
        /// Bound to SendRoundCompletedEvent; only the host starts the new round, so a single round
        /// start is produced across clients.
        /// </summary>
        void GoToLeaderboardView()
        {
            if (PhotonController.IsHost)
            {
                GameController.StartNewRound();
            }
        }

        /// <summary>
        /// Tap feedback on a board space is shown only before reachable spaces exist and only when
        /// this client may act.
        /// </summary>
        void OnVirtualBoardButtonTapped()
        {
            if (!diceRolled && PhotonController.IsClickAllowed)
            {
                AudioController.PlaySound("Drop item");
                diceAnimations.AnimateScale();
            }
        }

        /// <summary>
        /// Relays the round start; it comes back to every client as SendStartNewRoundEvent.
        /// </summary>
        void OnRoundStart(Player player, bool isFinalRound)
        {
            PhotonController.SendStartNewRound(player, isFinalRound);
        }

        /// <summary>
        /// Non-host clients apply the round start to their GameController; every client still moves
        /// to the leaderboard, but only if this view is currently visible.
        /// </summary>
        void SendStartNewRoundEvent(Player player, bool isFinalRound)
        {
            if (!PhotonController.IsHost)
            {
                GameController.SetStartNewRoundEvent(player, isFinalRound);
            }

            if (!IsVisible)
            {
                return;
            }
                SegueToLeaderboardView.Perform();
        }

        /// <summary>
        /// Relays the chosen next player; it comes back as SetNextPlayerEvent.
        /// </summary>
        void OnNextPlayerSet(Player player)
        {
            PhotonController.SetNextPlayer(player);
        }

        /// <summary>
        /// Non-hosts copy the current player into their game state, while the host continues by
        /// starting the new turn.
        /// </summary>
        void SetNextPlayerEvent(Player currentPlayer)
        {
            if (!PhotonController.IsHost)
            {
                GameController.SetCurrentPlayer(currentPlayer);
            }else
            {
                GameController.StartNewTurn();
            }            
        }

        /// <summary>
        /// Relays the turn start; it comes back as GoToSelectQuestionView.
        /// </summary>
        void OnTurnStarted(bool isFinalRound)
        {
            PhotonController.SendTurnStarted(isFinalRound);
        }
        /// <summary>
        /// Stores the final-round flag, then goes to ring category selection if a ring question was
        /// selected, otherwise back to question selection.
        /// </summary>
        void GoToSelectQuestionView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            if (GameController.IsSelectedRingQuestion)
            {
                SegueToSelectRingCategory.Perform();
            }
            else
            {
                SegueBack.Perform();
            }
        }

        /// <summary>
        /// Relays the final round start; it comes back as GoToQuestionIntroView.
        /// </summary>
        void OnFinalRoundStarted(bool isFinalRound)
        {
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }
        /// <summary>
        /// Loads the final-round intro video; OnLoadVideoSuccessfull or OnLoadVideoError then
        /// performs SegueNext.
        /// </summary>
        void GoToQuestionIntroView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            VideoController.LoadCategoryIntroVideo("FINALROUND");
        }

        /// <summary>
        /// Network event from ButtonRollDiceTapped; initializing the roll leads to
        /// DiceModel.OnInitialized and RollADiceInitialized.
        /// </summary>
        void SelectRollADiceEvent()
        {
            DiceController.InitRollADice();
        }

        /// <summary>
        /// Hides Back for the rest of the roll and moves to the roll-a-dice view only once the roll
        /// animation callback runs.
        /// </summary>
        void RollADiceInitialized()
        {
            AudioController.PlaySound("Button Tap");
            diceAnimations.Reset();
            BackButton.gameObject.SetActive(false);
            diceAnimations.ShowRollDice(() => SegueToRollADiceView.Perform());
        }

        /// <summary>
        /// Runs when a roll finishes: refreshes the die, allows movement on the board, and shows
        /// reachable spaces if the player has a board type.
        /// </summary>
        void RollADiceCompleted()
        {
            Dice.UpdateState(DiceController.Result, DiceController.Result == 0 || GameModel.GameData.CurrentPlayer.BoardType == Board.Type.None);
            diceAnimations.HideRollDice();

            GameController.SetBoardPlayerMovement(true);
            if (GameModel.GameData.CurrentPlayer.BoardType != Board.Type.None)
            {
                GetPossibleMoves();
            }
        }

        /// <summary>
        /// Clears the die, every category button and the stored reachable spaces, then zooms the
        /// board back out; with lastAvailableCells null, a pinch-in cannot re-zoom to the old
        /// spaces.
        /// </summary>
        void OnRollADiceResultReset()
        {
            Dice.Reset();
            CategoryButtons.ForEach(x => {
                x.Reset();
            });
            RingButton.Reset();
            RandomButton.Reset();
            diceAnimations.AnimateDice();
            lastAvailableCells = null;
            isBoardZoomedIn = false;
            ResetBoardState();
        }

        /// <summary>
        /// Highlights every space the current player can reach with the die result, dims the other
        /// players' tokens, and zooms onto the reachable spaces.
        /// </summary>
        void GetPossibleMoves()
        {                 
            Debug.Log("GetPossibleMoves");
            diceRolled = true;
            VirtualBoardCategoryButtons.ForEach(x => {
                x.Reset();
            });
            List<RectTransform> availableCells = new List<RectTransform>();
            // A result of 0 means no roll yet: nothing is highlighted and lastAvailableCells keeps
            // its old value, but diceRolled is still set.
            if (DiceController.Result != 0)
            {
                List<BoardSpace> possibleMoves = BoardController.PossibleSpaces(GameModel.gameData.CurrentPlayer.BoardIndex, DiceController.Result);

                possibleMoves = FilterCollectedRings(possibleMoves);

                for (int i = 0; i < possibleMoves.Count; i++)
                {
                    // The third argument is the same for every highlighted button: whether any
                    // reachable space is a ring space.
                    VirtualBoardCategoryButtons[possibleMoves[i].Index].SetState(true, true, possibleMoves.Exists(x => x.IsRing));
                    availableCells.Add(VirtualBoardCategoryButtons[possibleMoves[i].Index].Rect);
                }

                Player currentPlayer = GameModel.gameData.CurrentPlayer;

                for (int i = 0; i < Players.Cells.Count; i++)
                {
                    UIUserBoard player = Players.Cells[i].GetComponent<UIUserBoard>();
                    // Current player's token stays opaque; every other token drops to 35% alpha.
                    player.SetCharacterAlpha((player.GetPlayer().UserId == currentPlayer.UserId) ? 1 : 0.35f);
                }

                UserBoard.SetCharacterSize(DiceController.Result);
                ZoomBoard(availableCells);

                // BoardIndex -1 means the player has not entered the board yet; the reachable
                // cells then get a larger tap area, with level 2 for a roll of 2 and level 3 for
                // any other roll.
                if (currentPlayer.BoardIndex == -1)
                {
                    int index = (DiceController.Result == 2) ? 2 : 3;
                    for (int j = 0; j < availableCells.Count; j++)
                    {
                        availableCells[j].GetComponent<UISelectVirtualBoardCategoryButton>().EnableLargerTapArea(index);
                    }
                }
                lastAvailableCells = availableCells;
            }
        }

        /// <summary>
        /// Removes ring spaces whose button ring color equals the color of a ring the current
        /// player has already collected. Example: moves {3 (ring, red button), 4 (plain)} with red
        /// collected gives {4}. Except works as a set difference, so repeated spaces are also
        /// collapsed.
        /// </summary>
        List<BoardSpace> FilterCollectedRings(List<BoardSpace> possibleMoves)
        {
            List<Ring> collectedRings = GameModel.gameData.CurrentPlayer.CollectedRings;

            List<BoardSpace> collectedRingsList = possibleMoves.FindAll(x => x.IsRing && 
                        collectedRings.Exists(y => y.Color == VirtualBoardCategoryButtons[x.Index].ringColor));
            return possibleMoves.Except(collectedRingsList).ToList();
        }

        /// <summary>
        /// Refreshes the footer, player list and title for the new current player, then either
        /// plays the new-turn intro or shows the screen straight away.
        /// </summary>
        void OnPlayerSet(Player player)
        {
            Footer.Init(GameModel.GameData.CurrentPlayer, GameModel.GameData.TargetedRings);
            PopulatePlayers();
            if (GameModel.GameData.PlayersType == Meldaren.Data.Players.Type.Individual)
            {
                Title.text = player.Name.ToUpper() + ",<br>" + LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_INDIVIDUAL) + "...";
            }else
            {
                Title.text = player.Name.ToUpper() + ",<br>" + LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_TEAM) + "...";
            }
            // UserBoard now points to the current player's token, which the later move and size
            // calls act on.
            UserBoard = GetCurrentPlayer(player);

            // The intro plays only for a player with no answers yet, different from the stored
            // player, and with a board assigned; PrepareForNewTurnAnimation stores the player, so
            // repeated events for that player take the else branch.
            if (player.AnsweredCounter == 0 && this.player != player && GameController.IsBoardAssign())
            {
                if (GameModel.GameData.PlayersType == Meldaren.Data.Players.Type.Team) {
                    TeamNewTurnOverlay.gameObject.SetActive(true);
                    PlayerTurnOverlay.gameObject.SetActive(false);
                    TeamNewTurnOverlay.PlayAnimation(player, AudioController, GameModel.gameData.PlayersType);
                } else if (GameModel.GameData.PlayersType == Meldaren.Data.Players.Type.Individual) {
                    PlayerTurnOverlay.gameObject.SetActive(true);
                    TeamNewTurnOverlay.gameObject.SetActive(false);
                    PlayerTurnOverlay.PlayAnimation(player, AudioController, GameModel.gameData.PlayersType);
                }
                
                PrepareForNewTurnAnimation(player);
            }
            else
            {
                // No intro: hides both overlays, makes the view visible and starts the dice, rings
                // and music at once.
                TeamNewTurnOverlay.gameObject.SetActive(false);
                PlayerTurnOverlay.gameObject.SetActive(false);
                diceAnimations.AnimateDice();
                Footer.Rings.AnimateRings();
                viewCanvasGroup.alpha = 1f;
                AudioController.PlayMusic("Select Question");

                // A player already holding a ring question on a board goes straight to automatic
                // ring selection.
                if (GameModel.GameData.CurrentPlayer.IsSelectedRingQuestion && GameModel.GameData.CurrentPlayer.BoardType != Board.Type.None)
                {
                    SelectAutoRingCategoryEvent();
                }
            }
        }

        /// <summary>
        /// Repopulates only when the number of cells differs from the number of players; a list
        /// with the same count is kept as it is.
        /// </summary>
        void PopulatePlayers()
        {
            Debug.Log("PopulatePlayers");
            if (Players.Cells.Count() != GameModel.GameData.Players.Count())
            {
                Players.Populate(new System.Collections.ArrayList(GameModel.GameData.Players), false);
            }            
        }

        /// <summary>
        /// Category buttons take the category at their own index; board buttons take their list
        /// index and the first category whose color equals the button color, or null if none
        /// matches.
        /// </summary>
        void UpdateCategories()
        {
            foreach (UISelectCategoryButton button in CategoryButtons)
            {
                button.Init(GameModel.GameData.Categories[CategoryButtons.IndexOf(button)]);
            }
            foreach (var button in VirtualBoardCategoryButtons)
            {
                button.Init(VirtualBoardCategoryButtons.FindIndex(0, VirtualBoardCategoryButtons.Count, x => x == button), GameModel.GameData.Categories.Find(x => x.CategoryColor.Equals(button.color)));
            }
        }

        /// <summary>
        /// After one frame, places each player's token either on the anchor of its board space or,
        /// when BoardIndex is -1, on the start position at the same list index as its cell.
        /// </summary>
        IEnumerator UpdatePlayers()
        {
            yield return new WaitForEndOfFrame();

            for (int i = 0; i < Players.Cells.Count; i++)
            {
                UIUserBoard userBoard = Players.Cells[i].GetComponent<UIUserBoard>();
                Player player = userBoard.GetPlayer();

                // Get latest player state from GameModel
                int boardIndex = GameModel.GameData.Players
                    .Find(x => x.UserId == player.UserId).BoardIndex;

                Debug.Log(boardIndex);

                if (boardIndex != -1)
                {
                    userBoard.SetUserOnBoard(VirtualBoardCategoryButtons[boardIndex].geniusRoot);
                    userBoard.CurrentIndexPosition = boardIndex;
                }
                else
                {
                    userBoard.SetUserOnBoard(BoardStartsPos[i].transform.localPosition);
                }
            }
        }


        /// <summary>
        /// Finds the player cell whose player has the same UserId and returns its UIUserBoard.
        /// </summary>
        UIUserBoard GetCurrentPlayer(Player CurrentPlayer)
        {
            return Players.Cells.Find(x => x.GetComponent<UIUserBoard>().GetPlayer().UserId == CurrentPlayer.UserId).GetComponent<UIUserBoard>();
        }

        /// <summary>
        /// Shows the not-your-turn notice when this client may not act; otherwise broadcasts the
        /// choice as a non-random selection and logs it.
        /// </summary>
        void SelectCategory(CategoryData category)
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            PhotonController.SelectCategory(category.Id, false);
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogVirtualBoardCategorySelected(GameModel, category.Id);
        }

        /// <summary>
        /// Marks the chosen space as the only highlighted one, broadcasts the choice as JSON, and
        /// makes sure the player's board type is Virtual before logging.
        /// </summary>
        void SelectBoardCategory(int index, int categoryId, string type, string ringColor)
        {
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            VirtualBoardCategoryButtons.ForEach(x => {
                x.Reset();
            });
            VirtualBoardCategoryButtons[index].SetState(false, true);

            SendBoardCategoryData boardCategoryData = new SendBoardCategoryData(index, categoryId, type, ringColor);
            PhotonController.SelectBoardCategory(JsonConvert.SerializeObject(boardCategoryData));

            if (GameController.GetPlayerSelectBoardType() != Board.Type.Virtual)
            {                
                PhotonController.SelectBoardType(Board.Type.Virtual);
            }
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogVirtualBoardSpacePicked(GameModel, index, categoryId, type, ringColor);
        }

        /// <summary>
        /// Looks up the category by id, ignoring unknown ids, and broadcasts it with its color
        /// written by Unity's JsonUtility; SetCurrentCategoryDataEvent reverses both encodings on
        /// each client.
        /// </summary>
        void SelectCategoryEvent(int id, bool isRandom)
        {
            CategoryData category = GameModel.GameData.Categories.Find(x => x.Id == id);
            if (category != null)
            {
                string ringColor = JsonUtility.ToJson(category.CategoryColor);
                SendCategoryData categoryData = new SendCategoryData(category, ringColor, string.Empty, isRandom);
                PhotonController.SendCurrentCategoryData(JsonConvert.SerializeObject(categoryData));
            }
        }

        /// <summary>
        /// Maps the ring color to the board button carrying that color and stores that button's
        /// indexId as the virtual board index; it needs exactly one matching button.
        /// </summary>
        void OnSetAutoRingCategory(CategoryData category, string ringColor)
        {
            int columnIndex = VirtualBoardCategoryButtons.Find(x => x.ringColor == ringColor).indexId;
            GameController.VirtualBoardIndex(columnIndex);
        }

        /// <summary>
        /// Only the host sends, so one auto choice is made; it sends the player's current space
        /// just as if it had been tapped.
        /// </summary>
        void SelectAutoRingCategoryEvent()
        {
            if (PhotonController.IsHost)
            {
                int currentIndex = GameModel.GameData.CurrentPlayer.BoardIndex;
                UISelectVirtualBoardCategoryButton button = VirtualBoardCategoryButtons.Find(x => x.indexId == currentIndex);
                SendBoardCategoryData boardCategoryData = new SendBoardCategoryData(currentIndex, button.CategoryId, button.Type.ToString(), button.ringColor);
                PhotonController.SelectBoardCategory(JsonConvert.SerializeObject(boardCategoryData));
            }
            
        }

        /// <summary>
        /// Decodes the category and its color, then applies it as a random or regular selection
        /// according to the flag.
        /// </summary>
        void SetCurrentCategoryDataEvent(string categoryData)
        {
            SendCategoryData sendCategoryData = JsonConvert.DeserializeObject<SendCategoryData>(categoryData);

            CategoryData category = sendCategoryData.Category;
            category.CategoryColor = JsonUtility.FromJson<Color32>(sendCategoryData.CategoryColor);

            if (sendCategoryData.IsRandom)
            {
                GameController.SelectRandomCategory(category);
            }
            else
            {
                GameController.SelectCategory(category);
            }
        }

        /// <summary>
        /// Builds the intro video term: random wins over ring, otherwise the category name with
        /// commas and spaces removed, e.g. "Science, Nature" becomes "ScienceNature".
        /// </summary>
        void OnCategorySelected(CategoryData category)
        {
            string TERM;
            if (category.IsRandom)
            {
                TERM = "RANDOM";
            }
            else if (category.IsRing)
            {
                TERM = "RING";
            }
            else
            {
                TERM = category.Category.Replace(",", "");
                TERM = TERM.Replace(" ", "");
            }

            VideoController.LoadCategoryIntroVideo(TERM, category.Id);
        }

        /// <summary>
        /// Success and failure to load the intro video both hide this view and move on, so the game
        /// never waits on a missing video.
        /// </summary>
        void OnLoadVideoSuccessfull(Texture texture, string name)
        {
            viewCanvasGroup.alpha = 0;
            SegueNext.Perform();
        }

        void OnLoadVideoError(string name)
        {
            viewCanvasGroup.alpha = 0;
            SegueNext.Perform();
        }

        /// <summary>
        /// Uses the button for the player's current space to pick the ring category and ring color.
        /// </summary>
        void SelectRingQuestionEvent()
        {
            int currentIndex = GameModel.GameData.CurrentPlayer.BoardIndex;
            UISelectVirtualBoardCategoryButton button = VirtualBoardCategoryButtons.Find(x => x.indexId == currentIndex);
            GotoRingQuestion(button.CategoryId, button.ringColor);
        }

        /// <summary>
        /// Relays the random pick as a random selection; SelectCategoryEvent then sends its data.
        /// </summary>
        void OnRandomCategorySelected(CategoryData category)
        {
            PhotonController.SelectCategory(category.Id, true);
        }

        void SelectRandomQuestionEvent()
        {
            GameController.GetRandomCategory();
        }

        /// <summary>
        /// Turns board space indexes into the token anchors of those spaces, in the same order; an
        /// empty list gives an empty path.
        /// </summary>
        List<RectTransform> GetPath(List<int> indexes)
        {
            List<RectTransform> path = new List<RectTransform>();
            if(indexes.Count > 0)
            {
                for (int i = 0; i < indexes.Count; i++)
                {
                    path.Add(VirtualBoardCategoryButtons[indexes[i]].geniusRoot);
                }
            }
            return path;
        }

        /// <summary>
        /// Runs on each client when a space is chosen: moves the token along its path, marks the
        /// matching category, ring or random button, and starts the timed auto-selection for that
        /// space type.
        /// </summary>
        void ChooseBoardCategoryEvent(string boardCategoryData)
        {
            SendBoardCategoryData data = JsonConvert.DeserializeObject<SendBoardCategoryData>(boardCategoryData);
            AudioController.PlaySound("Button Tap");
            GameController.SetBoardPlayerMovement(false);
            GameController.VirtualBoardIndex(data.BoardIndex);
            // Enum.Parse throws if the received type text does not name a BoardType member.
            VirtualBoardData.BoardType type = (VirtualBoardData.BoardType)Enum.Parse(typeof(VirtualBoardData.BoardType), data.BoardType);
            // On a reset-position space the move waits one zoom duration; every other type starts
            // moving at once.
            float delay = (type == VirtualBoardData.BoardType.RESETPOSITIONBONUS) ? zoomDuration : 0;
            UserBoard.SetCharacterSize(0);
            Players.Cells.ForEach(x => { x.GetComponent<UIUserBoard>().SetCharacterAlpha(1); });
            List<int> path = new List<int>();
            // With the ring bonus the token jumps straight to the chosen space as a one-step path;
            // otherwise BoardController builds the path from the current position using the die
            // result.
            if (GameModel.gameData.GoToRingBonus)
            {
                path.Add(data.BoardIndex);
            }
            else
            {
                path = BoardController.GetMovementPath(UserBoard.CurrentIndexPosition, data.BoardIndex, DiceController.Result);
            }
            StartCoroutine(MovePlayerOnBoard(delay, GetPath(path), data.BoardIndex));
            // Any of the six ring types enables only the ring button and queues automatic ring
            // selection.
            if (type == VirtualBoardData.BoardType.RINGRED || type == VirtualBoardData.BoardType.RINGBLUE ||
                type == VirtualBoardData.BoardType.RINGGREEN || type == VirtualBoardData.BoardType.RINGYELLOW ||
                    type == VirtualBoardData.BoardType.RINGORANGE || type == VirtualBoardData.BoardType.RINGPURPLE)
            {
                RingButton.SetState(true);
                RandomButton.SetState(false);      
                CategoryButtons.ForEach(x => {
                    x.SetState(false);
                });
                autoCategorySelection = StartCoroutine(AutoSelectRingCategory());

            }
            else if (type == VirtualBoardData.BoardType.RANDOM)
            {
                RingButton.SetState(false);
                RandomButton.SetState(true);
                CategoryButtons.ForEach(x => {
                    x.SetState(false);
                });
                autoCategorySelection = StartCoroutine(AutoSelectRandomCategory());
            }
            else if (type == VirtualBoardData.BoardType.RESETPOSITIONBONUS)
            {
                diceRolled = false;
                if(PhotonController.IsHost)
                    DiceController.ResetDiceResult();
            }
            else
            {
                // A regular space enables only the button of the category it carries and queues
                // its automatic selection.
                CategoryData category = GameModel.GameData.Categories.Find(x => x.Id == data.CategoryId);
                CategoryButtons.ForEach(x => {
                    x.SetState(false);
                });
                CategoryButtons.Find(x => x.IsCategoryButton(category)).SetState(true);
                RingButton.SetState(false);
                RandomButton.SetState(false);                
                autoCategorySelection = StartCoroutine(AutoSelectCategory(category));
            }
            VirtualBoardCategoryButtons.ForEach(x => {
                x.Reset();
            });
            // The chosen space stays highlighted for 3 seconds, or is cleared at once on a
            // reset-position space.
            int intervalTime = (type == VirtualBoardData.BoardType.RESETPOSITIONBONUS) ? 0 : 3;
            ShowCurrentSpace(data.BoardIndex, intervalTime);
        }

        /// <summary>
        /// Every client that received the choice runs this; after 2 seconds only the host sends the
        /// selection, so it is sent once.
        /// </summary>
        IEnumerator AutoSelectCategory(CategoryData category)
        {
            yield return new WaitForSeconds(2);
            if (PhotonController.IsHost)
            {
                PhotonController.SelectCategory(category.Id, false);
                AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogVirtualBoardCategorySelected(GameModel, category.Id);
            }
        }

        /// <summary>
        /// Sends the ring question only if the ring button is still active after the 2-second wait
        /// and this client is the host.
        /// </summary>
        IEnumerator AutoSelectRingCategory()
        {
            yield return new WaitForSeconds(2);
            if (RingButton.isActive && PhotonController.IsHost)
            {
                PhotonController.SelectRingQuestion();
            }
        }

        /// <summary>
        /// After 2 seconds only the host sends the random question request.
        /// </summary>
        IEnumerator AutoSelectRandomCategory()
        {
            yield return new WaitForSeconds(2);
            if (PhotonController.IsHost)
            {
                PhotonController.SelectRandomQuestion();
            }
        }
        /// <summary>
        /// isPlayerMoving stays true from the start of the walk until UIUserBoard calls back,
        /// blocking pinch zoom meanwhile.
        /// </summary>
        IEnumerator MovePlayerOnBoard(float delay, List<RectTransform> rects, int index)
        {
            yield return new WaitForSeconds(delay);
            isPlayerMoving = true;
            UserBoard.MoveUserOnBoard(rects, index, () => {
                isPlayerMoving = false;
            });
        }

        /// <summary>
        /// Dims the board image to half alpha and highlights the space, then after delay seconds
        /// clears the highlight and restores full alpha.
        /// </summary>
        void ShowCurrentSpace(int index, int delay)
        {
            BoardImage.color = new Color(BoardImage.color.r, BoardImage.color.g, BoardImage.color.b, 0.5f);
            VirtualBoardCategoryButtons[index].SetState(false, true);
            DOTween.Sequence().AppendInterval(delay).OnComplete(() => {
                VirtualBoardCategoryButtons[index].SetState(false, false);
                ResetBoardColor();
            });
        }

        void ResetBoardColor()
        {
            BoardImage.color = new Color(BoardImage.color.r, BoardImage.color.g, BoardImage.color.b, 1);
        }

        /// <summary>
        /// Same as SelectCategoryEvent but for a ring question, also carrying the ring color of the
        /// space.
        /// </summary>
        void SelectRingCategoryEvent(int id, string ringColor)
        {
            CategoryData category = GameModel.GameData.Categories.Find(x => x.Id == id);
            if (category != null)
            {
                string ringColorText = JsonUtility.ToJson(category.CategoryColor);
                SendCategoryData categoryData = new SendCategoryData(category, ringColorText, ringColor);
                PhotonController.SendCurrentRingCategoryData(JsonConvert.SerializeObject(categoryData));
            }
        }

        /// <summary>
        /// Decodes the ring category and color and hands both to GameController.
        /// </summary>
        void SetCurrentRingCategoryDataEvent(string categoryData)
        {
            SendCategoryData sendCategoryData = JsonConvert.DeserializeObject<SendCategoryData>(categoryData);
            CategoryData category = sendCategoryData.Category;
            category.CategoryColor = JsonUtility.FromJson<Color32>(sendCategoryData.CategoryColor);
            GameController.SelectRingCategory(category, sendCategoryData.RingColor);
        }

        /// <summary>
        /// Resolves the category through GameController and broadcasts it with the ring color.
        /// </summary>
        void GotoRingQuestion(int categoryId, string ringColor)
        {
            CategoryData category = GameController.GetCategory(categoryId);
            PhotonController.SelectRingCategory(category.Id, ringColor);
        }

        void GoToBackViewEvent()
        {
            GoToQuestionView();
        }

        /// <summary>
        /// Leaving the room clears the board and runs the disappear steps by hand, since no segue
        /// does it; the handler then removes itself.
        /// </summary>
        void OnLeftRoomSuccessEvent()
        {
            ResetPlayers();
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
        }

#region Public Methods
        /// <summary>
        /// Asks for confirmation; only OK deletes the local save and heads home, and any other
        /// button leaves the game as it is.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AlertData alertData = new AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>
                {
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                }
            };

            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) => {
                if(buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        /// <summary>
        /// Saves to the server behind a loading screen; on success it leaves the room, which leads
        /// to OnLeftRoomSuccessEvent, and on failure it shows the returned alert and stays here.
        /// </summary>
        public void GoToHomeView()
        {
            LoadingView.Instance.Show();

            GameController.SaveGameToServer(() => {
                LoadingView.Instance.Hide();
                PhotonController.LeaveRoom();
            }, (AlertData data) => {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(data, false, (buttonTerm) => {
                });
            });
        }

        /// <summary>
        /// Guards on turn, switches the board type to Virtual if needed, then requests the roll,
        /// which comes back as SelectRollADiceEvent.
        /// </summary>
        public void ButtonRollDiceTapped()
        {
            Debug.Log("Button roll dice tapped");
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            if (GameController.GetPlayerSelectBoardType() != Board.Type.Virtual)
            {
                PhotonController.SelectBoardType(Board.Type.Virtual);
            }
            PhotonController.SelectRollADice();
        }

        public void ButtonMicTapped(bool isPressed)
        {
            VoiceController.ManageTrasmitVoice(isPressed);
        }

        /// <summary>
        /// Ignored unless ChooseBoardCategoryEvent activated the ring button; the turn check comes
        /// after that.
        /// </summary>
        public void ButtonRingQuestionTapped()
        {
            if (RingButton.isActive)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
                PhotonController.SelectRingQuestion();
            }
        }

        /// <summary>
        /// Ignored unless the random button is active; the turn check comes after that.
        /// </summary>
        public void ButtonRandomQuestionTapped()
        {
            if (RandomButton.isActive)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
                PhotonController.SelectRandomQuestion();
            }
        }

        /// <summary>
        /// Only the client where IsHostTurn is true resets the board type to None; every client
        /// clears the board highlights and zoom data before going back.
        /// </summary>
        public void GoToQuestionView()
        {
            if (PhotonController.IsHostTurn)
            {
                PhotonController.SelectBoardType(Board.Type.None);
            }
            VirtualBoardCategoryButtons.ForEach(x => {
                x.Reset();
            });
            lastAvailableCells = null;
            isBoardZoomedIn = false;
            SegueBack.Perform();
        }

        void OnGameCompleted()
        {
            PhotonController.SendGameCompleted();
        }

        /// <summary>
        /// Each client adds the final-round completion points locally, then shows the winning view.
        /// </summary>
        void SendGameCompletedEvent()
        {
            GameController.AddFinalRoundCompletionPoints();
            SegueToWinningView.Perform();
        }

        /// <summary>
        /// Clears the board highlights and ends the turn when the times-up view closes.
        /// </summary>
        void SendCloseTimesUpViewEvent()
        {
            VirtualBoardCategoryButtons.ForEach(x => {
                x.Reset();
            });
            GameController.TurnEnd();
        }

        /// <summary>
        /// Resets every board button and token, empties the player list, and clears the zoom data
        /// so no stale spaces can be re-zoomed.
        /// </summary>
        void ResetPlayers()
        {
            VirtualBoardCategoryButtons.ForEach(x => {
                x.Reset();
            });
            if (Players != null && Players.Cells.Count > 0) {
                for (int i = 0; i < Players.Cells.Count; i++) {
                    Players.Cells[i].GetComponent<UIUserBoard>().Reset();
                }
                Players.Clear();
            }
            lastAvailableCells = null;
            isBoardZoomedIn = false;
        }
#endregion

        void OnDestroy()
        {
            PhotonModel.OnJoinedRoomSuccessEvent -= OnJoinedRoomSuccessEvent;
            DiceModel.OnRollADiceResultReset -= OnRollADiceResultReset;
            GameModel.OnSetAutoRingCategory -= OnSetAutoRingCategory;
            GameModel.OnSetBoardType -= OnSetBoardType;
        }

        void OnReceivingAudio(bool receiving)
        {
            if(receiving)
            {
                MicButton.AnimateMicrophone(true);
            }else
            {
                MicButton.AnimateMicrophone(false);
            }
        }

        void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            VoiceController.ManageTrasmitVoice(isOn);
        }

        /// <summary>
        /// Remembers the player who picked the virtual board, so OnPlayerSet skips the intro for
        /// that player.
        /// </summary>
        void OnSetBoardType(Board.Type boardType)
        {
            if(boardType == Board.Type.Virtual)
            {
                player = GameModel.gameData.CurrentPlayer;
            }
        }

        /// <summary>
        /// Plays the tap sound even when the turn check then blocks the action.
        /// </summary>
        public void ButtonBackTapped()
        {
            AudioController.PlaySound("Button Tap");
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            PhotonController.ButtonBackTappedEvent();
        }

        void SelectBoardTypeEvent(Board.Type board)
        {
            GameController.SelectBoardType(board);
        }

        /// <summary>
        /// Hides the view and moves the parts the intro reveals to their start: top buttons pushed
        /// right by their width plus 300, genius and rings scaled to zero.
        /// </summary>
        void PrepareForNewTurnAnimation(Player player)
        {
            this.player = player;
            viewCanvasGroup.alpha = 0;
            topButtonsRect.anchoredPosition = new Vector3(topButtonsRect.sizeDelta.x + 300, 0);
            geniusRect.localScale = Vector3.zero;
            diceAnimations.Init(AudioController);
            foreach (var ring in rings)
            {
                ring.GetComponent<RectTransform>().localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Runs when a turn overlay finishes and kills any earlier intro first. Order: dice shown,
        /// top buttons slide in over 0.5 s, rings joined to the 0.4 s pause with delays i * 0.1 (0,
        /// 0.1, 0.2, ...), a 0.5 s pause, genius scales in over 0.3 s, then rings, music and any
        /// auto ring choice.
        /// </summary>
        void NewTurnAnimation()
        {
            viewCanvasGroup.alpha = 1;
            if(newTurnAnimation != null)
            {
                newTurnAnimation.Kill();
            }
            newTurnAnimation = DOTween.Sequence();
            newTurnAnimation.AppendCallback(() => {
                diceAnimations.Show(true);
            });
            newTurnAnimation.Append(topButtonsRect.DOAnchorPosX(0, 0.5f));
            newTurnAnimation.AppendInterval(0.4f);
            for(int i = 0; i < rings.Count; i++)
            {
                newTurnAnimation.Join(rings[i].Show(i * 0.1f));
            }
            newTurnAnimation.AppendInterval(0.5f);
            newTurnAnimation.Append(geniusRect.DOScale(1, 0.3f)).SetEase(Ease.OutBack);
            newTurnAnimation.AppendCallback(() => {
                Footer.Rings.AnimateRings();
                AudioController.PlayMusic("Select Question");
                
                if (GameModel.GameData.CurrentPlayer.IsSelectedRingQuestion && GameModel.GameData.CurrentPlayer.BoardType != Board.Type.None)
                {
                    Dice.SetDisableState();
                    SelectAutoRingCategoryEvent();
                }
            });
        }

        #region Chagnes
        /// <summary>
        /// Zooms the board so the reachable spaces fill the mask: builds their bounding box, moves
        /// anchors and pivot to its center, and scales by mask size over box size, clamped to
        /// 1–2.5. Example: mask 1000×800 and box 400×500 give 2.5 and 1.6, so 1.6.
        /// </summary>
        void ZoomBoard(List<RectTransform> availableCells)
        {
            // Empty or null input returns before any state changes.
            if (availableCells == null || availableCells.Count == 0) return;
            // Scrolling stays off until the scale tween completes.
            PinchController.AllowScroll = false;
            // Resetting first means positions are measured on the unscaled, centered board.
            ResetBoard();
            isBoardZoomedIn = true;

            float extraSpace = 75f;
            Vector3 minPos = availableCells[0].position;
            Vector3 maxPos = minPos;

            foreach (var space in availableCells)
            {
                Vector3 worldPos = space.position;

                // Half size includes a 75-unit margin, both in world scale: a 100-wide cell at
                // lossy scale 1 gives (100 + 75) / 2 = 87.5.
                float halfWidth = (space.rect.width * space.lossyScale.x + extraSpace * space.lossyScale.x) / 2f;
                float halfHeight = (space.rect.height * space.lossyScale.y + extraSpace * space.lossyScale.y) / 2f;

                Vector3 cellMin = worldPos - new Vector3(halfWidth, halfHeight, 0);
                Vector3 cellMax = worldPos + new Vector3(halfWidth, halfHeight, 0);

                minPos = Vector3.Min(minPos, cellMin);
                maxPos = Vector3.Max(maxPos, cellMax);
            }


            // These are in mask’s parent space
            Vector3 localMin = boardRoot.parent.InverseTransformPoint(minPos);
            Vector3 localMax = boardRoot.parent.InverseTransformPoint(maxPos);
            Vector3 localCenter = (localMin + localMax) / 2f;

            AdjustBoardPivotAndAnchors(localCenter);

            Vector2 content = localMax - localMin;
            float maskW = boardMask.rect.width;
            float maskH = boardMask.rect.height;

            float scaleX = maskW / content.x;
            float scaleY = maskH / content.y;
            float zoomLevel = Mathf.Min(scaleX, scaleY);

            zoomLevel = Mathf.Clamp(zoomLevel, 1f, 2.5f);

            // SetLink ties each tween to this GameObject so it is killed when the object is
            // destroyed.
            boardRoot.DOLocalMove(Vector3.zero, zoomDuration).SetEase(Ease.OutQuad).SetLink(gameObject);
            boardRoot.DOScale(Vector3.one * zoomLevel, zoomDuration).SetEase(Ease.OutQuad).SetLink(gameObject).OnComplete(() => {
                PinchController.AllowScroll = true;
            });
            boardTint.DOFade(1, zoomDuration).SetLink(gameObject);
        }

        /// <summary>
        /// Converts the point to a 0–1 position inside boardRoot's rect (InverseLerp clamps), e.g.
        /// x 0 in a rect from -500 to 500 gives 0.5, and puts both anchors and the pivot there.
        /// </summary>
        void AdjustBoardPivotAndAnchors(Vector3 targetCenter)
        {
            // Normalize to get 0–1 range based on current layout
            Vector2 normalized = new Vector2(
                Mathf.InverseLerp(boardRoot.rect.xMin, boardRoot.rect.xMax, targetCenter.x),
                Mathf.InverseLerp(boardRoot.rect.yMin, boardRoot.rect.yMax, targetCenter.y)
            );
            boardRoot.anchorMin = normalized;
            boardRoot.anchorMax = normalized;
            boardRoot.pivot = normalized;
        }

        /// <summary>
        /// Snaps the board to centered anchors and pivot, zero offset and unit scale, with no
        /// animation.
        /// </summary>
        void ResetBoard()
        {
            boardRoot.anchoredPosition = Vector2.zero;
            boardRoot.pivot = new Vector2(0.5f, 0.5f);
            boardRoot.anchorMin = new Vector2(0.5f, 0.5f);
            boardRoot.anchorMax = new Vector2(0.5f, 0.5f);
            boardRoot.localScale = Vector3.one;
            isBoardZoomedIn = false;
        }

        /// <summary>
        /// Animated zoom-out: moves anchors and pivot to the mask center, then tweens offset and
        /// scale back and fades the tint out; scroll is re-enabled and the zoom flag cleared when
        /// it completes.
        /// </summary>
        void ResetBoardState()
        {
            PinchController.AllowScroll = false;
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => {
                // Convert to local position first
                Vector3 localCenter = boardRoot.parent.InverseTransformPoint(boardMask.position);

                Vector2 normalized = new Vector2(
                    Mathf.InverseLerp(boardRoot.rect.xMin, boardRoot.rect.xMax, localCenter.x),
                    Mathf.InverseLerp(boardRoot.rect.yMin, boardRoot.rect.yMax, localCenter.y)
                );
                boardRoot.anchorMin = normalized;
                boardRoot.anchorMax = normalized;
                boardRoot.pivot = normalized;
            });
            sequence.Append(boardRoot.DOAnchorPos(Vector2.zero, zoomDuration).SetEase(Ease.OutQuad));
            sequence.Join(boardRoot.DOScale(Vector3.one, zoomDuration).SetEase(Ease.OutQuad)).OnComplete(ResetBoard); // unified duration
            sequence.Join(boardTint.DOFade(0, zoomDuration)).OnComplete(() => {
                PinchController.AllowScroll = true;
                isBoardZoomedIn = false;
            });
        }
        /// <summary>
        /// Zooms out only when zoomed in and no token is moving.
        /// </summary>
        void OnPinchOut()
        {
            if (!isBoardZoomedIn) return;
            if (isPlayerMoving) return;

            ResetBoardState();
            isBoardZoomedIn = false;
        }

        /// <summary>
        /// Zooms in only after a roll, when not zoomed, with no token moving and with stored
        /// reachable spaces.
        /// </summary>
        void OnPinchIn()
        {
            if (!diceRolled) return;
            if (isBoardZoomedIn) return;
            if (isPlayerMoving) return;
            if (lastAvailableCells == null || lastAvailableCells.Count == 0) return;
            ZoomBoard(lastAvailableCells);
            isBoardZoomedIn = true;
        }
#endregion

        /// <summary>
        /// Rebuilds the turn after a reconnect. A pending ring bonus goes straight to ring
        /// selection. After a roll, with the player not mid-move and a board type set, a die in
        /// Update state replays the current space's choice locally, Reset finishes the roll, and
        /// any other state re-allows movement.
        /// </summary>
        void ReconnectEvent()
        {
            if(GameModel.gameData.GoToRingBonus)
            {
                GoToRingQuestion();
                return;
            }
            if (DiceController.Result != 0 && !GameModel.GameData.CurrentPlayer.IsMomentActiveOnBoard && GameController.GetPlayerSelectBoardType() != Board.Type.None)
            {
                if(DiceController.State == DiceData.DiceState.Update)
                {
                    int currentIndex = GameModel.GameData.CurrentPlayer.BoardIndex;
                    UISelectVirtualBoardCategoryButton button = VirtualBoardCategoryButtons.Find(x => x.indexId == currentIndex);
                    SendBoardCategoryData boardCategoryData = new SendBoardCategoryData(currentIndex, button.CategoryId, button.Type.ToString(), button.ringColor);
                    ChooseBoardCategoryEvent(JsonConvert.SerializeObject(boardCategoryData));
                }else if(DiceController.State == DiceData.DiceState.Reset)
                {
                    DiceController.CompleteRollADice();                    
                }
                else
                {
                    GameController.SetBoardPlayerMovement(true);
                }
            }
                
            // A player still mid-move gets the reachable spaces again and loses the Back button.
            if (GameModel.GameData.CurrentPlayer.IsMomentActiveOnBoard)
            {
                GetPossibleMoves();
                BackButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same as GetPossibleMoves, but candidates are all ring spaces not yet collected instead
        /// of dice-reachable spaces, and the die is shown enabled.
        /// </summary>
        void GoToRingQuestion()
        {
            Dice.UpdateState(DiceController.Result, false);
            diceRolled = true;
            VirtualBoardCategoryButtons.ForEach(x => {
                x.Reset();
            });
            List<RectTransform> availableCells = new List<RectTransform>();          
          
            List<BoardSpace> possibleMoves = BoardController.GetRingSpaces();
            possibleMoves = FilterCollectedRings(possibleMoves);
            
            for (int i = 0; i < possibleMoves.Count; i++)
            {
                VirtualBoardCategoryButtons[possibleMoves[i].Index].SetState(true, true, possibleMoves.Exists(x => x.IsRing));
                availableCells.Add(VirtualBoardCategoryButtons[possibleMoves[i].Index].Rect);
            }

            Player currentPlayer = GameModel.gameData.CurrentPlayer;

            for (int i = 0; i < Players.Cells.Count; i++)
            {
                UIUserBoard player = Players.Cells[i].GetComponent<UIUserBoard>();
                player.SetCharacterAlpha((player.GetPlayer().UserId == currentPlayer.UserId) ? 1 : 0.35f);
            }

            UserBoard.SetCharacterSize(DiceController.Result);
            ZoomBoard(availableCells);
        }
    }
}
