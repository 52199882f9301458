/*
 * Starts hidden, and each time it is enabled resets the highlight image to empty and loops a
 * five-second fill to full, restarting from empty each cycle, until disabled kills the tween.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Highlighter : MonoBehaviour
{
    public Image highlight;

    private Tween tween;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        this.highlight.fillAmount = 0;
        StartHightlightAnimation();
    }
    private void StartHightlightAnimation()
    {
        this.tween = this.highlight.DOFillAmount(1, 5).SetLoops(-1, LoopType.Restart);
    }

    private void StopHightlightAnimation()
    {
        if (tween != null)
        {
            tween.Kill();
        }
    }

    private void OnDisable()
    {
        StopHightlightAnimation();
    }

}
