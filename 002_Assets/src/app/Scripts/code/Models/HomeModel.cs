/*
 * Holds the home screen's state as two flags, one for the registration panel and one for the join
 * panel, and reports each change through Action fields that views subscribe to. The tap methods
 * toggle one flag, clear the other and then fire both enter events. Input validation, background
 * movement, support and instructions requests are passed straight on as events and keep no state.
 * Init and SetInitState both start with both flags false.
 */
using System;
using UnityEngine;

namespace Meldaren.Models
{
    public class HomeModel : MonoBehaviour, IModel
    {
        public Action<bool> OnEnterRegistration;
        public Action<bool> OnEnterJoinGame;
        public Action<bool> OnValidateRegistrationInput;
        public Action<bool> OnValidateJoinInput;

        public Action OnUpdateAnimatedBackgroundPosition;
        public Action OnUpdateUnregisteredAnimatedBackgroundPosition;
        public Action OnResetAnimatedBackgroundPosition;

        public Action OnShowSupport;
        public Action OnShowInstructions;

        /// <summary>
        /// The tap methods keep at most one of these two flags true.
        /// </summary>
        private bool enableRegistration;
        private bool enableJoin;

        private UIToolkit.UI.UIView backView;
        public UIToolkit.UI.UIView BackView => backView;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            enableJoin = false; 
            enableRegistration = false;

            OnInitCompleted?.Invoke(this);
        }

        public void SetInitState()
        {
            enableJoin = false;
            enableRegistration = false;
            OnEnterRegistration?.Invoke(enableRegistration);
            OnEnterJoinGame?.Invoke(enableJoin);
            OnValidateJoinInput?.Invoke(false);
            OnValidateRegistrationInput?.Invoke(false);
            OnUpdateAnimatedBackgroundPosition?.Invoke();
        }

        public void SetUnregisterInitState()
        {
            OnUpdateUnregisteredAnimatedBackgroundPosition?.Invoke();
        }

        public void ButtonRegisterGameTapped()
        {
            // Toggling means a second tap closes the panel: from both false, one tap sets
            // registration true and a second tap sets it false again, with join staying false
            // throughout.
            enableRegistration = !enableRegistration;
            enableJoin = false;

            OnEnterJoinGame?.Invoke(enableJoin);
            OnEnterRegistration?.Invoke(enableRegistration);
        }

        public void ButtonJoinGameTapped()
        {
            enableJoin = !enableJoin;
            enableRegistration = false;
            
            OnEnterJoinGame?.Invoke(enableJoin);
            OnEnterRegistration?.Invoke(enableRegistration);
        }

        public void ValidateRegistrationInput(string input)
        {
            // Valid when the text has at least 10 characters, so 9 characters reports false and 10
            // reports true.
            OnValidateRegistrationInput?.Invoke(input != string.Empty && input.Length >= 10);
        }

        public void ValidateJoinInput(string input)
        {
            // Same check as for registration, with a minimum of 6 characters.
            OnValidateJoinInput?.Invoke(input != string.Empty && input.Length >= 6);
        }


        public void ResetAnimatedBackgroundPosition()
        {
            OnResetAnimatedBackgroundPosition?.Invoke();
        }

        public void ShowSupport()
        {
            OnShowSupport?.Invoke();
        }

        public void ShowInstructions()
        {
            OnShowInstructions?.Invoke();
        }

        public void SetBackView(UIToolkit.UI.UIView view)
        {
            backView = view;
        }
    }
}
