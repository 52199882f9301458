/*
 * Runs the golden question win screen: each appearance subscribes to room, game, voice and video
 * events, stops the music and starts the `ShowReward` coroutine. That coroutine fills in the
 * reward, grows it into view with a tween, and afterwards hands the host either the claim-prize
 * form or the voucher-code popup. If the win video is loaded it plays; otherwise the arrows
 * animate straight away. Disappearing removes the appearance-time subscriptions, kills the reward
 * tween and releases the video player. Finishing the game deletes the save, resets the golden
 * question state and leaves the room, and a successful room leave also resets that state and hides
 * this view.
 */
using System.Collections;
using DG.Tweening;
using I2.Loc;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UIToolkit.UI.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class GoldenQuestionWinView : SettingsView
    {
        public Controllers.AudioController AudioController;
        public GameModel GameModel;
        public Controllers.GameController GameController;
        public PhotonModel PhotonModel;
        public Controllers.PhotonController PhotonController;
        public VideoModel VideoModel;
        public Controllers.VideoController VideoController;
        public VoiceModel VoiceModel;
        public Controllers.VoiceController VoiceController;
        public GoldenQuestionModel GoldenQuestionModel;
        [SerializeField] private UIArrowsAnimation arrowsAnimation;
        [SerializeField] private UIMicrophoneButton micButton;
        [SerializeField] private RawImage videoRawImage;
        // Reward
        [SerializeField] private RectTransform rewardRect;
        [SerializeField] private RectTransform rewardRoot;
        [SerializeField] private TMP_Text rewardLabel;
        [SerializeField] private RawImage rewardImage;
        [SerializeField] private UISegue segueToVoucherCode;
        [SerializeField] private UISegue segueClaimPrizeForm;

        /// <summary>
        /// Shared by `ShowReward`, `ViewWillDissappear` and `OnDestroy`. Killing it in the last two
        /// stops its final callback from opening a popup after the view has gone.
        /// </summary>
        private Sequence rewardSequence;

        /// <summary>
        /// Key that `UpdateReconnectData` hands to the reconnect controller to record this screen
        /// as the current state.
        /// </summary>
        public string StateName { get => "GoldenQuestionWinView"; }

        public void UpdateReconnectData()
        {
            Controllers.ReconnectController.Instance.SetReconnectState(StateName);
        }

        public override void Awake()
        {
            base.Awake();
            // The video load events are hooked in `Awake` and removed in `OnDestroy`, not tied to
            // appearance, so a texture that loads while the view is hidden still reaches the raw
            // image.
            VideoModel.OnLoadGoldenQuestionWinVideoSuccessfull += OnLoadGoldenQuestionWinVideoSuccessfull;
            VideoModel.OnLoadGoldenQuestionWinVideoError += OnLoadGoldenQuestionWinVideoError;
            // Starts the mic button in its off/unavailable state. `ViewWillAppear` re-initialises
            // it from the live voice state.
            micButton.Init(false, false);
        }

        private void OnDestroy()
        {
            VideoModel.OnLoadGoldenQuestionWinVideoSuccessfull -= OnLoadGoldenQuestionWinVideoSuccessfull;
            VideoModel.OnLoadGoldenQuestionWinVideoError -= OnLoadGoldenQuestionWinVideoError;

            // The reward tween can still be running if the object is destroyed without a disappear
            // pass, so it is killed here too.
            if (rewardSequence != null)
            {
                rewardSequence.Kill();
                rewardSequence = null;
            }
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent += FinishGameEvent;
            GameModel.OnGameFinished += OnGameFinished;
            VoiceModel.OnReceivingAudio += OnReceivingAudio;

            VideoModel.OnCompletedGoldenQuestionWinVideo += OnCompletedGoldenQuestionWinVideo;

            // Syncs the mic button with whether voice is currently transmitting and available
            // before listening for user toggles.
            micButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            micButton.OnToggleSet += OnMicToggleSet;

            AudioController.StopAllMusic();
            AudioController.PlaySound("Golden Question Win");
            arrowsAnimation.Init();
            // The reward starts at scale zero, so nothing shows until the tween in `ShowReward`
            // grows it to full size.
            rewardRoot.localScale = Vector3.zero;
            StartCoroutine(nameof(ShowReward));
            // When the video isn't loaded, the completion handler is called directly, so the
            // arrows still animate without a video.
            if (VideoModel.GoldenQuestionWinVideoState == VideoModel.VideoState.Loaded)
            {
                VideoController.PlayGoldenQuestionWinVideo();
            }
            else
            {
                OnCompletedGoldenQuestionWinVideo();
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent -= FinishGameEvent;
            GameModel.OnGameFinished -= OnGameFinished;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            VideoModel.OnCompletedGoldenQuestionWinVideo -= OnCompletedGoldenQuestionWinVideo;

            micButton.OnToggleSet -= OnMicToggleSet;

            // Returns the video image to black, so the next appearance shows black until a new
            // texture arrives through the load-success handler.
            videoRawImage.color = Color.black;
            arrowsAnimation.KillAnimation();

            if (rewardSequence != null)
            {
                rewardSequence.Kill();
                rewardSequence = null;
            }
            // Releases the player on every disappearance; `ViewWillAppear` only plays it again if
            // the video state is reported as loaded.
            VideoModel.GoldenQuestionWinVideoPlayer.Release();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Records this screen's state name with the reconnect controller once the view has
            // fully appeared.
            ReconnectEvent();
            UpdateReconnectData();
        }

        private IEnumerator ShowReward()
        {
            // The label reads the translated reward term, a space, the reward name and "!", e.g.
            // "<term> Gift Card!".
            rewardImage.texture = GoldenQuestionModel.GetReward().Image;
            rewardLabel.text = LocalizationManager.GetTranslation(Constants.TERM_GOLDEN_QUESTION_REWARD) + " " + GoldenQuestionModel.GetReward().Name + "!";
            // Waits a frame so the new text is in place, then forces the layout under `rewardRect`
            // to resize around it before anything animates.
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(rewardRect);
            yield return new WaitForSeconds(1);


            // Kills any earlier sequence so two reward animations can never run or fire their
            // callbacks at once.
            if (rewardSequence != null)
            {
                rewardSequence.Kill();
            }

            rewardSequence = DOTween.Sequence();
            // Timeline: elastic grow over 0.5 s, then a 3 s hold, so the callback fires 3.5 s
            // after the sequence starts. That is about 4.5 s plus a frame after the coroutine
            // begins.
            rewardSequence.Append(rewardRoot.DOScale(1, 0.5f).SetEase(Ease.OutElastic));
            rewardSequence.AppendInterval(3);
            rewardSequence.AppendCallback(() =>
            {
                // `PrizeApprovalNeeded` chooses the route: the claim form when approval is needed,
                // otherwise the voucher code popup.
                if (GoldenQuestionModel.PrizeApprovalNeeded)
                {
                    ShowClaimPrizeForm();
                }
                else
                {
                    ShowVoucherCodePopup();
                }
            });
        }

        private void ShowVoucherCodePopup()
        {
            // Only the host opens the voucher popup; other players stay on this screen.
            if (PhotonController.IsHost) {
                segueToVoucherCode.Perform();
            }
        }

        private void ShowClaimPrizeForm()
        {
            // The claim form opens only for the host, and only while the prize is not yet claimed.
            if (PhotonController.IsHost && !GoldenQuestionModel.IsPrizeClaimed)
            {
                segueClaimPrizeForm.Perform();
            }
        }

        /// <summary>
        /// Clears golden question state, then runs the disappear steps by hand in the usual order
        /// (will-disappear, hide, disappeared), which also unsubscribes every appearance-time
        /// handler.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            GoldenQuestionModel.Reset();
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        private void OnCompletedGoldenQuestionWinVideo()
        {
            // Starts the arrows animation once the video has completed, or immediately when there
            // is no loaded video.
            arrowsAnimation.Animate(-1, null);
        }

        private void OnLoadGoldenQuestionWinVideoSuccessfull(Texture texture)
        {
            // White leaves the video texture untinted. The error handler below turns the image
            // black instead.
            videoRawImage.color = Color.white;
            videoRawImage.texture = texture;
        }

        private void OnLoadGoldenQuestionWinVideoError()
        {
            videoRawImage.color = Color.black;
        }

        private void GoToHomeView()
        {
            // Does no navigation itself; it only asks the Photon controller to finish the game
            // locally.
            PhotonController.LocalFinishGame();
        }

        private void FinishGameEvent()
        {
            // The room-level finish signal is passed to the game controller. The game model's
            // finish event is handled separately in `OnGameFinished`.
            GameController.FinishGame();
        }

        /// <summary>
        /// Cleanup order: delete the save, reset golden question state, then leave the room.
        /// </summary>
        private void OnGameFinished()
        {
            GameController.DeleteGameSave();

            GoldenQuestionModel.Reset();

            PhotonController.LeaveRoom();
        }

        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            var alert = new AlertData()
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new System.Collections.Generic.List<string>() { Constants.TERM_OK, Constants.TERM_CANCEL }
            };

            // Only the OK term acts: it deletes the save and finishes the game locally. Cancel
            // closes the alert with no effect.
            ModalView.Instance.ShowAlert(alert, true, (string buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();

                    GoToHomeView();
                }
            });
        }

        private void OnReceivingAudio(bool receiving)
        {
            // Mirrors the remote-audio flag onto the mic button's animation.
            if (receiving)
            {
                micButton.AnimateMicrophone(true);
            }
            else
            {
                micButton.AnimateMicrophone(false);
            }
        }

        private void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            // Plays the tap sound and passes the new toggle state to the voice controller to start
            // or stop transmitting.
            VoiceController.ManageTrasmitVoice(isOn);
        }

        #region Reconnect
        private void ReconnectEvent()
        {
        }
        #endregion
    }
}
