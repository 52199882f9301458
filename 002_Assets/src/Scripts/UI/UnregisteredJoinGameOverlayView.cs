/*
 * Join-game overlay that requires the user agreement toggle to be on before joining. Listeners are
 * attached when the view appears and removed when it disappears, and each appearance hides the
 * error hint and unchecks the toggle. Tapping a link in the agreement text opens the agreement
 * view, while tapping text without a link flips the toggle.
 */
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class UnregisteredJoinGameOverlayView : JoinGameOverlayView
    {
        [SerializeField] private GameObject errorHint;
        [SerializeField] private LinkOpener linkOpener;
        [SerializeField] private UIWrongShakeAnimation buttonWrongShake;
        [SerializeField] private UnityEngine.UI.Toggle userAgreementToggle;
        [SerializeField] private UISegue segueToUserAgreement;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            linkOpener.onLinkTapped += OnUserAgreementLinkTapped;
            linkOpener.onTextWhitoutAnyLinkTapped += OnUserAgreementTextWithoutAnyLinkTapped;
            userAgreementToggle.onValueChanged.AddListener(OnUserAgreementToggleValueChanged);

            errorHint.SetActive(false);
            userAgreementToggle.isOn = false;
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            linkOpener.onLinkTapped -= OnUserAgreementLinkTapped;
            linkOpener.onTextWhitoutAnyLinkTapped -= OnUserAgreementTextWithoutAnyLinkTapped;
            userAgreementToggle.onValueChanged.RemoveListener(OnUserAgreementToggleValueChanged);
        }

        private void OnUserAgreementToggleValueChanged(bool isOn)
        {
            SetAcceptUserAgreement();
        }

        private void OnUserAgreementLinkTapped(string link)
        {
            Debug.Log("LINK");
            AudioController.PlaySound("Button Tap");
            segueToUserAgreement.Perform();
        }

        private void OnUserAgreementTextWithoutAnyLinkTapped()
        {
            Debug.Log("NO LINK");
            AudioController.PlaySound("Button Tap");
            // Flipping isOn raises onValueChanged, which runs SetAcceptUserAgreement and hides the
            // hint.
            userAgreementToggle.isOn = !userAgreementToggle.isOn;
        }

        private void SetAcceptUserAgreement()
        {
            AudioController.PlaySound("Button Tap");
            errorHint.SetActive(false);
        }

        private void ShowErrorsHint()
        {
            // ShowErrorsHint is called only while the toggle is off, so here the hint is always
            // shown.
            errorHint.SetActive(!userAgreementToggle.isOn);
        }

        private void ResetErrorsHint()
        {
            errorHint.SetActive(false);
        }

        public override void ButtonJoinTapped()
        {
            ResetErrorsHint();

            // Without acceptance the join is refused with a back sound, the hint and a shake of
            // the button; base.ButtonJoinTapped runs only once the toggle is on.
            if (!userAgreementToggle.isOn)
            {
                AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
                ShowErrorsHint();
                buttonWrongShake.Play();
                return;
            }

            base.ButtonJoinTapped();
        }
    }
}
