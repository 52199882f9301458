/*
 * Drives the genius character's Animator. Each public method fires one animation by name, and the
 * PlayRandom methods pick one of three numbered variants. Every method depends on the serialized
 * animator field being assigned.
 */
using UnityEngine;

namespace Meldaren.Controllers
{
    public class GeniusAnimationController : MonoBehaviour
    {
        [SerializeField] Animator animator;

        public void PlayWaitingOne()
        {
            animator.SetTrigger("Waiting1");
        }

        public void PlayWaitingTwo()
        {
            animator.SetTrigger("Waiting2");
        }

        public void PlayWaitingThree()
        {
            animator.SetTrigger("Waiting3");
        }

        public void PlayThinkingOne()
        {
            animator.SetTrigger("Thinking1");
        }

        public void PlayThinkingTwo()
        {
            animator.SetTrigger("Thinking2");
        }

        public void PlayThinkingThree()
        {
            animator.SetTrigger("Thinking3");
        }

        public void PlayHappyOne()
        {
            animator.SetTrigger("Happy1");
        }

        public void PlayHappyTwo()
        {
            animator.SetTrigger("Happy2");
        }

        public void PlayHappyThree()
        {
            animator.SetTrigger("Happy3");
        }

        public void PlayDisappointOne()
        {
            animator.SetTrigger("Disappoint1");
        }

        /// <summary>
        /// Animator.Play jumps straight to the named state, with its space in the name, instead of
        /// setting a trigger and waiting for a transition as the other methods do.
        /// </summary>
        public void PlayDisappointTwo()
        {
            animator.Play("Disappoint 2");
        }

        public void PlayDisappointThree()
        {
            animator.Play("Disappoint 3");
        }

        public void PlayRandomWaiting()
        {
            // The result is appended to the trigger name, so Waiting1, Waiting2 and Waiting3 are
            // the only triggers that can be set.
            int index = Random.Range(1, 4); // random number from 1 until 3
            animator.SetTrigger("Waiting" + index);
        }

        public void PlayRandomDisappoint()
        {
            int index = Random.Range(1, 4); // random number from 1 until 3
            animator.SetTrigger("Disappoint" + index);
        }

        public void PlayRandomHappy()
        {
            int index = Random.Range(1, 4); // random number from 1 until 3
            animator.SetTrigger("Happy" + index);
        }

        public void PlayClap()
        {
            animator.SetTrigger("Clap");
        }
    }
}
