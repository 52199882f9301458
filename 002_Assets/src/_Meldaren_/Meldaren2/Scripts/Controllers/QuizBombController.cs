/*
 * Handles the quiz bomb's two taps, bomb and skip, plus its update step, forwarding each to
 * QuizBombModel. Both taps pass the same Photon turn gate and choose the user id the same way.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class QuizBombController : MonoBehaviour
    {
        public GameModel GameModel;

        public QuizBombModel QuizBombModel;
        
        public PhotonController PhotonController;

        /// <summary>
        /// With a GameModel the id is the current player's UserId; otherwise 1000 in the editor and
        /// 1 in a build.
        /// </summary>
        public void BombTapped() 
        {
            // Check if the local player is allowed to interact
            if (PhotonController != null && !PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            if (GameModel != null)
            {
                QuizBombModel.BombTapped(GameModel.GameData.CurrentPlayer.UserId);
            }
            else
            {
                QuizBombModel.BombTapped(Application.isEditor ? 1000 : 1);
            }
        }

        /// <summary>
        /// Gated exactly like BombTapped, so a player who may not click cannot skip either.
        /// </summary>
        public void SkipTapped()
        {
            // Check if the local player is allowed to interact
            if (PhotonController != null && !PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            if (GameModel != null)
            {
                QuizBombModel.SkipTapped(GameModel.GameData.CurrentPlayer.UserId);
            }
            else
            {
                QuizBombModel.SkipTapped(Application.isEditor ? 1000 : 1);
            }
        }
            

        /// <summary>
        /// No turn check; any caller can advance the bonus game through the model.
        /// </summary>
        public void UpdateBonusGame()
        {
            QuizBombModel.UpdateBonusGame();
        }  
    }
}
