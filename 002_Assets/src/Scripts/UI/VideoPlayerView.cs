/*
 * Full-screen player for instruction videos that connects the video model and controller to the
 * on-screen controls. ShowVideo asks the controller to load a clip and then either plays it at
 * once, waits in a coroutine while it loads, or closes the player on failure. The view shows and
 * hides itself by running its own appear and disappear steps, and it subscribes to model and
 * control events only while shown. The texture event is the exception: it stays subscribed from
 * Awake to OnDestroy, so a loaded texture reaches the raw image even while the view is hidden.
 */
using System;
using System.Collections;
using Meldaren.Controllers;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class VideoPlayerView : UIView
    {
        /// <summary>
        /// Set to the most recent instance in Awake.
        /// </summary>
        public static VideoPlayerView Instance;

        public VideoModel VideoModel;
        public VideoController VideoController;
        public AudioController AudioController;

        public RawImage VideoRawImage;

        public UIVideoControls Controls;

        public override void Awake()
        {
            base.Awake();
            VideoModel.OnLoadInstructionVideoSuccessfull += OnLoadInstructionVideoSuccessfull;
            Instance = this;
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            // The image stays hidden until playback starts, so no earlier texture shows.
            VideoRawImage.enabled = false;

            VideoModel.OnCloseVideoPlayer += OnCloseVideoPlayer;
            VideoModel.OnCompletedInstructionsVideo += OnCompletedInstructionsVideo;
            Controls.OnPlay += OnPlay;
            Controls.OnPause += OnPause;
            Controls.OnClose += OnClose;
            Controls.OnForward += OnForward;
            Controls.OnBackward += OnBackward;
            
            Controls.Init();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            VideoModel.OnCloseVideoPlayer -= OnCloseVideoPlayer;
            VideoModel.OnCompletedInstructionsVideo -= OnCompletedInstructionsVideo;
            Controls.OnPlay -= OnPlay;
            Controls.OnPause -= OnPause;
            Controls.OnClose -= OnClose;
            Controls.OnForward -= OnForward;
            Controls.OnBackward -= OnBackward;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            // The model's player is released every time the view finishes disappearing, including
            // through Hide.
            VideoModel.InstructionVideoPlayer.Release();
        }

        public void ShowVideo(string key, string path)
        {
            VideoController.LoadInstructionVideo(key, path);

            // The state is read right after the load request, and it decides between playing now,
            // waiting, or closing.
            switch (VideoModel.InstructionsVideoState)
            {
                case VideoModel.VideoState.Loaded:
                    PlayInstructionsVideo();
                    break;

                case VideoModel.VideoState.Loading:
                    // The image is tinted black while the clip loads; PlayInstructionsVideo sets
                    // the tint back to white.
                    VideoRawImage.color = new Color(0, 0, 0, 1);
                    LoadingView.Instance.Show();
                    StartCoroutine(WaitForInstructionsVideo(() =>
                    {
                        LoadingView.Instance.Hide();
                        PlayInstructionsVideo();
                    }, (error) =>
                    {
                        LoadingView.Instance.Hide();
                        // A failed wait closes the player by the same path as a finished video.
                        OnCompletedInstructionsVideo();

                        Debug.LogError(error);
                    }));
                    break;

                case VideoModel.VideoState.Unknown:
                case VideoModel.VideoState.Error:
                    OnCompletedInstructionsVideo();
                    Debug.LogError("Error playing instructions, video is not loaded");
                    break;
            }
        }

        private void PlayInstructionsVideo()
        {
            // Show runs ViewWillAppear, which calls Controls.Init, so SetPlaying must come after
            // it or its flags would be reset.
            Show();

            VideoRawImage.color = new Color(1, 1, 1, 1);
            VideoRawImage.enabled = true;
            Controls.SetPlaying();

            AudioController.PauseAllMusic();
            VideoController.PlayInstructionVideo();
        }

        private IEnumerator WaitForInstructionsVideo(Action onLoaded, Action<object> onError)
        {
            // WaitWhile checks every frame and resumes once the state leaves Loading, whatever
            // state it moves to.
            yield return new WaitWhile(() => VideoModel.InstructionsVideoState == VideoModel.VideoState.Loading);

            if (VideoModel.InstructionsVideoState == VideoModel.VideoState.Loaded)
            {
                onLoaded?.Invoke();
            }
            else
            {
                onError?.Invoke("Error loading instructions video, video is not loaded");
            }
        }

        private void OnLoadInstructionVideoSuccessfull(Texture texture)
        {
            VideoRawImage.texture = texture;
        }

        private void OnDestroy()
        {
            VideoModel.OnLoadInstructionVideoSuccessfull -= OnLoadInstructionVideoSuccessfull;
        }

        private void OnCompletedInstructionsVideo()
        {
            // Closing goes through the controller; the view hides itself only when the model
            // raises OnCloseVideoPlayer.
            VideoController.CloseVideoPlayer();
        }

        private void OnCloseVideoPlayer()
        {
            Hide();
        }

        private void Show()
        {
            // Show and Hide call the appear and disappear steps directly, around the visibility
            // change.
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();
        }

        private void Hide()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        private void OnPlay()
        {
            AudioController.PlaySound("Button Tap");
            VideoController.PlayInstructionVideo();
        }

        private void OnPause()
        {
            AudioController.PlaySound("Button Tap");
            VideoController.PauseInstructionVideo();
        }

        private void OnClose()
        {
            AudioController.PlaySound("Button Tap");
            VideoController.StopInstructionVideo();
            VideoController.CloseVideoPlayer();
            // Closing stops playback, asks the controller to close, releases the player and
            // resumes the music paused by PlayInstructionsVideo.
            VideoModel.InstructionVideoPlayer.Release();
            AudioController.ResumeAllMusic();
        }

        private void OnBackward()
        {
            AudioController.PlaySound("Button Tap");
            VideoController.GoBackwardInstructionVideo();
        }

        private void OnForward()
        {
            AudioController.PlaySound("Button Tap");
            VideoController.GoForwardInstructionVideo();
        }

        public void OnScreenPointerDown()
        {
            // Screen taps are passed to the controls, which ignore them until SetPlaying has run.
            Controls.OnScreenPointerDown();
        }
    }
}
