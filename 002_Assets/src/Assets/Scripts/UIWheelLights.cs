/*
 * Mirrors the spin wheel model's bonus game events into the Animator's isSpinning flag, which is
 * true from game start until game end.
 */
using UnityEngine;

public class UIWheelLights : MonoBehaviour
{
    public Meldaren.Models.SpinWheelModel SpinWheelModel;
    public Animator Animator;

    private void OnEnable()
    {
        // Handlers are detached while disabled, so missed events cannot leave the flag stale; it
        // restarts at false.
        Animator.SetBool("isSpinning", false);

        SpinWheelModel.OnBonusGameStarted += OnBonusGameStarted;
        SpinWheelModel.OnBonusGameEnded += OnBonusGameEnded;
    }

    private void OnDisable()
    {
        SpinWheelModel.OnBonusGameStarted -= OnBonusGameStarted;
        SpinWheelModel.OnBonusGameEnded -= OnBonusGameEnded;
    }

    private void OnBonusGameStarted()
    {
        Animator.SetBool("isSpinning", true);
    }

    private void OnBonusGameEnded()
    {
        Animator.SetBool("isSpinning", false);
    }
}
