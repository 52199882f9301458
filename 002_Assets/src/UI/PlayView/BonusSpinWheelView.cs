/*
 * Runs the bonus spin-wheel screen. On appear it resets the layout, loads a localized title
 * asynchronously, plays an intro, and restores the spin state if the lever was already pulled. A
 * handle swipe goes to SpinWheelController, and the model's started, ended and completed events
 * then drive three DOTween stages here: turning the wheel angle to its stop angle, revealing the
 * result, and closing the view. Each stage first kills the tweens of earlier stages, so a late or
 * repeated event does not leave two animations driving the same rects. Host-only branches end the
 * bonus game and grant assists, and leaving the room runs the disappear teardown directly.
 */
using DG.Tweening;
using I2.Loc;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Meldaren.UI
{
    public class BonusSpinWheelView : SettingsView
    {
        public Meldaren.Models.PhotonModel PhotonModel;
        public Meldaren.Models.SpinWheelModel SpinWheelModel;
        public Meldaren.Models.GameModel GameModel;
        public Meldaren.Controllers.GameController GameController;
        public Meldaren.Controllers.SpinWheelController SpinWheelController;
        public Meldaren.Controllers.PhotonController PhotonController;
        public Meldaren.Controllers.AudioController AudioController;
        public Meldaren.Controllers.GameRegistrationController GameRegistrationController;
        public Meldaren.Models.SettingsModel SettingsModel;
        public Meldaren.Models.VoiceModel VoiceModel;
        public Meldaren.Controllers.VoiceController VoiceController;
        public UISpinWheel UISpinWheel;
        public UIHandle UIHandle;
        public RectTransform SubtitleRect;
        public RectTransform MainContentRect;
        public UIMicrophoneButton MicButton;
        public CanvasGroup SubtitleCanvasGroup;
        public GameObject HandleUp;
        public GameObject HandleDown;
        public RectTransform ResultRect;
        public TMP_Text ResultText;
        public AnimationCurve SpinnerHideCurve;
        public GameObject ResultParticle;
        public RectTransform SpinnerRect;
        [SerializeField] private UIWheelLights uiWheelLights;
        [SerializeField] private UIBonusIntroTransition bonusIntroTransition;
        [SerializeField] private GameObject animatedBackground;
        [SerializeField] private RectTransform prizeWheelRect;
        [SerializeField] private RectTransform spinningWheelRect;

        [Header("Spin Animation Settings")]
        [SerializeField] 
        private float scaleFactor;

        [SerializeField] private float speed;
        
        [Header("End Animation Settings")]
        
        [SerializeField] 
        private float endSpeed;

        [SerializeField] private float endDelay;

        private Sequence introAnimation;
        private Sequence spinAnimation;
        private Sequence endBonusAnimation;
        private Tweener wheelTween;
        
        public UIToolkit.UI.UISegue SegueClose;

        /// <summary>
        /// Degrees covered by one wheel option. sfxAngle is the next negative angle at which a
        /// click sound plays, and it moves down one option each time it is crossed.
        /// </summary>
        private float wheelOptionAngle;
        private float sfxAngle;

        [SerializeField] private Transform TitleRoot;

        private GameObject title;
        /// <summary>
        /// Uses Unity's overloaded null check, so this is null until the addressable title has
        /// loaded and again after its instance is released. GetComponent runs on every access.
        /// </summary>
        public CanvasGroup TitleCanvasGroup => title != null ? title.GetComponent<CanvasGroup>() : null;
        
        /// <summary>
        /// Seconds the wheel takes to turn from its current angle to WheelStopAngle.
        /// </summary>
        private const float SPIN_TIME = 8;
        
        public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            // sourceView is dereferenced without a check, so this view must be opened with a
            // non-null source view.
            sourceView.SetVisible(false);
            animatedBackground.SetActive(true);
            // A swipe only asks the controller to pull the lever. The spin visuals start in
            // OnBonusGameStarted, not here.
            UIHandle.OnSwipe = () => SpinWheelController.PullLever();
            
            SpinWheelModel.OnBonusGameEnded += BonusGameEnded;
            SpinWheelModel.OnCompleted += OnCompleted;
            SpinWheelModel.OnBonusGameStarted += OnBonusGameStarted;

            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            }
            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            MicButton.OnToggleSet += OnMicToggleSet;
            // Init calls WheelAngleUpdated(0) while sfxAngle still holds its previous value. The
            // two assignments below run after it and overwrite whatever that call changed.
            Init();

            // With 8 options this is 45 and sfxAngle starts at -22.5, so the first click sounds
            // halfway into the first option. An empty option list throws a division by zero.
            wheelOptionAngle = 360 / SpinWheelModel.GameData.Options.Count;
            sfxAngle = -(wheelOptionAngle / 2);

            uiWheelLights.Animator.enabled = true;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            GameController.SaveGame();
            // Angle updates are subscribed only after the view has appeared, and they are the
            // first subscription removed on disappear.
            SpinWheelModel.OnWheelAngleUpdated += WheelAngleUpdated;
            
            // Must run after the subscriptions above, so a lever pull made before this view
            // appeared is replayed with the handlers in place.
            ReconnectEvent();

            bonusIntroTransition.Animate(() =>
            {
                AnimateIntro();
            });
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            SpinWheelModel.OnWheelAngleUpdated -= WheelAngleUpdated;
            
            SpinWheelModel.OnBonusGameEnded -= BonusGameEnded;
            SpinWheelModel.OnCompleted -= OnCompleted;
            SpinWheelModel.OnBonusGameStarted -= OnBonusGameStarted;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            MicButton.OnToggleSet -= OnMicToggleSet;
            if (PhotonModel != null)
            {
                PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            }

            // Frees the title instance that Init created through Addressables.
            if (title != null)
            {
                Addressables.ReleaseInstance(title);
            }
            
            animatedBackground.SetActive(false);

            ResultParticle.SetActive(false);
            
            bonusIntroTransition.Reset();

            uiWheelLights.Animator.enabled = false;
        }

        private void Start()
        {
            MicButton.Init(false, false);
         
        }

        void Init()
        {
            // Starts from a fixed layout on every appearance: subtitle and result at zero scale,
            // handle up, content at origin, spinner full size.
            SubtitleRect.localScale = Vector3.zero;
            HandleDown.SetActive(false);
            HandleUp.SetActive(true);
            MainContentRect.anchoredPosition = Vector2.zero;
            MainContentRect.localScale = Vector3.one;
            ResultParticle.SetActive(false);
            ResultRect.localScale = Vector3.zero;
            SpinnerRect.localScale = Vector3.one;
            // The result text is filled in now from the reward, but it stays invisible until the
            // end sequence scales ResultRect up.
            ResultText.text = GetFormattedOption(SpinWheelModel.GameData.GetReward());
            WheelAngleUpdated(0);
            UISpinWheel.Init(SpinWheelModel.GameData);
            bonusIntroTransition.Init(AudioController);

            spinningWheelRect.localPosition = Vector3.zero;
            prizeWheelRect.localPosition = new Vector3(43, -133, 0);
            
            //set up spin to win banner
            Addressables.InstantiateAsync(SettingsModel.IsEnglishUser ? 
                "SpinToWinTitle_ENG.prefab" : "SpinToWinTitle_OTHER.prefab",TitleRoot).Completed += handle =>
            {
                // This can finish after the intro has already checked TitleCanvasGroup. In that
                // case the title stays inactive for this appearance.
                title = handle.Result;
                title.gameObject.SetActive(false);
                if (TitleCanvasGroup != null)
                {
                    TitleCanvasGroup.alpha = 1;
                }
                SubtitleCanvasGroup.alpha = 1;
            };
            
          
        }

        void AnimateIntro()
        {
            // Killing the previous sequence keeps a re-entered view from running two intros at
            // once.
            if (introAnimation != null)
                introAnimation.Kill();

            introAnimation = DOTween.Sequence();
            // Timeline: wait 1 s, play the title sound, show the title, wait 0.7 s, then pop the
            // subtitle from 0 to full scale over 0.4 s with an OutBack overshoot.
            introAnimation.AppendInterval(1);
            introAnimation.AppendCallback(() =>
            {
                AudioController.PlaySound("WheelTitleIn");
            });
            introAnimation.AppendCallback(() =>
            {
                // The title is shown only while the lever is unpulled, so a view opened after the
                // pull skips it.
                if (TitleCanvasGroup != null && !SpinWheelModel.GameData.IsLeverPulled)
                {
                    title?.SetActive(true);
                }
            });
            introAnimation.AppendInterval(0.7f);
            introAnimation.Append(SubtitleRect.DOScale(1, 0.4f).SetEase(Ease.OutBack));
        }

        private void OnBonusGameStarted()
        {
            AudioController.PlaySound("WheelHandlePull");
            HandleUp.SetActive(false);
            HandleDown.SetActive(true);

            // Ends any intro still running, so it cannot re-show the title or subtitle after the
            // spin starts.
            if (introAnimation != null)
                introAnimation.Kill();
            
            if (spinAnimation != null)
                spinAnimation.Kill();

            if (wheelTween != null)
                wheelTween.Kill();
            
            // Tweens the model's WheelAngle itself and pushes every step through
            // WheelAngleUpdated, so clicks and the drawn wheel follow the SpinCurve. On completion
            // only the host calls EndBonusGame.
            wheelTween = DOTween.To(() => SpinWheelModel.GameData.WheelAngle,
                    x => SpinWheelModel.GameData.WheelAngle = x, SpinWheelModel.GameData.WheelStopAngle, SPIN_TIME)
                .SetEase(SpinWheelModel.SpinCurve)
                .OnUpdate(()=>WheelAngleUpdated(SpinWheelModel.GameData.WheelAngle))
                .OnComplete(() =>
                {
                    if (PhotonController.IsHost)
                    {
                        SpinWheelModel.EndBonusGame();
                    }
                });
            
            // Separate from the wheel tween. After a 0.5 s pause, the content moves to (-734, 100)
            // times scaleFactor and scales to scaleFactor over speed seconds. For example, with
            // scaleFactor 1.5 it ends at (-1101, 150).
            spinAnimation = DOTween.Sequence();
            
            spinAnimation.AppendCallback(() =>
            {
                AudioController.PlaySound("WheelSpinning");
            });
            
            spinAnimation.AppendInterval(0.5f);

            spinAnimation.Append(MainContentRect
                .DOLocalMoveX(-734 * scaleFactor, speed));
            spinAnimation.Join(MainContentRect
                .DOLocalMoveY(100 * scaleFactor, speed));
            spinAnimation.Join(MainContentRect
                .DOScale(scaleFactor, speed));
            // Both fades are joined with the move but last twice as long (speed * 2), so the texts
            // are still fading after the zoom ends.
            spinAnimation.Join(SubtitleCanvasGroup.DOFade(0, speed * 2).SetEase(Ease.OutCubic));
            if (TitleCanvasGroup != null)
            {
                spinAnimation.Join(TitleCanvasGroup.DOFade(0, speed  *2 ).SetEase(Ease.OutCubic));
            }
        }

        private void BonusGameEnded()
        {
            if (introAnimation != null)
                introAnimation.Kill();

            if (spinAnimation != null)
                spinAnimation.Kill();

            if (endBonusAnimation != null)
                endBonusAnimation.Kill();

            // Kill(true) completes the tween before killing it, so a wheel still turning jumps to
            // its stop angle instead of freezing mid-turn.
            wheelTween?.Kill(true);

            if (TitleCanvasGroup != null)
            {
                TitleCanvasGroup.alpha = 0;
            }
            
            // Timeline with endSpeed 1 and endDelay 2: sound at 1 s, spinner shrinks 1–1.5 s,
            // result pops 1.5–2.5 s, ring check at 2.5 s, CompleteBonus at 4.5 s.
            endBonusAnimation = DOTween.Sequence();
            endBonusAnimation.AppendInterval(1);
            endBonusAnimation.AppendCallback(()=>
            {
                if (SpinWheelModel.GameData.GetReward().Contains(Data.Rewards.REWARD_LOSE))
                {
                    AudioController.PlaySound("Wheel of fortune - unlucky");
                }
                else
                {
                    AudioController.PlaySound("Wheel of fortune - win");
                }
            });

            endBonusAnimation.Append(SpinnerRect.DOScale(0, endSpeed / 2)
                .SetEase(SpinnerHideCurve));

            // A REWARD_NONE result shows no result panel: the bonus completes right after the
            // spinner shrinks, and the steps below are never added.
            if(SpinWheelModel.GameData.GetReward().Contains(Data.Rewards.REWARD_NONE))
            {
                endBonusAnimation.AppendCallback(() =>
                {
                    SpinWheelModel.CompleteBonus();
                });
                return;
            }
            
            endBonusAnimation.AppendCallback(() =>
            {
                // Particles appear for every shown result except a loss.
                ResultParticle.SetActive(!SpinWheelModel.GameData.GetReward()
                    .Contains(Data.Rewards.REWARD_LOSE));
            });

           

            // Join places the pop at the same point as the preceding callback, so the result grows
            // as soon as the spinner has vanished.
            endBonusAnimation.Join(ResultRect.DOScale(1, endSpeed)
                .SetEase(Ease.OutBounce));

            // Appended after the pop has finished. A go-to-ring reward switches to ring questions
            // before the endDelay hold and CompleteBonus.
            endBonusAnimation.AppendCallback(() =>
            {
             
                if (SpinWheelModel.GameData.GetReward().Contains(Data.Rewards.REWARD_GO_TO_RING))
                {
                    GameController?.GoToRingQuestions();
                }
            });
            
            endBonusAnimation.AppendInterval(endDelay);
            
            endBonusAnimation.AppendCallback(()=>
            {
                SpinWheelModel.CompleteBonus();
            });
            
        }

        private void OnCompleted()
        {
            // Only the host grants assist rewards. After they are added, it saves and sends the
            // current player's updated assists.
            if (PhotonController.IsHost && SpinWheelModel.GameData.GetReward().Contains(Data.Rewards.REWARD_ASSISTS))
            {
                int quantity =
                    Data.Rewards.GetRewardQuantity(SpinWheelModel.GameData.GetReward());
                GameController?.AddRewardedAssists(quantity,() =>
                {
                    GameController?.SaveGame();
                    PhotonController.SendUpdatedAssists(GameModel.GameData.CurrentPlayer);
                });
            }

            // Stops sound and every tween stage before the close segue, so nothing keeps animating
            // the leaving view.
            AudioController.StopAllSounds();

            if (introAnimation != null)
                introAnimation.Kill();

            if (endBonusAnimation != null)
                endBonusAnimation.Kill();
            
            if (spinAnimation != null)
                spinAnimation.Kill();

            wheelTween?.Kill(true);
            
            SegueClose.Perform();
        }

        /// <summary>
        /// Example with 45-degree options: sfxAngle is -22.5. An angle of -23 crosses it, moves it
        /// to -67.5 and clicks. Only one step happens per call, so a jump across several options
        /// gives one click, and the threshold catches up on later updates.
        /// </summary>
        void WheelAngleUpdated(float wheelAngle)
        {
            if (wheelAngle <= sfxAngle)
            {
                sfxAngle -= wheelOptionAngle;
                if (wheelAngle < 0)
                {
                    AudioController.PlaySound("Wheel click");
                }
            }
            
            UISpinWheel.SetWheelAngle(wheelAngle);
        }

        void ReconnectEvent()
        {
            // Nothing happens unless the lever was already pulled. The host re-drives the model
            // after 2 s, ending or restarting the game depending on IsResultRevealed. Other
            // clients call the local handlers directly.
            if (SpinWheelModel.GameData.IsLeverPulled)
            {
                if (PhotonController.IsHost)
                {
                    DOTween.Sequence().AppendInterval(2).OnComplete(() =>
                    {
                        if (SpinWheelModel.GameData.IsResultRevealed)
                        {
                            SpinWheelModel.EndBonusGame();
                        }
                        else
                        {
                            SpinWheelModel.StartBonusGame();
                        }
                    });
                }
                else
                {
                    if (SpinWheelModel.GameData.IsResultRevealed)
                    {
                        BonusGameEnded();
                    }
                    else
                    {
                        // Starts the wheel tween from the stored WheelAngle, so the spin continues
                        // from wherever the model last left it.
                        OnBonusGameStarted();
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs the disappear lifecycle by hand, which also removes this handler, then stops sound
        /// and kills every tween. The wheel tween is completed rather than frozen.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
            AudioController.StopAllSounds();
            
            if (wheelTween != null)
                wheelTween.Kill(true);

            if (introAnimation != null)
                introAnimation.Kill();

            if (endBonusAnimation != null)
                endBonusAnimation.Kill();
            
            if (spinAnimation != null)
                spinAnimation.Kill();
        }
        
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

            var data = new Data.AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new() { Constants.TERM_OK, Constants.TERM_CANCEL }
            };

            // Only the OK button deletes the local save and goes home. Cancel just closes the
            // alert.
            ModalView.Instance.ShowAlert(data, true, (buttonTerm) =>
            {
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
            // The view is left only after the server save succeeds. On failure the loading overlay
            // is hidden, the returned alert data is shown, and the player stays here.
            GameController.SaveGameToServer(()=>
            {
                LoadingView.Instance.Hide();
                PhotonController.LeaveRoom();
            }, (data) =>
            {
                LoadingView.Instance.Hide();
                ModalView.Instance.ShowAlert(data, false, (buttonTerm) =>
                {
                });
            });
        }



        public static string GetFormattedOption(string rawOption)
        {
            // Example: "wheelspin_quizbucks_50" becomes "quizbucks_50", and the split gives "50",
            // so the text is "50 QUIZBUCKS!". Unmatched options are returned with only the prefix
            // removed.
            string displayOption = rawOption.Replace("wheelspin_", "");
            string[] sString = displayOption.Split("_");

            // Checks run in order, so any option containing "lose" is shown as the lose text even
            // if it also matches a later case.
            if (displayOption.Contains("lose"))
            {
                displayOption = LocalizationManager.GetTranslation("wheelspin_lose");
            }
            else if (displayOption.Contains("quizbucks"))
            {
                displayOption = sString[1] + " QUIZBUCKS!";
            }
            else if (displayOption.Contains("go_to_ring"))
            {
                displayOption = LocalizationManager.GetTranslation("wheelspin_go_to_ring");
            }
            else if (displayOption.Contains("assist"))
            {
                // Every assist option shows the same translation term, whatever quantity it
                // carries.
                displayOption = LocalizationManager.GetTranslation("wheelspin_assists_3");
            }
            
            return displayOption;
        }
        
        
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
        /// Plays the tap sound and passes the toggle state straight to the voice transmit switch.
        /// </summary>
        void OnMicToggleSet(bool isOn)
        {
            AudioController.PlaySound("Button Tap");
            VoiceController.ManageTrasmitVoice(isOn);
        }

        void OnDestroy()
        {

        }

    }
}
