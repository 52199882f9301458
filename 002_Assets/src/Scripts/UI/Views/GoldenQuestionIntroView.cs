/*
 * Runs the intro for the golden-question round and then moves to either the golden spin or the
 * golden question view. The intro video's texture handler stays subscribed for the object's whole
 * life. All other handlers are added on appearing and removed in ViewWillDissappear. On appearing,
 * the view stops music, plays the intro sound, and either plays the loaded intro video or waits
 * for the question data and symbol images. When the intro completes, a non-empty reward starts the
 * golden question and an empty one starts the spin. The question's video, audio or image media is
 * then prepared, and every media path ends in the segue to the question. The view also handles the
 * microphone button, leaving the room, finishing the game and the home-button confirmation.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UIToolkit.UI;
using UMI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Meldaren.Api;
using UnityEngine.Serialization;
using Meldaren.VirtualBoard;
using Meldaren.Data;
using System.Collections.Generic;
using Meldaren.SceneFlow;
using Meldaren.Controllers;
using Meldaren.Data.Bonuses;
using Meldaren.Models;

namespace Meldaren.UI
{
    public class GoldenQuestionIntroView : SettingsView
    {
        public AudioModel AudioModel;
        public AudioController AudioController;
        
        public GameModel GameModel;
        public GameController GameController;
        
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        
        public VideoModel VideoModel;
        public VideoController VideoController;
        
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;
        
        public GoldenQuestionModel GoldenQuestionModel;
        public GoldenQuestionController GoldenQuestionController;
        
        [SerializeField] private UIMicrophoneButton micButton;
        [SerializeField] private RawImage videoRawImage;
        [SerializeField] private UISegue segueToGoldenSpin;
        [SerializeField] private UISegue segueToGoldenQuestion;

        /// <summary>
        /// Killed and cleared both in OnDestroy and in ViewWillDissappear.
        /// </summary>
        private Tween rewardTween;

        /// <summary>
        /// Name recorded with ReconnectController when the view has appeared.
        /// </summary>
        public string StateName => "GoldenQuestionIntroView";
        
        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }
        
        #region VIEW_LIFECYCLE

        public override void Awake()
        {
            base.Awake();
            // Subscribed in Awake and removed in OnDestroy, so the intro texture is received
            // whether or not the view is on screen.
            VideoModel.OnLoadGoldenQuestionIntroVideoSuccessfull += OnLoadGoldenQuestionIntroVideoSuccessfull;
            // Starts the button as off and unavailable; ViewWillAppear re-initialises it with the
            // live voice state.
            micButton.Init(false, false);
        }

        private void OnDestroy()
        {
            VideoModel.OnLoadGoldenQuestionIntroVideoSuccessfull -= OnLoadGoldenQuestionIntroVideoSuccessfull;
            if(rewardTween != null)
            {
                rewardTween.Kill();
                rewardTween = null;
            }
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            VideoModel.OnLoadQuestionVideoSuccessfull += OnLoadQuestionVideoSuccessfull;
            GoldenQuestionModel.OnGoldenSpinInitialized += OnGoldenSpinInitialized;
            GoldenQuestionModel.OnGoldenQuestionInitialized += OnGoldenQuestionInitialized;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent += FinishGameEvent;
            VideoModel.OnCompletedGoldenQuestionIntroVideo += OnCompletedGoldenQuestionIntroVideo;
            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            AudioModel.OnQuestionAudioLoaded += OnQuestionAudioLoaded;
            GameModel.OnGameFinished += OnGameFinished;
            // Reads the current transmit and availability state so the button matches the voice
            // controller on each appearance.
            micButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            micButton.OnToggleSet += OnMicToggleSet;
            
            AudioController.StopAllMusic();
            
            AudioController.StopWinningMusic();
            AudioController.PlaySound("Intro Golden Question");

            // With the intro video already loaded it is played. Otherwise the video is skipped and
            // WaitForSetup moves on once the data is ready.
            if (VideoModel.GoldenQuestionIntroVideoState == VideoModel.VideoState.Loaded)
            {
                VideoController.PlayGoldenQuestionIntroVideo();
            }
            else
            {
                StartCoroutine(WaitForSetup());
            }
        }


        IEnumerator WaitForSetup()
        {
            // Waits for the golden question first, then for an image on every configured symbol.
            // An empty symbol list passes the second wait at once.
            yield return new WaitUntil(() => (GoldenQuestionModel.GoldenQuestion != null));
            yield return new WaitUntil(() => (GoldenQuestionModel.Config.Symbols.All((s) => s.Image != null)));
                
            // Calls the completion handler directly, taking the same path as a finished intro
            // video.
            OnCompletedGoldenQuestionIntroVideo();

        }

        /// <summary>
        /// Removes exactly the handlers added in ViewWillAppear; the Awake subscription is left for
        /// OnDestroy.
        /// </summary>
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
                        
            VideoModel.OnLoadQuestionVideoSuccessfull -= OnLoadQuestionVideoSuccessfull;
            GoldenQuestionModel.OnGoldenSpinInitialized -= OnGoldenSpinInitialized;
            GoldenQuestionModel.OnGoldenQuestionInitialized -= OnGoldenQuestionInitialized;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent -= FinishGameEvent;
            VideoModel.OnCompletedGoldenQuestionIntroVideo -= OnCompletedGoldenQuestionIntroVideo;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;
            AudioModel.OnQuestionAudioLoaded -= OnQuestionAudioLoaded;
            GameModel.OnGameFinished -= OnGameFinished;
            micButton.OnToggleSet -= OnMicToggleSet;
            
            if(rewardTween != null)
            {
                rewardTween.Kill();
                rewardTween = null;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            
            ReconnectEvent();
            UpdateReconnectData();
            
        }

        void OnLeftRoomSuccessEvent()
        {
            // The model is reset first, then the disappearance steps run by hand in lifecycle
            // order: unsubscribe, hide, disappeared.
            GoldenQuestionModel.Reset();
            
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        private void OnCompletedGoldenQuestionIntroVideo()
        {
            // A null or empty Reward selects the spin; any text, such as "100", selects the
            // question.
            if (!string.IsNullOrEmpty(GoldenQuestionModel.Reward))
                GoldenQuestionController.InitGoldenQuestion();
            else 
                GoldenQuestionController.InitGoldenSpin();
        }


        private void OnLoadGoldenQuestionIntroVideoSuccessfull(Texture texture)
        {
            // A white tint shows the video texture with unchanged colours.
            videoRawImage.color = Color.white;
            videoRawImage.texture = texture;
        }

        private void OnGoldenSpinInitialized()
        {
            // Reached after InitGoldenSpin, via the model's spin-initialized event.
            segueToGoldenSpin.Perform();
        }

        private void OnGoldenQuestionInitialized()
        {
            PrepareQuestionMedia();
        }
    
        private void OnLoadQuestionVideoSuccessfull(Texture texture)
        {
            // The texture is not used here; a successful question video load just moves on to the
            // question view.
            GoToGoldenQuestion();
        }

        private void OnQuestionAudioLoaded()
        {
            // Sound questions also fetch an image. A null result leaves the existing Image
            // untouched, but navigation still happens.
            GoldenQuestionModel.GetQuestionImage((imageTexture2D) =>
            {
                if (imageTexture2D != null)
                {
                    GoldenQuestionModel.GoldenQuestionData.Question.Image = imageTexture2D;
                    // Names the texture after the question id, so id 42 gives
                    // "texture_for_question_42".
                    GoldenQuestionModel.GoldenQuestionData.Question.Image.name = $"texture_for_question_{GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID}";
                }

                GoToGoldenQuestion();
            });
        }


        void GoToHomeView()
        {
            PhotonController.LocalFinishGame();
        }
        
        void FinishGameEvent()
        {
            // Remote finish events are handed to GameController. OnGameFinished then deletes the
            // save and leaves the room, and leaving runs OnLeftRoomSuccessEvent.
            GameController.FinishGame();
        }
        
        private void OnGameFinished()
        {
            GameController.DeleteGameSave();
            PhotonController.LeaveRoom();
        }
        
        void OnReceivingAudio(bool receiving)
        {
            if (receiving)
            {
                // Animates the microphone only while incoming audio is reported.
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
            
            VoiceController.ManageTrasmitVoice(isOn);
        }


        private void PrepareQuestionMedia()
        {
            // Chooses the loader by question type. Video finishes through
            // OnLoadQuestionVideoSuccessfull and sound through OnQuestionAudioLoaded. Any other
            // type fetches the image directly, and all three end in GoToGoldenQuestion.
            if (GoldenQuestionModel.GoldenQuestionData.Question.IsVideoType())
            {
                VideoController.LoadQuestionVideo(GoldenQuestionModel.GoldenQuestionData.Question);
            }
            else if (GoldenQuestionModel.GoldenQuestionData.Question.IsSoundType())
            {
                AudioController.LoadAudioFromURL(GoldenQuestionModel.GoldenQuestionData.Question);
            }
            else
            {
                GoldenQuestionModel.GetQuestionImage((imageTexture2D) =>
                {
                    if (imageTexture2D != null)
                    {
                        GoldenQuestionModel.GoldenQuestionData.Question.Image = imageTexture2D;
                        GoldenQuestionModel.GoldenQuestionData.Question.Image.name = $"texture_for_question_{GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID}";
                    }

                    GoToGoldenQuestion();
                });
            }
        }

        private void GoToGoldenQuestion()
        {
            // Performs the segue only when one is assigned.
            segueToGoldenQuestion?.Perform();
        }

        private void ReconnectEvent() {
        }

        #region BUTTON CALLBACKS
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            // Asks for confirmation before leaving a running round, with OK and Cancel choices.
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
            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
            {
                // Only OK deletes the save and finishes the game locally; Cancel closes the alert
                // with no further action.
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        #endregion  

    }

    #endregion
}
