/*
 * Routes drag-and-match ring input (extra-time and skip assists, match updates and answer
 * submission) to RingDragAndMatchModel, gated on Photon state. Every player action runs the same
 * three steps. If a PhotonController is present and clicks are not allowed, the not-your-turn view
 * is shown and the action stops. The action goes ahead only when there is no PhotonController or
 * the host is active. The current player's user id is passed on, or a fixed local id when no
 * GameModel is assigned.
 */
using System.Collections.Generic;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class RingDragAndMatchController : MonoBehaviour
    {
        public GameModel GameModel;
        public RingDragAndMatchModel RingDragAndMatchModel;
        public PhotonController PhotonController;

        public void PopulatedQuestion() => RingDragAndMatchModel.PopulatedQuestion();

        public void SelectExtraTimeAssist()
        {
            // A missing PhotonController skips the turn check entirely, so offline play never
            // shows the not-your-turn view.
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }
            // With a PhotonController whose IsHostActive is false, the click is dropped silently:
            // no view is shown and the model is not called.
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                    RingDragAndMatchModel.SelectExtraTimeAssist(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    // No GameModel means no current player, so 1000 is used in the editor and 1 in
                    // a build, the same ids the other ring controllers use.
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndMatchModel.SelectExtraTimeAssist(localUID);
                }
            }
        }

        public void SelectSkipAssist()
        {
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                    RingDragAndMatchModel.SelectSkipAssist(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndMatchModel.SelectSkipAssist(localUID);
                }
            }
        }

        /// <summary>
        /// matchOptions is handed to the model unchanged; its keys and values are interpreted
        /// there.
        /// </summary>
        public void UpdateMatchOption(Dictionary<string,int>matchOptions)
        {
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                    RingDragAndMatchModel.UpdateMatchOption(GameModel.GameData.CurrentPlayer.UserId, matchOptions);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndMatchModel.UpdateMatchOption(localUID, matchOptions);
                }
            }
        }

        /// <summary>
        /// Submission uses the same turn and host gate as the assists, so a blocked player cannot
        /// submit either.
        /// </summary>
        public void SubmitAnswer()
        {
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                    RingDragAndMatchModel.SubmitAnswer(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndMatchModel.SubmitAnswer(localUID);
                }
            }
        }

        public void Reset()
        {
            RingDragAndMatchModel.Reset();
        }
    }
}
