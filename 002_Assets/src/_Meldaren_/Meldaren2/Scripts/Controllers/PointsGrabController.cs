/*
 * Sends coin-slot setup, coin collection and reset requests to PointsGrabModel. Collection is
 * gated by the Photon turn check and tagged with a user id.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class PointsGrabController : MonoBehaviour
    {
        public GameModel GameModel;

        public PointsGrabModel PointsGrabModel;
        
        public PhotonController PhotonController;

        public void PopulateCoinSlots()
        {
            PointsGrabModel.PopulateCoinSlots();
        }
        
        /// <summary>
        /// Blocked with the not-your-turn view when PhotonController reports clicks are not
        /// allowed; slotId passes through unchanged.
        /// </summary>
        public void CollectCoin(int slotId) 
        {
            // Check if the local player is allowed to interact
            if (PhotonController != null && !PhotonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }
            
            // The id is the current player's UserId; without a GameModel it is 1000 in the editor
            // and 1 in a built player.
            if (GameModel != null)
            {
                PointsGrabModel.CollectCoin(GameModel.GameData.CurrentPlayer.UserId, slotId);
            }
            else
            {
                PointsGrabModel.CollectCoin(Application.isEditor ? 1000 : 1, slotId);
            }
        }

        /// <summary>
        /// Resetting skips the turn gate and goes straight to the model.
        /// </summary>
        public void Reset()
        {
            PointsGrabModel.Reset();
        }  
    }
}
