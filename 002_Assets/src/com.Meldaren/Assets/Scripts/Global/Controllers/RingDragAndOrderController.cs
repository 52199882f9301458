/*
 * Sends drag-and-order ring input to RingDragAndOrderModel: extra-time and skip assists, drop-slot
 * updates and answer submission. Each action first checks the turn: with a PhotonController that
 * disallows clicks, the not-your-turn view appears and nothing else happens. It then acts only
 * offline (no PhotonController) or while the host is active, passing the current player's user id,
 * or a fixed local id when GameModel is unassigned.
 */
using System.Collections.Generic;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class RingDragAndOrderController : MonoBehaviour
    {
        public GameModel GameModel;
        public RingDragAndOrderModel RingDragAndOrderModel;
        public PhotonController PhotonController;

        public void PopulatedQuestion() => RingDragAndOrderModel.PopulatedQuestion();

        public void SelectExtraTimeAssist()
        {
            // When PhotonController is null this check is skipped and the action is treated as
            // offline play.
            if(PhotonController!=null)
            {
                if(!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }
            // A PhotonController that allows clicks but reports no active host ignores the action
            // without any feedback.
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                    RingDragAndOrderModel.SelectExtraTimeAssist(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    // Fixed local id when no GameModel is assigned: 1000 inside the editor, 1 in a
                    // built player.
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndOrderModel.SelectExtraTimeAssist(localUID);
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
                    RingDragAndOrderModel.SelectSkipAssist(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndOrderModel.SelectSkipAssist(localUID);
                }
            }
        }

        /// <summary>
        /// dropOptions is passed through as given; the model decides what its string keys and int
        /// values mean.
        /// </summary>
        public void UpdateDropOption(Dictionary<string,int>dropOptions)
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
                    RingDragAndOrderModel.UpdateDropOption(GameModel.GameData.CurrentPlayer.UserId, dropOptions);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndOrderModel.UpdateDropOption(localUID, dropOptions);
                }
            }
        }

        /// <summary>
        /// Gated exactly like the assist and drop calls before the model is asked to submit.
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
            if(PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                    RingDragAndOrderModel.SubmitAnswer(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingDragAndOrderModel.SubmitAnswer(localUID);
                }
            }
        }

        public void Reset()
        {
            RingDragAndOrderModel.Reset();
        }
    }
}
