/*
 * Drives one assist icon between an enabled, a disabled and a selected look through its Animator,
 * button and bubble colour. UpdateAssist is the entry point: it stores the disabled state that
 * OnInitCompleted later reads before it plays the idle animation. SetSelect plays the select
 * animation, and OnSelectCompleted then moves the icon into the disabled look.
 */
using DG.Tweening;
using Meldaren.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    /// <summary>
    /// Type is the key that UIAssists uses to find this icon when assist data comes in.
    /// </summary>
    public class UIAssist : MonoBehaviour
    {
        public string Type;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private Image bubble;

        [SerializeField]
        private Color enableColour;

        [SerializeField]
        private Color disableColour;

        [SerializeField]
        private TMP_Text assistAmount;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Sprite disableSprite;

        [SerializeField]
        private Button button;

        [SerializeField]
        private RectTransform rect;

        [SerializeField]
        private RectTransform content;

        /// <summary>
        /// Set only by UpdateAssist; stays false until UpdateAssist is first called.
        /// </summary>
        private bool isDisable;

        public void Init()
        {
            animator.enabled = true;
        }

        public void DisableAnimator()
        {
            animator.enabled = false;
        }

        private void SetEnable()
        {
            button.interactable = true;
            bubble.color = enableColour;
        }

        /// <summary>
        /// The Animator is switched off first, so any scale it was changing is set back to one
        /// here, leaving the icon at rest size.
        /// </summary>
        public void SetDisable()
        {
            animator.enabled = false;
            background.transform.localScale = Vector3.one;
            background.sprite = disableSprite;
            bubble.gameObject.SetActive(true);
            bubble.color = disableColour;
            bubble.transform.localScale = Vector3.one;
            assistAmount.transform.localScale = Vector3.one;
            button.interactable = false;
            content.localScale = Vector3.one;
        }

        public void SetSelect()
        {
            animator.enabled = true;
            bubble.color = enableColour;
            // Moving the icon to the last sibling makes it draw above the other assists while it
            // plays the select animation.
            rect.SetAsLastSibling();
            animator.Play("Select");
            // The button is turned off so the same assist can't be picked again while it animates.
            button.interactable = false;
        }

        public void UpdateAssist(int assistAmount, bool isDisabled)
        {
            // The assist counts as disabled when the caller flags it or when the amount is not
            // positive; for example, amount 0 with isDisabled false still disables it.
            isDisable = isDisabled || assistAmount <= 0;
            this.assistAmount.text = assistAmount.ToString();

            if (isDisable) SetDisable();
            else SetEnable();
        }

        public void OnInitCompleted()
        {
            // A disabled assist skips the idle animation, so the look SetDisable set stays in
            // place.
            if (!isDisable) animator.Play("Idle");
        }

        public void OnSelectCompleted()
        {
            SetDisable();
        }

        public void DisableInteraction()
        {
            button.interactable = false;
        }
    }
}
