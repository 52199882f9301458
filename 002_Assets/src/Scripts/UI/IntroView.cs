/*
 * Plays the home intro video full screen with play, pause and close controls, pausing game music
 * while it runs. On appear it subscribes to VideoModel and the controls and asks VideoController
 * to load the configured video. It then acts on the current load state: play at once, wait behind
 * a loading indicator, or close straight away on error. The video image is hidden until playback
 * starts and hidden again when VideoModel reports a stop. Completion, the close button and load
 * failure all end in CloseView, which resumes the music.
 */
using System;
using System.Collections;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace Meldaren.UI
{
    public class IntroView : UIView
    {
        public VideoModel VideoModel;
        public VideoController VideoController;
        public AudioController AudioController;
        
        [SerializeField] UISegue segueClose;
        public RawImage VideoRawImage;
        public UIVideoControls Controls;
        
        IntroConfig IntroConfig => GlobalConfigModel.GlobalConfig.IntroConfig;
        
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            VideoModel.OnLoadHomeIntroVideoSuccessfull += OnLoadHomeIntroVideoSuccessfull;
            VideoModel.OnStopHomeIntroVideo += OnStopHomeIntroVideo;
            VideoModel.OnCompletedHomeIntroVideo += OnCompletedHomeIntroVideo;
            
            // The image stays hidden until PlayIntroVideo enables it.
            VideoRawImage.enabled = false;
            Controls.OnPlay += OnPlay;
            Controls.OnPause += OnPause;
            Controls.OnClose += OnClose;
            
            Controls.Init();
            // The switch below reads IntroVideoState right after this call, so a video that is
            // already loaded plays at once.
            VideoController.IntroVideoLoad("introConfig.video", IntroConfig.Video);

            switch (VideoModel.IntroVideoState)
            {
                case VideoModel.VideoState.Loaded:
                    PlayIntroVideo();
                    break;
                case VideoModel.VideoState.Loading:
                    // While loading, the image is drawn opaque black.
                    VideoRawImage.color = new Color(0, 0, 0, 1);
                    LoadingView.Instance.Show();
                    // The coroutine waits until the state leaves Loading; Loaded plays the video,
                    // and any other state hides the indicator and closes the view.
                    StartCoroutine(WaitForIntroVideo(
                        () =>
                        {
                            LoadingView.Instance.Hide();
                            PlayIntroVideo();
                        }, 
                        (error) =>
                        {
                            LoadingView.Instance.Hide();
                            OnCompletedHomeIntroVideo();
                            Debug.LogError(error);
                        }));
                    break;
                // Unknown and Error both close the view immediately without playing anything.
                case VideoModel.VideoState.Unknown:
                case VideoModel.VideoState.Error:
                    OnCompletedHomeIntroVideo();
                    Debug.LogError("Error playing intro video, video is not loaded");
                    break;
            }
            
            
        }

        void PlayIntroVideo()
        {
            Controls.SetPlaying();
            AudioController.PauseAllMusic();
            VideoRawImage.enabled = true;
            VideoController.PlayHomeIntroVideo();
            AudioController.PauseAllMusic();
        }
        
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            
            VideoModel.OnStopHomeIntroVideo -= OnStopHomeIntroVideo;
            VideoModel.OnLoadHomeIntroVideoSuccessfull -= OnLoadHomeIntroVideoSuccessfull;
            VideoModel.OnCompletedHomeIntroVideo -= OnCompletedHomeIntroVideo;
            
            // Music is resumed here as well, so leaving the view by any route restores it, not
            // only leaving through CloseView.
            AudioController.ResumeAllMusic();
            Controls.OnPlay -= OnPlay;
            Controls.OnPause -= OnPause;
            Controls.OnClose -= OnClose;
        }
        
        void OnCompletedHomeIntroVideo()
        {
            CloseView();
        }
        
        /// <summary>
        /// Only assigns the texture; visibility is controlled by PlayIntroVideo and
        /// OnStopHomeIntroVideo.
        /// </summary>
        void OnLoadHomeIntroVideoSuccessfull(Texture texture)
        {
            VideoRawImage.texture = texture;
        }

        void OnStopHomeIntroVideo()
        {
            VideoRawImage.enabled = false;
        }

        void OnPlay()
        {
            AudioController.PauseAllMusic();
            AudioController.PlaySound("Button Tap");
            VideoController.PlayHomeIntroVideo();
        }

        void OnPause()
        {
            AudioController.PlaySound("Button Tap");
            VideoController.PauseHomeIntroVideo();
        }

        void OnClose()
        {
            VideoController.StopHomeIntroVideo();
            CloseView();
        }

        void CloseView()
        {
            // Every exit path passes through here, including natural completion and load failure,
            // so each one plays the tap sound.
            AudioController.PlaySound("Button Tap");
            AudioController.ResumeAllMusic();
            segueClose.Perform();
        }
        
        public void OnScreenPointerDown()
        {
            Controls.OnScreenPointerDown();
        }
        
        IEnumerator WaitForIntroVideo(Action onLoaded, Action<object> onError)
        {
            // WaitWhile re-evaluates the condition once per frame and resumes on the first frame
            // the state is not Loading.
            yield return new WaitWhile(() => VideoModel.IntroVideoState == VideoModel.VideoState.Loading);

            if (VideoModel.IntroVideoState == VideoModel.VideoState.Loaded)
            {
                onLoaded?.Invoke();
            }
            else
            {
                onError?.Invoke("Error loading intro video, video is not loaded");
            }
        }
    }
}
