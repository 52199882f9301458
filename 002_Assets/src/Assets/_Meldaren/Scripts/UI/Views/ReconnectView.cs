/*
 * Drives a reconnect into a running game. On appear it subscribes to the reconnect and room
 * events, starts a 12-second timeout and asks ReconnectController to reconnect. Each reconnect
 * data update restarts the timeout, and one room rejoin per attempt triggers a second reconnect
 * request. A successful reconnect maps the reported state name to a segue into the matching view.
 * A timeout or error shows an alert offering to leave or retry. The timeout handle and the retry
 * flag are shared by every handler and together mark whether an attempt is still in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using UIToolkit.UI;

namespace Meldaren.UI
{
    public class ReconnectView : UIView
    {
        /// <summary>
        /// This limits the gap between reconnect data updates, not the whole attempt, because each
        /// update restarts the timer.
        /// </summary>
        private const float ReconnectTimeoutSeconds = 12f;

        public PhotonController PhotonController;
        public AudioController AudioController;
        public GameController GameController;
        public DiceController DiceController;
        public ReconnectModel ReconnectModel;
        public ReconnectController ReconnectController;
        public GameRegistrationModel GameRegistrationModel;

        // Reconnect segues
        public UISegue SegueToRemotePlayerView;
        public UISegue SegueToPlayGameView;
        public UISegue SegueToVirtualBoardView;
        public UISegue SegueToSelectQuestionView;
        public UISegue SegueToIntroQuestionView;
        public UISegue SegueToRingQuestionView;
        public UISegue SegueToLeaderboardView;
        public UISegue SegueToWinningView;
        public UISegue SegueToQuestionView;
        public UISegue SegueToFinalRoundView;
        public UISegue SegueToFinalRoundQuestionView;
        public UISegue SegueToRingDragAndMatchView;
        public UISegue SegueToRingDragAndOrderView;
        public UISegue SegueToRingMultipleChoiceImagesView;
        public UISegue SegueToRingMultipleChoiceTextView;
        public UISegue SegueToRingSingleChoiceTextView;
        public UISegue SegueToRingSliderRangeView;
        public UISegue SegueToControllerView;
        public UISegue SegueToBonusSpinWheel;
        public UISegue SegueToHomeRegisteredView;
        public UISegue SegueToHomeUnregisteredView;
        public UISegue SegueToGoldenQuestionIntroView;
        public UISegue SegueToGoldenSpinView;
        public UISegue SegueToGoldenQuestionView;
        public UISegue SegueToGoldenQuestionWinView;

        /// <summary>
        /// Non-null only while a timeout is pending. StopTimeoutCoroutine and the timeout itself
        /// set it back to null, and OnRoomRejoined reads null as "no attempt in progress".
        /// </summary>
        Coroutine timeoutCoroutine;
        /// <summary>
        /// Allows one rejoin-triggered reconnect per attempt. It is reset on appear and on Try
        /// again.
        /// </summary>
        bool reconnectGameRetriedOnRejoin;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            // Every handler added here is removed in ViewWillDissappear.
            ReconnectModel.OnReconnected += OnReconnected;
            ReconnectModel.OnError += OnError;
            ReconnectModel.OnUpdateReconnectData += OnReconnectDataReceived;
            PhotonController.PhotonModel.OnJoinedRoomSuccessEvent += OnRoomRejoined;

            reconnectGameRetriedOnRejoin = false;
            // The timer starts before ReconnectGame. If ReconnectGame raises OnReconnected or
            // OnError at once, their StopTimeoutCoroutine call then cancels this timer instead of
            // leaving a later one running.
            RestartTimeoutCoroutine();
            ReconnectController.ReconnectGame();
        }

        /// <summary>
        /// Each update restarts the full timer. With updates at 5 s and 15 s, the timeout fires at
        /// 27 s unless another update or a result comes first.
        /// </summary>
        private void OnReconnectDataReceived(string state)
        {
            RestartTimeoutCoroutine();
        }

        private void OnRoomRejoined(string roomName)
        {
            // A rejoin is ignored once the attempt has ended (timed out, errored or reconnected)
            // or after it has already caused one retry.
            if (timeoutCoroutine == null || reconnectGameRetriedOnRejoin)
            {
                return;
            }

            reconnectGameRetriedOnRejoin = true;
            ReconnectController.ReconnectGame();
        }

        private void RestartTimeoutCoroutine()
        {
            StopTimeoutCoroutine();
            timeoutCoroutine = StartCoroutine(ReconnectTimeoutCoroutine());
        }

        /// <summary>
        /// The handle is cleared before ShowError, so that ShowError's StopTimeoutCoroutine has
        /// nothing to stop and a later rejoin sees no active attempt.
        /// </summary>
        private IEnumerator ReconnectTimeoutCoroutine()
        {
            yield return new WaitForSeconds(ReconnectTimeoutSeconds);
            timeoutCoroutine = null;
            ShowError(ErrorCodes.ReconnectTimeout);
        }

        private void OnError(int errorCode)
        {
            ShowError(errorCode);
        }

        /// <summary>
        /// Stopping the timer and removing the data handler keep late updates from restarting a
        /// timeout while the alert is open. Try again re-adds the handler.
        /// </summary>
        private void ShowError(int errorCode)
        {
            StopTimeoutCoroutine();
            ReconnectModel.OnUpdateReconnectData -= OnReconnectDataReceived;
            ModalView.Instance.ShowAlert(new AlertData(errorCode, new List<string>
                    {
                        Constants.TERM_LEAVE_GAME,
                        Constants.TERM_TRY_AGAIN
                    }), false,
                    delegate (string term)
                    {
                        // Leave game hides the loading screen and clears the stored reconnect
                        // data. The host disconnects and other players only leave the room. The
                        // player then goes to the registered or unregistered home view.
                        if (term == Constants.TERM_LEAVE_GAME)
                        {
                            // Hide loading screen
                            LoadingView.Instance.Hide();

                            // Clear reconnect data
                            ReconnectModel.ClearReconnectData();

                            // Leave room
                            if (PhotonController.IsHost)
                            {
                                PhotonController.Disconnect();
                            }
                            else
                            {
                                PhotonController.LeaveRoom();
                            }

                            // Check registered or not
                            if (GameRegistrationModel.IsRegistered)
                            {
                                SegueToHomeRegisteredView.Perform();
                            }
                            else
                            {
                                SegueToHomeUnregisteredView.Perform();
                            }
                        }
                        else if (term == Constants.TERM_TRY_AGAIN)
                        {
                            // Repeats the ViewWillAppear sequence without adding the other
                            // handlers again, which are still attached.
                            ReconnectModel.OnUpdateReconnectData += OnReconnectDataReceived;
                            reconnectGameRetriedOnRejoin = false;
                            RestartTimeoutCoroutine();
                            ReconnectController.ReconnectGame();
                        }
                    });
        }

        /// <summary>
        /// Safe to call repeatedly, since it does nothing once the handle is null.
        /// </summary>
        private void StopTimeoutCoroutine()
        {
            if (timeoutCoroutine != null)
            {
                StopCoroutine(timeoutCoroutine);
                timeoutCoroutine = null;
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            // Stopping the timer here keeps a timeout from opening an alert after the view has
            // gone.
            StopTimeoutCoroutine();
            ReconnectModel.OnReconnected -= OnReconnected;
            ReconnectModel.OnError -= OnError;
            ReconnectModel.OnUpdateReconnectData -= OnReconnectDataReceived;
            PhotonController.PhotonModel.OnJoinedRoomSuccessEvent -= OnRoomRejoined;
        }

        void OnReconnected(ReconnectData reconnectData)
        {
            // The timer stops first, so a thrown exception further down cannot also lead to a
            // timeout alert.
            StopTimeoutCoroutine();
            try
            {
                Debug.Log("[ReconnectView] OnReconnected " + reconnectData.State);
                UISegue segue = null;
                if (reconnectData.State == "WaitingForPlayers"
                    || reconnectData.State == "PlayGameView"
                    || reconnectData.State == "SelectRemotePlayerView")
                {
                    // In the lobby states the host goes to the play-game view and every other
                    // player to the remote-player view.
                    if (PhotonController.IsHost)
                    {
                        segue = SegueToPlayGameView;
                    }
                    else
                    {
                        segue = SegueToRemotePlayerView;
                    }

                    // The lobby path turns on message passing, pushes the master client and hides
                    // loading at once. It returns before the dice data and the delayed path below.
                    PhotonController.MessagePassing(true);
                    PhotonController.SetMasterClientToNetwork();
                    segue.Perform();
                    LoadingView.Instance.Hide();
                    return;
                }
                else if (reconnectData.State == "SelectQuestionView")
                {
                    ((SelectQuestionView)SegueToSelectQuestionView.targetView).AnimationTimeScale = 0;
                    ((QuestionIntroView)SegueToIntroQuestionView.targetView).Dismiss();
                    // The casts throw if the target views are not these types, and the catch below
                    // then shows the exception alert.
                    segue = SegueToSelectQuestionView;
                }
                else if (reconnectData.State == "QuestionIntroView")
                {
                    segue = SegueToIntroQuestionView;
                }
                else if (reconnectData.State == "SelectRingQuestionView")
                {
                    segue = SegueToRingQuestionView;
                }
                else if (reconnectData.State == "QuestionView")
                {
                    segue = SegueToQuestionView;
                }
                else if (reconnectData.State == "FinalRoundView")
                {
                    // A FinalRoundView state is sent to the final round question segue, not to
                    // SegueToFinalRoundView.
                    segue = SegueToFinalRoundQuestionView;
                }
                else if (reconnectData.State == "RingDragAndMatchView")
                {
                    segue = SegueToRingDragAndMatchView;
                }
                else if (reconnectData.State == "RingDragAndOrderView")
                {
                    segue = SegueToRingDragAndOrderView;
                }
                else if (reconnectData.State == "RingMultipleChoiceImagesView")
                {
                    segue = SegueToRingMultipleChoiceImagesView;
                }
                else if (reconnectData.State == "RingMultipleChoiceTextView")
                {
                    segue = SegueToRingMultipleChoiceTextView;
                }
                else if (reconnectData.State == "RingSingleChoiceTextView")
                {
                    segue = SegueToRingSingleChoiceTextView;
                }
                else if (reconnectData.State == "RingSliderRangeView")
                {
                    segue = SegueToRingSliderRangeView;
                }
                else if (reconnectData.State == "LeaderboardView")
                {
                    segue = SegueToLeaderboardView;
                }
                else if (reconnectData.State == "WinningView")
                {
                    segue = SegueToWinningView;
                }
                else if (reconnectData.State == "SelectRemoteQuestionView")
                {
                    // A SelectRemoteQuestionView state opens the virtual board.
                    segue = SegueToVirtualBoardView;
                }
                else if (reconnectData.State == "GoldenQuestionIntroView")
                {
                    segue = SegueToGoldenQuestionIntroView;
                }
                else if (reconnectData.State == "GoldenSpinView")
                {
                    segue = SegueToGoldenSpinView;
                }
                else if (reconnectData.State == "GoldenQuestionView")
                {
                    segue = SegueToGoldenQuestionView;
                }
                else if (reconnectData.State == "GoldenQuestionWinView")
                {
                    segue = SegueToGoldenQuestionWinView;
                }
                else if (reconnectData.State == "ExplanationView"
                    || reconnectData.State == "QuestionResultOverlayView")
                {
                    // An explanation or result overlay state reopens the ring question view
                    // recorded before it. Any other ring state falls back to the leaderboard.
                    segue = GetSegueForRingState(reconnectData.SyncData.RingStateBeforeExplanation);
                }
                else
                {
                    // The segue stays null here, so segue.Perform below throws and the catch shows
                    // the exception alert.
                    Debug.LogError("[ReconnectView] Unknown state " + reconnectData.State);
                }

                // The order is: dice data, segue, loading screen shown, then 2 s later message
                // passing and master client. Loading hides about 1 s after that, so it stays up
                // for roughly 3 s.
                ReconnectController.SetDiceData();
                segue.Perform();
                LoadingView.Instance.Show();

                // 2s Delay, then close Loading screen
                DOTween.Sequence().AppendInterval(2f)
                    .OnComplete(delegate
                    {
                        PhotonController.MessagePassing(true);
                        PhotonController.SetMasterClientToNetwork();
                        // Invoke looks up a method named Hide on the LoadingView component itself;
                        // nameof only supplies the string.
                        LoadingView.Instance.Invoke(nameof(Hide), 1f);
                    });
            }
            catch (Exception e)
            {
                Debug.LogError("[ReconnectView] OnReconnected exception: " + e.Message + "\n" + e.StackTrace);
                // Show Alert
                ShowAlertForException();
            }
        }

        /// <summary>
        /// Returns true for the host, or for a joining player while the host is reported active.
        /// </summary>
        private bool CheckHostConnectedOrNot()
        {
            // If host (Player who create the game)
            if (PhotonController.IsHost)
            {
                return true;
            }

            // If not host (Player who join the game)
            if (PhotonController.IsHostActive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The Preserve attribute keeps this method through code stripping; it hides the loading
        /// view.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        void Hide()
        {
            LoadingView.Instance.Hide();
        }

        /// <summary>
        /// Both Leave game and Wait turn message passing back on. Only Leave game clears the stored
        /// data and leaves, with the host setting the master client before it disconnects. It then
        /// dismisses this view. Wait just closes the alert.
        /// </summary>
        void ShowAlertForException()
        {
            AlertData alertData = new AlertData(ErrorCodes.ReconnectException, new List<string>
            {
                Constants.TERM_LEAVE_GAME,
                Constants.TERM_WAIT
            });

            ModalView.Instance.ShowAlert(alertData, false, delegate (string term)
            {
                PhotonController.MessagePassing(true);

                if (term == Constants.TERM_LEAVE_GAME)
                {
                    // Clear reconnect data
                    ReconnectModel.ClearReconnectData();

                    // Leave room
                    if (PhotonController.IsHost)
                    {
                        PhotonController.SetMasterClientToNetwork();
                        PhotonController.Disconnect();
                    }
                    else
                    {
                        PhotonController.LeaveRoom();
                    }

                    Dismiss();
                }
            });
        }

        /// <summary>
        /// Makes the view visible and reruns ViewWillAppear, which restarts the timer and the
        /// reconnect request from the beginning.
        /// </summary>
        public void ForceResync()
        {
            Debug.Log("[ViewSyncWatchguard] ForceResync triggered");
            SetVisible(true);
            ViewWillAppear();
        }

        /// <summary>
        /// Runs the disappear steps in order: remove the handlers and stop the timer, hide, then
        /// report the view as gone.
        /// </summary>
        private void Dismiss()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// Covers the six ring question views. Any other value, null included, falls to the default
        /// case and returns the leaderboard segue.
        /// </summary>
        UISegue GetSegueForRingState(string ringState)
        {
            switch (ringState)
            {
                case "RingMultipleChoiceTextView":
                    return SegueToRingMultipleChoiceTextView;
                case "RingSingleChoiceTextView":
                    return SegueToRingSingleChoiceTextView;
                case "RingMultipleChoiceImagesView":
                    return SegueToRingMultipleChoiceImagesView;
                case "RingSliderRangeView":
                    return SegueToRingSliderRangeView;
                case "RingDragAndOrderView":
                    return SegueToRingDragAndOrderView;
                case "RingDragAndMatchView":
                    return SegueToRingDragAndMatchView;
                default:
                    return SegueToLeaderboardView;
            }
        }
    }
}
