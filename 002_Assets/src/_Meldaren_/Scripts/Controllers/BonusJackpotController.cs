/*
 * Starts the bonus jackpot spin through BonusJackpotModel once the Photon turn gate allows the
 * local player to click.
 */
using Meldaren.Bonuses.Jackpot;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class BonusJackpotController : MonoBehaviour
    {
        public GameModel GameModel;

        public BonusJackpotModel BonusJackpotModel;
        
        public PhotonController PhotonController;
        
        /// <summary>
        /// Blocked with the not-your-turn view when PhotonController is assigned and disallows
        /// clicks; otherwise the spin starts with no arguments.
        /// </summary>
        public void StartSpin() 
        {
            // Check if the local player is allowed to interact
            if (PhotonController != null && !PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            if (GameModel != null)
            {
                BonusJackpotModel.StartSpin();
            }
            else
            {
                BonusJackpotModel.StartSpin();
            }
        }  
    }
}
