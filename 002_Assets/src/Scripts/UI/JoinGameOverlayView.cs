/*
 * Slides up a panel where the player types a game code to join that Photon room. On appear it
 * subscribes to PhotonModel and HomeModel, resets the panel to its hidden position with the join
 * button disabled, and animates it in. Each edit of the input is cleaned and passed to
 * HomeController, and the verdict comes back through OnValidateJoinInput to set the button.
 * Joining connects to the server first when needed. A successful join slides the panel out and
 * closes the view; a failed one clears the code and may show an alert.
 */
using System;
using System.Text.RegularExpressions;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class JoinGameOverlayView : UIView
    {
        public AudioController AudioController;
        public HomeModel HomeModel;
        public HomeController HomeController;
        public GameController GameController;
        public PhotonModel PhotonModel;
        public PhotonController PhotonController;
        
        [SerializeField] CanvasGroup tint;
        [SerializeField] RectTransform content;
        [SerializeField] UIHomeButton buttonJoin;
        [SerializeField] TMP_InputField inputField;
        [SerializeField] UISegue segueClose;
        [SerializeField] UISegue segueToTooltipPopup;
        [SerializeField] UIInputFieldContentToggle inputFieldContentToggle;

        /// <summary>
        /// Y position of the hidden panel, equal to the view content height measured once in Awake.
        /// </summary>
        private float hidePos;
        /// <summary>
        /// Killed before each new show or hide tween, so only one tween animates the panel at a
        /// time.
        /// </summary>
        private Sequence sequence;

        public override void Awake()
        {
            base.Awake();

            hidePos = viewContent.rect.height;
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            PhotonModel.OnJoinedRoomSuccessEvent += OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent += OnJoinedRoomFailedEvent;
            HomeModel.OnValidateJoinInput += OnValidateJoinInput;
            HomeModel.OnShowInstructions += OnShowInstructions;
            
            Init();
            Show();
            
            // The listener is added after Init clears the text, so that reset does not trigger
            // validation.
            inputField.onValueChanged.AddListener(ValidateJoinInput);
            inputField.Select();
        }
        
        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            PhotonModel.OnJoinedRoomSuccessEvent -= OnJoinedRoomSuccessEvent;
            PhotonModel.OnJoinedRoomFailedEvent -= OnJoinedRoomFailedEvent;
            HomeModel.OnValidateJoinInput -= OnValidateJoinInput;
            HomeModel.OnShowInstructions -= OnShowInstructions;

            inputField.onValueChanged.RemoveListener(ValidateJoinInput);
        }
        
        void OnShowInstructions()
        {
            segueClose.Perform();
        }
        
        void OnValidateJoinInput(bool isValid)
        {
            // The join button holds two states. Valid input sets it to Selected and enabled;
            // invalid input returns it to the plain look and disables it.
            buttonJoin.SetState(isValid ? UIHomeButton.State.Selected : UIHomeButton.State.Normal);
            ((UIButton)buttonJoin).SetState(isValid ? UIButton.State.Normal : UIButton.State.Disable);
        }
        
        void Init()
        {
            inputFieldContentToggle.Init(AudioController);
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, hidePos);
            tint.alpha = 0;
            inputField.text = string.Empty;
            buttonJoin.SetState(UIHomeButton.State.Normal);
            ((UIButton)buttonJoin).SetState(UIButton.State.Disable);
        }

        public void ButtonCloseTapped()
        {
            Hide();
        }

        void Show()
        {
            AudioController.PlaySound("Slide menu in");
            
            if(sequence != null) { sequence.Kill(); }
            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(1, 0.25f));
            // The tint fade and the slide run together; the slide overshoots slightly with OutBack
            // before settling at y 0.
            sequence.Join(content.DOAnchorPosY(0, 0.35f).SetEase(Ease.OutBack));
        }

        void Hide()
        {
            // The slide-out sound plays only while the view is visible, but the tween and the
            // close segue run either way.
            if (IsVisible)
            {
                AudioController.PlaySound("Slide menu out");
            }
            
            if(sequence != null) { sequence.Kill(); }
            sequence = DOTween.Sequence();
            sequence.Append(tint.DOFade(0, 0.2f));
            sequence.Join(content.DOAnchorPosY(hidePos , 0.2f));
            // The segue runs only after the 0.2 s fade and slide finish.
            sequence.AppendCallback(() =>
            {
                segueClose.Perform();
            });
        }
        
        void ValidateJoinInput(string input)
        {
            string filteredInput = "";
            if (!string.IsNullOrEmpty(input))
            {
                // Strips anything between angle brackets, lowercases and trims; for example, "
                // <b>AbC</b> " becomes "abc".
                filteredInput = Regex.Replace(input, "<.*?>", string.Empty).ToLower().Trim();
            }
            Debug.Log("ValidateJoinInput: before " + input + " after " + filteredInput);
            
            inputField.text = filteredInput;
            HomeController.ValidateJoinInput(input);
        }

        void JoinRoom(string roomName)
        {
            // The attempt is logged on each call, so a join that first waits for a connection is
            // logged twice.
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogJoinRoomAttempted(roomName);

            LoadingView.Instance.Show();
            
            // When not connected, the join is deferred: OnServerConnected unsubscribes itself and
            // calls JoinRoom again with the current field text.
            if (PhotonController.IsConnected)
            {
                PhotonController.JoinRoom(roomName);
            }
            else
            {
                PhotonModel.OnServerConnected += OnServerConnected;
                PhotonController.Connect();
            }
        }
        
        public virtual void ButtonJoinTapped()
        {
            AudioController.PlaySound("Button Tap");
            JoinRoom(inputField.text);
        }
        
        public void ButtonCantFindJoinCodeTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToTooltipPopup.Perform();
            // The tooltip link asks HomeController to show the instructions; this view then closes
            // through OnShowInstructions when HomeModel raises it.
            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.CANT_FIND_JOIN_GAME, TooltipConstants.CANT_FIND_JOIN_GAME_TIP, (link) => {
                AudioController.PlaySound("Button Tap");
                HomeController.ShowInstructions();
            });
        }
        
        void OnServerConnected()
        {
            PhotonModel.OnServerConnected -= OnServerConnected;
            
            // Nothing is joined if the field was emptied while connecting.
            if (!string.IsNullOrEmpty(inputField.text))
            {
                JoinRoom(inputField.text);
            }
        }
        
        void OnJoinedRoomSuccessEvent(string roomName)
        {
            Hide();
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogJoinRoomSucceeded(roomName, GameController.GameModel.gameData);
        }

        void OnJoinedRoomFailedEvent(int returnCode, string message)
        {
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogJoinRoomFailed(inputField.text, returnCode, message);
            
            inputField.text = string.Empty;
            
            // Only return code -1 shows the alert; other failures just clear the field and leave
            // the panel open.
            if (returnCode == -1)
            {
                AlertData alert = new AlertData
                {
                    TitleTerm = Constants.TERM_UNABLE_TO_JOIN_GAME,
                    MessageTerm = Constants.CHECK_GAME_CODE,
                    ButtonTerms = new System.Collections.Generic.List<string>{Constants.TERM_OK}
                };
                ModalView.Instance.ShowAlert(alert, true, (term) =>
                {
                    // Confirming the alert deletes the saved game and disables the join button,
                    // matching the now empty field.
                    GameController.DeleteGameSave();
                    ((UIButton)buttonJoin).SetState(UIButton.State.Disable);
                });
            }
        }
    }
}
