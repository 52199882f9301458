/*
 * Runs the end-of-game screen. On appearing it subscribes to game, network, voice, video and
 * golden question events and starts a timed sequence: the winner announcement, then winning music,
 * confetti and a pulsing podium, and finally a review popup. The host ranks the players and
 * broadcasts their user IDs as JSON; the ranking handler subscribed in Start turns them back into
 * players and fills up to three podiums. If no podium has a player two seconds after appearing,
 * the view builds them from local or reconnect data. After a two-second delay the host saves the
 * game, then the golden question flow chooses between a golden question button, loaded through
 * Addressables, and the home and next buttons. Every subscription made in ViewWillAppear is
 * removed in ViewWillDissappear, which also kills tweens and releases the button instance.
 */
using UIToolkit.UI;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Meldaren.Controllers;
using Meldaren.Models;
using Meldaren.Data;
using UnityEngine.UI;
using DG.Tweening;
using SoftMasking;
using VoxelBusters.EssentialKit;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class WinningView : UIView, IReconnectableView
    {
        public GameModel GameModel;
        public AudioModel AudioModel;
        public GameController GameController;
        public PhotonController PhotonController;
        public AudioController AudioController;
        public PhotonModel PhotonModel;
        public GameRegistrationModel GameRegistrationModel;
        public VoiceModel VoiceModel;

        [SerializeField]
        private SettingsModel settingsModel;
        public VoiceController VoiceController;

        public VideoModel VideoModel;
        public VideoController VideoController;

        public UIMicrophoneButton MicButton;

        public GoldenQuestionModel GoldenQuestionModel;

        public List<UIWinningPodium> Podiums;
        /// <summary>
        /// Added to the announcement sound's length to time the reveal. With a 5 s sound and the
        /// default -2, the winner is revealed at 3 s.
        /// </summary>
        public float revealWinnerDelay = -2f;
        public Image ReviewPopupBackground;
        public RectTransform ReviewPopupOverlayRect;
        [SerializeField] private Transform goldenQuestionButtonRoot;
        [SerializeField] private GameObject congratulations;
        [SerializeField] private GameObject topBar;
        [SerializeField] private GameObject nextButton;
        [SerializeField] private UIArrowsAnimation arrowsAnimation;
        [SerializeField] private UIGeniusRenderTexture uIGeniusRenderTexture;
        [SerializeField] private CanvasGroup winnerPodium;
        [SerializeField] private List<SoftMask> masks;
        public UISegue SegueToPlayNewGame;
        [SerializeField] private UISegue segueToGoldenQuestionIntroView;
        public List<GameObject> ConfettiBlastParticleSystem;
        /// <summary>
        /// Win timeline, podium pulse and popup tweens are kept in fields so ViewWillDissappear or
        /// a restart can kill them.
        /// </summary>
        private Sequence winSequence;
        private Tween podiumTween;
        private Sequence reviewPopupSequence;
        private GameObject goldenQuestionButton;
        /// <summary>
        /// Filled only on the host by GetPlayersRanking. On other clients it stays null, so
        /// ReconnectEvent falls back to the IDs held by ReconnectController.
        /// </summary>
        private List<Player> rankedPlayers;
        /// <summary>
        /// Key passed to ReconnectController so a reconnecting client can be returned to this view.
        /// </summary>
        public string StateName => "WinningView";
        public GameObject HomeButton;
        private Sequence reconnectSequence;

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            // Masks are switched on only while the view is shown; ViewWillDissappear switches them
            // off again.
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }
            // Each handler added here has a matching removal in ViewWillDissappear. Keep the two
            // lists in step, or handlers run after the view closes.
            GameModel.OnGameFinished += OnGameFinished;
            PhotonModel.FinishGameEvent += FinishGameEvent;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.SelectGoldenQuestionEvent += SelectGoldenQuestionEvent;
            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            VideoModel.OnLoadGoldenQuestionIntroVideoSuccessfull += OnLoadGoldenQuestionIntroVideoSuccessfull;
            VideoModel.OnLoadGoldenQuestionIntroVideoError += OnLoadGoldenQuestionIntroVideoError;
            // Reinitialises the mic button from the current voice state, replacing the off/off
            // setup done in Start.
            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;
            
            GoldenQuestionModel.OnSendGoldenQuestionResultEvent += OnSendGoldenQuestionResultEvent;

            nextButton.SetActive(false);
            // Hides the review popup so that the last step of the win sequence can scale it in
            // from zero.
            InitializeReviewPopupOverlay();
            GetPlayersRanking();

            DoWinSequence();

            // Confetti stays off until the reveal callback in DoWinSequence turns it on.
            StopConfettiParticle();
            // The win and save sequences use SetUpdate(true), so they ignore Time.timeScale
            // whatever its value.
            Time.timeScale = 1f;

            winnerPodium.alpha = 1f;
            HomeButton.SetActive(false);
            // Only schedules the work; the save and golden question flow start two seconds later.
            StoreSaveGameData();
            AudioController.ResetMusicVolumeScale();
            congratulations.SetActive(true);
            topBar.SetActive(true);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            UpdateReconnectData();
            // Must follow UpdateReconnectData so the reconnect state is set before the delayed
            // podium check is scheduled.
            ReconnectEvent();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            GameModel.OnGameFinished -= OnGameFinished;
            PhotonModel.FinishGameEvent -= FinishGameEvent;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.SelectGoldenQuestionEvent -= SelectGoldenQuestionEvent;
            VideoModel.OnLoadGoldenQuestionIntroVideoSuccessfull -= OnLoadGoldenQuestionIntroVideoSuccessfull;
            VideoModel.OnLoadGoldenQuestionIntroVideoError -= OnLoadGoldenQuestionIntroVideoError;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            MicButton.OnToggleSet -= OnMicToggleSet;
            
            GoldenQuestionModel.OnSendGoldenQuestionResultEvent -= OnSendGoldenQuestionResultEvent;
            arrowsAnimation.KillAnimation();
            nextButton.SetActive(false);
            StopConfettiParticle();
            uIGeniusRenderTexture.Cleanup();
            if (reconnectSequence != null)
            {
                // Kill(false) stops the tween without completing it, so its pending callbacks do
                // not fire.
                reconnectSequence.Kill(false);
            }
            foreach (var p in Podiums)
            {
                p.ResetPodium();
            }
            podiumTween?.Kill(false);
            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
            if (goldenQuestionButton != null)
            {
                // Releases the instance created by ShowGoldenQuestionButton through Addressables.
                Addressables.ReleaseInstance(goldenQuestionButton);
            }
            winSequence?.Kill(false);
			AudioController.StopWinningMusic();
		}

        private void Start()
        {
            // Unlike the other events, this one is held from Start to OnDestroy, so a ranking
            // received while the view is hidden still reaches the podiums.
            PhotonModel.SendPlayersRankingEvent += SetupPodiumsInRankingOrder;
            MicButton.Init(false, false);
        }

        private void OnDestroy()
        {
            PhotonModel.SendPlayersRankingEvent -= SetupPodiumsInRankingOrder;
        }

        /// <summary>
        /// Builds the win timeline: wait for the announcement length plus revealWinnerDelay, then
        /// reveal the winner, wait 5 s, then show the review popup. With a 5 s sound, the reveal
        /// comes at 3 s and the popup at 8 s. If the sound is not in the catalogue, the base delay
        /// is 0.
        /// </summary>
        private void DoWinSequence()
        {
            Debug.Log("DoWinSequence");
            AudioController.PlaySound("Winner announcement");

            winSequence = DOTween.Sequence();
            winSequence.SetUpdate(true);
            float delayTime = 0;
            if (AudioModel.SoundsCatalogue.GetSound("Winner announcement", out SoundData sound))
            {
                delayTime = sound.Length;
            }

            winSequence.AppendInterval(delayTime + revealWinnerDelay);
            winSequence.AppendCallback(() =>
            {
                // The winning music is chosen by the character name of the player ranked first.
                var playerRanking = GameModel.GetPlayersRanking(null);
                var winnerCharacterName = playerRanking[0].CharacterName;
                AudioController.StopAllMusic();
                AudioController.PlayWinningMusic(winnerCharacterName);
                PlayConfettiParticle();
                AnimateWinnerPodium();
            });
            winSequence.AppendInterval(5f);
            winSequence.AppendCallback(ShowReviewPopup);
        }

        private void AnimateWinnerPodium()
        {
            podiumTween?.Kill(false);
            // Loops the podium alpha between its start value and 0.4 every second with no end. The
            // old tween is killed first so two pulses never stack. ViewWillAppear resets alpha to
            // 1.
            podiumTween = winnerPodium.DOFade(0.4f, 1f).SetLoops(-1, LoopType.Yoyo);
        }

        private void GetPlayersRanking()
        {
            if (GameModel.GameData != null)
            {
                // Only the host ranks the players. The ID order is stored for reconnects and then
                // broadcast, and the broadcast comes back to every client through
                // SendPlayersRankingEvent.
                if (PhotonController.IsHost)
                {
                    rankedPlayers =  GameController.GetPlayersRanking(GameModel.GameData.CurrentPlayer);
                    var rankedPlayerId = rankedPlayers.Select(c => c.UserId).ToList();
                    ReconnectController.Instance.SetRankedPlayers(rankedPlayerId);
                    PhotonController.SendPlayersRanking(SerializeRankedPlayer(rankedPlayers));
                }
            }
        }

        /// <summary>
        /// Fills podiums from a JSON list of user IDs. The count is clamped to 1..3: two players
        /// fill podiums 0 and 1 and hide podium 2, and five players fill all three. The first
        /// podium is flagged as the winner. The render texture is initialised now and again at the
        /// end of the frame, and font sizes are evened out after the frame.
        /// </summary>
        private void SetupPodiumsInRankingOrder(string rankingPlayers)
        {
            var rankedPlayers = DeserializeRankedPlayer(rankingPlayers);
            var podiumCount = Mathf.Clamp(rankedPlayers.Count, 1, 3);
            Debug.Log($"Podium players count: {podiumCount}");
            var podiumPlayers = rankedPlayers.GetRange(0, podiumCount);
            for (var i = 0; i < podiumCount; i++)
            {
                Podiums[i].Init(podiumPlayers[i], GameModel.GameData, (i == 0));
            }

            Podiums[2].gameObject.SetActive(podiumPlayers.Count > 2);
            uIGeniusRenderTexture.Init();
            StartCoroutine(InitGeniusesTexture());
            StartCoroutine(SetPlayersFontSize());
        }

        /// <summary>
        /// Sends only the user IDs, in rank order, as a JSON array such as [12,7,3].
        /// </summary>
        private string SerializeRankedPlayer(List<Player> rankedPlayers)
        {
            var idSerializable = rankedPlayers.Select(c => c.UserId).ToList();
            return JsonConvert.SerializeObject(idSerializable);
        }

        /// <summary>
        /// Looks up each ID in GameData.Players in order; List.Find yields null for an ID with no
        /// match.
        /// </summary>
        private List<Player> DeserializeRankedPlayer(string rankedPlayerId)
        {
            var rankedPlayers = JsonConvert.DeserializeObject<List<int>>(rankedPlayerId);
            var rankedPlayerData = new List<Player>();
            for (int i = 0; i < rankedPlayers.Count; i++)
            {
                rankedPlayerData.Add(GameModel.GameData.Players.Find(x => x.UserId == rankedPlayers[i]));
            }
            return rankedPlayerData;
        }

        /// <summary>
        /// Runs the texture Init again once the current frame has finished rendering.
        /// </summary>
        private System.Collections.IEnumerator InitGeniusesTexture()
        {
            yield return new WaitForEndOfFrame();
            uIGeniusRenderTexture.Init();
        }

        private void ShowWinner()
        {
            Debug.Log("ShowWinner");
            AudioController.PlayMusic("Winner-Music-End-Game");
            PlayConfettiParticle();

            RateMyApp.AskForReviewNow(true);
        }

        /// <summary>
        /// Leaving the room leads to OnLeftRoomSuccessEvent, which runs this view's disappear
        /// steps.
        /// </summary>
        private void OnGameFinished()
        {
            GameController.DeleteGameSave();
            GoldenQuestionModel.Reset();
            PhotonController.LeaveRoom();
        }

        /// <summary>
        /// After 2 s, a host whose data is not yet on the server runs a chain: golden question
        /// config, then the server save, then a local save, a reset of reconnect data and the
        /// golden question flow. If the server save fails, an alert is shown and the golden
        /// question flow does not run in that chain. Non-hosts and already saved games go straight
        /// to the golden question flow.
        /// </summary>
        private void StoreSaveGameData()
        {
            DOTween.Sequence().AppendInterval(2f).SetUpdate(true).OnComplete(() =>
            {
                Debug.Log("StoreSaveGameData");
                if (PhotonController.IsHost && !GameModel.GameData.IsDataSavedToServer)
                {
                    GameController.SetGoldenQuestionConfig(() =>
                    {
                        GameController.SaveGameDetailsToServer(() =>
                        {
                            GameController.SaveGame();
                            ReconnectController.Instance.ResetGameData();
                            PlayGoldenQuestion();
                            Debug.Log("StoreSaveGameData Success");
                        },
                            (AlertData data) =>
                            {
                                ModalView.Instance.ShowAlert(data, false,
                            (string buttonTerm) =>
                            {
                            });
                            }
                        );
                    });
                }
                else
                {
                    PlayGoldenQuestion();
                }
            });
        }

        /// <summary>
        /// With golden questions off, the save is deleted and home and next are offered. If a
        /// golden question was already played, a synced one shows its button and otherwise home and
        /// next are offered. If none was played, only the host requests one: success does nothing
        /// here, and an error shows the home button. A non-host client takes no action in that
        /// case.
        /// </summary>
        private void PlayGoldenQuestion()
        {
            if (GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.GoldenQuestionEnabled)
            {
                Debug.Log(GoldenQuestionModel.IsPlayedGoldenQuestion);
                if (GoldenQuestionModel.IsPlayedGoldenQuestion)
                {
                    if (GoldenQuestionModel.IsGoldenQuestionSync)
                    {

                        HomeButton.SetActive(true);
                        ShowGoldenQuestionButton();
                    }
                    else
                    {
                        HomeButton.SetActive(true);
                        nextButton.SetActive(true);
                        arrowsAnimation.Init();
                        arrowsAnimation.Animate();
                    }
                }
                else
                {
                    if (PhotonController.IsHost)
                    {
                        GoldenQuestionModel.PlayGoldenQuestion(PhotonController.IsHost, GameModel.gameData.SessionToken,
                            () =>
                            {
                            },
                            (string error) =>
                            {
                                HomeButton.SetActive(true);
                                Debug.Log(error);
                            }
                        );
                    }
                }
            }
            else
            {
                GameController.DeleteGameSave();
                HomeButton.SetActive(true);
                nextButton.SetActive(true);
                arrowsAnimation.Init();
                arrowsAnimation.Animate();
            }
        }

        /// <summary>
        /// The home button is always shown. A true result adds the golden question button, and only
        /// the host logs that it was offered.
        /// </summary>
        private void OnSendGoldenQuestionResultEvent(bool result)
        {
            HomeButton.SetActive(true);
            if (result)
            {
                ShowGoldenQuestionButton();
                if (PhotonController.IsHost)
                {
                    AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionOffered(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId);
                }
            }
        }

        private void FinishGameEvent()
        {
            GameController.FinishGame();
        }

        /// <summary>
        /// Asks for confirmation. Only OK deletes the save and leaves; Cancel leaves the screen as
        /// it is.
        /// </summary>
        public void ButtonNextTapped()
        {
            AudioController.PlaySound("Button Tap");
            AlertData alert = new AlertData() { TitleTerm = Constants.TERM_WARNING, MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME, ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL } };
            ModalView.Instance.ShowAlert(alert, true,
                (string buttonTerm) =>
                {
                    if (buttonTerm == Constants.TERM_OK)
                    {
                        GameController.DeleteGameSave();
                        GoToHomeView();
                    }
                });
        }

        /// <summary>
        /// Tears down local effects and calls LocalFinishGame; this method does not navigate to
        /// another view itself.
        /// </summary>
        private void GoToHomeView()
        {
            StopConfettiParticle();
            winSequence?.Kill(false);
            PhotonController.LocalFinishGame();
            AudioController.StopAllMusic();
            AudioController.ResetMusicVolumeScale();
        }

        private void PlayConfettiParticle()
        {
            foreach (var confettiParticle in ConfettiBlastParticleSystem)
            {
                confettiParticle.SetActive(true);
            }
        }

        private void StopConfettiParticle()
        {
            foreach (var confettiParticle in ConfettiBlastParticleSystem)
            {
                confettiParticle.SetActive(false);
            }
        }

        private void RequestStoreReview()
        {
            RateMyApp.AskForReviewNow(true);
        }

        public void HideReviewPopupOverlay()
        {
            AudioController.PlaySound("Button Tap");

            if (reviewPopupSequence != null)
            {
                reviewPopupSequence.Kill(false);
            }

            // Turns off raycasts before the 0.3 s fade so the fading background no longer catches
            // taps.
            ReviewPopupBackground.raycastTarget = false;
            reviewPopupSequence = DOTween.Sequence();
            reviewPopupSequence.Append(ReviewPopupOverlayRect.DOScale(Vector3.zero, 0.3f));
            reviewPopupSequence.Join(ReviewPopupBackground.DOFade(0f, 0.3f));
        }

        private void InitializeReviewPopupOverlay()
        {
            // A zero-length fade sets the background alpha to 0 at once.
            ReviewPopupBackground.DOFade(0f, 0f);
            ReviewPopupBackground.raycastTarget = false;
            ReviewPopupOverlayRect.localScale = Vector3.zero;
        }

        public void ButtonYesTapped()
        {
            AudioController.PlaySound("Button Tap");

            LaunchReviewProcess();
            HideReviewPopupOverlay();
        }

        private void LaunchReviewProcess()
        {
            var url = GlobalConfigModel.GlobalConfig.ReviewConfig.ReviewUrl;

            // An empty or null review URL opens nothing.
            if (!string.IsNullOrEmpty(url))
            {
                Debug.Log("[WinningView] It will open url for standalone: " + url);
                Application.OpenURL(url);
            }
        }

        public void ShowReviewPopup()
        {
            if (reviewPopupSequence != null)
            {
                reviewPopupSequence.Kill(false);
            }

            ReviewPopupBackground.raycastTarget = true;
            reviewPopupSequence = DOTween.Sequence();
            reviewPopupSequence.Append(ReviewPopupBackground.DOFade(0.75f, 0.3f));
            // Join returns the sequence, so SetDelay postpones the whole popup by 0.2 s. The
            // background fades to 0.75 over 0.3 s while the panel scales up with an elastic ease
            // over 0.6 s.
            reviewPopupSequence.Join(ReviewPopupOverlayRect.DOScale(Vector3.one, 0.6f).SetEase(Ease.OutElastic)).SetDelay(0.2f);
        }

        /// <summary>
        /// Runs the disappear steps manually and hides the view; ViewWillDissappear removes all
        /// handlers, including this one.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            GoldenQuestionModel.Reset();
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
            AudioController.StopAllMusic();
            AudioController.ResetMusicVolumeScale();
        }

        /// <summary>
        /// Finds the smallest name font size among active podiums, starting from a cap of 60, and
        /// applies it to every podium, inactive ones included. For example, sizes 48 and 55 give 48
        /// for all.
        /// </summary>
        private System.Collections.IEnumerator SetPlayersFontSize()
        {
            var fontSize = 60f;
            yield return new WaitForEndOfFrame();
            for (var i = 0; i < Podiums.Count; i++)
            {
                if (Podiums[i].gameObject.activeSelf)
                {
                    var size = Podiums[i].GetPlayerNameFontSize();
                    if (size < fontSize)
                    {
                        fontSize = size;
                    }
                }
            }
            foreach (var item in Podiums)
            {
                item.SetPlayerNameFontSize(fontSize);
            }
        }

        private void OnReceivingAudio(bool receiving)
        {
            if (receiving)
            {
                MicButton.AnimateMicrophone(true);
                return;
            }
            MicButton.AnimateMicrophone(false);
        }

        private void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            VoiceController.ManageTrasmitVoice(isOn);
        }

        /// <summary>
        /// After 2 s, if no podium has a player, for example because the broadcast was missed, it
        /// builds the ranking locally. The host's own list is used, or else the IDs saved in
        /// ReconnectController. Both are serialised to JSON so they pass through the same
        /// deserialisation as a broadcast.
        /// </summary>
        private void ReconnectEvent()
        {
            reconnectSequence = DOTween.Sequence();
            reconnectSequence.AppendInterval(2f).OnComplete(() =>
            {
                if (Podiums.All(x => !x.IsPlayerInitialized))
                {
                    var playerList = rankedPlayers == null
                        ? JsonConvert.SerializeObject(ReconnectController.Instance.GetRankedPlayers())
                        : SerializeRankedPlayer(rankedPlayers);
                    SetupPodiumsInRankingOrder(playerList);
                }
            });
        }

        private void ShowGoldenQuestionButton()
        {
            // Loading is asynchronous. On completion the instance is stored for later release, its
            // tap is wired, and congratulations, the top bar and next are hidden.
            Addressables.InstantiateAsync("GoldenQuestionButton.prefab", goldenQuestionButtonRoot).Completed += (handle) =>
            {
                goldenQuestionButton = handle.Result;
                goldenQuestionButton.GetComponent<UIGoldenQuestionButton>().OnTapped = GoldenQuestionButtonTapped;
                congratulations.SetActive(false);
                topBar.SetActive(false);
                nextButton.SetActive(false);
            };
        }

        private void GoldenQuestionButtonTapped()
        {
            // Only the host acts; the network selection raises SelectGoldenQuestionEvent, which
            // loads the intro video.
            if (PhotonModel.IsHost)
            {
                AudioController.PlaySound("Button Tap");
                PhotonController.SelectGoldenQuestion();
            }
        }

        private void SelectGoldenQuestionEvent()
        {
            VideoController.LoadGoldenQuestionIntroVideo("goldenQuestionIntro.video",
                GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.IntroVideo);

        }

        /// <summary>
        /// The success and error handlers both stop the music and segue, so the intro view opens
        /// whether or not the video loaded.
        /// </summary>
        private void OnLoadGoldenQuestionIntroVideoSuccessfull(Texture obj)
        {
            AudioController.StopAllMusic();
            segueToGoldenQuestionIntroView.Perform();
        }

        private void OnLoadGoldenQuestionIntroVideoError()
        {
            AudioController.StopAllMusic();
            segueToGoldenQuestionIntroView.Perform();
        }
    }
}
