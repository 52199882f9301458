/*
 * Shows and hides the hint objects beside each support-form field and shakes the send button when
 * validation fails. SupportView calls ResetHints before each check and ShowHints after a failed
 * one. SupportView also hides single hints itself as fields are selected or changed.
 */
using Meldaren;
using Meldaren.Data;
using Meldaren.Utilities;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class SupportViewErrorHints : MonoBehaviour
    {
        [SerializeField]
        private UIWrongShakeAnimation completeButtonWrongShake;
        public TMP_InputField FirstNameInput;
        public TMP_InputField LastNameInput;
        public TMP_InputField OrderNumberInput;
        public TMP_InputField EmailInput;
        public TMP_InputField ConfirmEmailInput;

        public TMP_Dropdown PurchaseFromDropdown;
        public TMP_Dropdown SelectCategoryDropdown;

        public GameObject HintFirstNameInput;
        public GameObject HintLastNameInput;
        public GameObject HintEmailInput;
        public GameObject HintConfirmEmailInput;
        public GameObject HintOrderNumberInput;
        public GameObject HintPurchaseFromDropdown;
        public GameObject HintSelectCategoryDropdown;
        
        public void ShakeButton()
        {
            completeButtonWrongShake.Play();
        }

        public void ResetHints()
        {
            HintFirstNameInput.SetActive(false);
            HintLastNameInput.SetActive(false);
            HintOrderNumberInput.SetActive(false);
            HintEmailInput.SetActive(false);
            HintConfirmEmailInput.SetActive(false);
            HintPurchaseFromDropdown.SetActive(false);
            HintSelectCategoryDropdown.SetActive(false);
        }
        
        public void ShowHints()
        {
            HintFirstNameInput.SetActive(string.IsNullOrWhiteSpace(FirstNameInput.text));
            HintLastNameInput.SetActive(string.IsNullOrWhiteSpace(LastNameInput.text));
            HintOrderNumberInput.SetActive(string.IsNullOrWhiteSpace(OrderNumberInput.text));
            HintPurchaseFromDropdown.SetActive(PurchaseFromDropdown.value==0);
            HintSelectCategoryDropdown.SetActive(SelectCategoryDropdown.value==0);
            var hasValidEmail = EmailInput.text.IsValidEmail() && EmailInput.text == ConfirmEmailInput.text;
            HintEmailInput.SetActive(!hasValidEmail);
            HintConfirmEmailInput.SetActive(!hasValidEmail);
        }
    }
}
