/*
 * One answer button on the controller view. Init resets it for a new question, the Set methods
 * play named animator states, and a tap reports ButtonName through OnTapped. Each Set method
 * re-enables the animator first, because DisableAnimator may have switched it off.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{
    public class UIControllerViewAnswerButton : MonoBehaviour, IPointerClickHandler
    {
        public Action<String> OnTapped;

        [SerializeField] private TMP_Text buttonLabel;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Animator animator;

        public String ButtonName;
        public bool isSelected = false;

        public void Init(String correctAnswer)
        {
            isSelected = false;
            gameObject.SetActive(true);
            animator.enabled = true;
            canvasGroup.blocksRaycasts = true;
            buttonLabel.text = ButtonName;

            // Debug builds mark the correct answer by appending " (C)" to its label.
            if(Debug.isDebugBuild && ButtonName == correctAnswer)
            {
                buttonLabel.text += " (C)";
            }
        }

        public void DisableAnimator()
        {
            animator.enabled = false;
        }

        public void DisableClick()
        {
            // Stops taps through the canvas group while the button stays visible.
            canvasGroup.blocksRaycasts = false;
        }

        public void SetHide()
        {
            gameObject.SetActive(false);
        }

        public void SetCorrect()
        {
            animator.enabled = true;
            animator.Play("Correct");
        }

        public void SetIncorrect()
        {
            animator.enabled = true;
            animator.Play("Incorrect");
        }

        public void SetSelected()
        {
            animator.enabled = true;
            animator.Play("Selected");
        }

        public void SetFlash()
        {
            animator.enabled = true;
            animator.Play("Flash");
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnTapped?.Invoke(ButtonName);
        }
    }
}
