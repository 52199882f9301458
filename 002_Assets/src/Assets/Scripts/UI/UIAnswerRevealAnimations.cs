/*
 * Plays the AnswerReveal state on its animator when PlayAnimation is called.
 */
using UnityEngine;

namespace Meldaren.UI
{
    public class UIAnswerRevealAnimations : MonoBehaviour
    {
        public string Name;

        [SerializeField] private Animator animator;

        public void PlayAnimation()
        {
            animator.Play("AnswerReveal");
        }
    }
}
