/*
 * Shows the result popup after a player answers a question. It stores whether the answer was
 * correct from a network event, picks a random localized message and next-button label, shows the
 * correctness percentage bar and animates the popup in. Start and OnDestroy keep the answer-result
 * subscription for the object's whole lifetime, while ViewWillAppear and ViewWillDissappear add
 * and remove the other handlers. A timeout, closing the explanation, leaving the room, a
 * disconnect, or a true host-update status each run the hide animation, which ends with the close
 * segue. The next button closes the explanation over the network and logs the chosen feedback.
 */
using UIToolkit.UI;
using Meldaren;
using Meldaren.Models;
using Meldaren.Controllers;

using UnityEngine;
using TMPro;

using I2.Loc;
using DG.Tweening;
using UMI;
using Newtonsoft.Json;
using System;
using Photon.Realtime;
using Meldaren.Data;

namespace Meldaren.UI
{
    public class QuestionResultOverlayView : UIView
    {
        public GameModel GameModel;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        public AudioController AudioController;
        //Model
        [SerializeField] private QuestionStatisticsModel questionStatistics;
        [SerializeField] private TMP_Text message;
        [SerializeField] private UIThumbsButtons uiThumbsButtons;
        [SerializeField] private TMP_Text buttonNextLabel;

        [SerializeField] private UISegue segueClose;

        [SerializeField] private CanvasGroup background;
        [SerializeField] private RectTransform popupRect;
        [SerializeField] private AnimationCurve popupCurve;
        [SerializeField] private AnimationCurve hideCurve;

        [SerializeField] private CanvasGroup nextButtonCanvasGroup;

        [SerializeField] private UIPercentageBar correctnessPercentageBar;
        [SerializeField] private UIArrowsAnimation arrowsAnimation;

        /// <summary>
        /// Set only by SendAnswerResultEvent and read by Init and ButtonNextTapped; it stays false
        /// until a result arrives.
        /// </summary>
        bool wasCorrectAnswer;
        /// <summary>
        /// Holds the show or hide tween that is running; each animation kills it first so two
        /// timelines never drive the same properties.
        /// </summary>
        Sequence sequence;
        /// <summary>
        /// Reset to Neutral on every Init and overwritten by thumb taps, so only the last tap is
        /// logged.
        /// </summary>
        QuestionFeedbackType questionFeedback;
        /// <summary>
        /// Subscribed here rather than in ViewWillAppear so a result that arrives while the overlay
        /// is hidden is still stored for the next Init.
        /// </summary>
        private void Start()
        {
            PhotonModel.SendAnswerResultEvent += SendAnswerResultEvent;
        }

        private void OnDestroy()
        {
            PhotonModel.SendAnswerResultEvent -= SendAnswerResultEvent;
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            PhotonModel.TurnTimeOutEvent += OnTimeOut;
            PhotonModel.SendCloseExplanationViewEvent += SendCloseExplanationViewEvent;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.OnServerDisconnected += OnServerDisconnected;
            PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;

            uiThumbsButtons.OnLikeTapped += OnLikeTapped;
            uiThumbsButtons.OnDislikeTapped += OnDislikeTapped;
            Init();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            PhotonModel.TurnTimeOutEvent -= OnTimeOut;
            PhotonModel.SendCloseExplanationViewEvent -= SendCloseExplanationViewEvent;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.OnServerDisconnected -= OnServerDisconnected;
            PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;

            uiThumbsButtons.OnLikeTapped -= OnLikeTapped;
            uiThumbsButtons.OnDislikeTapped -= OnDislikeTapped;

            // Stops and resets the arrows so the next appearance starts from their initial state.
            arrowsAnimation.KillAnimation();
            arrowsAnimation.Init();
        }

        private void Init()
        {
            uiThumbsButtons.Init();
            // The integer overload excludes the maximum, so r is 1 to 5 and is appended to the
            // translation key as a suffix.
            int r = UnityEngine.Random.Range(1, 6);
            if (wasCorrectAnswer)
            {
                // Only variants 2, 3 and 4 have team wording: r = 3 in a team game gives the key
                // CORRECT_ANSWER + "3_TEAM", while r = 1 or 5 uses the plain key in any mode.
                if(r == 2 || r == 3 || r == 4){
                    if(GameModel.gameData.PlayersType == Players.Type.Team)
                        message.text = LocalizationManager.GetTranslation(Constants.CORRECT_ANSWER + r + "_TEAM");
                    else
                        message.text = LocalizationManager.GetTranslation(Constants.CORRECT_ANSWER + r);
                }
                else{
                    message.text = LocalizationManager.GetTranslation(Constants.CORRECT_ANSWER + r);
                }
                
                buttonNextLabel.text = LocalizationManager.GetTranslation(Constants.NEXT_QUESTION);
            }
            else
            {
                // Wrong answers use the same 1 to 5 range but have no team variant.
                message.text = LocalizationManager.GetTranslation(Constants.WRONG_ANSWER + r);
                buttonNextLabel.text = LocalizationManager.GetTranslation(Constants.NEXT_PLAYERS_TURN);
            }
            questionFeedback = QuestionFeedbackType.Neutral;
            AnimateShow();

            arrowsAnimation.Init();
            arrowsAnimation.Animate(-1);
            SetUpStatistics();
        }
        private void SetUpStatistics()
        {
            // Any value of -1 or below hides the bar, while 0 still shows it; Set receives the
            // value either way.
            int percentage = GameModel.gameData.questionCorrectnessData;
            correctnessPercentageBar.SetVisibility(percentage > -1);
            correctnessPercentageBar.Set(percentage);
            
        }

        /// <summary>
        /// The explanation is closed over the network before the feedback is logged against the
        /// current question and player.
        /// </summary>
        public void ButtonNextTapped()
        {
            AudioController.PlaySound("Button Tap");
            PhotonController.CloseExplanationView(wasCorrectAnswer);
            AnalyticsModel analyticModel = Meldaren.Controllers.AnalyticsController.Instance.AnalyticModel;
            analyticModel.QuestionsMetrics.LogQuestionFeedback(GameModel.GameData.CurrentQuestion, questionFeedback, wasCorrectAnswer, GameModel.GameData.CurrentPlayer);
        }

        private void OnTimeOut()
        {
            AnimateHide();
        }

        /******* HANDLING EVENTS ************************/
        private void SendAnswerResultEvent(AnswerResultData result)
        {
            wasCorrectAnswer = result.IsCorrectAnswer;
        }

        private void SendCloseExplanationViewEvent(bool isCorrect){
            AnimateHide();
        }

        private void OnServerDisconnected(DisconnectCause cause){
            AnimateHide();
        }

        private void OnLeftRoomSuccessEvent(){
            AnimateHide();
        }

        /// <summary>
        /// A false status leaves the overlay open.
        /// </summary>
        private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart){
            if(status){
                AnimateHide();
            }
        }




        /// <summary>
        /// The popup, background and button are reset to invisible first so each show starts from
        /// the same state. The steps run in sequence: wait 0.1s, fade the background for 0.2s,
        /// scale the popup for 0.25s, wait 0.1s, then fade the button for 0.25s, about 0.9s in
        /// total.
        /// </summary>
        private void AnimateShow()
        {
            popupRect.localScale = Vector3.zero;
            background.alpha = 0;
            nextButtonCanvasGroup.alpha = 0;

            if (sequence != null)
                sequence.Kill();

            sequence = DOTween.Sequence();
            sequence.AppendInterval(0.1f);
            sequence.Append(background.DOFade(1, 0.2f));
            sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));
            sequence.AppendInterval(0.1f);
            sequence.Append(nextButtonCanvasGroup.DOFade(1, 0.25f));
        }

        /// <summary>
        /// Killing an unfinished show lets the hide tween start from whatever scale and alpha were
        /// reached.
        /// </summary>
        private void AnimateHide()
        {
            if (sequence != null)
                sequence.Kill();

            sequence = DOTween.Sequence();
            sequence.Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve));
            // Join makes the fades run alongside the scale, so the whole hide lasts 0.2s.
            sequence.Join(background.DOFade(0, 0.2f));
            sequence.Join(nextButtonCanvasGroup.DOFade(0, 0.2f));

            // The segue runs only if this sequence completes; if a later AnimateShow kills the
            // sequence first, the overlay does not close.
            sequence.AppendCallback(() => { segueClose.Perform(); });
        }


        /// <summary>
        /// Only records the choice; it is sent when ButtonNextTapped logs feedback.
        /// </summary>
        private void OnLikeTapped(){
            AudioController.PlaySound("Button Tap");
            questionFeedback = QuestionFeedbackType.Like;
        }

        private void OnDislikeTapped(){
            AudioController.PlaySound("Button Tap");
            questionFeedback = QuestionFeedbackType.Dislike;
        }

    }
}
