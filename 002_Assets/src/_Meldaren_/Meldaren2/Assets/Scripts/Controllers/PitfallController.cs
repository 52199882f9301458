/*
 * Routes the pitfall bonus's question setup, answer submission and reset to PitfallModel. Answers
 * are blocked first by the shared Photon turn gate, so only a player who may click can submit.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class PitfallController : MonoBehaviour
    {
        public GameModel GameModel;

        public PitfallModel PitfallModel;
        
        public PhotonController PhotonController;

        /// <summary>
        /// Fills in the question through the model; no turn check runs here, so any caller can
        /// trigger it.
        /// </summary>
        public void PopulatedQuestion()
        {
            PitfallModel.PopulatedQuestion();
        }
        
        /// <summary>
        /// If PhotonController is assigned and reports IsClickAllowed false, the not-your-turn view
        /// is shown and the model never sees the answer; if no PhotonController is assigned, the
        /// gate is skipped entirely.
        /// </summary>
        public void SubmitAnswer(string answer) 
        {
            // Check if the local player is allowed to interact
            if (PhotonController != null && !PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (GameModel != null)
            {
                PitfallModel.SubmitAnswer(answer);
            }
            else
            {
                PitfallModel.SubmitAnswer(answer);
            }
        }

        public void Reset()
        {
            PitfallModel.Reset();
        }  
    }
}
