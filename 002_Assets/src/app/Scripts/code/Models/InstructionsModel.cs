/*
 * Keeps a force-instructions flag in PlayerPrefs and passes instructions, how-to-play overlay and
 * rules requests to listeners through Action fields. ViewInstructions sets the flag to 1 before
 * announcing the chosen page, and DisableForceInstructions sets it to 0.
 */
using UnityEngine;
using System;

namespace Meldaren.Models
{
    public class InstructionsModel : MonoBehaviour, IModel
    {
        public Action<int> OnViewInstructionsSelected;
        public Action OnShowHowToPlayOverlay;
        public Action OnCloseHowToPlayOverlay;
        public Action OnShowRulesView;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        public void ViewInstructions(int page)
        {
            PlayerPrefs.SetInt(Constants.FORCE_INSTRUTIONS, 1);
            OnViewInstructionsSelected?.Invoke(page);
        }

        public bool HasForceInstructions()
        {
            // GetInt returns 0 for a missing key, so a fresh install reads false.
            return PlayerPrefs.GetInt(Constants.FORCE_INSTRUTIONS) == 1;
        }

        public void DisableForceInstructions()
        {
            PlayerPrefs.SetInt(Constants.FORCE_INSTRUTIONS, 0);
        }

        public void ShowHowToPlayOverlay()
        {
            OnShowHowToPlayOverlay?.Invoke();
        }

        public void CloseHowToPlayOverlay()
        {
            OnCloseHowToPlayOverlay?.Invoke();
        }

        public void ShowRulesView()
        {
            OnShowRulesView?.Invoke();
        }
    }
}
