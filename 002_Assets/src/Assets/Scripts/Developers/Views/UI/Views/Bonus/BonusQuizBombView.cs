/*
 * Runs a quiz-bomb bonus round. When the view appears, it subscribes to QuizBombModel, Photon,
 * game and voice events, resets its widgets, and plays an intro timeline that hands over to an
 * awaiting timeline. Bomb and skip taps go to QuizBombController. The model then pushes countdown
 * syncs, an update and an end event, and the end event picks the win or lose overlay and timeline
 * while the host alone changes assists. ViewWillDissappear undoes every subscription made in
 * ViewWillAppear and stops timelines, animators and masks, so the two methods must stay paired.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class BonusQuizBombView : SettingsView
    {
        /// <summary>
        /// PhotonModel and GameModel are null-checked before subscribing. QuizBombModel,
        /// VoiceModel, VoiceController and MicButton are used unguarded in ViewWillAppear, so they
        /// must be assigned before the view appears.
        /// </summary>
        public PhotonModel PhotonModel;
        public QuizBombModel QuizBombModel;
        public GameRegistrationController GameRegistrationController;
        public GameController GameController;
        public QuizBombController QuizBombController;
        public PhotonController PhotonController;
        public AudioController AudioController;
        public GameModel GameModel;
        public SettingsModel SettingsModel;
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;
        public UIMicrophoneButton MicButton;


        [SerializeField] private TMPro.TMP_Text countdown;
        [SerializeField] private UIButton skipButton;
        [SerializeField] private RectTransform bombRect;
        [SerializeField] private GameObject bombButton;
        [SerializeField] private Animator quizBombAnimator;
        [SerializeField] private Transform titleRoot;
        [SerializeField] private GameObject message;
        [SerializeField] private GameObject topButtons;
        [SerializeField] private RectTransform bombLabelRect;
        [SerializeField] private TMPro.TMP_Text winLabel;
        [SerializeField] private List<Animator> animators;
        [SerializeField] private GameObject winOverlay;
        [SerializeField] private GameObject loseOverlay;
        [SerializeField] private UIBonusIntroTransition bonusIntroTransition;
        [SerializeField] private GameObject animatedBackground;
        [SerializeField] private PlayableDirector introTimeline;
        [SerializeField] private PlayableDirector awaitingTimeline;
        [SerializeField] private PlayableDirector winTimeline;
        [SerializeField] private PlayableDirector loseTimeline;
        [SerializeField] private List<SoftMasking.SoftMask> masks;
        [SerializeField] private GameObject brokenTitleText;
        [SerializeField] private GameObject brokenTitleImage;

        public UISegue SegueClose;
        /// <summary>
        /// Holds the title instance created asynchronously in ViewAppeared. It stays null until the
        /// load completes and is released through Addressables on lose and on disappear.
        /// </summary>
        private GameObject title;


        public override void ViewWillAppear (UIView sourceView = null)
        {
            base.ViewWillAppear (sourceView);
            sourceView.SetVisible (false);

            // Masks are re-enabled here because ViewWillDissappear switches them off.
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }

            // Every handler added here has a matching removal in ViewWillDissappear. A new
            // subscription needs the same pairing, or it stays attached after the view closes.
            QuizBombModel.OnBonusGameUpdated += BonusGameUpdated;
            QuizBombModel.OnBonusGameEnded += BonusGameEnded;
            QuizBombModel.OnCompleted += OnCompleted;
            QuizBombModel.OnSyncCountdownTimer += OnSyncCountdownTimer;
            QuizBombModel.OnSkipBonus += OnSkipBonus;

            // Widgets are reset after subscribing and before ReconnectEvent, so a rejoining host
            // that completes or resyncs the bonus acts on a freshly reset screen.
            InitView();

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            }

            if (GameModel != null)
            {
                GameModel.OnLostAllAssistReward += OnUpdateAssistsReward;
            }

            VoiceModel.OnReceivingAudio += OnReceivingAudio;

            // The mic button is re-initialised from VoiceController on every appearance, replacing
            // the off state set in Start.
            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;

            ReconnectEvent();
            animatedBackground.SetActive(true);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            GameController.SaveGame();

            introTimeline.Play();
            // The title prefab follows the same English/other split as the broken-title objects
            // chosen in InitView.
            var titleAddress = SettingsModel.IsEnglishUser ? "QuizbombTitle_ENG.prefab" : "QuizbombTitle_OTHER.prefab";
            // The load is asynchronous, so the title sound plays and title is set only when
            // Completed fires, which can be after this method returns.
            Addressables.InstantiateAsync(titleAddress, titleRoot).Completed += (handle) =>
            {
                AudioController.PlaySound(Constants.SFX_QUIZBOMB_TITLE_IN);
                title = handle.Result;
            };

            bonusIntroTransition.Animate();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            QuizBombModel.OnBonusGameUpdated -= BonusGameUpdated;
            QuizBombModel.OnBonusGameEnded -= BonusGameEnded;
            QuizBombModel.OnCompleted -= OnCompleted;
            QuizBombModel.OnSyncCountdownTimer -= OnSyncCountdownTimer;
            QuizBombModel.OnSkipBonus -= OnSkipBonus;

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            }
            
            if (GameModel != null)
            {
                GameModel.OnLostAllAssistReward -= OnUpdateAssistsReward;
            }

            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            MicButton.OnToggleSet -= OnMicToggleSet;

            // Timelines are stopped and animators disabled so that the next appearance starts from
            // the state InitView sets.
            loseTimeline.Stop();
            winTimeline.Stop();
            introTimeline.Stop();
            awaitingTimeline.Stop();

            foreach (var animator in animators)
            {
                animator.enabled = false;
            }

            foreach (var asset in masks)
            {
                asset.enabled = false;
            }

            Addressables.ReleaseInstance(title);
            

            animatedBackground.SetActive(false);
            bonusIntroTransition.Reset();
        }

        /// <summary>
        /// Puts the screen into its pre-tap state: bomb at full scale and shown, both overlays
        /// hidden, skip enabled, waiting message visible, and "?" in the countdown until the first
        /// sync arrives.
        /// </summary>
        private void InitView()
        {
            bonusIntroTransition.Init(AudioController);

            awaitingTimeline.enabled = true;
            foreach (var animator in animators)
            {
                animator.enabled = true;
            }

            bombRect.localScale = Vector3.one;
            bombButton.SetActive(true);
            winOverlay.SetActive(false);
            loseOverlay.SetActive(false);
            skipButton.IsActive = true;
            skipButton.gameObject.SetActive(true);
            topButtons.SetActive(true);
            message.SetActive(true);

            countdown.text = "?";

            // English users get the image version of the broken title; everyone else gets the text
            // version.
            brokenTitleImage.SetActive(SettingsModel.IsEnglishUser);
            brokenTitleText.SetActive(!SettingsModel.IsEnglishUser);
        }


        /// <summary>
        /// Each sync from the model plays a tick, shows the value and restarts the selected
        /// animation state. For example, a timer of 3 shows "3".
        /// </summary>
        private void OnSyncCountdownTimer (int timer)
        {
            AudioController.PlaySound("QuizBomb tick");
            countdown.text = $"{timer}";
            quizBombAnimator.Play("QuizBombSelected");
        }


        /// <summary>
        /// An update means the bomb round is under way, so the waiting message and the awaiting
        /// timeline are switched off.
        /// </summary>
        private void BonusGameUpdated ()
        {
            message.SetActive(false);
            awaitingTimeline.enabled = false;
        }


        /// <summary>
        /// Every client plays the result animation, but only the host changes assists. A winning
        /// reward containing the assists tag is turned into a quantity by
        /// Rewards.GetRewardQuantity. Once that quantity is added, the host saves and sends the
        /// current player's assists to the room. On a loss, the host calls LossAllAssists instead.
        /// </summary>
        private void BonusGameEnded()
        {
            if (QuizBombModel.GameData.IsWinner)
            {
                WinAnimation();

                if (PhotonController.IsHost && QuizBombModel.GameData.GetReward().Contains(Rewards.REWARD_ASSISTS))
                {
                    var quantity = Rewards.GetRewardQuantity(QuizBombModel.GameData.GetReward());

                    GameController?.AddRewardedAssists(quantity, () =>
                    {
                        GameController?.SaveGame();
                        PhotonController.SendUpdatedAssists(GameModel.GameData.CurrentPlayer);
                    });
                }
            }
            else
            {
                LoseAnimation();

                if (PhotonController.IsHost)
                {
                    GameController?.LossAllAssists();
                }
            }
        }

        private void WinAnimation ()
        {
            AudioController.PlaySound("QuizBomb win");

            winLabel.text = GetFormattedResult(QuizBombModel.GameData.GetReward());

            // Assist rewards get the tighter spacing of -110, except for DE and FR, which use -70
            // like every other reward.
            if (QuizBombModel.GameData.GetReward().Contains(Rewards.REWARD_ASSISTS))
            {
                if (I2.Loc.LocalizationManager.CurrentLanguage == "DE" || I2.Loc.LocalizationManager.CurrentLanguage == "FR")
                {
                    winLabel.lineSpacing = -70;
                }
                else
                {
                    winLabel.lineSpacing = -110;
                }

            }
            else
            {
                winLabel.lineSpacing = -70;
            }


            // The bomb and skip buttons are hidden so that no further taps reach the controller
            // once the result is shown.
            winOverlay.SetActive(true);
            bombButton.SetActive(false);
            skipButton.gameObject.SetActive(false);

            winTimeline.Play();
        }

        private void LoseAnimation()
        {
            // The lose path releases the title as soon as the result arrives; the win path keeps
            // it until the view disappears.
            Addressables.ReleaseInstance(title);
            AudioController.PlaySound("QuizBomb lose");
            loseOverlay.SetActive(true);
            skipButton.gameObject.SetActive(false);
            loseTimeline.Play();
        }

        /// <summary>
        /// Asks the model to complete the bonus. The view closes from OnCompleted, which handles
        /// the model's OnCompleted event.
        /// </summary>
        public void OnEndAnimationCompleted()
        {
            QuizBombModel.CompleteBonus();
        }

        /// <summary>
        /// The awaiting loop starts only through this call, after the intro timeline has been
        /// stopped.
        /// </summary>
        public void OnIntroAnimationCompleted()
        {
            introTimeline.Stop();
            awaitingTimeline.Play();
        }

        /// <summary>
        /// The view is closed first. Only a winner whose reward holds the go-to-ring tag is then
        /// sent to the ring questions.
        /// </summary>
        private void OnCompleted ()
        {
            SegueClose.Perform();

            if (QuizBombModel.GameData.IsWinner && QuizBombModel.GameData.GetReward().Contains(Rewards.REWARD_GO_TO_RING))
            {
                GameController?.GoToRingQuestions();
            }
        }


        private void ReconnectEvent ()
        {
            // Only applies to a host that rejoins after the bomb was already tapped; other clients
            // do nothing here.
            if (PhotonController.IsHost && QuizBombModel.GameData.IsBombTapped)
            {
                // If the countdown has reached 0, complete the bonus. Otherwise, send a sync event to be safe.
                if (QuizBombModel.GameData.CountdownTimer <= 0)
                {
                    QuizBombModel.CompleteBonus();
                }
                else
                {
                    // With time left on the countdown, the model is asked to update after a
                    // two-second DOTween interval rather than immediately.
                    DOTween.Sequence ().AppendInterval (2f).OnComplete (() => 
                    {
                        QuizBombModel.UpdateBonusGame();
                    });
                }
            }
        }


        /// <summary>
        /// Skipping closes the view directly, without any reward handling.
        /// </summary>
        private void OnSkipBonus ()
        {
            SegueClose.Perform();
        }

        /// <summary>
        /// The loading overlay covers the server save. On success the Photon room is left, and
        /// OnLeftRoomSuccessEvent handles the resulting model event. On failure the returned alert
        /// data is shown, and the alert callback ignores the pressed button.
        /// </summary>
        private void GoToHomeView()
        {
            LoadingView.Instance.Show();
            GameController.SaveGameToServer(() =>
            {
                LoadingView.Instance.Hide();
                PhotonController.LeaveRoom();
            }, (data) =>
            {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(data, false, (string buttonTerm) => { });
            });
        }

        /// <summary>
        /// Runs the disappear sequence by hand: unsubscribe and stop everything first, then hide,
        /// then ViewDisappeared.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Only the OK answer acts. It deletes the local save before saving to the server and
        /// leaving the room; Cancel leaves the game untouched.
        /// </summary>
        public void ButtonHomeTapped()
        {
            if (AudioController != null)
            {
                AudioController.PlaySound("Button Tap");
            }

            var alertData = new AlertData { TitleTerm = Constants.TERM_WARNING, MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME, ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL } };

            ModalView.Instance.ShowAlert(alertData, true, (string buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        /// <summary>
        /// The awaiting loop stops and skip is disabled before the controller is told, so the
        /// player cannot skip once the bomb is tapped.
        /// </summary>
        public void ButtonBombTapped ()
        {
            awaitingTimeline.Stop();
            bombLabelRect.localScale = Vector3.one;
            skipButton.IsActive = false;

            QuizBombController.BombTapped();            
        }

        public void ButtonSkipTapped ()
        {
            if (AudioController != null)
            {
                AudioController.PlaySound(Constants.SFX_QUIZBOMB_SKIP);
            }

            QuizBombController.SkipTapped();
        }

        public void OnAwaitingAnimationStart ()
        {
            AudioController.PlaySound(Constants.SFX_QUIZBOMB_AWAITING);
        }

        /// <summary>
        /// Handles GameModel's lost-assist event by sending the current player's assists to the
        /// room.
        /// </summary>
        private void OnUpdateAssistsReward()
        {
            PhotonController.SendUpdatedAssists(GameModel.GameData.CurrentPlayer);
        }

        /// <summary>
        /// Copies only Assists from the deserialised player onto the matching entry in Players,
        /// then saves. The player's UserId must already be in Players, because FindIndex returns -1
        /// when there is no match and the indexer then throws.
        /// </summary>
        private void SendUpdatedAssistsEvent(string playerData)
        {
            var player = Newtonsoft.Json.JsonConvert.DeserializeObject<Player>(playerData);
            var index = GameModel.GameData.Players.FindIndex(x => x.UserId == player.UserId);
            GameModel.GameData.Players[index].Assists = player.Assists;
            GameController.SaveGame();
        }

        /// <summary>
        /// Strips the "quizbomb_" prefix, then checks for go_to_ring before assist. For example,
        /// "quizbomb_go_to_ring" becomes the translation of "GO TO A RING" followed by "!", any
        /// value containing "assist" becomes the QuizBomb_assists translation, and "quizbomb_x"
        /// comes back as "x".
        /// </summary>
        public string GetFormattedResult (string rawResult)
        {
            var formattedLabel = rawResult.Replace("quizbomb_", "");

            if (formattedLabel.Contains("go_to_ring"))
            {
                formattedLabel = I2.Loc.LocalizationManager.GetTranslation("GO TO A RING") + "!";
            }
            else if (formattedLabel.Contains("assist"))
            {
                formattedLabel = I2.Loc.LocalizationManager.GetTranslation("QuizBomb_assists");
            }

            return formattedLabel;
        }

        private void Start()
        {
            {
                // Starts the mic button off and unavailable; ViewWillAppear re-initialises it from
                // VoiceController.
                MicButton.Init(false, false);
            }
        }

        /// <summary>
        /// Forwards the receiving flag to the microphone animation, so the icon animates only while
        /// audio comes in.
        /// </summary>
        private void OnReceivingAudio(bool receiving)
        {
            if(receiving)
            {
                MicButton.AnimateMicrophone(true);
            }
            else
            {
                MicButton.AnimateMicrophone(false);
            }
        }

        /// <summary>
        /// Plays the tap sound, then asks VoiceController to start or stop transmitting according
        /// to the toggle.
        /// </summary>
        private void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            VoiceController.ManageTrasmitVoice(isOn);
        }

        private void OnDestroy()
        {

        }
    }



}
