/*
 * Forwards final-round actions to FinalRoundModel. Question data goes on with whether this client
 * hosts the Photon room, answers are tagged with a user id, and completing or resetting a question
 * is passed on unchanged.
 */
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class FinalRoundController : MonoBehaviour
    {
        public GameModel GameModel;
        public FinalRoundModel FinalRoundModel;
        public PhotonController PhotonController;

        public void SetFinalRoundData(FinalRoundData finalRoundData)
        {
            // The host flag is read from PhotonController at call time, so that field must be
            // assigned even for offline use.
            FinalRoundModel.SetFinalRoundData(finalRoundData,PhotonController.IsHost);
        }

        public void SubmitAnswer(string answer)
        {
            if (GameModel != null)
                FinalRoundModel.SubmitAnswer(GameModel.GameData.CurrentPlayer.UserId, answer);
            else
            {
                // Without a GameModel there is no current player, so a fixed local id is used:
                // 1000 in the Unity editor and 1 in a build.
                int localUID = Application.isEditor ? 1000 : 1;
                FinalRoundModel.SubmitAnswer(localUID, answer);
            }
        }

        public void CompleteQuestion()
        {
            FinalRoundModel.CompleteQuestion();
        }

        public void Reset()
        {
            FinalRoundModel.Reset();
        }
    }
}
