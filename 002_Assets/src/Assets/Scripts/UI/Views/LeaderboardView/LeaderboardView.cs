/*
 * Shows the standings between rounds of a networked game and routes play on to the next screen.
 * When the view appears, it subscribes to model events and resets its podiums. On the host, it
 * also ranks the players and broadcasts their user IDs as JSON. Every instance, host or not,
 * handles that broadcast in PopulatePlayerData, which is subscribed for the object's whole
 * lifetime in Start. That method fills the podiums, orders them, and moves the spotlight onto
 * first place. Local GameModel events are each paired with a PhotonController send call, and the
 * view acts on the matching PhotonModel event by performing a segue. A two-second check after
 * ViewAppeared refills the podiums when none were populated.
 */
using System.Collections;
using System.Collections.Generic;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using DG.Tweening;
using UnityEngine;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;
using UIToolkit.UI;
using System.Linq;
using SoftMasking;

namespace Meldaren.UI
{
    /// <summary>
    /// StateName and UpdateReconnectData make up the IReconnectableView part, storing this view's
    /// name as the reconnect state.
    /// </summary>
    public class LeaderboardView : SettingsView, IReconnectableView
    {
        public GameModel GameModel;
        public VideoModel VideoModel;
        public GameController GameController;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public AudioController AudioController;
        public VideoController VideoController;
        public GameRegistrationController GameRegistrationController;
        public HomeController HomeController;
        public PostRoundMessagesController PostRoundMessagesController;
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;

        public TMP_Text Title;
        public UIMicrophoneButton MicButton;

        [SerializeField]
        private UIGeniusRenderTexture uIGeniusRenderTexture;

        /// <summary>
        /// Filled in rank order, so index 0 holds first place. PopulatePlayerData reads indexes 4
        /// and 5 directly, so the list needs at least six podiums and no more ranked players than
        /// podiums.
        /// </summary>
        public List<UILeaderboardPlayer> PlayerPodiums;
        public RectTransform Spotlight;
        public CanvasGroup SpotlightCanvasGroup;

        public GraphicRaycaster ViewRaycaster;
        public RectTransform LeraderboardContainer;

        [SerializeField]
        private UIArrowsAnimation arrowsAnimation;

        [SerializeField]
        private List<SoftMask> masks;

        [Header("Segues")]
        public UISegue SegueToSelectQuestionView;
        public UISegue SegueToTimesUpView;
        public UISegue SegueToWinningView;
        public UISegue SegueToQuestionIntroView;
        public UISegue SegueToSelectRingQuestionView;
        public UISegue SegueToSelectRemoteQuestionView;

        public string StateName => "LeaderboardView";

        /// <summary>
        /// Set only on the host when GameData exists, and null otherwise. ReconnectEvent uses it to
        /// choose between this list and the IDs stored in ReconnectController.
        /// </summary>
        private List<Player> rankedPlayers;
        private Sequence reconnectSequence;

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        /// <summary>
        /// Set in ViewWillAppear and cleared only in ViewDisappeared. A second ViewWillAppear
        /// without a full disappear therefore returns early, so handlers are not added twice and
        /// avatars are not rebuilt.
        /// </summary>
        bool isViewShown;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            if (isViewShown)
            {
                Debug.Log("[LeaderboardView] Already shown. It won't resubscribe or re-create avatars. This prevents burst in next round.");
      
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogBurstPrevented();
                return;
            }
            base.ViewWillAppear(sourceView);
            isViewShown = true;

            // Masks are on only while the view is shown; ViewWillDissappear turns them off again.
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }

            // Each subscription here is removed in ViewWillDissappear. Add the matching removal
            // when adding one, or the handler keeps firing after the view has gone.
            PhotonModel.SendStartNewRoundEvent += SendStartNewRoundEvent;
            PhotonModel.SendGameCompletedEvent += SendGameCompletedEvent;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.SendStartNewTurnEvent += SendStartNewTurnEvent;
            PhotonModel.StartNewRoundEvent += StartNewRoundEvent;
            PhotonModel.SendTurnStartedEvent += SendTurnStartedEvent;
            PhotonModel.SendFinalRoundStartedEvent += SendFinalRoundStartedEvent;
            VideoModel.OnLoadIntroVideoSuccessfull += OnLoadVideoSuccessful;
            VideoModel.OnLoadIntroVideoError += OnLoadVideoError;
            GameModel.OnGameTimeout += GameTimedOut;
            GameModel.OnGameCompleted += OnGameCompleted;
            GameModel.OnGamePaused += OnGamePaused;
            GameModel.OnTurnStarted += OnTurnStarted;
            GameModel.OnFinalRoundStarted += OnFinalRoundStarted;
            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            // Sets the mic button to the current voice state, replacing the all-off state set in
            // Start.
            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;

            // The spotlight stays invisible until SpotlightPosition has moved it over the
            // first-place podium.
            SpotlightCanvasGroup.alpha = 0;

            AudioController.StopAllMusic();
            SetTitle();
            // Sends the ranking only on the host; the other instances receive it through
            // PopulatePlayerData.
            GetPlayersRanking();
            FixLayout();
            
            PhotonController.StartNewRound();
            arrowsAnimation.Init();
            arrowsAnimation.Animate(-1);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            UpdateReconnectData();
            // Starts the two-second check that refills the podiums when they are still empty.
            ReconnectEvent();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            PhotonModel.SendStartNewRoundEvent -= SendStartNewRoundEvent;
            PhotonModel.SendGameCompletedEvent -= SendGameCompletedEvent;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.SendStartNewTurnEvent -= SendStartNewTurnEvent;
            PhotonModel.StartNewRoundEvent -= StartNewRoundEvent;
            PhotonModel.SendTurnStartedEvent -= SendTurnStartedEvent;
            PhotonModel.SendFinalRoundStartedEvent -= SendFinalRoundStartedEvent;
            VideoModel.OnLoadIntroVideoSuccessfull -= OnLoadVideoSuccessful;
            VideoModel.OnLoadIntroVideoError -= OnLoadVideoError;
            GameModel.OnGameTimeout -= GameTimedOut;
            GameModel.OnGameCompleted -= OnGameCompleted;
            GameModel.OnGamePaused -= OnGamePaused;
            GameModel.OnTurnStarted -= OnTurnStarted;
            GameModel.OnFinalRoundStarted -= OnFinalRoundStarted;
            MicButton.OnToggleSet -= OnMicToggleSet;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            
            // Killing the sequence stops its OnComplete from repopulating podiums after the view
            // has gone.
            reconnectSequence?.Kill();
            // Stops any pending spotlight, render-texture or font-size coroutine started by
            // PopulatePlayerData.
            StopAllCoroutines();
            uIGeniusRenderTexture.Cleanup();
            foreach (UILeaderboardPlayer player in PlayerPodiums)
            {
                player.DestroyGenius();
            }

            // Resets every podium so the next showing starts from the Inactive state that
            // ReconnectEvent checks for.
            InActiveEmptyPodiums();
            arrowsAnimation.KillAnimation();

            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            isViewShown = false;
        }

        private void Start()
        {
            // Mic stays off until the view appears. The ranking handler is added here rather than
            // in ViewWillAppear, so it lives until OnDestroy and still runs while the view is
            // hidden.
            MicButton.Init(false, false);
            PhotonModel.SendPlayersRankingEvent += PopulatePlayerData;
        }

        private void OnGamePaused(bool isPaused)
        {
            // Disabling the raycaster blocks taps on this view for as long as the game is paused.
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

        private void SetSpotlightPosition(RectTransform rect)
        {
            StartCoroutine(SpotlightPosition(rect));
        }

        private void SendStartNewTurnEvent()
        {
            GameController.StartNewTurn();
        }

        private void SendStartNewRoundEvent(Player player, bool isFinalRound)
        {
            // Only instances that are not the host pass the new-round data to GameController; the
            // host ignores this event.
            if (!PhotonController.IsHost)
            {
                GameController.SetStartNewRoundEvent(player, isFinalRound);
            }
        }


        private void StartNewRoundEvent()
        {
            // The save result is only logged, so a failed save does not stop the round flow.
            GameController.SaveGamePerRound(() => { Debug.Log("Save game per round success");}, (string error) => { Debug.LogError("Save game per round error: " + error);});
        }

        private void OnTurnStarted(bool isFinalRound)
        {
            PhotonController.SendTurnStarted(isFinalRound);
        }

        private void SendTurnStartedEvent(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);

            // Virtual boards go to the remote selection view; otherwise the ring flag picks the
            // ring view, and everything else goes to the regular selection view.
            if (GameController.GetPlayerSelectBoardType() == Board.Type.Virtual)
            {
                SegueToSelectRemoteQuestionView.Perform();
            }
            else if (GameController.IsSelectedRingQuestion)
            {
                SegueToSelectRingQuestionView.Perform();
            }
            else
            {
                SegueToSelectQuestionView.Perform();
            }
            // Clears the stored ranked IDs once play moves on to the next turn.
            ReconnectController.Instance.SetRankedPlayers(null);
        }

        private void OnFinalRoundStarted(bool isFinalRound)
        {
            PhotonController.SendFinalRoundStarted(isFinalRound);
        }

        private void SendFinalRoundStartedEvent(bool isFinalRound)
        {
            GameController.SetFinalRound(isFinalRound);
            // Both the video success and error handlers perform the same segue, so the final round
            // goes on even if the intro video fails to load.
            VideoController.LoadCategoryIntroVideo("FINALROUND", 0);
            ReconnectController.Instance.SetRankedPlayers(null);
        }

        private void OnLoadVideoSuccessful(Texture texture, string name)
        {
            SegueToQuestionIntroView.Perform();
        }

        private void OnLoadVideoError(string name)
        {
            SegueToQuestionIntroView.Perform();
        }

        private void OnLeftRoomSuccessEvent()
        {
            reconnectSequence?.Kill();
            // Runs the full hide sequence itself: ViewWillDissappear removes the handlers and
            // ViewDisappeared clears isViewShown, so the view can appear again later.
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        private IEnumerator SpotlightPosition(RectTransform rect)
        {
            // Waits until the end of the frame before reading the podium's position, so the layout
            // changes made in PopulatePlayerData have run.
            yield return new WaitForEndOfFrame();

            // Only the x position follows the podium; the spotlight keeps its own height.
            Spotlight.position = new Vector2(rect.position.x, Spotlight.position.y);
            SpotlightCanvasGroup.alpha = 1;
        }

        private void SetTitle()
        {
            // The title arrives through a callback, so it is filled in whenever the message
            // controller answers.
            PostRoundMessagesController.GetPostRoundMessage((string postRoundMessage) =>
            {
                Title.text = postRoundMessage;
            });
        }

        private void InActiveEmptyPodiums()
        {
            for (int i = 0; i < PlayerPodiums.Count; i++)
            {
                PlayerPodiums[i].ResetState();
            }
        }

        private void GetPlayersRanking()
        {
            // Reset on every appear, so a stale ranking from an earlier round is never reused.
            rankedPlayers = null;

            if (GameModel.GameData is not null && PhotonController.IsHost)
            {
                rankedPlayers = GameController.GetPlayersRanking();
                // The same ID list is stored for reconnects and broadcast as a JSON array of ints,
                // for example "[12,7,3]" for three players in rank order.
                var rankedPlayersIds = rankedPlayers.Select(c => c.UserId).ToList();
                ReconnectController.Instance.SetRankedPlayers(rankedPlayersIds);
                PhotonController.SendPlayersRanking(SerializeRankedPlayer(rankedPlayers));
            }
        }

        private void PopulatePlayerData(string rankingPlayers)
        {
            // This local list shadows the field. It is rebuilt from GameData on every instance, so
            // it can differ from the host's list when an ID is missing.
            var rankedPlayers = DeserializeRankedPlayer(rankingPlayers);
            InActiveEmptyPodiums();
            // Moves podiums 4 and 5 to the end of the sibling order. With six podiums and two
            // players, the steps below then give the order 4, 5, and then the rest; with four
            // players, podium 5 comes first and podium 4 last.
            PlayerPodiums[4].RectTransform.SetAsLastSibling();
            PlayerPodiums[5].RectTransform.SetAsLastSibling();
            for (int i = 0; i < rankedPlayers.Count; i++)
            {
                // Rank is passed as one-based, so rankedPlayers[0] is shown as rank 1.
                PlayerPodiums[i].Init(rankedPlayers[i], i + 1, GameModel.GameData);
            }

            if (rankedPlayers.Count < 5)
            {
                PlayerPodiums.Last().RectTransform.SetAsFirstSibling();
            }

            if (rankedPlayers.Count < 3)
            {
                PlayerPodiums[4].RectTransform.SetAsFirstSibling();
            }

            SetSpotlightPosition(PlayerPodiums[0].RectTransform);

            // Starts a fresh render-texture init on each populate, one frame after the podiums are
            // initialised.
            StopCoroutine(ShowRenderTexture());
            StartCoroutine(ShowRenderTexture());
            StartCoroutine(SetPlayersFontSize());
        }

        private string SerializeRankedPlayer(List<Player> rankedPlayers)
        {
            var rankedPlayersIds = rankedPlayers.Select(c => c.UserId).ToList();
            string rankedPlayersIdsJson = JsonConvert.SerializeObject(rankedPlayersIds);

            return rankedPlayersIdsJson;
        }

        private List<Player> DeserializeRankedPlayer(string rankedPlayerId)
        {
            var ranked = new List<Player>();
            // IDs must be ints that match Player.UserId. IDs not found in GameData are dropped and
            // the ranks close up, so "[12,99,3]" with 99 unknown shows two players ranked 1 and 2.
            // JSON "null" gives an empty list.
            var rankedPlayerIds = JsonConvert.DeserializeObject<List<int>>(rankedPlayerId);
            if (rankedPlayerIds is not null)
            {
                for (int i = 0; i < rankedPlayerIds.Count; i++)
                {
                    var player = GameModel.GameData.Players.Find(x => x.UserId == rankedPlayerIds[i]);
                    if (player is not null)
                    {
                        ranked.Add(player);
                    }
                }
            }
            else
            {
                Debug.Log("[LeaderboardView] Ranked Player is null, will return empty list");
            }

            return ranked;
        }

        private void ReconnectEvent()
        {
            // Two seconds after appearing, if every podium is still Inactive, the ranking is
            // rebuilt from the host's list or from the IDs kept in ReconnectController. It then
            // runs through the same PopulatePlayerData path as a broadcast.
            reconnectSequence = DOTween.Sequence();

            // Handles a case where view does not get player avatar on rejoin
            reconnectSequence.AppendInterval(2).OnComplete(() =>
            {
                var isEmptyPlayer = PlayerPodiums.All(x => x.CurrentState == UILeaderboardPlayer.State.Inactive);
                if (isEmptyPlayer)
                {
                    string rankedPlayersIdsJson;
                    
                    if (rankedPlayers is null)
                    {
                        var rankedPlayersIds = ReconnectController.Instance.GetRankedPlayers();
                        rankedPlayersIdsJson = JsonConvert.SerializeObject(rankedPlayersIds);
                    }
                    else
                    {
                        rankedPlayersIdsJson = SerializeRankedPlayer(rankedPlayers);
                    }

                    PopulatePlayerData(rankedPlayersIdsJson);
                }
            });
        }

        private IEnumerator ShowRenderTexture()
        {
            // Waits until the end of the frame so the podiums initialised in PopulatePlayerData
            // exist before the render texture is set up.
            yield return new WaitForEndOfFrame();
            uIGeniusRenderTexture.Init();
        }

        public void ButtonContinueTapped()
        {
            AudioController.PlaySound("Button Tap");
            PhotonController.StartNewTurn();
        }

        public void ButtonHomeTapped()
        {
            AlertData alertData = new()
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>() { Constants.TERM_OK, Constants.TERM_CANCEL },
            };

            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
            {
                // Only OK deletes the save and heads home; any other button just closes the alert.
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        public void GoToHomeView()
        {
            LoadingView.Instance.Show();
            // The loading overlay covers the save. On success the room is left; on failure the
            // error is shown as an alert and the player stays on this view.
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
                    return;
                });
            });
        }

        private void OnGameCompleted()
        {
            PhotonController.SendGameCompleted();
        }

        private void SendGameCompletedEvent()
        {
            // Final-round points are added before the winning view is shown.
            GameController.AddFinalRoundCompletionPoints();
            SegueToWinningView.Perform();
        }

        private void GameTimedOut()
        {
            SegueToTimesUpView.Perform();
        }

        private void FixLayout()
        {
            // Only aspect ratios above 1.78 are changed. The aspect, taken within the range 1.77
            // to 2.162, is remapped to an offset of 150 to 500. That offset pulls the container in
            // by the same amount on the left and the right.
            float screenAspect = camera.aspect;
            if (screenAspect > 1.78f)
            {
                float targetOffset = ExtenssionMethods.Remap(screenAspect, 1.77f, 2.162f, 150, 500);

                LeraderboardContainer.offsetMin = new Vector2(targetOffset, LeraderboardContainer.offsetMin.y);
                LeraderboardContainer.offsetMax = new Vector2(-targetOffset, LeraderboardContainer.offsetMax.y);
            }
        }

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

        void OnDestroy()
        {
            // Mirrors the subscription made in Start.
            PhotonModel.SendPlayersRankingEvent -= PopulatePlayerData;
        }

        private IEnumerator SetPlayersFontSize()
        {
            // Starts from 65 and keeps the smallest name size found on any podium, then applies it
            // to all. So podium sizes 60, 48 and 65 make every name 48, and no name is ever set
            // above 65.
            var fontSize = 65f;
            yield return new WaitForEndOfFrame();
            for (int i = 0; i < PlayerPodiums.Count; i++)
            {
                var playerFontsize = PlayerPodiums[i].GetPlayerNameFontSize();
                if (playerFontsize < fontSize)
                {
                    fontSize = playerFontsize;
                }
            }

            foreach (var player in PlayerPodiums)
            {
                player.SetPlayerNameFontSize(fontSize);
            }
        }
    }
}
