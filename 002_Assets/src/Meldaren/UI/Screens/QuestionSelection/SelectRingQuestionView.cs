/*
 * Drives the screen where the current player or team picks a ring question category in a networked
 * quiz game. It keeps players in step through a relay: local GameModel events are forwarded
 * through PhotonController, and the matching PhotonModel events then change game state on the host
 * or on clients and move to other screens. ViewWillAppear subscribes to these events and
 * ViewWillDissappear unsubscribes, so the handlers only run while the view is set up. When a new
 * player's turn begins, the view hides its content, plays a team or individual overlay, and then
 * builds the layout back with a DOTween sequence. Category picks go out as JSON, and each peer
 * decodes them back into CategoryData.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using SoftMasking;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class SelectRingQuestionView : SettingsView, IReconnectableView
    {
        public VoiceModel VoiceModel;
        public GameModel GameModel;
        public VoiceController VoiceController;
        public GameController GameController;
        public AudioController AudioController;
        public PhotonController PhotonController;
        public PhotonModel PhotonModel;
        public VideoController VideoController;
        public VideoModel VideoModel;

        public UIMicrophoneButton MicButton;
        public List<UISelectRingCategoryButton> CategoryButtons;
        public Button ButtonBack;
        public GraphicRaycaster ViewRaycaster;
        public GameObject BoardButton;

        [SerializeField] private TMP_Text title;
        [SerializeField] private List<SoftMask> masks;
        [SerializeField] private CanvasGroup viewCanvasGroup;
        [SerializeField] private UIUserFooter footer;
        [SerializeField] private UIGameTimer timer;
        [SerializeField] private RectTransform topButtonsRect;
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private List<RectTransform> categoriesRect;
        [SerializeField] private List<UIRing> rings;
        [SerializeField] private UIPointsTab uiPointsTab;
        
        public UINewTurnOverlay TeamNewTurnOverlay;
        public UINewTurnOverlay PlayerTurnOverlay;
        /// <summary>
        /// Intro sequence built by NewTurnAnimation; it is killed before a new one starts and when
        /// the object is destroyed.
        /// </summary>
        private Sequence newTurnAnimation;
        /// <summary>
        /// One-second delay that brings the view back in GoToSelectQuestionView; ViewWillDissappear
        /// kills it.
        /// </summary>
        private Sequence showHideSequence;
        /// <summary>
        /// The selected category name with commas and spaces removed; set in OnCategorySelected.
        /// </summary>
        private string categoryTag;
        /// <summary>
        /// The player whose new-turn intro was last prepared. OnPlayerSet compares against it so
        /// the intro does not replay for the same player.
        /// </summary>
        private Player player;

        public UISegue SegueBack;
        public UISegue SegueNext;
        public UISegue SegueToTimesUpView;
        public UISegue SegueToWinningView;
        public UISegue SegueToLeaderboardView;
        public UISegue SegueToSelectRemoteQuestionView;

        /// <summary>
        /// True only when this client holds the turn and the player picked a physical board; the
        /// board switch button is then hidden.
        /// </summary>
        private bool IsPhysicalBoardAssign =>
            PhotonController.IsMyTurn && GameController.GetPlayerSelectBoardType() == Board.Type.Physical;

        /// <summary>
        /// Name this view registers with ReconnectController when it has fully appeared.
        /// </summary>
        public string StateName => "SelectRingQuestionView";
        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            foreach (SoftMask mask in masks)
            {
                mask.enabled = true;
            }

            //Subscription
            GameModel.OnPlayerSet -= OnPlayerSet;
            // Removing these two handlers before adding them keeps a single registration if
            // ViewWillAppear runs again, as it does through Show.
            GameModel.OnCategorySelected -= OnCategorySelected;


            GameModel.OnPlayerSet += OnPlayerSet;
            GameModel.OnCategorySelected += OnCategorySelected;
            // Each category button reports a tap through SelectCategory; the matching removal is
            // in ViewWillDissappear.
            foreach (UISelectRingCategoryButton button in CategoryButtons)
            {
                button.OnRingCategorySelected += SelectCategory;
            }

            timer.Init(GameController);

            // The title term depends on whether the game is played by individuals or by teams.
            if (GameModel.gameData.PlayersType == Players.Type.Individual)
                title.text = LocalizationManager.GetTranslation(Constants.TERM_CHOOSE_YOUR_RING_QUESTION_INDIVIDUAL);
            else
                title.text = LocalizationManager.GetTranslation(Constants.TERM_CHOOSE_YOUR_RING_QUESTION_TEAM);

            //Photon Subscription
            PhotonModel.SelectRingCategoryEvent += SelectRingCategoryEvent;
            PhotonModel.SetCurrentRingCategoryDataEvent += SetCurrentRingCategoryDataEvent;
            PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;
            PhotonModel.GoToBackViewEvent += GoToBackViewEvent;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;

            PhotonModel.SendRoundCompletedEvent += GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent += SetNextPlayerEvent;
            PhotonModel.SendTurnStartedEvent += GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent += GoToQuestionIntroView;
            PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;

            PhotonModel.MoveToVirtualBoardEvent += MoveToVirtualBoardEvent;

            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError += OnLoadVideoError;

            GameModel.OnGameCompleted += OnGameCompleted;
            GameModel.OnGamePaused += OnGamePaused;
            GameModel.OnNextPlayerSet += OnNextPlayerSet;
            GameModel.OnRoundCompleted += OnRoundCompleted;
            GameModel.OnRoundStarted += OnRoundStart;
            GameModel.OnTurnStarted += OnTurnStarted;
            GameModel.OnFinalRoundStarted += OnFinalRoundStarted;

            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;
            VoiceModel.OnReceivingAudio += OnReceivingAudio;

            TeamNewTurnOverlay.OnAnimationCompleted += NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted += NewTurnAnimation;
            // Buttons are bound to categories before SetupPlayer runs, so OnPlayerSet can already
            // find a button to pulse.
            UpdateCategories();
            GameController.SetupPlayer();
            StartCoroutine(FixTopButtonLayout());

            BoardButton.SetActive(!IsPhysicalBoardAssign);
            uiPointsTab.SetVisibility(GameModel.GameData.GameType == Game.Type.Points);
            uiPointsTab.SetPoints(GameModel.CollectedPoints);
            
            // Category buttons and the back button stay locked for the first two seconds after the
            // view appears.
            BlockCategoryButtonsInteraction();
            StartCoroutine(WaitAndEnableCategoriesButton());
        }

        /// <summary>
        /// Runs for two seconds of scaled time, then unlocks the buttons.
        /// EnableCategoryButtonsInteraction is called only here, so after a pick the buttons stay
        /// locked until the view appears again.
        /// </summary>
        private IEnumerator WaitAndEnableCategoriesButton()
        {
            yield return new WaitForSeconds(2.0f);
            
            EnableCategoryButtonsInteraction();

        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            UpdateReconnectData();
        }

        /// <summary>
        /// Undoes every subscription made in ViewWillAppear, stops pulsing buttons and turns off
        /// the soft masks and overlay animations. Hide and OnLeftRoomSuccessEvent call it as well
        /// as the view system.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            // Killing without completing keeps a pending OnComplete from calling Show after the
            // view has left.
            showHideSequence?.Kill(false);
            showHideSequence = null;

            //Subscription
            GameModel.OnPlayerSet -= OnPlayerSet;
            GameModel.OnCategorySelected -= OnCategorySelected;
            foreach (UISelectRingCategoryButton button in CategoryButtons)
            {
                button.DisablePulse();
                button.OnRingCategorySelected -= SelectCategory;
            }


            //Photon Subscription
            PhotonModel.SelectRingCategoryEvent -= SelectRingCategoryEvent;
            PhotonModel.SetCurrentRingCategoryDataEvent -= SetCurrentRingCategoryDataEvent;
            PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;
            PhotonModel.GoToBackViewEvent -= GoToBackViewEvent;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;

            PhotonModel.SendRoundCompletedEvent -= GoToLeaderboardView;
            PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
            PhotonModel.SetNextPlayerEvent -= SetNextPlayerEvent;
            PhotonModel.SendTurnStartedEvent -= GoToSelectQuestionView;
            PhotonModel.SendFinalRoundStartedEvent -= GoToQuestionIntroView;
            PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
            PhotonModel.MoveToVirtualBoardEvent -= MoveToVirtualBoardEvent;

            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessfull;
            VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;

            GameModel.OnGameCompleted -= OnGameCompleted;
            GameModel.OnGamePaused -= OnGamePaused;
            GameModel.OnNextPlayerSet -= OnNextPlayerSet;
            GameModel.OnRoundCompleted -= OnRoundCompleted;
            GameModel.OnRoundStarted -= OnRoundStart;
            GameModel.OnTurnStarted -= OnTurnStarted;
            GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;

            MicButton.OnToggleSet -= OnMicToggleSet;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;

            TeamNewTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;
            PlayerTurnOverlay.OnAnimationCompleted -= NewTurnAnimation;


            foreach (SoftMask mask in masks)
            {
                mask.enabled = false;
            }

            PlayerTurnOverlay.DisableMasks();
            PlayerTurnOverlay.KillAnimation();
            TeamNewTurnOverlay.DisableMasks();
            TeamNewTurnOverlay.KillAnimation();
        }

        /// <summary>
        /// Waits for the end of the frame so the first layout pass has finished, then forces the
        /// top button row to rebuild.
        /// </summary>
        private IEnumerator FixTopButtonLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(topButtonsRect);
        }

        /// <summary>
        /// While paused, turning off the raycaster blocks all input on this view, and music is
        /// paused along with it.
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
        /// Local round end is only forwarded to the network; the response happens in
        /// GoToLeaderboardView on every peer.
        /// </summary>
        private void OnRoundCompleted()
        {
            PhotonController.SendRoundCompleted();
        }

        private void GoToLeaderboardView()
        {
            // Only the host starts the next round. That raises OnRoundStarted, which broadcasts
            // through OnRoundStart and leads to SendStartNewRoundEvent, where the screen actually
            // changes.
            if (PhotonController.IsHost)
                GameController.StartNewRound();
        }

        private void OnRoundStart(Player player, bool isFinalRound)
        {
            PhotonController.SendStartNewRound(player, isFinalRound);
        }

        /// <summary>
        /// Receives the host's new round broadcast. Clients copy the new player and final round
        /// flag; the host already has them.
        /// </summary>
        private void SendStartNewRoundEvent(Player player, bool isFinalRound)
        {
            //This is a check for clients to let them know that host is setting them with new player in next round
            if (!PhotonController.IsHost) 
                GameController.SetStartNewRoundEvent(player, isFinalRound);

            //VIEW RETURN CHECK
            if (!IsVisible) return;
            SegueToLeaderboardView.Perform();
        }

        private void OnNextPlayerSet(Player player)
        {
            PhotonController.SetNextPlayer(player);
        }

        /// <summary>
        /// Clients take the current player sent by the host. The host starts the next turn, which
        /// raises OnTurnStarted and broadcasts it.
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
        /// When the player is still picking a ring question, the view hides and one second later
        /// shows again, which reruns ViewWillAppear and the setup for the new player. Otherwise it
        /// goes back to the previous screen.
        /// </summary>
        private void GoToSelectQuestionView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            if (GameController.IsSelectedRingQuestion)
            {
                showHideSequence?.Kill(false);
                Hide();
                showHideSequence = DOTween.Sequence()
                    .AppendInterval(1f)
                    .OnComplete(() => { Show(); });
            }
            else
            {
                SegueBack.Perform();
            }
        }

        private void OnFinalRoundStarted(bool isFinalRound)
        {
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }

        /// <summary>
        /// Loads the final round intro video; the move on happens in OnLoadVideoSuccessfull or
        /// OnLoadVideoError once loading ends.
        /// </summary>
        private void GoToQuestionIntroView(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            VideoController.LoadCategoryIntroVideo("FINALROUND", 0);
        }

        private void SendCloseTimesUpViewEvent()
        {
            GameController.TurnEnd();
        }

        /// <summary>
        /// Starts loading the ring intro video and stores the name compactly; for example "Arts,
        /// Music" becomes "ArtsMusic".
        /// </summary>
        private void OnCategorySelected(CategoryData category)
        {
            VideoController.LoadCategoryIntroVideo("RING", 0);
            string trimmedString = category.Category.Replace(",", "");
            trimmedString = trimmedString.Replace(" ", "");
            categoryTag = trimmedString;
        }

        /// <summary>
        /// The FINALROUND video goes straight to the next screen. Any other video first sets the
        /// view's alpha to zero, then moves on.
        /// </summary>
        private void OnLoadVideoSuccessfull(Texture texture, string name)
        {
            if (name == "FINALROUND")
            {
                SegueNext.Perform();
                return;
            }

            viewCanvasGroup.alpha = 0f;
            SegueNext.Perform();
        }

        /// <summary>
        /// A load error takes the same path as success, so the game goes on without the video.
        /// </summary>
        private void OnLoadVideoError(string name)
        {
            if (name == "FINALROUND")
            {
                SegueNext.Perform();
                return;
            }

            viewCanvasGroup.alpha = 0f;
            SegueNext.Perform();
        }

        /// <summary>
        /// Looks up the category saved on the current player and pulses its button. The lookup is
        /// by SelectedRingCategoryId in the synced category list.
        /// </summary>
        private void SelectAutoRingCategoryEvent()
        {
            Player player = GameModel.GameData.CurrentPlayer;

            CategoryData category =
                GameModel.GameData.Categories.Find(x => x.Id == player.SelectedRingCategoryId);

            CategoryButtons.Find(x => x.IsCategoryButton(category)).EnablePulse();
        }

        /// <summary>
        /// Handles a category pick from the network. The color is turned into JSON with JsonUtility
        /// on its own, and the whole payload is then serialized with Newtonsoft.
        /// SetCurrentRingCategoryDataEvent does the reverse. An unknown id sends nothing.
        /// </summary>
        private void SelectRingCategoryEvent(int id, string ringColor)
        {
            CategoryData category = GameModel.GameData.Categories.Find(x => x.Id == id);

            if (category != null)
            {
                string catcolor = JsonUtility.ToJson(category.CategoryColor);

                SendCategoryData sendCategoryData = new SendCategoryData(category, catcolor, ringColor, false);
                string sendCategoryDataJson = JsonConvert.SerializeObject(sendCategoryData);

                PhotonController.SendCurrentRingCategoryData(sendCategoryDataJson);

                //Fix for other players category selection
                if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
                    GameController.SetAutoRingCategory(category, ringColor);
            }
        }

        /// <summary>
        /// Handles a tap on a category button. Taps outside this client's turn only show
        /// NotYourTurnView. An allowed tap sends the pick and locks the buttons so a second pick
        /// cannot be sent.
        /// </summary>
        private void SelectCategory(CategoryData category, string ringColor)
        {
            AudioController.PlaySound("Select Question Category_r8b");
            PhotonController.LogTurnDiagnostics("SelectRingQuestionView.SelectCategory");
            
            if (!PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            PhotonController.SelectRingCategory(category.Id, ringColor);
            BlockCategoryButtonsInteraction();
        }

        /// <summary>
        /// Rebuilds CategoryData from the JSON made in SelectRingCategoryEvent, puts back its color
        /// from the nested JSON, and passes the selection to GameController.
        /// </summary>
        private void SetCurrentRingCategoryDataEvent(string categoryData)
        {
            SendCategoryData sendCategoryData = JsonConvert.DeserializeObject<SendCategoryData>(categoryData);
            CategoryData category = sendCategoryData.Category;
            category.CategoryColor = JsonUtility.FromJson<Color32>(sendCategoryData.CategoryColor);

            GameController.SelectRingCategory(category, sendCategoryData.RingColor);
        }

        /// <summary>
        /// Raised when the move to the virtual board comes over the network; opens the remote
        /// question selection screen.
        /// </summary>
        private void MoveToVirtualBoardEvent()
        {
            SegueToSelectRemoteQuestionView.Perform();
        }

        /// <summary>
        /// Starts the mic button off and idle; ViewWillAppear initializes it again with the real
        /// voice chat state.
        /// </summary>
        private void Start()
        {
            MicButton.Init(false, false);
        }
        /// <summary>
        /// Runs whenever the game model sets a player. The footer is refreshed every time. The
        /// new-turn intro plays only if the player has answered nothing yet, is not the player
        /// stored last time, and is selecting a ring question. Otherwise the view is shown at once
        /// and the saved category, if any, is pulsed.
        /// </summary>
        private void OnPlayerSet(Player player)
        {
            footer.Init(player, GameModel.GameData.TargetedRings);

            if (player.AnsweredCounter == 0 && this.player != player && player.IsSelectedRingQuestion)
            {
                if (GameModel.GameData.PlayersType == Players.Type.Team)
                {
                    TeamNewTurnOverlay.gameObject.SetActive(true);
                    PlayerTurnOverlay.gameObject.SetActive(false);

                    TeamNewTurnOverlay.PlayAnimation(player, AudioController,
                        GameModel.gameData.PlayersType); //On Category Selected invoked inside the overlay
                }
                else if (GameModel.GameData.PlayersType == Players.Type.Individual)
                {
                    PlayerTurnOverlay.gameObject.SetActive(true);
                    TeamNewTurnOverlay.gameObject.SetActive(false);

                    PlayerTurnOverlay.PlayAnimation(player, AudioController,
                        GameModel.gameData.PlayersType); //On Category Selected invoked inside the overlay
                }

                // Hides the content the overlay will reveal; NewTurnAnimation restores it when the
                // overlay's OnAnimationCompleted fires.
                PrepareForNewTurnAnimation(player);
            }
            else
            {
                viewCanvasGroup.alpha = 1f;
                TeamNewTurnOverlay.gameObject.SetActive(false);
                PlayerTurnOverlay.gameObject.SetActive(false);

                // This checks the model's current player rather than the player passed in.
                if (GameModel.GameData.CurrentPlayer.IsSelectedRingQuestion)
                {
                    SelectAutoRingCategoryEvent();
                }
            }
        }

        /// <summary>
        /// Stores the player so the intro runs once per player, then hides everything the intro
        /// will bring back: the top buttons move off to the right by their width plus 300, and the
        /// other parts are scaled to zero.
        /// </summary>
        private void PrepareForNewTurnAnimation(Player player)
        {
            this.player = player;
            viewCanvasGroup.alpha = 0f;
            topButtonsRect.anchoredPosition = new Vector3(topButtonsRect.sizeDelta.x + 300f, 0f);
            geniusRect.localScale = Vector3.zero;
            foreach (RectTransform category in categoriesRect)
            {
                category.localScale = Vector3.zero;
            }

            foreach (UIRing ring in rings)
            {
                ring.GetComponent<RectTransform>().localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Builds the intro with SetUpdate(true), so it runs regardless of time scale. Timeline:
        /// top buttons slide in over 0.5 s; categories start their own sequence; the rings join at
        /// 0.5 s, each passed i*0.1 (0, 0.1, 0.2 for three rings); a further 0.5 s pause follows;
        /// the genius rect scales up over 0.3 s; then the final callback runs.
        /// </summary>
        private void NewTurnAnimation()
        {
            viewCanvasGroup.alpha = 1f;
            newTurnAnimation?.Kill();
            newTurnAnimation = DOTween.Sequence().SetUpdate(true)
                .Append(topButtonsRect.DOAnchorPosX(0f, .5f))
                .AppendCallback(AnimateCategories)
                .AppendInterval(0.4f);

            // Join places each ring's Show tween at the start of the 0.4 s interval just appended,
            // not after it.
            for (int i = 0; i < rings.Count; i++)
            {
                newTurnAnimation.Join(rings[i].Show(i * 0.1f));
            }

            newTurnAnimation.AppendInterval(0.5f)
                .Append(geniusRect.DOScale(1f, .3f))
                .SetEase(Ease.OutBack)
                .AppendCallback(() =>
                {
                    // After the footer rings animate, the saved category is pulsed one second
                    // later through Invoke, which goes by scaled time, unlike the sequence.
                    footer.Rings.AnimateRings();
                    if (GameModel.GameData.CurrentPlayer.IsSelectedRingQuestion)
                        Invoke(nameof(SelectAutoRingCategoryEvent), 1f);
                });
        }

        /// <summary>
        /// Scales categories in one after another, each with a sound and a 0.2 s ease; four
        /// categories take about 0.8 s. This sequence is separate and is not stored.
        /// </summary>
        private void AnimateCategories()
        {
            Sequence categoriesSequence = DOTween.Sequence();

            // categoriesRect[i] is read as the loop runs, so each tween keeps its own target; the
            // sound callback does not use i.
            for (int i = 0; i < categoriesRect.Count; i++)
            {
                categoriesSequence.AppendCallback(() =>
                {
                    AudioController.PlaySound(Constants.SFX_QUESTION_SELECT_CATEGORY_IN);
                });

                categoriesSequence.Append(
                    categoriesRect[i].DOScale(1f, .2f)
                        .SetEase(Ease.OutBack)
                );
            }
        }

        /// <summary>
        /// Pairs buttons with categories by position: button k gets GameData.Categories[k]. The
        /// category list needs at least as many entries as there are buttons.
        /// </summary>
        private void UpdateCategories()
        {
            foreach (UISelectRingCategoryButton button in CategoryButtons)
            {
                //Here we already get category data from photon, synced
                button.Init(GameModel.GameData.Categories[CategoryButtons.IndexOf(button)]);
            }
        }

        /// <summary>
        /// Going back leads to the remote selection screen on a virtual board and to the previous
        /// screen otherwise.
        /// </summary>
        private void GoToBackViewEvent()
        {
            if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
                SegueToSelectRemoteQuestionView.Perform();
            else
                SegueBack.Perform();
        }

        /// <summary>
        /// After leaving the room this runs the same disappear steps as Hide, so subscriptions are
        /// dropped.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Asks for confirmation first. Only OK deletes the game save and then leaves through
        /// GoToHomeView; Cancel does nothing.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AlertData data = new AlertData()
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>()
                {
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                }
            };

            ModalView.Instance.ShowAlert(data, true, (buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        /// <summary>
        /// Saves to the server behind the loading view. On success it leaves the Photon room, which
        /// leads to OnLeftRoomSuccessEvent. On failure it shows the returned alert and stays.
        /// </summary>
        public void GoToHomeView()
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

        public void ButtonMicTapped(bool isPressed)
        {
            VoiceController.ManageTrasmitVoice(isPressed);
        }

        /// <summary>
        /// The back tap is sent through Photon and reaches every peer as GoToBackViewEvent, so all
        /// of them change screens together.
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

        /// <summary>
        /// Subject to the same turn check as back; the board switch returns from the network as
        /// MoveToVirtualBoardEvent.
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

        /// <summary>
        /// Kills both stored tweens and unsubscribes from GameModel, if it is still assigned, so
        /// destroyed objects get no more callbacks.
        /// </summary>
        private void OnDestroy()
        {
            showHideSequence?.Kill(false);
            newTurnAnimation?.Kill(false);
            if (GameModel != null)
            {
                GameModel.OnPlayerSet -= OnPlayerSet;
                GameModel.OnCategorySelected -= OnCategorySelected;
                GameModel.OnGameCompleted -= OnGameCompleted;
                GameModel.OnGamePaused -= OnGamePaused;
                GameModel.OnNextPlayerSet -= OnNextPlayerSet;
                GameModel.OnRoundCompleted -= OnRoundCompleted;
                GameModel.OnRoundStarted -= OnRoundStart;
                GameModel.OnTurnStarted -= OnTurnStarted;
                GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;
            }
        }

        /// <summary>
        /// Forwarded to the network; each peer then runs SendGameCompletedEvent.
        /// </summary>
        private void OnGameCompleted()
        {
            PhotonController.SendGameCompleted();
        }

        /// <summary>
        /// Adds the final round completion points before showing the winning screen.
        /// </summary>
        private void SendGameCompletedEvent()
        {
            GameController.AddFinalRoundCompletionPoints();
            SegueToWinningView.Perform();
        }

        /// <summary>
        /// Runs the full disappear lifecycle, including unsubscribing; Show reverses it by running
        /// ViewWillAppear again.
        /// </summary>
        private void Hide()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        private void Show()
        {
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();
        }

        private void BlockCategoryButtonsInteraction()
        {
            foreach (UISelectRingCategoryButton button in CategoryButtons)
            {
                button.DisableInteraction();
            }

            // Turning off the Button component stops the back button from getting clicks while the
            // picks are locked.
            ButtonBack.enabled = false;
        }

        private void EnableCategoryButtonsInteraction()
        {
            foreach (UISelectRingCategoryButton button in CategoryButtons)
            {
                button.EnableInteraction();
            }

            ButtonBack.enabled = true;
        }

        /// <summary>
        /// Animates the mic icon while voice audio is coming in from others.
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
        /// Toggling the mic button starts or stops sending voice, as ButtonMicTapped does, with a
        /// tap sound added.
        /// </summary>
        private void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            
            VoiceController.ManageTrasmitVoice(isOn);
        }
    }
}
