/*
 * Forwards a single-choice text question's UI actions to RingSingleChoiceTextModel: answer choice,
 * the three assists (fifty-fifty, extra time, skip) and submission. If a PhotonController is
 * assigned and reports clicks as not allowed, an action shows NotYourTurnView and stops.
 * Otherwise, the model is called only with no PhotonController or with this client's host active.
 * The acting player is the current player's UserId from GameModel, and a fixed id stands in when
 * GameModel is unset.
 */
using Meldaren.Models;
using UnityEngine;


namespace Meldaren.Controllers
{
    public class RingSingleChoiceTextController : MonoBehaviour
    {
        public GameModel GameModel;
        public RingSingleChoiceTextModel RingSingleChoiceTextModel;
        public PhotonController PhotonController;

        /// <summary>
        /// Filling the question and Reset skip every check and go straight to the model.
        /// </summary>
        public void PopulatedQuestion()
        {
            RingSingleChoiceTextModel.PopulatedQuestion();
        }

        public void SelectAnswer(string answer)
        {
            // The turn check applies only when a PhotonController is assigned.
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }

            // A client that may click but is not the active host does nothing further.
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                {
                    RingSingleChoiceTextModel.SelectAnswer(GameModel.GameData.CurrentPlayer.UserId, answer);
                }
                else
                {
                    // With no GameModel, the player id is 1000 inside the Unity editor and 1 in a
                    // build.
                    RingSingleChoiceTextModel.SelectAnswer(Application.isEditor ? 1000 : 1, answer);
                }
            }
        }

        /// <summary>
        /// Each assist follows the same order as SelectAnswer: turn check, then host check, then
        /// player id choice.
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
                {
                    RingSingleChoiceTextModel.SelectFiftyFiftyAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingSingleChoiceTextModel.SelectFiftyFiftyAssist(Application.isEditor ? 1000 : 1);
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
                {
                    RingSingleChoiceTextModel.SelectExtraTimeAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingSingleChoiceTextModel.SelectExtraTimeAssist(Application.isEditor ? 1000 : 1);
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
                {
                    RingSingleChoiceTextModel.SelectSkipAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingSingleChoiceTextModel.SelectSkipAssist(Application.isEditor ? 1000 : 1);
                }
            }
        }

        /// <summary>
        /// Submitting is gated the same way, so a click blocked by the turn check never reaches the
        /// model.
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
                {
                    RingSingleChoiceTextModel.SubmitAnswer(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingSingleChoiceTextModel.SubmitAnswer(Application.isEditor ? 1000 : 1);
                }
            }
        }

        public void Reset()
        {
            RingSingleChoiceTextModel.Reset();
        }
    }
}
