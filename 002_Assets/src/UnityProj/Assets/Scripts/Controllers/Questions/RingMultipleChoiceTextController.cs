/*
 * Routes a multiple-choice text question's UI actions to RingMultipleChoiceTextModel: answer
 * selection, the fifty-fifty, extra-time and skip assists, and submission. When a PhotonController
 * is assigned, each action first asks it whether clicks are allowed and shows NotYourTurnView if
 * not. The model is reached only when there is no PhotonController or this client's host is
 * active. The acting player is the current player from GameModel, or a fixed id when GameModel is
 * unset.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class RingMultipleChoiceTextController : MonoBehaviour
    {
        public GameModel GameModel;
        public RingMultipleChoiceTextModel RingMultipleChoiceTextModel;
        public PhotonController PhotonController;

        /// <summary>
        /// Goes straight to the model with no turn or host check, as Reset does.
        /// </summary>
        public void PopulatedQuestion()
        {
            RingMultipleChoiceTextModel.PopulatedQuestion();
        }

        public void SelectAnswer(string answer)
        {
            // A null PhotonController skips the turn check, so every click goes through.
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }

            // If clicks are allowed but this client is not the active host, the call ends here
            // without reaching the model.
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                {
                    RingMultipleChoiceTextModel.SelectAnswer(GameModel.GameData.CurrentPlayer.UserId, answer);
                }
                else
                {
                    // Without a GameModel the id is fixed: 1000 when running in the Unity editor,
                    // 1 in a build.
                    RingMultipleChoiceTextModel.SelectAnswer(Application.isEditor ? 1000 : 1, answer);
                }
            }
        }

        /// <summary>
        /// Same turn check, host check and player id choice as SelectAnswer; only the model call
        /// differs.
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
                    RingMultipleChoiceTextModel.SelectFiftyFiftyAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingMultipleChoiceTextModel.SelectFiftyFiftyAssist(Application.isEditor ? 1000 : 1);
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
                    RingMultipleChoiceTextModel.SelectExtraTimeAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingMultipleChoiceTextModel.SelectExtraTimeAssist(Application.isEditor ? 1000 : 1);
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
                    RingMultipleChoiceTextModel.SelectSkipAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingMultipleChoiceTextModel.SelectSkipAssist(Application.isEditor ? 1000 : 1);
                }
            }
        }

        /// <summary>
        /// Submission passes the same gates, so a blocked player sees NotYourTurnView and the model
        /// is not told.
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
                    RingMultipleChoiceTextModel.SubmitAnswer(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingMultipleChoiceTextModel.SubmitAnswer(Application.isEditor ? 1000 : 1);
                }
            }
        }

        public void Reset()
        {
            RingMultipleChoiceTextModel.Reset();
        }
    }
}
