/*
 * Front end for VideoModel covering category intro, question, instruction, start-game, game-setup,
 * ring, golden-question and home intro videos. Loaders that return an IEnumerator are started as
 * coroutines on this component, so they run over several frames and stop if this GameObject is
 * deactivated or destroyed; category intro loading is a plain call. Play, pause, stop and seek
 * calls are forwarded directly with no logic of their own. The component also subscribes to
 * AudioModel.OnInitCompleted for its whole lifetime.
 */
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class VideoController : MonoBehaviour
    {
        public VideoModel VideoModel;
        public AudioModel AudioModel;

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the handler is attached before any
            // Start runs and stays attached for the object's life.
            AudioModel.OnInitCompleted += OnAudioModelInitCompleted;
        }

        private void OnAudioModelInitCompleted()
        {
        }

        private void OnDestroy()
        {
            AudioModel.OnInitCompleted -= OnAudioModelInitCompleted;
        }
        /// <summary>
        /// categoryId falls back to 0 when only a tag is given; unlike most other loaders, this one
        /// is called directly rather than started as a coroutine.
        /// </summary>
        public void LoadCategoryIntroVideo(string tag,int categoryId = 0)
        {
            VideoModel.LoadCategoryIntroVideo(tag, categoryId);
        }

        public void LoadQuestionVideo(QuestionData questionData)
        {
            // StartCoroutine drives the returned IEnumerator frame by frame on this component; the
            // Coroutine handle is not kept, so this load cannot be stopped on its own from here.
            StartCoroutine(VideoModel.LoadQuestionVideo(questionData));
        }

        public void PlayCategoryVideo()
        {
            VideoModel.PlayCategoryVideo();
        }

        public void StopCategoryVideo()
        {
            VideoModel.StopCategoryVideo();
        }

        public void PauseCategoryVideo()
        {
            VideoModel.PauseCategoryVideo();
        }


        /// <summary>
        /// Read from the model on each access, so it reflects whichever question video was loaded
        /// last.
        /// </summary>
        public bool QuestionVideoHasAudio => VideoModel.QuestionVideoHasAudio;

        public void PlayQuestionVideo()
        {
            VideoModel.PlayQuestionVideo();
        }

        public void StopQuestionVideo()
        {
            VideoModel.StopQuestionVideo();
        }

        /// <summary>
        /// The instruction, start-game, game-setup and golden-question loaders all take a key and a
        /// URL and are driven the same way.
        /// </summary>
        public void LoadInstructionVideo(string key, string url)
        {
            StartCoroutine(VideoModel.LoadInstructionVideo(key, url));
        }

        public void LoadStartGameVideo(string key, string url)
        {
            StartCoroutine(VideoModel.LoadStartGameVideo(key, url));
        }

        public void LoadGameSetupVideo(string key, string url)
        {
            StartCoroutine(VideoModel.LoadGameSetupVideo(key, url));
        }

        /// <summary>
        /// Ring videos are chosen by the ring string alone, with no URL.
        /// </summary>
        public void LoadRingVideo(string ring)
        {
            StartCoroutine(VideoModel.LoadRingVideo(ring));
        }

        public void LoadGoldenQuestionIntroVideo(string key, string url)
        {
            StartCoroutine(VideoModel.LoadGoldenQuestionIntroVideo(key, url));
        }
        public void LoadGoldenQuestionWinVideo(string key, string url)
        {
            StartCoroutine(VideoModel.LoadGoldenQuestionWinVideo(key, url));
        }

        public void PlayInstructionVideo()
        {
            VideoModel.PlayInstructionVideo();
        }

        public void PlayStartGameVideo()
        {
            VideoModel.PlayStartGameVideo();
        }

        public void StopStartGameVideo()
        {
            VideoModel.StopStartGameVideo();
        }

        public void PlayGameSetupVideo()
        {
            VideoModel.PlayGameSetupVideo();
        }

        public void StopGameSetupVideo()
        {
            VideoModel.StopGameSetupVideo();
        }

        public void PlayRingVideo()
        {
            VideoModel.PlayRingVideo();
        }

        public void PauseInstructionVideo()
        {
            VideoModel.PauseInstructionVideo();
        }

        public void StopInstructionVideo()
        {
            VideoModel.StopInstructionVideo();
        }
        /// <summary>
        /// Forward and backward seeking on the instruction video is handled entirely by the model.
        /// </summary>
        public void GoForwardInstructionVideo() => VideoModel.GoForwardInstructionVideo();
        public void GoBackwardInstructionVideo() => VideoModel.GoBackwardInstructionVideo();
        /// <summary>
        /// Home Page Intro Video Methods
        /// </summary>
        public void IntroVideoLoad(string key, string url)
        {
            // Calls VideoModel.LoadIntroVideo; the name differs from the model method, but the
            // coroutine handling matches the other loaders.
            StartCoroutine(VideoModel.LoadIntroVideo(key, url));
        }
        public void PlayHomeIntroVideo()
        {
            VideoModel.PlayHomeIntroVideo();
        }
        public void PauseHomeIntroVideo()
        {
            VideoModel.PauseHomeIntroVideo();
        }
        public void StopHomeIntroVideo()
        {
            VideoModel.StopHomeIntroVideo();
        }
        /// <summary>
        /// Forwarded as is; which players are closed is decided by VideoModel.
        /// </summary>
        public void CloseVideoPlayer() => VideoModel.CloseVideoPlayer();

        public void GoForwardIntroVideo() => VideoModel.GoForwardIntroVideo();
        public void GoBackwardIntroVideo() => VideoModel.GoBackwardIntroVideo();
        public void ForwardToEndGameSetupVideo() => VideoModel.ForwardToEndGameSetupVideo();
        public void ForwardToEndStartGameVideo() => VideoModel.ForwardToEndStartGameVideo();
        public void PauseQuestionVideo() => VideoModel.PauseQuestionVideo();
        public void PlayGoldenQuestionIntroVideo() => VideoModel.PlayGoldenQuestionIntroVideo();
        public void PlayGoldenQuestionWinVideo() => VideoModel.PlayGoldenQuestionWinVideo();
    }
}
