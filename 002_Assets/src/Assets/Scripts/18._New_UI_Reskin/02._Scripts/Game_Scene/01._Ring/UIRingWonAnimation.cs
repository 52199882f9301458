/*
 * Shows a won-ring effect by turning on the Animator and starting its "Animate" state, and hides
 * it by turning off both the image and the animator.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIRingWonAnimation : MonoBehaviour
    {
        [SerializeField]
        Animator animator = default;
        [SerializeField]
        Image image = default;

        public void Play()
        {
            animator.enabled = true;
            animator.Play("Animate");
        }

        /// <summary>
        /// Play turns the animator back on but not the image.
        /// </summary>
        public void Hide()
        {
            image.enabled = false;
            animator.enabled = false;
        }
    }
}
