/*
 * Forwards home-screen actions to HomeModel: the register and join buttons, input validation, init
 * states, background reset, support, instructions and the back view. It holds no state of its own.
 */
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class HomeController : MonoBehaviour
    {
        public HomeModel HomeModel;

        public void ButtonRegisterGameTapped()
        {
            HomeModel.ButtonRegisterGameTapped();
        }

        public void ButtonJoinGameTapped()
        {
            HomeModel.ButtonJoinGameTapped();
        }

        public void SetInitState()
        {
            HomeModel.SetInitState();
        }

        public void SetUnregisterInitState()
        {
            HomeModel.SetUnregisterInitState();
        }

        /// <summary>
        /// Returns nothing; whatever the validation finds is handled inside HomeModel.
        /// </summary>
        public void ValidateRegistrationInput(string input)
        {
            HomeModel.ValidateRegistrationInput(input);
        }

        public void ValidateJoinInput(string input)
        {
            HomeModel.ValidateJoinInput(input);
        }

        public void ResetAnimatedBackgroundPosition()
        {
            HomeModel.ResetAnimatedBackgroundPosition();
        }

        public void ShowSupport()
        {
            HomeModel.ShowSupport();
        }

        public void ShowInstructions()
        {
            HomeModel.ShowInstructions();
        }

        public void SetBackView(UIView view)
        {
            HomeModel.SetBackView(view);
        }
    }
}
