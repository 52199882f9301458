/*
 * Forwards instruction and rules actions to InstructionsModel, including the how-to-play overlay
 * and turning off forced instructions.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class InstructionsController : MonoBehaviour
    {
        public InstructionsModel InstructionsModel;

        /// <summary>
        /// Without an argument the model is asked for page 0.
        /// </summary>
        public void ViewInstructions(int page = 0)
        {
            InstructionsModel.ViewInstructions(page);
        }

        public void DisableForceInstructions()
        {
            InstructionsModel.DisableForceInstructions();
        }

        public void ShowHowToPlayOverlay()
        {
            InstructionsModel.ShowHowToPlayOverlay();
        }

        public void CloseHowToPlayOverlay()
        {
            InstructionsModel.CloseHowToPlayOverlay();
        }

        public void ShowRulesView()
        {
            InstructionsModel.ShowRulesView();
        }
    }
}
