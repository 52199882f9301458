/*
 * Turns a lever pull on the spin wheel into a SpinWheelModel call that carries a user id, after
 * the same Photon turn gate the other bonus controllers use.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class SpinWheelController : MonoBehaviour
    {
        public GameModel GameModel;

        public SpinWheelModel SpinWheelModel;
        
        public PhotonController PhotonController;

        public void PullLever() 
        {
            // Check if the local player is allowed to interact
            if (PhotonController != null && !PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            // With a GameModel the id is the current player's UserId; without one, the editor
            // passes 1000 and a built player passes 1.
            if (GameModel != null)
            {
                SpinWheelModel.PullLever(GameModel.GameData.CurrentPlayer.UserId);
            }
            else
            {
                SpinWheelModel.PullLever(Application.isEditor ? 1000 : 1);
            }
        }  
    }
}
