/*
 * Shows the final-round correct-answer marker: SetState toggles a selected layer and a correct
 * object, and zeroes the main image's alpha to hide it whenever either is shown. Animate plays the
 * correct-answer sound and its animator state. Init returns the marker to Default and re-enables
 * the animator.
 */
using Meldaren.Controllers;
using UnityEngine;
using UnityEngine.UI;

public class UIFinalRoundCorrectAnswer : MonoBehaviour
{
    [SerializeField] private GameObject correct;
    [SerializeField] private GameObject selectedLayer;
    [SerializeField] Image mainImage;
    public State CurrentState = State.Default;
    [SerializeField] private Animator animator;

    public enum State
    {
        Default,
        Selected,
        Correct
    }


    public void Init()
    {
        SetState(State.Default);
        animator.enabled = true;
        
    }

    /// <summary>
    /// Default hides both layers and shows the main image; Selected and Correct each show only
    /// their own layer.
    /// </summary>
    public void SetState(State state)
    {
        switch (state)
        {
            case State.Default:
                {
                    CurrentState = state;
                    correct.SetActive(false);
                    selectedLayer.SetActive(false);
                    mainImage.color = new Color(255f, 255f, 255f, 255f);
                }
                break;
            case State.Selected:
                {
                    CurrentState = state;
                    selectedLayer.SetActive(true);
                    correct.SetActive(false);
                    mainImage.color = new Color(255f, 255f, 255f, 0);
                }
                break;
            case State.Correct:
                {
                    CurrentState = state;
                    correct.SetActive(true);
                    selectedLayer.SetActive(false);
                    mainImage.color = new Color(255f, 255f, 255f, 0);
                }
                break;
        }
    }

    /// <summary>
    /// Sound and animation start together; the AudioController is passed in, not stored.
    /// </summary>
    public void Animate(AudioController audioController)
    {
        audioController.PlaySound(Constants.SFX_FINAL_ROUND_QUESTION_CORRECT_ANSWER);
        animator.Play("AnimateCorrectAnswer");
    }

    
}
