/*
 * Runs the golden spin screen. When the view is about to appear, it subscribes to model, Photon,
 * voice and button events, fills the two reward lists, sets each reel from the model's spin data
 * and loads the lights prefab. Once the view has appeared, it plays the intro transition and
 * starts a two-second check that rebuilds the spin state after a reconnect. The host's tap starts
 * the spin through the controller. The model then raises start, reel position and end events, and
 * the end leads either to a win overlay with a segue to the golden question intro, or to a lose
 * overlay with arrows. ViewWillDissappear undoes the subscriptions, releases loaded instances,
 * kills tweens and pending Invokes, and disables the animators. Leaving the room runs that same
 * teardown directly.
 */
using DG.Tweening;
using I2.Loc;
using Meldaren.Api;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Meldaren.Models;
using Meldaren.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

//********************************************************************************
namespace Meldaren.Bonuses
{
    public class GoldenSpinView : SettingsView
    {
        //Models
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public AudioController AudioController;
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;
        public GameModel GameModel;
        public GameController GameController;
        public GoldenQuestionModel GoldenQuestionModel;
        public GoldenQuestionController GoldenQuestionController;

        [SerializeField] private UIBonusIntroTransition bonusIntroTransition;
        [SerializeField] private UIMicrophoneButton micButton;

        //Reels
        [SerializeField] private List<UIGoldenSpinReel> reels;

        //Rewards
        [SerializeField] private UIList leftRewardSymbols;
        [SerializeField] private UIList rightRewardSymbols;

        //Button
        [SerializeField] private UITapToSpinButton tapToSpinButton;

        //Arrows
        [SerializeField] private UIArrowsAnimation arrowsAnimation;

        //Lose overlay
        [SerializeField] private CanvasGroup loseOverlayCanvasGroup;

        //Header
        [SerializeField] private Transform headerRoot;
        private GameObject header;

        //Lights
        [SerializeField] private Transform lightsRoot;
        private GameObject lights;

        [SerializeField] private List<Animator> animators;

        //Win Overlay
        [SerializeField] private CanvasGroup winOverlayTint;
        [SerializeField] private CanvasGroup winOverlayCanvasGroup;
        [SerializeField] private UIBonusIntroTransition winOverlayTransition;
        [SerializeField] RectTransform rewardRect;
        [SerializeField] TMP_Text rewardLabel;
        [SerializeField] private RawImage rewardImage;

        [SerializeField] private List<RawImage> logos;

        [SerializeField] private UISegue segueToGoldenQuestionIntroView;

        private Tween loseOverlayTween;
        private Tween WinOverlayTween;
        private Sequence reconnectSequence;

        public string StateName => "GoldenSpinView";
        /// <summary>
        /// Records StateName as the current reconnect state. This runs on every appearance.
        /// </summary>
        public void UpdateReconnectData() => ReconnectController.Instance.SetReconnectState(StateName);

        private void Start()
        {
            // Sets the mic button with both flags false. ViewWillAppear sets it again from
            // VoiceController's transmit and availability state.
            micButton.Init(false, false);
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            //Listen for audio
            VoiceModel.OnReceivingAudio += OnReceivingAudio;

            //Listen for Photon events
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent += FinishGameEvent;

            //Listen to game events
            GameModel.OnGameFinished += OnGameFinished;

            GoldenQuestionModel.OnGoldenSpinStarted += OnGoldenSpinStarted;
            // This is assigned with = rather than +=, so it replaces any handler already on
            // OnReelsPositionUpdated instead of adding to it. ViewWillDissappear does not remove
            // it.
            GoldenQuestionModel.OnReelsPositionUpdated = UpdateReelPositions;

            GoldenQuestionModel.OnGoldenSpinEnded += OnGoldenSpinEnded;
            GoldenQuestionModel.OnGoldenSpinCompleted += OnGoldenSpinCompleted;

            //Button events
            tapToSpinButton.OnFlash += OnTapToSpinButtonFlash;
            // Both transitions get the audio controller here, before ViewAppeared or a win calls
            // Animate on them.
            bonusIntroTransition.Init(AudioController);
            winOverlayTransition.Init(AudioController);

            //Mic button
            micButton.Init(
                VoiceController.IsTransmittingAudio(),
                VoiceController.IsVoiceChatAvailable()
            );
            micButton.OnToggleSet += OnMicToggleSet;

            //Arrows
            arrowsAnimation.Init();

            //Populate rewards
            PopulateRewards();

            //Set lose overlay to hidden
            loseOverlayCanvasGroup.alpha = 0;

            //Init reels
            for (int i = 0; i < reels.Count; i++)
            {
                // Reels are paired with SpinData.Reels by index, so the model needs at least as
                // many reel entries as this view has reels, or the indexing throws.
                reels[i].Init(GoldenQuestionModel.SpinData.Reels[i]);
            }

            //Init lights
            Addressables.InstantiateAsync("GoldenSpinAnimatedFrame.prefab", lightsRoot).Completed += (handle) =>
            {
                // The frame loads asynchronously, so lights stays null until Completed fires.
                // ViewWillDissappear releases it only when the field is set.
                lights = handle.Result;
            };
            tapToSpinButton.gameObject.SetActive(true);

            //Set overlay to hidden
            winOverlayTint.alpha = 0f;
            winOverlayCanvasGroup.alpha = 0f;

            foreach (RawImage i in logos)
            {
                // When Logo is null, every logo keeps its existing texture and color. Otherwise
                // each one gets the texture and is tinted white, so the texture is drawn untinted.
                if (GoldenQuestionModel.Logo != null)
                {
                    i.texture = GoldenQuestionModel.Logo;
                    i.color = Color.white;
                }
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The title sound, the animators and the title prefab all wait for the intro
            // transition's completion callback.
            bonusIntroTransition.Animate(() =>
            {
                AudioController.PlaySound(Constants.SFX_JACKPOT_TITLE_IN);

                foreach (Animator animator in animators)
                {
                    animator.enabled = true;
                }

                Addressables.InstantiateAsync("GoldenSpinTitle.prefab", headerRoot).Completed += (handle) =>
                {
                    header = handle.Result;
                };
            });

            // The reconnect check is scheduled on every appearance, not only after a reconnect. It
            // acts only on what SpinData reports two seconds later.
            ReconnectEvent();
            UpdateReconnectData();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            //Listen for Photon events
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent -= FinishGameEvent;

            //Listen to game events
            GameModel.OnGameFinished -= OnGameFinished;

            //Listen for audio
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;

            //Button events
            tapToSpinButton.OnFlash -= OnTapToSpinButtonFlash;

            //Mic button events
            micButton.OnToggleSet -= OnMicToggleSet;

            GoldenQuestionModel.OnGoldenSpinStarted -= OnGoldenSpinStarted;
            GoldenQuestionModel.OnGoldenSpinEnded -= OnGoldenSpinEnded;
            GoldenQuestionModel.OnGoldenSpinCompleted -= OnGoldenSpinCompleted;

            //Destroy Header
            if (header != null)
            {
                // Only instances whose async load has already completed are released.
                Addressables.ReleaseInstance(header);
            }

            //Destroy Lights
            if (lights != null)
            {
                Addressables.ReleaseInstance(lights);
            }


            if (loseOverlayTween != null)
            {
                // Killing the tweens here keeps their callbacks, such as the arrows animation
                // started on lose, from running after the view has gone.
                loseOverlayTween.Kill();
                loseOverlayTween = null;
            }

            if (WinOverlayTween != null)
            {
                WinOverlayTween.Kill();
                WinOverlayTween = null;
            }

            reconnectSequence?.Kill();
            reconnectSequence = null;
            // Cancels the pending OnGoldenSpinWin, OnGoldenSpinLose and
            // MoveToGoldenQuestionIntroView calls that this component scheduled with Invoke.
            CancelInvoke();

            bonusIntroTransition.Reset();
            winOverlayTransition.Reset();
            arrowsAnimation.KillAnimation();

            // The animators are re-enabled only by the intro transition callback on the next
            // appearance.
            foreach (Animator animator in animators)
            {
                animator.enabled = false;
            }
        }

        private void OnGoldenSpinStarted()
        {
            AudioController.PlaySound("Jackpot spin");
            // Hides the button so the spin cannot be started twice from this screen.
            tapToSpinButton.gameObject.SetActive(false);
        }

        private void OnGoldenSpinEnded()
        {
            // Both outcomes wait one second and are called by name through Invoke. Renaming
            // OnGoldenSpinWin or OnGoldenSpinLose needs these strings changed too.
            if (GoldenQuestionModel.GoldenQuestionData.GoldenSpinWinResult == true)
            {
                Invoke("OnGoldenSpinWin", 1);
            }
            else
            {
                Invoke("OnGoldenSpinLose", 1);
            }

            //Log
            if (PhotonController.IsHost)
            {
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionJackpotEnded(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, GoldenQuestionModel.GoldenQuestionData.GoldenSpinWinResult);
            }
        }

        private void OnGoldenSpinCompleted()
        {
            
        }

        private void OnGoldenSpinWin()
        {
            // The coroutine fills the reward image and label while the tint fades in over half a
            // second and the win transition plays.
            StartCoroutine(SetupWinOverlay());

            WinOverlayTween = winOverlayTint.DOFade(1, 0.5f);
            winOverlayTransition.Animate(() =>
            {
                // After the win transition finishes, the view waits three more seconds before
                // leaving.
                Invoke("MoveToGoldenQuestionIntroView", 3);
            });
        }

        private void MoveToGoldenQuestionIntroView()
        {
            // Calls CompleteGoldenSpin by name on the controller through MonoBehaviour.Invoke with
            // no delay. This defers it rather than running it inside this method, and the segue is
            // performed straight away.
            GoldenQuestionController.Invoke("CompleteGoldenSpin", 0);
            segueToGoldenQuestionIntroView.Perform();
        }

        private void OnGoldenSpinLose()
        {
            AudioController.PlaySound("Golden Question Lose");
            // The arrows start only after the lose overlay has fully faded in.
            loseOverlayTween = loseOverlayCanvasGroup.DOFade(1, 0.5f).OnComplete(delegate
            {
                arrowsAnimation.Animate();
            });
        }

        private void OnTapToSpinButtonFlash()
        {
            AudioController.PlaySound(Constants.SFX_JACKPOT_SPIN_BUTTON_FLASH);
        }

        private void UpdateReelPositions()
        {
            for (int i = 0; i < reels.Count; i++)
            {
                // Each reel receives the normalised position stored at its own index in
                // SpinData.Reels.
                reels[i].UpdateReelPosition(GoldenQuestionModel.SpinData.Reels[i].NormalisedPosition);
            }
        }

        private void OnLeftRoomSuccessEvent()
        {
            // Resets the model and kills the reconnect check. It then runs the disappear lifecycle
            // by hand, the same teardown as a normal disappearance, and hides the view.
            GoldenQuestionModel.Reset();
            reconnectSequence?.Kill();
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        #region Rewards
        private void PopulateRewards()
        {
            List<GoldenSpinSymbol> symbols = new();

            // The list created above is replaced at once by the config's symbol list.
            symbols = GoldenQuestionModel.Config.Symbols;

            // With five or fewer symbols, both sides show the full set. With more, the set is
            // split. For 7 symbols, the left gets GetRange(0, 4) and the right gets GetRange(4,
            // 3), so an odd count puts the extra symbol on the left.
            if (symbols.Count <= 5)
            {
                leftRewardSymbols.Populate(new ArrayList(symbols), false);
                rightRewardSymbols.Populate(new ArrayList(symbols), false);
                return;
            }
            leftRewardSymbols.Populate(new ArrayList(symbols.GetRange(0, (int)Mathf.Ceil(symbols.Count() / 2f))), false);
            rightRewardSymbols.Populate(new ArrayList(symbols.GetRange((int)Mathf.Ceil(symbols.Count() / 2f), (int)Mathf.Floor(symbols.Count() / 2f))), false);
        }
        #endregion

        #region Win Overlay

        private IEnumerator SetupWinOverlay()
        {
            winOverlayCanvasGroup.alpha = 1f;
            // GetReward is called once for the image and again for the name.
            rewardImage.texture = GoldenQuestionModel.GetReward().Image;
            rewardLabel.text = LocalizationManager.GetTranslation(Constants.TERM_GOLDEN_QUESTION_TO_WIN) + " " + GoldenQuestionModel.GetReward().Name;

            // Waiting until the end of the frame lets the new text and image apply before the
            // reward rect's layout is rebuilt to fit them.
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(rewardRect);
        }

        #endregion

        #region Buttons

        public void ButtonTapToSpinTapped()
        {
            // Taps from non-host clients do nothing. Only the host plays the tap sound, starts the
            // spin and logs the start.
            if (PhotonController.IsHost)
            {
                AudioController.PlaySound(Constants.SFX_JACKPOT_SPIN_BUTTON_TAPPED);
                GoldenQuestionController.StartGoldenSpin();

                //Log
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionJackpotStarted(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId);
            }
        }

        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

            var alertData = new AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL }
            };
            // Only the OK button acts. It deletes the save, completes the spin by name, and asks
            // Photon to finish the game locally.
            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoldenQuestionController.Invoke("CompleteGoldenSpin", 0);
                    GoToHomeView();
                }
            });
        }
        #endregion

        //Photon
        void GoToHomeView()
        {
            PhotonController.LocalFinishGame();
        }

        void FinishGameEvent()
        {
            //Load start menu for all players
            GameController.FinishGame();
        }

        void OnGameFinished()
        {
            // Deletes the save and resets the model before leaving the room. The left-room event
            // then runs this view's teardown.
            GameController.DeleteGameSave();
            GoldenQuestionModel.Reset();
            PhotonController.LeaveRoom();
        }

        void OnReceivingAudio(bool receiving)
        {
            // Forwards the receiving flag unchanged to the mic button's animation.
            if (receiving)
            {
                micButton.AnimateMicrophone(true);
            }
            else
            {
                micButton.AnimateMicrophone(false);
            }
        }

        void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            // Passes the toggle state to VoiceController to turn voice transmission on or off.
            VoiceController.ManageTrasmitVoice(isOn);
        }

        #region Reconnect
        private void ReconnectEvent()
        {
            // After a two-second interval, the callback rebuilds the screen from SpinData. If
            // SpinData shows the spin neither started nor revealed, nothing changes and the button
            // stays visible.
            reconnectSequence = DOTween.Sequence();
            reconnectSequence.AppendInterval(2).OnComplete
                (
                    () =>
                    {
                        if (GoldenQuestionModel.SpinData.IsResultRevealed) //This means the spin result has been revealed
                        {
                            tapToSpinButton.gameObject.SetActive(false);
                            // The reels snap to their stored positions instead of animating to
                            // them.
                            UpdateReelPositions();
                            // Replaying the end handling schedules the win or lose overlay again.
                            // For the host, it also logs the end event again.
                            OnGoldenSpinEnded();
                        }
                        else
                        {
                            if (GoldenQuestionModel.SpinData.SpinStarted)
                            {
                                tapToSpinButton.gameObject.SetActive(false);

                                //Host only: re-triggers the spin start for other players to listen to, if the host reconnected after starting the spin.
                                if (PhotonController.IsHost)
                                {
                                    // Raises GoldenSpinStarted by name on the model through Invoke
                                    // with no delay.
                                    GoldenQuestionModel.Invoke("GoldenSpinStarted", 0);
                                }
                            }
                        }
                    }
                );
        }
        #endregion
    }
}
