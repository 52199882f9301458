/*
 * Shows the prize code from the golden-question model inside a localized message and animates the
 * popup in and out with a single shared DOTween sequence. Closing scales the popup down, and only
 * after that animation finishes does it perform the dismiss segue. Analytics for showing the
 * voucher and tapping its link are logged only when this client is the Photon host. If the room is
 * left while the popup is open, the model is reset and the view runs its own disappear lifecycle
 * instead of animating out.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Models;
using TMPro;
using UnityEngine;
using UIToolkit.UI;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class VoucherCodePopupView : UIView
    {
        [SerializeField] private TMP_Text codeText;
        [SerializeField] private CanvasGroup background;
        [SerializeField] private RectTransform popupRect;
        [SerializeField] private AnimationCurve popupCurve;
        [SerializeField] private AnimationCurve hideCurve;
        [SerializeField] private AnimationCurve buttonCurve;
        [SerializeField] private List<RectTransform> buttonsRect;
        [SerializeField] private UISegue dismiss;
        
        public GoldenQuestionModel GoldenQuestionModel;
        public AudioController AudioController;
        public PhotonModel PhotonModel;
        public GameModel GameModel;

        /// <summary>
        /// Shared by show and hide, and killed before each new sequence is built. Tapping close
        /// mid-show therefore stops the show tweens instead of letting both fight over scale and
        /// alpha.
        /// </summary>
        private Sequence sequence;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            Init();
            AnimateShow();
            // Analytics is sent only when this client is host.
            if (PhotonModel.IsHost)
            {
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionVoucherShown(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID, GoldenQuestionModel.GetPrizeCode);
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
        }

        private void Init()
        {
            string message = I2.Loc.LocalizationManager.GetTranslation(Constants.TERM_VOUCHER_CODE);
            // The translated term is expected to contain a {code} placeholder. If it does not, the
            // message is shown unchanged.
            message = message.Replace("{code}", GoldenQuestionModel.GetPrizeCode);
            codeText.text = message;
        }

        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            AnimateHide();
        }

        public void ButtonGoToWebsiteTapped()
        {
            AudioController.PlaySound("Button Tap");
            Debug.Log("Button go to website tapped");
            if (PhotonModel.IsHost)
            {
                AnalyticsController.Instance.AnalyticModel.GoldenQuestionMetrics.LogGoldenQuestionVoucherLinkTapped(GameModel.gameData.CurrentPlayer.UserId, GameModel.gameData.GameId, GoldenQuestionModel.GoldenQuestionData.Question.QuestionMasterID, GoldenQuestionModel.GetPrizeCode, GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.ClaimUrl);
            }
            Application.OpenURL(GlobalConfigModel.GlobalConfig.GoldenQuestionConfig.ClaimUrl);
        }

        private void AnimateShow()
        {
            // Everything starts hidden before the sequence begins, so the popup does not appear at
            // full size for a frame.
            popupRect.localScale = Vector3.zero;
            background.alpha = 0;
            foreach(var button in buttonsRect)
            {
                button.localScale = Vector3.zero;
            }

            if (sequence != null) sequence.Kill();
            sequence = DOTween.Sequence();
            // The 0.1 s delay lets the new code text settle before the rebuild sizes the popup.
            // Total show time is 0.1 + 0.2 + 0.25 + 0.15 per button; with three buttons that is
            // 1.0 s.
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() =>
            {
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
            });
            sequence.Append(background.DOFade(1.0f, 0.2f));
            sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));
            // Each button is appended, not joined, so the buttons pop in one after another.
            for (var i = 0; i < buttonsRect.Count; i ++)
            {
               sequence.Append(buttonsRect[i].DOScale(Vector3.one, 0.15f).SetEase(buttonCurve));
            }
        }

        private void AnimateHide()
        {
            if (sequence != null) sequence.Kill();
            sequence = DOTween.Sequence();
            sequence.Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve));
            // Join makes the fade run alongside the scale, so the hide takes 0.2 s before dismiss
            // runs.
            sequence.Join(background.DOFade(0, 0.2f));
            sequence.AppendCallback(() =>
            {
                dismiss.Perform();
            });
        }

        private void OnLeftRoomSuccessEvent()
        {
            // Leaving the room resets the golden-question state. The view is then torn down in
            // lifecycle order, and ViewWillDissappear also removes this handler.
            GoldenQuestionModel.Reset();
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

    }
}
