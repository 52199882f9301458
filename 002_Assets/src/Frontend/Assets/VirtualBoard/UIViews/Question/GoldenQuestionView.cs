/*
 * Runs the on-screen flow of one golden question. ViewWillAppear subscribes to model events and
 * lays out the question text, image or video and answers, then ViewAppeared plays an intro DOTween
 * sequence whose last callback starts the question and resolves any reconnect state. The model's
 * OnSelectedAnswer event drives SelectAnswerEvent, which locks the buttons and asks for
 * validation. When the model reports the end, SendAnswerResultEvent blinks the chosen or correct
 * button and then loads the win video or shows the lose overlay. ViewWillDissappear unsubscribes
 * and kills the running tweens.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Interfaces;
using Meldaren.Models;
using SoftMasking;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
    public class GoldenQuestionView : SettingsView
    {
        /// <summary>
        /// Models raise the events this view listens to, and controllers receive its commands. Most
        /// of them are used without null checks, so each one must be assigned before the view
        /// appears.
        /// </summary>
        public GoldenQuestionModel GoldenQuestionModel;
        public GoldenQuestionController GoldenQuestionController;

        public VideoModel VideoModel;
        public VideoController VideoController;
        
        public AudioModel AudioModel;
        public AudioController AudioController;
        
        public VoiceModel VoiceModel;
        public VoiceController VoiceController;
        
        public GameModel GameModel;
        public GameController GameController;

        public PhotonModel PhotonModel;
        public PhotonController PhotonController;

        [SerializeField] private TextSizeUpdater textSizeUpdater;
        
        [Header("Question Timer")]
        [SerializeField] private UIQuestionTimer questionTimer;

        [Header("Question")]
        [SerializeField] private RawImage questionImage;
        [SerializeField] private RawImage videoRawImage;
        [SerializeField] private TMP_Text question;

        [Header("Answers")]
        [SerializeField] private RectTransform topButtonsRect;
        [SerializeField] private HorizontalLayoutGroup topButtonsLayout;
        /// <summary>
        /// PopulateAnswers pairs these buttons with Answer1 to Answer4 by position. The list must
        /// therefore hold no more than four entries, and their order decides which text each button
        /// shows.
        /// </summary>
        [SerializeField] private List<UIGoldenQuestionAnswerButton> answers;

        [Header("Mic Button")]
        [SerializeField] private UIMicrophoneButton micButton;

        [Header("Question Image")]
        [SerializeField] private RectTransform questionImageRoot;
        [SerializeField] private Canvas questionImageCanvas;
        [SerializeField] private RectTransform imageSectionRoot;

        [Header("Showing question animation")]
        [SerializeField] private List<SoftMask> masks;
        [SerializeField] private RectTransform logoRect;
        [SerializeField] RectTransform TopLayoutRect;
        [SerializeField] private UIQuestionAnimation questionAnimation;
        [SerializeField] private List<UIQuestionAnimation> answersAnimation;
        [SerializeField] private Animator questionRevealAnimation;
        [SerializeField] private List<UIAnswerRevealAnimations> answerRevealAnimations;
        /// <summary>
        /// Added to the length of the SelectAnswer sound before the result sound plays. For
        /// example, a 0.8s sound with the default 0.5 gives a 1.3s pause.
        /// </summary>
        [SerializeField, Range(.1f, 2f)] private float revealAnswerDelay = 0.5f;

        [Header("Answer animations")]
        [SerializeField] private CanvasGroup loseOverlayCanvasGroup;
        [SerializeField] private UIArrowsAnimation arrowsAnimation;
        [SerializeField] private Canvas loseOverlayCanvas;

        [Header("Font Settings")]
        [SerializeField] private TMP_FontAsset defaultFont;
        [SerializeField] private TMP_FontAsset goviaFont;

        [SerializeField] private UISegue segueToGoldenQuestionWinView;

        [SerializeField] private RawImage logo;

        /// <summary>
        /// Each sequence is killed before it is rebuilt, and again in ViewWillDissappear, so a
        /// callback from an earlier showing cannot fire on a view that is gone or has been
        /// reinitialised.
        /// </summary>
        private Sequence answerSequence;
        private Sequence showQuestionSequence;
        private Sequence assistsSequence;
        private Sequence sendAnswerSequence;

        private Tween loseOverlayTween;

        private bool isQuestionTimeOut;
        /// <summary>
        /// True as soon as any button is flagged IsSelected. That flag is set both by the host's
        /// own tap and by the model-driven SelectAnswerEvent.
        /// </summary>
        private bool IsAnswerSelected => answers.Exists(x => x.IsSelected);

        /// <summary>
        /// Timer value that switches to the timer-ending sound. OnSyncTimer reacts only when a tick
        /// equals it, and PlayMusic uses it as an upper bound, so a question whose Timer is already
        /// 6 or less starts on the ending sound.
        /// </summary>
        private const int timeRunningOutSFXStart = 6;
        private Vector2 originalOffsetMin = new Vector2();
        private Vector2 originalOffsetMax = new Vector2();
        private Vector2 originalAnchorMin = new Vector2();
        private Vector2 originalAnchorMax = new Vector2();
        private Transform fullScreenParent;
        /// <summary>
        /// Created in ReconnectEvent when an answer was already chosen. It is killed only in
        /// OnLeftRoomSuccessEvent.
        /// </summary>
        private Sequence reconnectSequence;
        /// <summary>
        /// State name handed to ReconnectController so the reconnect flow can tell which view was
        /// active.
        /// </summary>
        public string StateName => "GoldenQuestionView";

        public void UpdateReconnectData()
        {
            ReconnectController.Instance.SetReconnectState(StateName);
        }
        /// <summary>
        /// This subscription lasts for the whole lifetime of the object, unlike the view-scoped
        /// ones in ViewWillAppear, and OnDestroy undoes it. The mic button starts disabled until
        /// ViewWillAppear reads the real voice state.
        /// </summary>
        private void Start()
        {
            VideoModel.OnLoadQuestionVideoSuccessfull += OnLoadQuestionVideoSuccessfull;

            videoRawImage.gameObject.SetActive(false);
            micButton.Init(false, false);
        }

        private void OnDestroy()
        {
            VideoModel.OnLoadQuestionVideoSuccessfull -= OnLoadQuestionVideoSuccessfull;
        }

        /// <summary>
        /// Rebuilds all per-question state every time the view is about to show, and must run
        /// before ViewAppeared starts the intro sequence.
        /// </summary>
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            Debug.Log("Question view ViewWillAppear");

            // Handlers are removed before they are added. Removing a delegate that is not attached
            // is a no-op in C#, so showing the view again never stacks duplicate handlers.
            UnsubscribeEvents();

            GoldenQuestionModel.OnTimeout += OnTimeout;
            GoldenQuestionModel.OnSyncTimer += OnSyncTimer;
            GoldenQuestionModel.OnSelectedAnswer += SelectAnswerEvent;
            GoldenQuestionModel.OnGoldenQuestionEnded += OnGoldenQuestionEnded;
            GoldenQuestionModel.OnGoldenQuestionCompleted += OnGoldenQuestionCompleted;
            GoldenQuestionModel.OnGoldenQuestionFinished += OnGoldenQuestionFinished;
            VideoModel.OnLoadGoldenQuestionWinVideoSuccessfull += OnLoadGoldenQuestionWinVideoSuccessful;
            VideoModel.OnLoadGoldenQuestionWinVideoError += OnLoadGoldenQuestionWinVideoError;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent += FinishGameEvent;
            GameModel.OnGameFinished += OnGameFinished;
            VideoModel.OnPlayQuestionVideo += OnPlayVideo;
            VideoModel.OnStopQuestionVideo += OnStopVideo;
            VoiceModel.OnReceivingAudio += OnReceivingAudio;
            // Reinitialised on every showing, because the transmit state and whether voice chat is
            // available can change between questions.
            micButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
            micButton.OnToggleSet += OnMicToggleSet;

            Init();
            VideoModel.GoldenQuestionIntroVideoPlayer.Release();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Overrides the full TimeAllowed that Init just set with the model's current Timer
            // value, so the display matches the remaining time, for example after a reconnect.
            OnSyncTimer(GoldenQuestionModel.GoldenQuestionData.Timer);
            // StartGoldenQuestion and ReconnectEvent run only from the final callback of the
            // intro. If the intro sequence is killed early, for instance by the view disappearing,
            // neither of them runs.
            ShowQuestionAnimation(() =>
            {
                GoldenQuestionController.StartGoldenQuestion();
                ReconnectEvent();
            });
            UpdateReconnectData();

            // The analytics event is logged only on the host's client.
            if (PhotonController.IsHost)
            {
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionStarted(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID);
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            // Media is stopped before the events are unsubscribed, so stop notifications such as
            // OnStopQuestionVideo still reach OnStopVideo and hide the video image.
            VideoController.StopQuestionVideo();
            AudioController.StopQuestionMusic();

            UnsubscribeEvents();

            foreach (var answerAnimation in answerRevealAnimations)
            {
                answerAnimation.gameObject.SetActive(false);
            }
            questionRevealAnimation.gameObject.SetActive(false);

            textSizeUpdater.ResetFontSize();

            questionTimer.StopTimer();

            foreach (var mask in masks)
            {
                mask.enabled = false;
            }

            arrowsAnimation.KillAnimation();

            // Kills every tween this view owns so that no DOTween callback touches the view's
            // objects after it has been hidden.
            if (loseOverlayTween != null) loseOverlayTween.Kill();
            if (sendAnswerSequence != null) sendAnswerSequence.Kill();
            if (showQuestionSequence != null) showQuestionSequence.Kill();
            if (assistsSequence != null) assistsSequence.Kill();
            if (answerSequence != null) answerSequence.Kill();

            // Both images are left black. Init sets questionImage back to white, but videoRawImage
            // turns white again only when a new video texture loads, which keeps an old frame from
            // showing.
            questionImage.color = Color.black;
            videoRawImage.color = Color.black;
        }

        /// <summary>
        /// Removes exactly the handlers added in ViewWillAppear, so any new subscription there must
        /// be mirrored here. The video-load handler from Start is kept on purpose.
        /// </summary>
        private void UnsubscribeEvents()
        {
            GoldenQuestionModel.OnTimeout -= OnTimeout;
            GoldenQuestionModel.OnSyncTimer -= OnSyncTimer;
            GoldenQuestionModel.OnSelectedAnswer -= SelectAnswerEvent;
            GoldenQuestionModel.OnGoldenQuestionEnded -= OnGoldenQuestionEnded;
            GoldenQuestionModel.OnGoldenQuestionCompleted -= OnGoldenQuestionCompleted;
            GoldenQuestionModel.OnGoldenQuestionFinished -= OnGoldenQuestionFinished;
            VideoModel.OnLoadGoldenQuestionWinVideoSuccessfull -= OnLoadGoldenQuestionWinVideoSuccessful;
            VideoModel.OnLoadGoldenQuestionWinVideoError -= OnLoadGoldenQuestionWinVideoError;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.FinishGameEvent -= FinishGameEvent;
            GameModel.OnGameFinished -= OnGameFinished;
            VideoModel.OnPlayQuestionVideo -= OnPlayVideo;
            VideoModel.OnStopQuestionVideo -= OnStopVideo;
            micButton.OnToggleSet -= OnMicToggleSet;
            VoiceModel.OnReceivingAudio -= OnReceivingAudio;

        }

        /// <summary>
        /// Resets every element to its pre-intro state using
        /// GoldenQuestionModel.GoldenQuestionData, and also masks, reveal objects, the lose
        /// overlay, the timer and the logo.
        /// </summary>
        private void Init()
        {
            foreach (var mask in masks)
            {
                mask.enabled = true;
            }

            isQuestionTimeOut = false;
            questionImage.gameObject.SetActive(true);
            foreach (var item in answers)
            {
                // The handler is assigned rather than added, so repeated calls to Init leave
                // exactly one handler on each button.
                item.OnTapped = AnswerQuestion;
            }

            questionRevealAnimation.gameObject.SetActive(true);
            foreach (var answerAnimation in answerRevealAnimations)
            {
                answerAnimation.gameObject.SetActive(true);
            }

            OnSyncTimer(GoldenQuestionModel.GoldenQuestionData.Question.TimeAllowed);

            // The image root is stretched over the whole viewContent, with sorting overridden so
            // it draws above the other content. ShowQuestionAnimation later shrinks it into
            // imageSectionRoot and turns the override off.
            questionImageRoot.SetParent(viewContent, false);
            questionImageRoot.anchorMin = Vector2.zero;
            questionImageRoot.anchorMax = Vector2.one;
            questionImageRoot.offsetMin = Vector2.zero;
            questionImageRoot.offsetMax = Vector2.zero;
            questionImageCanvas.enabled = true;
            questionImageCanvas.overrideSorting = true;
            questionImageRoot.localScale = Vector3.one;

            questionTimer.Init(GoldenQuestionModel.GoldenQuestionData.Question.TimeAllowed, GoldenQuestionModel.GoldenQuestionData.Question.TimeAllowed);

            PopulateAnswers();

            // The first call sizes the label while it still holds the previous text. The second
            // call, made after the font and the new text are set, is the one that fits this
            // question. PreventOrphans then rewrites the text using the sized label.
            AdjustQuestionFont();
            question.font = GoldenQuestionModel.GoldenQuestionData.Question.Question.ContainsSuperscriptOrSubscript() ? goviaFont : defaultFont;
            question.text = GoldenQuestionModel.GoldenQuestionData.Question.Question;
            AdjustQuestionFont();
            question.text = TextUtils.PreventOrphans(GoldenQuestionModel.GoldenQuestionData.Question.Question, question);

            questionImage.texture = null;
            questionImage.enabled = true;
            questionImage.color = Color.white;
            questionImage.texture = GoldenQuestionModel.GoldenQuestionData.Question.Image;

            PlayQuestionVideoIfRequired();

            // The intro animations are reset only when no answer has been chosen yet. When the
            // model already has a SelectedAnswer, they are left as they are.
            if (string.IsNullOrEmpty(GoldenQuestionModel.GoldenQuestionData.Question.SelectedAnswer))
            {
                questionAnimation.Init();
                foreach (var answer in answersAnimation)
                {
                    answer.Init();
                }
            }

            // Runs one frame later, after the answers have been filled and the layout has had a
            // chance to update.
            StartCoroutine(FixLayout());

            arrowsAnimation.Init();

            loseOverlayCanvasGroup.gameObject.SetActive(false);
            loseOverlayCanvasGroup.alpha = 0f;

            Debug.Log("TOP = " + TopLayoutRect.offsetMax.x.ToString());
            // Sets the logo's right offset to the negative of TopLayoutRect's. For example, an
            // offsetMax.x of -40 on the top layout gives the logo an offsetMax.x of 40.
            float logoOffset = -TopLayoutRect.offsetMax.x;
            Vector2 offset = logoRect.offsetMax;
            offset.x = logoOffset;
            logoRect.offsetMax = offset;
            // The logo is replaced only when the model supplies one. Otherwise it keeps whatever
            // texture and colour it already had.
            if (GoldenQuestionModel.Logo != null)
            {
                logo.texture = GoldenQuestionModel.Logo;
                logo.color = Color.white;
            }
        }

        /// <summary>
        /// Waits for the end of the frame, forces the answer row to rebuild, then chooses its left
        /// padding from the aspect ratio. A 4:3 screen (about 1.33) gets 10, while 16:9 (about
        /// 1.78) or wider gets 105.
        /// </summary>
        IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(topButtonsRect);
            topButtonsLayout.padding.left = camera.aspect < 1.78f ? 10 : 105;
        }

        /// <summary>
        /// Below an aspect of 1.74 the font is fixed at 95. Otherwise it starts at 85 and shrinks
        /// by 2 on each pass while the text wraps to more than two lines, with at most 10 passes,
        /// so it never goes below 65.
        /// </summary>
        private void AdjustQuestionFont()
        {
            question.fontSize = camera.aspect < 1.74 ? 95 : 85;
            if (camera.aspect >= 1.74)
            {
                question.ForceMeshUpdate();
                int lineCount = question.textInfo.lineCount;
                for (int i = 0; i < 10; i++)
                {
                    question.ForceMeshUpdate();
                    if (question.textInfo.lineCount <= 2)
                    {
                        break;
                    }
                    question.fontSize -= 2f;
                }
            }
        }

        /// <summary>
        /// Called for every question video load, even while the view is hidden. Turning the colour
        /// to white is what makes the frame visible again after ViewWillDissappear blacked it out.
        /// </summary>
        private void OnLoadQuestionVideoSuccessfull(Texture texture)
        {
            videoRawImage.texture = texture;
            videoRawImage.color = Color.white;
        }

        /// <summary>
        /// Applies only to sound-type questions. All music is stopped first so the question audio
        /// plays alone.
        /// </summary>
        private void PlayQuestionMusicIfRequired()
        {
            if (GoldenQuestionModel.GoldenQuestionData.Question.IsSoundType())
            {
                AudioController.StopAllMusic();
                AudioController.PlayQuestionMusic();
            }
        }

        /// <summary>
        /// Music is stopped only when the video has its own audio, so a silent video still plays
        /// over the background timer music that PlayMusic later starts.
        /// </summary>
        private void PlayQuestionVideoIfRequired()
        {
            if (GoldenQuestionModel.GoldenQuestionData.Question.IsVideoType())
            {
                if (VideoController.QuestionVideoHasAudio)
                {
                    AudioController.StopAllMusic();
                }
                VideoController.PlayQuestionVideo();
            }
        }

        private void OnStopVideo()
        {
            videoRawImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Video and still image never show together. The still image is turned back on by Init for
        /// the next question.
        /// </summary>
        private void OnPlayVideo()
        {
            videoRawImage.gameObject.SetActive(true);
            questionImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// The result comes from the model's IsAnswerCorrect rather than being worked out locally,
        /// so every client shows the same outcome.
        /// </summary>
        private void OnGoldenQuestionEnded()
        {
            SendAnswerResultEvent(GoldenQuestionModel.GoldenQuestionData.IsAnswerCorrect);
        }

        private void OnGoldenQuestionCompleted()
        {
            AudioController.StopAllMusic();
        }

        private void OnGoldenQuestionFinished()
        {
            GoToHomeView();
        }

        /// <summary>
        /// Builds a sequence that ignores the time scale. It waits for the select sound plus
        /// revealAnswerDelay, plays the result sound, waits 0.1s, recolours the buttons and blinks
        /// one of them. It then sets the final button states, shows the reward or the lose overlay,
        /// and completes the question through the controller.
        /// </summary>
        private void SendAnswerResultEvent(bool isCorrect)
        {
            Debug.Log("SendAnswerResultEvent");

            if (answerSequence != null) answerSequence.Kill();

            questionTimer.StopTimer();

            string soundClip = isCorrect ? "MainQuestionCorrectAnswer" : "MainQuestionWrongAnswer";

            answerSequence = DOTween.Sequence();
            // The second argument makes the sequence independent of Time.timeScale, so the reveal
            // still plays if the game time is scaled or paused.
            answerSequence.SetUpdate(UpdateType.Normal, true);

            float delay = 0f;

            // If the catalogue has no SelectAnswer entry, only revealAnswerDelay is waited.
            if (AudioModel.SoundsCatalogue.GetSound("SelectAnswer", out SoundData sound))
            {
                delay = sound.Length;
            }

            answerSequence.AppendInterval(delay + revealAnswerDelay);

            answerSequence.AppendCallback(() =>
            {
                AudioController.StopAllMusic();
                AudioController.PlaySound(soundClip);
            });

            if (isCorrect)
            {
                // The button is looked up when the sequence is built, not when it plays, and the
                // callbacks capture that reference.
                UIGoldenQuestionAnswerButton selectedButton = answers.Find(b => b.IsSelected);

                answerSequence.AppendInterval(0.1f);

                answerSequence.AppendCallback(() =>
                {
                    selectedButton.IndexBackground.color = selectedButton.IndexCorrect;
                    selectedButton.AnswerBackground.color = selectedButton.AnswerCorrect;

                    selectedButton.IndexBackground.sprite = selectedButton.AnimateIndexBackground;
                    selectedButton.AnswerBackground.sprite = selectedButton.AnimateAnswerBackground;
                    selectedButton.IndexLabel.color = selectedButton.IndexLabelAnimated;
                });

                // Four quick 0.1s blinks (0.4s) followed by 0.49s of slower fades, so the reveal
                // ends about 0.99s after the result sound.
                for (int i = 0; i < 4; i++)
                {
                    answerSequence.Append(selectedButton.CanvasGroup.DOFade(0.2f, 0.05f));
                    answerSequence.Append(selectedButton.CanvasGroup.DOFade(1f, 0.05f));
                }
                answerSequence.Append(selectedButton.CanvasGroup.DOFade(0.2f, 0.10f));
                answerSequence.Append(selectedButton.CanvasGroup.DOFade(1f, 0.1f));
                answerSequence.Append(selectedButton.CanvasGroup.DOFade(0.2f, 0.19f));
                answerSequence.Append(selectedButton.CanvasGroup.DOFade(1f, 0.1f));

                answerSequence.AppendCallback(() =>
                {
                    UpdateAnswersButtonOnAnswer();
                    ShowReward();
                    GoldenQuestionController.CompleteGoldenQuestion();
                });
            }
            else
            {
                UIGoldenQuestionAnswerButton selectedButton = answers.Find(b => b.IsSelected);
                // The correct button is matched by comparing ButtonName with CorrectAnswer. The
                // selected button may be missing, for example after a timeout, which is why that
                // block is guarded.
                UIGoldenQuestionAnswerButton correctButton = answers.Find(b => b.ButtonName == GoldenQuestionModel.GoldenQuestionData.Question.CorrectAnswer);

                answerSequence.AppendInterval(0.1f);

                answerSequence.AppendCallback(() =>
                {
                    if (selectedButton != null)
                    {
                        selectedButton.IndexBackground.color = selectedButton.IndexWrong;
                        selectedButton.AnswerBackground.color = selectedButton.AnswerWrong;

                        selectedButton.IndexBackground.sprite = selectedButton.AnimateIndexBackground;
                        selectedButton.AnswerBackground.sprite = selectedButton.AnimateAnswerBackground;
                        selectedButton.IndexLabel.color = selectedButton.IndexLabelAnimated;
                    }

                    correctButton.IndexBackground.color = correctButton.IndexCorrect;
                    correctButton.AnswerBackground.color = correctButton.AnswerCorrect;

                    correctButton.IndexBackground.sprite = correctButton.AnimateIndexBackground;
                    correctButton.AnswerBackground.sprite = correctButton.AnimateAnswerBackground;
                    correctButton.IndexLabel.color = correctButton.IndexLabelAnimated;
                });

                // Four quick 0.1s blinks (0.4s) followed by 0.61s of slower fades on the correct
                // button, so this path runs about 1.11s after the result sound.
                for (int i = 0; i < 4; i++)
                {
                    answerSequence.Append(correctButton.CanvasGroup.DOFade(0.2f, 0.05f));
                    answerSequence.Append(correctButton.CanvasGroup.DOFade(1f, 0.05f));
                }
                answerSequence.Append(correctButton.CanvasGroup.DOFade(0.2f, 0.1f));
                answerSequence.Append(correctButton.CanvasGroup.DOFade(1f, 0.2f));
                answerSequence.Append(correctButton.CanvasGroup.DOFade(0.2f, 0.19f));
                answerSequence.Append(correctButton.CanvasGroup.DOFade(1f, 0.12f));

                answerSequence.AppendCallback(() =>
                {
                    UpdateAnswersButtonOnAnswer();
                    ShowLoseOverlay();
                    GoldenQuestionController.CompleteGoldenQuestion();
                });
            }

            if (PhotonController.IsHost)
            {
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionEnded(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID, isCorrect);
            }
        }

        /// <summary>
        /// Uses equality rather than &lt;=, so the switch to the ending sound happens on a single
        /// tick and is not repeated on every later one.
        /// </summary>
        private void OnSyncTimer(int time)
        {
            if (time == timeRunningOutSFXStart)
            {
                ChangeMusicOnLastSeconds();
            }
            questionTimer.UpdateTimer(GoldenQuestionModel.GoldenQuestionData.Question.TimeAllowed, time);
        }

        /// <summary>
        /// A sound-type question keeps its own audio under a quieter ending cue. Any other question
        /// gets the louder cue and has its music stopped.
        /// </summary>
        private void ChangeMusicOnLastSeconds()
        {
            if (GoldenQuestionModel.GoldenQuestionData.Question.IsSoundType())
            {
                AudioController.PlaySound("Main Timer Ending (Lower)");
            }
            else
            {
                AudioController.PlaySound("Main Timer Ending (Louder)");
                AudioController.StopAllMusic();
            }
        }

        /// <summary>
        /// Only the host acts on a tap. The host locks the other buttons, marks its choice, stops
        /// the ending cue and the question music, then submits. Taps on other clients do nothing
        /// here.
        /// </summary>
        private void AnswerQuestion(string givenAnswer)
        {
            if (PhotonController.IsHost)
            {
                foreach (UIGoldenQuestionAnswerButton button in answers)
                {
                    if (givenAnswer != button.ButtonName)
                    {
                        button.SetState(UIGoldenQuestionAnswerButton.State.NotIntractable);
                    }
                    if (givenAnswer == button.ButtonName)
                    {
                        button.SetState(UIGoldenQuestionAnswerButton.State.Selected);
                        button.IsSelected = true;
                    }
                }
                AudioController.StopSound("Main Timer Ending (Louder)");
                if (GoldenQuestionModel.GoldenQuestionData.Question.IsSoundType())
                {
                    AudioController.StopQuestionMusic();
                }
                GoldenQuestionController.SubmitAnswer(givenAnswer);
            }
        }

        /// <summary>
        /// The segue is performed whether the win video loaded or failed, so the flow moves on in
        /// both cases. The texture argument is not used.
        /// </summary>
        private void OnLoadGoldenQuestionWinVideoSuccessful(Texture texture)
        {
            segueToGoldenQuestionWinView.Perform();
        }

        private void OnLoadGoldenQuestionWinVideoError()
        {
            segueToGoldenQuestionWinView.Perform();
        }

        /// <summary>
        /// The answer is read from the model, not from a tap. It must match a button's ButtonName,
        /// because the button that is found is used without a null check. All audio is stopped and
        /// the video is paused before validation is requested.
        /// </summary>
        private void SelectAnswerEvent()
        {
            string answer = GoldenQuestionModel.GoldenQuestionData.Question.SelectedAnswer;

            AudioController.StopAllSounds();
            AudioController.StopAllMusic();
            VideoController.PauseQuestionVideo();
            AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_CHOICE_TAPPED);

            UIGoldenQuestionAnswerButton selectedButton = answers.Find(x => x.ButtonName == answer);
            selectedButton.IsSelected = true;
            selectedButton.SetState(UIGoldenQuestionAnswerButton.State.Selected);

            foreach (UIGoldenQuestionAnswerButton button in answers)
            {
                if (answer != button.ButtonName)
                {
                    button.SetState(UIGoldenQuestionAnswerButton.State.NotIntractable);
                }
            }

            AudioController.StopSound("Main Timer Ending (Louder)");
            AudioController.StopQuestionMusic();
            GoldenQuestionController.ValidateGoldenQuestion();
        }

        /// <summary>
        /// No segue runs after leaving the room, so the view walks through its own disappearance
        /// steps and hides itself. reconnectSequence is killed here because ViewWillDissappear does
        /// not kill it.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            GoldenQuestionModel.Reset();
            AudioController.StopAllMusic();

            if (reconnectSequence != null) reconnectSequence.Kill();

            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Asks for confirmation first. Only the OK term deletes the save and finishes the game,
        /// while Cancel or any other result leaves everything unchanged.
        /// </summary>
        public void ButtonHomeTapped()
        {
            AlertData data = new AlertData()
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
                ButtonTerms = new List<string>()
                {
                    Constants.TERM_OK,
                    Constants.TERM_CANCEL
                }
            };

            ModalView.Instance.ShowAlert(data, true, (buttonTerm) =>
            {
                if (buttonTerm == Constants.TERM_OK)
                {
                    GameController.DeleteGameSave();
                    GoToHomeView();
                }
            });
        }

        /// <summary>
        /// Does no navigation itself. It only asks PhotonController to finish the game locally.
        /// </summary>
        private void GoToHomeView()
        {
            PhotonController.LocalFinishGame();
        }

        private void FinishGameEvent()
        {
            GameController.FinishGame();
        }

        /// <summary>
        /// The save is deleted and the question model reset before the room is left, so a later
        /// OnLeftRoomSuccessEvent sees a cleared model.
        /// </summary>
        private void OnGameFinished()
        {
            GameController.DeleteGameSave();
            GoldenQuestionModel.Reset();
            PhotonController.LeaveRoom();
        }

        /// <summary>
        /// Answer texts come from Answer1 to Answer4 in that order. A single superscript or
        /// subscript flag is computed over all four, so every button uses the same font even if
        /// only one answer needs it.
        /// </summary>
        private void PopulateAnswers()
        {
            int i = 0;
            QuestionData question = GoldenQuestionModel.GoldenQuestionData.Question;

            List<string> answerOptions = new List<string>
            {
                question.Answer1,
                question.Answer2,
                question.Answer3,
                question.Answer4
            };
            bool containSuperSubScript = answerOptions[0].ContainsSuperscriptOrSubscript() ||
                                         answerOptions[1].ContainsSuperscriptOrSubscript() ||
                                         answerOptions[2].ContainsSuperscriptOrSubscript() ||
                                         answerOptions[3].ContainsSuperscriptOrSubscript();

            foreach (var item in answers)
            {
                item.UpdateFont(containSuperSubScript);
                item.Init(answerOptions[i], question.CorrectAnswer);
                i++;
            }

            textSizeUpdater.UpdateFontSize();
        }

        /// <summary>
        /// Used both by the model's timeout event and by ReconnectEvent with 0. It shows the final
        /// timer value, plays the lose overlay, locks every button and completes the question.
        /// </summary>
        private void OnTimeout(int time)
        {
            OnSyncTimer(time);
            ShowLoseOverlay();

            foreach (var answer in answers)
            {
                answer.SetState(UIGoldenQuestionAnswerButton.State.NotIntractable);
            }

            GoldenQuestionController.CompleteGoldenQuestion();
        }

        /// <summary>
        /// Plays the lose sound, then fades the overlay in over 0.5s and starts the arrows when the
        /// fade ends. The tween is kept so ViewWillDissappear can kill it mid-fade.
        /// </summary>
        private void ShowLoseOverlay()
        {
            AudioController.PlaySound("Golden Question Lose");

            loseOverlayCanvasGroup.gameObject.SetActive(true);
            loseOverlayCanvas.enabled = true;
            loseOverlayTween = loseOverlayCanvasGroup
                .DOFade(1f, 0.5f)
                .OnComplete(() =>
                {
                    arrowsAnimation.Animate();
                });
        }

        private void TurnTimeOutEvent()
        {
            isQuestionTimeOut = true;

            if (GoldenQuestionModel.GoldenQuestionData.Question.IsSoundType())
            {
                AudioController.StopQuestionMusic();
            }
        }

        private void SendCloseTimesUpViewEvent()
        {
            if (PhotonController.IsHost && !IsAnswerSelected)
            {
                GameController.GameTimeOut();
            }

            foreach (UIGoldenQuestionAnswerButton button in answers)
            {
                if (button.CurrentState != UIGoldenQuestionAnswerButton.State.Hidden)
                {
                    button.SetState(UIGoldenQuestionAnswerButton.State.NotIntractable);
                }
            }
        }

        /// <summary>
        /// Sets the final look of each button. The selected one becomes Correct or Incorrect, an
        /// unselected correct one becomes Correct, and all others become NotIntractable.
        /// </summary>
        private void UpdateAnswersButtonOnAnswer()
        {
            foreach (var answer in answers)
            {
                if (answer.IsSelected)
                {
                    answer.SetState(answer.ButtonName == GoldenQuestionModel.GoldenQuestionData.Question.CorrectAnswer
                            ? UIGoldenQuestionAnswerButton.State.Correct
                            : UIGoldenQuestionAnswerButton.State.Incorrect);
                }
                else if (answer.ButtonName == GoldenQuestionModel.GoldenQuestionData.Question.CorrectAnswer)
                {
                    answer.SetState(UIGoldenQuestionAnswerButton.State.Correct);
                }
                else
                {
                    answer.SetState(UIGoldenQuestionAnswerButton.State.NotIntractable);
                }
            }
        }

        /// <summary>
        /// The intro timeline runs as follows. After a 1s wait the image moves into its section
        /// over 0.3s, then the timer and question text are revealed, then after about 1s the
        /// answers appear. OnSuccess runs last, after the music has been chosen.
        /// </summary>
        private void ShowQuestionAnimation(Action OnSuccess)
        {
            if (showQuestionSequence != null) showQuestionSequence.Kill();

            showQuestionSequence = DOTween.Sequence();
            showQuestionSequence.AppendInterval(1f);
            showQuestionSequence.AppendCallback(() =>
            {
                // worldPositionStays is true, so the image keeps its full-screen place on screen
                // when it changes parent, and the tweens below then shrink it from there.
                questionImageRoot.SetParent(imageSectionRoot, true);
                AudioController?.PlaySound(Constants.SFX_MAIN_QUESTION_MEDIA_IN);
            });
            showQuestionSequence.Append(questionImageRoot.DOAnchorPos(Vector2.zero, 0.3f));
            showQuestionSequence.Join(questionImageRoot.DOAnchorMax(new Vector2(0.5f, 0.5f), 0.3f));
            showQuestionSequence.Join(questionImageRoot.DOAnchorMin(new Vector2(0.5f, 0.5f), 0.3f));
            // The target size is read from imageSectionRoot when the sequence is built, not when
            // it plays.
            showQuestionSequence.Join(questionImageRoot.DOSizeDelta(new Vector2(imageSectionRoot.rect.width, imageSectionRoot.rect.height), 0.3f));
            // Once the move ends, the image goes back to stretch anchors inside its new parent,
            // moves behind its siblings and stops overriding sorting, so the later overlays draw
            // above it.
            showQuestionSequence.AppendCallback(() =>
            {
                questionImageRoot.SetAsFirstSibling();
                questionImageCanvas.overrideSorting = false;
                questionImageRoot.anchorMin = Vector2.zero;
                questionImageRoot.anchorMax = Vector2.one;
                questionImageRoot.offsetMin = Vector2.zero;
                questionImageRoot.offsetMax = Vector2.zero;

            });
            showQuestionSequence.AppendCallback(() =>
            {
                questionTimer.AnimateShow();
            });
            showQuestionSequence.AppendCallback(() =>
            {
                AudioController.PlaySound(Constants.SFX_MAIN_QUESTION_TEXT_IN);
            });
            showQuestionSequence.AppendCallback(() =>
            {
                questionRevealAnimation.Play("QuestionReveal");
            });
            showQuestionSequence.AppendInterval(0.1f);
            showQuestionSequence.Append(questionAnimation.Animate());
            
            showQuestionSequence.AppendInterval(1f);
            showQuestionSequence.AppendCallback(() =>
            {
                AudioController?.PlaySound(Constants.SFX_MAIN_QUESTION_CHOICES_IN);
            });
            showQuestionSequence.AppendCallback(() =>
            {
                foreach (var answerAnimation in answerRevealAnimations)
                {
                    answerAnimation.PlayAnimation();
                }
            });
            showQuestionSequence.AppendInterval(0.1f);
            showQuestionSequence.AppendInterval(0.1f);
            // Join lines each answer tween up with the second 0.1s interval, so all the answers
            // animate together. The final callback waits for the longest of them.
            foreach (var answer in answersAnimation)
            {
                showQuestionSequence.Join(answer.Animate());
            }
            showQuestionSequence.AppendCallback(() =>
            {
                PlayMusic();
                OnSuccess?.Invoke();
            });
        }

        /// <summary>
        /// Mirrors the model's receiving flag on the mic icon.
        /// </summary>
        private void OnReceivingAudio(bool receiving)
        {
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
            VoiceController.ManageTrasmitVoice(isOn);
        }

        /// <summary>
        /// Sound-type questions get their own music. A video with audio gets nothing. Otherwise the
        /// timer music plays, unless the Timer is already at 6 or less (for example 5), in which
        /// case the ending cue plays instead.
        /// </summary>
        private void PlayMusic()
        {
            if (GoldenQuestionModel.GoldenQuestionData.Question.IsSoundType())
            {
                PlayQuestionMusicIfRequired();
            }
            else if (!GoldenQuestionModel.GoldenQuestionData.Question.IsVideoType() || !VideoController.QuestionVideoHasAudio)
            {
                if (GoldenQuestionModel.GoldenQuestionData.Timer <= timeRunningOutSFXStart)
                {
                    ChangeMusicOnLastSeconds();
                }
                else
                {
                    AudioController.PlayMusic("Main Timer 30 (Louder)");
                }
            }
        }

        /// <summary>
        /// The outcome of the load comes back through the win-video success and error handlers, and
        /// both of them perform the segue.
        /// </summary>
        private void ShowReward()
        {
            Debug.Log("->ShowReward");
            VideoController.LoadGoldenQuestionWinVideo("goldenQuestionWin.video", GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.WinVideo);
        }

        /// <summary>
        /// Runs after the intro and handles three cases. If the question has already finished, it
        /// takes the timeout path with 0. If an answer was already chosen, the timer is stopped and
        /// after 3s the selection is replayed, along with the result if it was validated. Otherwise
        /// only the reveal objects are reactivated.
        /// </summary>
        private void ReconnectEvent()
        {
            if (GoldenQuestionModel.GoldenQuestionData.IsGoldenQuestionFinish)
            {
                GoldenQuestionController.StopQuestionTimer();

                foreach (var answerAnimation in answerRevealAnimations)
                {
                    answerAnimation.gameObject.SetActive(true);
                }
                questionRevealAnimation.gameObject.SetActive(true);

                OnTimeout(0);
            }
            else
            {
                if (!string.IsNullOrEmpty(GoldenQuestionModel.GoldenQuestionData.Question.SelectedAnswer))
                {
                    GoldenQuestionController.StopQuestionTimer();

                    reconnectSequence = DOTween.Sequence();
                    // OnComplete is attached to the whole sequence, which holds only the 3s
                    // interval, so the replay runs once that interval has passed.
                    reconnectSequence.AppendInterval(3f).OnComplete(() =>
                    {
                        SelectAnswerEvent();
                        if (GoldenQuestionModel.GoldenQuestionData.IsAnswerValidated)
                        {
                            SendAnswerResultEvent(GoldenQuestionModel.GoldenQuestionData.IsAnswerCorrect);
                        }
                    });
                }
                else
                {
                    foreach (var answerAnimation in answerRevealAnimations)
                    {
                        answerAnimation.gameObject.SetActive(true);
                    }
                    questionRevealAnimation.gameObject.SetActive(true);
                }
            }
        }
    }
}
