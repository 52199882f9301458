/*
 * Shows the registered user's first and last name, licence key, email and date of birth from
 * GameRegistrationModel each time the view appears, and routes its buttons to the edit view, home
 * or back.
 */
using TMPro;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class MyProfileView : HomeBaseView
    {
        [SerializeField] private UISegue segueToEditMyProfileView;
        [SerializeField] private TMP_Text firstName;
        [SerializeField] private TMP_Text lastName;
        [SerializeField] private TMP_Text licenseKey;
        [SerializeField] private TMP_Text email;
        [SerializeField] private TMP_Text dateOfBirth;
        
        [SerializeField] private UISegue segueBack;
 
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            // The back target is refreshed on every appearance, so back returns to whichever view
            // HomeModel recorded last.
            segueBack.targetView = HomeModel.BackView;
            
            firstName.text = GameRegistrationModel.User.FirstName;
            lastName.text = GameRegistrationModel.User.LastName;
            licenseKey.text = GameRegistrationModel.LicenseKey;
            email.text = GameRegistrationModel.User.Email;
            dateOfBirth.text = GameRegistrationModel.User.DOB;
        }

        public void ButtonEditTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToEditMyProfileView.Perform();
        }
        
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToHomeView.Perform();
        }

        public void ButtonBackTapped()
        {
            AudioController.PlaySound("Button Tap");
            // If the recorded view is the sound settings view, back goes home instead. The check
            // compares the target GameObject's name exactly.
            if(segueBack.targetView.name == "SoundSettingsView")
            {
                segueToHomeView.Perform();
            }
            else
            {
                segueBack.Perform();
            }
            
        }
    }
}
