/*
 * Passes multiple-choice-with-images ring input to RingMultipleChoiceImagesModel. This covers
 * answer selection, the fifty-fifty, extra-time and skip assists, and final submission. Every one
 * of these runs the same gate. Clicks are refused with the not-your-turn view when a
 * PhotonController is present and disallows them. Otherwise the action proceeds only with no
 * PhotonController or an active host. It then reaches the model with the current player's user id,
 * or with a fixed local id when GameModel is missing.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class RingMultipleChoiceImagesController : MonoBehaviour
    {
        public GameModel GameModel;
        public RingMultipleChoiceImagesModel RingMultipleChoiceImagesModel;
        public PhotonController PhotonController;

        public void PopulatedQuestion() => RingMultipleChoiceImagesModel.PopulatedQuestion();

        /// <summary>
        /// Selecting an answer and submitting it are separate calls; the chosen answer string is
        /// handed to the model, and SubmitAnswer later sends no answer of its own.
        /// </summary>
        public void SelectAnswer(string answer)
        {
            // A null PhotonController bypasses the turn check, which lets the same view work in
            // offline play.
            if(PhotonController!=null)
            {
                if(!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }
            // If clicks are allowed but IsHostActive is false, the selection is ignored and no
            // message is shown.
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                    RingMultipleChoiceImagesModel.SelectAnswer(GameModel.GameData.CurrentPlayer.UserId, answer);
                else
                {
                    // No GameModel means no current player, so a fixed id stands in: 1000 in the
                    // editor and 1 in a build.
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingMultipleChoiceImagesModel.SelectAnswer(localUID, answer);
                }
            }
        }

        /// <summary>
        /// The assist is only requested here; whether it can still be used is left to the model.
        /// </summary>
        public void SelectFiftyFiftyAssist()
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
                    RingMultipleChoiceImagesModel.SelectFiftyFiftyAssist(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingMultipleChoiceImagesModel.SelectFiftyFiftyAssist(localUID);
                }
            }
        }

        public void SelectExtraTimeAssist()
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
                    RingMultipleChoiceImagesModel.SelectExtraTimeAssist(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingMultipleChoiceImagesModel.SelectExtraTimeAssist(localUID);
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
                    RingMultipleChoiceImagesModel.SelectSkipAssist(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingMultipleChoiceImagesModel.SelectSkipAssist(localUID);
                }
            }
        }

        /// <summary>
        /// Submission carries only the user id; what gets submitted is decided by the model from
        /// its own state.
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
                    RingMultipleChoiceImagesModel.SubmitAnswer(GameModel.GameData.CurrentPlayer.UserId);
                else
                {
                    int localUID = Application.isEditor ? 1000 : 1;
                    RingMultipleChoiceImagesModel.SubmitAnswer(localUID);
                }
            }
        }

        public void Reset()
        {
            RingMultipleChoiceImagesModel.Reset();
        }
    }
}
