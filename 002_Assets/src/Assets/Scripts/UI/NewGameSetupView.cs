/*
 * Runs the step-by-step new game setup screen, which moves through the game type, players type,
 * game timer and remaining-options panels. User input is forwarded to GameSetupController, and the
 * model's data and state events come back to refresh the controls, the active step panel and the
 * Next button. Arriving from HomeRegisteredView first plays an intro video, and the rest of the
 * screen is prepared once it ends or fails. Finishing the last step, or loading a stored setup,
 * moves on to player or team selection once Photon is connected, waiting up to 5 seconds.
 * ViewDisappeared undoes the subscriptions and releases the addressable instances and videos.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Tutorial;
using System;
using System.Collections;
using System.Collections.Generic;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class NewGameSetupView : SettingsView
    {
        public GameSetupModel GameSetupModel;
        public GameSetupController GameSetupController;
        public AudioController AudioController;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public GeniusesCatalogue GeniusCatalogue;
        public VideoModel VideoModel;
        public VideoController VideoController;

        [Header("Game Type")]
        [SerializeField] private UIGameSetupButton standardGame;
        [SerializeField] private UIGameSetupButton pointsGame;


        [Header("GameDuration")]
        [SerializeField] private UIGameDurationSlider gameDurationSlider;

        [Header("Players")]
        [SerializeField] private UIGameSetupButton individualsGame;
        [SerializeField] private UIGameSetupButton teamsGame;

        [Header("Turn Time")]
        [SerializeField] private UISetupToggle turnTimerToggle;
        [SerializeField] private UITurnTimerSlider turnTimeSlider;

        [Header("Bonuses")]
        [SerializeField] private UISetupToggle bonusesToggle;
        [SerializeField] private GameObject standardBonuses;
        [SerializeField] private GameObject pointsBonuses;

        [Header("")]
        [SerializeField] private VideoObject standardGameVideoPlayer;
        [SerializeField] private VideoObject pointsGameVideoPlayer;
        [SerializeField] private RawImage standardGameVideoPlayerImage;
        [SerializeField] private RawImage pointsGameVideoPlayerImage;

        [SerializeField] private RectTransform individualsContentRoot;
        [SerializeField] private RectTransform teamsContentRoot;


        [SerializeField] private GameObject buttonSameGame;
        [SerializeField] private List<UILayoutRebuilder> statesLayouts;

        [SerializeField] private UIButton buttonNext;
        [SerializeField] private RectTransform geniusRect;

        [SerializeField] private float geniusRootBaseScale;

        [SerializeField] private CanvasGroup screenshotsCanvas;

        [SerializeField] private UIGeniusRenderTexture geniusTexture;
        [SerializeField] private GameObject gameTypeState;
        [SerializeField] private GameObject playersTypeState;
        [SerializeField] private GameObject gameTimerState;
        [SerializeField] private GameObject otherState;
        [SerializeField] private GameObject videoRoot;
        [SerializeField] private RawImage videoRawImage;

        [SerializeField] private UIArrowsAnimation arrowsAnimation;

        [SerializeField] private List<SoftMasking.SoftMask> masks;


        [SerializeField] private UISegue segueToSelectPlayerView;
        [SerializeField] private UISegue segueToSelectTeamView;

        [SerializeField] private UISegue segueToHomeView;
        private UISegue nextViewSegue;

        private GameObject genius;
        private UIGenius uiGenius;
        private GameObject speechBubble;
        private GameObject individuals;
        private GameObject teams;

        /// <summary>
        /// Shortcut to the standard game settings in the global config, read each time it is used.
        /// </summary>
        private StandardGameConfig StandardGameConfig => GlobalConfigModel.GlobalConfig.StandardGameConfig;

        /// <summary>
        /// Position of the current TargetedRings value within RingOptions. For example, options [3,
        /// 5, 7] with 5 targeted give 1, and a value not in the list gives -1.
        /// </summary>
        private int GetGameDurationSliderValue => StandardGameConfig.RingOptions.FindIndex(r => r == GameSetupModel.GameSetupData.TargetedRings);

        /// <summary>
        /// This subscription lasts for the object's whole life and is removed in OnDestroy, whereas
        /// the other handlers are added and removed on each appearance.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            VideoModel.OnLoadGameSetupVideoSuccessfull += OnLoadStartGameVideoSuccessfull;
        }

        private void OnDestroy()
        {
            VideoModel.OnLoadGameSetupVideoSuccessfull -= OnLoadStartGameVideoSuccessfull;
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            // Frees gameplay videos before this screen loads its own.
            VideoModel.ReleaseGameplayVideos();

            // Every handler added here has a matching removal in ViewDisappeared. Without that,
            // each new appearance would add another copy and every event would be handled twice.
            standardGame.OnTapped += StandardGameSet;
            pointsGame.OnTapped += PointsGameSet;

            individualsGame.OnTapped += IndividualsGameSet;
            teamsGame.OnTapped += TeamsGameSet;

            gameDurationSlider.OnValueChanged += SetGameDuration;

            turnTimeSlider.OnValueChanged += SetTurnTimerDuration;

            bonusesToggle.OnToggleSet += OnBonusesOnToggleSet;
            turnTimerToggle.OnToggleSet += OnTurnTimerToggleSet;

            GameSetupModel.OnGameDataUpdated += OnGameDataUpdated;
            GameSetupModel.OnGameSetupStateUpdated += SetSetupState;

            GameSetupModel.OnStoredSetupSet += CompleteGameSetup;

            VideoModel.OnCompletedGameSetupVideo += OnCompletedGameSetupVideo;

            // Pushes the current model data into the controls right away rather than waiting for
            // the first change event.
            OnGameDataUpdated(GameSetupModel.GameSetupData);

            gameDurationSlider.Init(StandardGameConfig);

            // The same-game button is shown only when a stored setup exists.
            buttonSameGame.SetActive(GameSetupModel.HasStoredSetup);

            // Only an entry from HomeRegisteredView plays the intro video. Any other source,
            // including a null sourceView, goes straight to WaitForResources.
            if (sourceView != null && sourceView.name == "HomeRegisteredView")
            {
                switch (VideoModel.GameSetupVideoState)
                {
                    // An unknown or failed video is treated as if it had finished, so setup still
                    // continues.
                    case VideoModel.VideoState.Unknown:
                    case VideoModel.VideoState.Error:
                        OnCompletedGameSetupVideo();
                        Debug.LogError("Error loading game setup video, video is not loaded");
                        break;
                    // An opaque black overlay and the loading view cover the screen while the
                    // coroutine polls the load state.
                    case VideoModel.VideoState.Loading:
                        videoRawImage.color = new Color(0, 0, 0, 1);
                        videoRoot.SetActive(true);
                        LoadingView.Instance.Show();
                        StartCoroutine(WaitForGameSetupVideo(
                            onLoaded: () =>
                            {
                                LoadingView.Instance.Hide();
                                PlayGameSetupVideo();
                            },
                            onError: error =>
                            {
                                LoadingView.Instance.Hide();
                                OnCompletedGameSetupVideo();
                                Debug.LogError(error);
                            }));
                        break;
                    case VideoModel.VideoState.Loaded:
                        PlayGameSetupVideo();
                        break;
                }
            }
            else
            {
                StartCoroutine(WaitForResources());
            }

            foreach (SoftMasking.SoftMask mask in masks)
            {
                mask.enabled = true;
            }

            // Preview images stay black until their textures arrive. The error callbacks are
            // empty, so a failed preview simply stays black.
            standardGameVideoPlayerImage.color = new Color(0, 0, 0, 1);
            pointsGameVideoPlayerImage.color = new Color(0, 0, 0, 1);
            standardGameVideoPlayer.LoadAndPrepareFromAddressable("StandardGame",
                (texture) =>
                {
                    standardGameVideoPlayerImage.texture = texture;
                    standardGameVideoPlayerImage.color = Color.white;

                    standardGameVideoPlayer.Play();
                },
                (error) =>
                {
                });

            pointsGameVideoPlayer.LoadAndPrepareFromAddressable("PointsGame",
                (texture) =>
                {
                    pointsGameVideoPlayerImage.texture = texture;
                    pointsGameVideoPlayerImage.color = Color.white;

                    pointsGameVideoPlayer.Play();
                },
                (error) =>
                {
                });
        }
        /// <summary>
        /// A white tint shows the video frame unaltered. Music is paused here and resumed by the
        /// fade-out in WaitForResources.
        /// </summary>
        private void PlayGameSetupVideo()
        {
            videoRawImage.color = new Color(1, 1, 1, 1);
            videoRoot.SetActive(true);

            AudioController.PauseAllMusic();

            VideoController.PlayGameSetupVideo();
        }

        /// <summary>
        /// Checks each frame while the state is Loading. Any result other than Loaded is passed to
        /// onError.
        /// </summary>
        private IEnumerator WaitForGameSetupVideo(Action onLoaded, Action<string> onError)
        {
            yield return new WaitWhile(() => VideoModel.GameSetupVideoState == VideoModel.VideoState.Loading);

            if (VideoModel.GameSetupVideoState == VideoModel.VideoState.Loaded)
            {
                onLoaded?.Invoke();
            }
            else
            {
                onError?.Invoke("Error loading game setup video, video is not loaded");
            }
        }

        /// <summary>
        /// Undoes ViewWillAppear: it removes the same handlers, releases the videos, the character,
        /// the speech bubble and the players content, stops the arrows and turns off the masks.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            standardGame.OnTapped -= StandardGameSet;
            pointsGame.OnTapped -= PointsGameSet;

            individualsGame.OnTapped -= IndividualsGameSet;
            teamsGame.OnTapped -= TeamsGameSet;

            gameDurationSlider.OnValueChanged -= SetGameDuration;

            turnTimeSlider.OnValueChanged -= SetTurnTimerDuration;

            bonusesToggle.OnToggleSet -= OnBonusesOnToggleSet;
            turnTimerToggle.OnToggleSet -= OnTurnTimerToggleSet;

            GameSetupModel.OnGameDataUpdated -= OnGameDataUpdated;
            GameSetupModel.OnGameSetupStateUpdated -= SetSetupState;

            GameSetupModel.OnStoredSetupSet -= CompleteGameSetup;

            VideoModel.OnCompletedGameSetupVideo -= OnCompletedGameSetupVideo;

            ReleaseGamePreparationVideos();

            geniusTexture.Cleanup();
            DestroyGenius();
            ReleaseContent();
            arrowsAnimation.KillAnimation();

            foreach (SoftMasking.SoftMask mask in masks)
            {
                mask.enabled = false;
            }
        }

        private void ReleaseGamePreparationVideos()
        {
            standardGameVideoPlayer.Release();
            pointsGameVideoPlayer.Release();
            VideoModel.GameSetupVideoPlayer.Release();
        }

        /// <summary>
        /// Each field is cleared after release so that a later call, from a step change or from
        /// ViewDisappeared, does not release the same instance again.
        /// </summary>
        private void ReleaseContent()
        {
            if (individuals != null)
            {
                Addressables.ReleaseInstance(individuals);
                individuals = null;
            }

            if (teams != null)
            {
                Addressables.ReleaseInstance(teams);
                teams = null;
            }
        }

        /// <summary>
        /// Activates only the panel that matches state. It also sets the Next button and arrows,
        /// rebuilds that panel's layout, controls the preview videos and loads or frees the players
        /// content.
        /// </summary>
        private void SetSetupState(GameSetup.State state)
        {
            gameTypeState.SetActive(state == GameSetup.State.GameType);
            playersTypeState.SetActive(state == GameSetup.State.PlayersType);
            gameTimerState.SetActive(state == GameSetup.State.GameTimer);
            otherState.SetActive(state == GameSetup.State.Other);

            // The IsAnimating check keeps arrows that are already running from being restarted.
            // When the next step is not allowed, the arrows are stopped and left visible.
            if (GameSetupModel.AllowNextStep)
            {
                buttonNext.IsActive = true;
                if (!arrowsAnimation.IsAnimating)
                {
                    arrowsAnimation.Init();
                    arrowsAnimation.Animate(-1);
                }
            }
            else
            {
                buttonNext.IsActive = false;
                arrowsAnimation.KillAnimation();
                arrowsAnimation.Show();
            }


            // Runs after the panels are toggled so the layout is rebuilt for the newly active
            // panel.
            FixLayout();

            // Preview videos play only while the game type panel is shown.
            if (state != GameSetup.State.GameType)
            {
                pointsGameVideoPlayer.Pause();
                standardGameVideoPlayer.Pause();
            }
            else
            {
                pointsGameVideoPlayer.Play();
                standardGameVideoPlayer.Play();
            }

            // Any earlier instances are released before two new ones are requested, so coming back
            // to this step does not stack copies. Both loads finish asynchronously, and the fields
            // are set only in their callbacks.
            if (state == GameSetup.State.PlayersType)
            {
                ReleaseContent();

                Addressables.InstantiateAsync("IndividualsContent.prefab", individualsContentRoot, false)
                .Completed += (AsyncOperationHandle<GameObject> handle) =>
                {
                    individuals = handle.Result;
                    // The players sound is played when the individuals content arrives, not when
                    // the step opens.
                    AudioController.PlaySound("Players_buttons");
                };

                Addressables.InstantiateAsync("TeamsContent.prefab", teamsContentRoot, false)
                .Completed += (AsyncOperationHandle<GameObject> handle) =>
                {
                    teams = handle.Result;
                };
            }
            else
            {
                ReleaseContent();
            }
        }

        private void OnLoadStartGameVideoSuccessfull(Texture texture)
        {
            videoRawImage.texture = texture;
        }

        /// <summary>
        /// Reached from the VideoModel completion event, or called directly when the video is
        /// missing or fails.
        /// </summary>
        private void OnCompletedGameSetupVideo()
        {
            StartCoroutine(WaitForResources());
        }

        /// <summary>
        /// Shows the current step, then waits until both the character and the speech bubble are
        /// instantiated. After that it fades the video overlay out over 0.5 s, and once the fade
        /// ends it hides the overlay, resumes music and releases the setup video player.
        /// </summary>
        private IEnumerator WaitForResources()
        {
            SetSetupState(GameSetupModel.GameSetupState);

            yield return ShowGenius();

            videoRawImage.DOFade(0, 0.5f).OnComplete(() =>
            {
                videoRoot.SetActive(false);
                AudioController.ResumeAllMusic();
                VideoModel.GameSetupVideoPlayer.Release();
            });
        }

        /// <summary>
        /// Mirrors the model into every control: each pair of option buttons shows which option is
        /// selected, the turn timer toggle is on unless the type is NoLimit, and only the bonus
        /// panel for the current game type is shown.
        /// </summary>
        private void OnGameDataUpdated(GameSetupData gameData)
        {
            standardGame.SetState(gameData.GameType == Game.Type.Standard);
            pointsGame.SetState(gameData.GameType == Game.Type.Points);

            individualsGame.SetState(gameData.PlayersType == Players.Type.Individual);
            teamsGame.SetState(gameData.PlayersType == Players.Type.Team);

            gameDurationSlider.UpdateSlider(GetGameDurationSliderValue);

            turnTimeSlider.UpdateSlider(gameData.TurnTimeType);

            bonusesToggle.SetState(gameData.IsBonusesActive);
            turnTimerToggle.SetState(gameData.TurnTimeType != TurnTime.Type.NoLimit);

            pointsBonuses.SetActive(gameData.GameType == Game.Type.Points);
            standardBonuses.SetActive(gameData.GameType == Game.Type.Standard);

            // Screenshots are dimmed to 0.6 alpha while bonuses are off.
            screenshotsCanvas.alpha = gameData.IsBonusesActive ? 1 : 0.6f;

            // Rechecks AllowNextStep after every data change, with the same arrow handling as
            // SetSetupState.
            if (GameSetupModel.AllowNextStep)
            {
                buttonNext.IsActive = true;
                if (!arrowsAnimation.IsAnimating)
                {
                    arrowsAnimation.Init();
                    arrowsAnimation.Animate(-1);
                }
            }
            else
            {
                buttonNext.IsActive = false;
                arrowsAnimation.KillAnimation();
                arrowsAnimation.Show();
            }
        }

        private void StandardGameSet()
        {
            GameSetupController.SetGameType(Game.Type.Standard);
        }

        private void PointsGameSet()
        {
            GameSetupController.SetGameType(Game.Type.Points);
        }

        public void IndividualsGameSet()
        {

            GameSetupController.SetPlayersType(Players.Type.Individual);
        }

        public void TeamsGameSet()
        {
            GameSetupController.SetPlayersType(Players.Type.Team);
        }

        /// <summary>
        /// Slider and toggle handlers play the tap sound and forward to the controller. The model
        /// then reports back through OnGameDataUpdated. The game type and players type handlers
        /// play no sound here.
        /// </summary>
        private void SetGameDuration(int value)
        {
            AudioController.PlaySound("Button Tap");
            GameSetupController.SetGameDuration(value);
        }

        private void SetTurnTimerDuration(TurnTime.Type type)
        {
            AudioController.PlaySound("Button Tap");
            GameSetupController.SetTurnTimerDuration(type);
        }

        public void OnBonusesOnToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            GameSetupController.SetBonuses(isOn);
        }

        public void OnTurnTimerToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            GameSetupController.EnableTurnTimer(isOn);
        }

        /// <summary>
        /// Asks for confirmation before discarding the setup. Only OK goes home; Cancel just closes
        /// the alert.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

            AlertData alertData = new AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_GAME_SETUP,
                ButtonTerms = new List<string>
                {                    
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                }
            };

            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                    segueToHomeView.Perform();
            });
        }

        /// <summary>
        /// Completes setup on the last step. Otherwise it advances, and the model's state event
        /// switches the panel through SetSetupState.
        /// </summary>
        public void ButtonNextTapped()
        {
            AudioController.PlaySound(Constants.SFX_NEXT_BUTTON_TAPPED);

            if (GameSetupModel.IsLastStep)
            {
                CompleteGameSetup();
            }
            else
            {
                GameSetupController.SetNextStep();
            }
        }

        /// <summary>
        /// Also subscribed to OnStoredSetupSet, so loading a stored setup comes straight here. When
        /// connected, it performs the segue chosen by players type and then stores the setup.
        /// </summary>
        private void CompleteGameSetup()
        {
            if (PhotonController.IsConnected)
            {
                if (GameSetupModel.GameSetupData.PlayersType == Players.Type.Individual)
                {
                    nextViewSegue = segueToSelectPlayerView;
                }
                else
                {
                    nextViewSegue = segueToSelectTeamView;
                }

                nextViewSegue.Perform();

                GameSetupController.StoreGameSetup();
            }
            else
            {
                // When not connected, it starts a 5-second timeout, shows the loading view and
                // retries when the server connection event fires.
                Invoke(nameof(WaitForPhotonConnection), 5f);
                LoadingView.Instance.Show();
                PhotonModel.OnServerConnected += OnPhotonConnected;
            }
        }

        /// <summary>
        /// Unsubscribes first so the retry is not triggered again by the same event, and cancels
        /// the timeout before retrying.
        /// </summary>
        private void OnPhotonConnected()
        {
            PhotonModel.OnServerConnected -= OnPhotonConnected;
            LoadingView.Instance.Hide();

            CancelInvoke(nameof(WaitForPhotonConnection));
            CompleteGameSetup();
        }

        /// <summary>
        /// Runs when the 5 seconds pass without a connection event. If still not connected, it
        /// shows an error, and OK only calls Connect; this path does not call CompleteGameSetup
        /// again. If the connection exists by now, setup completes directly.
        /// </summary>
        private void WaitForPhotonConnection()
        {
            LoadingView.Instance.Hide();

            PhotonModel.OnServerConnected -= OnPhotonConnected;

            if (!PhotonController.IsConnected)
            {
                AlertData alertData = new AlertData
                {
                    TitleTerm = Constants.TERM_ERROR,
                    MessageTerm = Constants.TERM_NO_INTERNET_CONNECTION,
                    ButtonTerms = new List<string>
                    {
                        Constants.TERM_OK
                    }
                };

                ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
                {
                    if (buttonTerm == Constants.TERM_OK)
                        PhotonController.Connect();
                });
            }
            else
                CompleteGameSetup();
        }


        /// <summary>
        /// On the first step, Back goes home without the confirmation that the Home button asks
        /// for.
        /// </summary>
        public void ButtonBackTapped()
        {
            AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);

            if (GameSetupModel.IsFirstStep)
            {
                segueToHomeView.Perform();
            }
            else
            {
                GameSetupController.SetPreviousStep();
            }
        }

        /// <summary>
        /// CompleteGameSetup is subscribed to the model's OnStoredSetupSet event.
        /// </summary>
        public void ButtonSameGameSetupTapped()
        {
            AudioController.PlaySound("Button Tap");

            GameSetupController.SetStoredSetup();
        }

        public void TooltipStandardGameTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.STANDARD_GAME, TooltipConstants.STANDARD_GAME_TIP);
        }

        public void TooltipPointsGameTapped()
        {
            AudioController.PlaySound("Button Tap");
            // Fills the translated tip's placeholders with point values from the points game
            // config. For example, "{correct}" becomes the correctAnswerPoints entry. Unlike the
            // other tooltips, this one passes already translated text.
            var tip = I2.Loc.LocalizationManager.GetTranslation(TooltipConstants.POINTS_GAME_TIP);
            tip = tip.Replace("{correct}", GlobalConfigModel.GlobalConfig.PointsGameConfig.RewardPoints["correctAnswerPoints"].ToString());
            tip = tip.Replace("{incorrect}", GlobalConfigModel.GlobalConfig.PointsGameConfig.RewardPoints["wrongAnswerDeductPoints"].ToString());
            tip = tip.Replace("{ring}", GlobalConfigModel.GlobalConfig.PointsGameConfig.RewardPoints["correctRingAnswerPoints"].ToString());
            tip = tip.Replace("{final_round}", GlobalConfigModel.GlobalConfig.PointsGameConfig.RewardPoints["finalRoundCompletePoints"].ToString());
            PopupOverlayView.Instance.ShowPointsGameTooltip(I2.Loc.LocalizationManager.GetTranslation(TooltipConstants.POINTS_GAME), tip);

        }

        public void TooltipSameGameTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.LOAD_STORED_SETUP, TooltipConstants.LOAD_STORED_SETUP_TIP);
        }

        public void TooltipPlayersTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltipWithoutGenius(TooltipConstants.PLAYERS, TooltipConstants.PLAYERS_TIP);
        }

        public void TooltipTurnTimeTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.TURN_TIME, TooltipConstants.TURN_TIME_TIP);
        }

        public void TooltipGameDurationTapped()
        {
            AudioController.PlaySound("Button Tap");

            // Any game type other than Standard gets the points duration tip.
            string tipTerm = GameSetupModel.GameSetupData.GameType == Game.Type.Standard ?
                TooltipConstants.GAME_DURATION_STANDARD_TIP :
                TooltipConstants.GAME_DURATION_POINTS_TIP;

            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.GAME_DURATION, tipTerm);
        }

        public void TooltipBonusesTapped()
        {
            AudioController.PlaySound("Button Tap");
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.BONUSES, TooltipConstants.BONUSES_TIP);
        }

        /// <summary>
        /// Starts both instantiations together. Each completion callback sets its own flag, and
        /// WaitUntil checks every frame until both are set. The character is placed at the root's
        /// origin and scaled uniformly, so a geniusRootBaseScale of 0.8 gives (0.8, 0.8, 0.8). The
        /// render texture is set up only after the character exists.
        /// </summary>
        private IEnumerator ShowGenius()
        {
            bool geniusReady = false;
            bool bubbleReady = false;

            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(CharacterData.CharacterName.Salt), geniusRect, false)
                .Completed += (AsyncOperationHandle<GameObject> handle) =>
                {
                    genius = handle.Result;
                    genius.transform.localPosition = Vector3.zero;
                    genius.transform.localScale = Vector3.one * geniusRootBaseScale;

                    uiGenius = genius.GetComponent<UIGenius>();

                    uiGenius.AnimateIdle();
                    geniusTexture.Init();

                    geniusReady = true;
                };

            Addressables.InstantiateAsync("SpeechBubble.prefab", geniusRect, false)
               .Completed += (AsyncOperationHandle<GameObject> handle) =>
               {
                   speechBubble = handle.Result;

                   bubbleReady = true;

                   // The bubble sound plays 0.2 s after the bubble appears, called by name through
                   // Invoke.
                   Invoke(nameof(PlaySpeechBubbleSFX), 0.2f);
               };

            yield return new WaitUntil(() => geniusReady && bubbleReady);
        }

        private void PlaySpeechBubbleSFX()
        {
            AudioController.PlaySound("Slide menu in");
        }

        /// <summary>
        /// Releases the character only if it exists and clears the field, then releases the speech
        /// bubble instance.
        /// </summary>
        public void DestroyGenius()
        {
            if (genius != null)
            {
                Addressables.ReleaseInstance(genius);
                genius = null;
            }

            Addressables.ReleaseInstance(speechBubble);
        }

        /// <summary>
        /// Uses the state's integer value as an index, so statesLayouts must list one entry per
        /// state in enum order. A null entry is skipped, and a state past the end of the list
        /// throws.
        /// </summary>
        private void FixLayout()
        {
            UILayoutRebuilder layout = statesLayouts[(int)GameSetupModel.GameSetupState];
            if (layout != null)
            {
                layout.UpdateLayout();
            }
        }

        /// <summary>
        /// Skips the setup video only in debug builds and does nothing in release builds.
        /// </summary>
        public void StopGameSetupVideo()
        {
            if (Debug.isDebugBuild)
            {
                VideoController.ForwardToEndGameSetupVideo();
            }
        }
    }
}
