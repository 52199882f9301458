/*
 * Drives one answer button of the final round with DOTween: Init resets state, text and the cross
 * animator, taps go out through OnTapped, and SetState swaps the background sprite and raycast
 * blocking. PlayCorrectAnswer and PlayWrongAnswer build reveal sequences that flash the background
 * and end on the correct or wrong sprite before calling onComplete; the correct reveal also adds
 * shine sweeps and scaling. Both reveals share answerSequence and the shine uses shineSequence, so
 * starting a new one kills the previous one, and disabling or destroying the object kills both.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Meldaren.UI;
using Meldaren.Controllers;
using DG.Tweening;

public class UIFinalRoundAnswerButton : MonoBehaviour, IPointerClickHandler
{
    public Action<string> OnTapped;

    public string ButtonName;
    public TMP_Text Answer;
    public CanvasGroup CanvasGroup;

    public Image AnswerBackground;

    /// <summary>
    /// Taps are ignored while true; Init does not reset it, so the caller must.
    /// </summary>
    public bool IsSelected = false;

    public TextParticle TextParticle;

    [Header("Button images")]
    public Sprite AnswerDefault;
    public Sprite AnswerCorrect;
    public Sprite AnswerWrong;
    public Sprite AnswerSelected;
    public Animator CrossAnimator;

    [SerializeField] RectTransform shineRect;
    [SerializeField] CanvasGroup shineImage;
    [SerializeField] RectTransform backgroundRect;

    private Sequence shineSequence;
    private Sequence answerSequence;

    private const float animationScale = 0.5f;

    public State CurrentState;

    public void Init(string answer, string correctAnswer)
    {
        SetState(State.Default);
        Answer.text = Utilities.TextUtils.PreventOrphans(answer, Answer);

        TextParticle.Init();
        // Resets any scale left by a correct-answer reveal, which grows the background.
        backgroundRect.localScale = Vector3.one;

        CrossAnimator.enabled = true;

        // Debug builds tag the button whose name matches correctAnswer with " (C)".
        if (Debug.isDebugBuild)
        {
            if (ButtonName == correctAnswer)
            {
                Answer.text = Answer.text + " (C)";
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!IsSelected)
        {
            Debug.Log("Button tapped");
            OnTapped?.Invoke(ButtonName);
        }
    }

    public void SetState(State state)
    {
        switch (state)
        {
            case State.Default:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = true;
                    AnswerBackground.sprite = AnswerDefault;
                    backgroundRect.localScale = Vector3.one;
                }
                break;
            case State.Selected:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = true;
                    AnswerBackground.sprite = AnswerSelected;
                    backgroundRect.localScale = Vector3.one;
                }
                break;
            // Correct and Incorrect leave backgroundRect's scale alone, so a running reveal keeps
            // driving it.
            case State.Correct:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = false;
                    AnswerBackground.sprite = AnswerCorrect;
                }
                break;
            case State.Incorrect:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = false;
                    AnswerBackground.sprite = AnswerWrong;
                }
                break;
            case State.Hidden:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 0;
                    CanvasGroup.blocksRaycasts = false;
                }
                break;
            case State.NotIntractable:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = false;
                    AnswerBackground.sprite = AnswerDefault;
                }
                break;
        }
    }

    /// <summary>
    /// Hides the shine and puts it back at its start, x = -620.
    /// </summary>
    public void ShineInit()
    {
        shineImage.alpha = 0;
        shineRect.localPosition = new Vector3(-620f, shineRect.localPosition.y);
    }

    /// <summary>
    /// Each call kills the previous shine sequence, then shows the shine and sweeps it linearly
    /// from x = -620 to 675 over duration, resetting it when done; the returned sequence can be
    /// nested in a larger one.
    /// </summary>
    public Sequence PlayShine(float duration)
    {
        ShineInit();
        if (shineSequence != null)
        {
            shineSequence.Kill();
        }
        shineSequence = DOTween.Sequence();
        shineSequence.AppendCallback(() =>
        {
            shineImage.alpha = 1;
        });
        shineSequence.Append(shineRect.DOLocalMoveX(675f, duration).SetEase(Ease.Linear)).OnComplete(() =>
        {
            ShineInit();
        });

        return shineSequence;
    }
    

    /// <summary>
    /// Timeline: four flashes between the default and selected sprites at 0.1 s steps, then a 0.4 s
    /// shine joined with a 0.35 s grow to 1.1. After that come the correct sprite,
    /// updateAnswerCounter and the cross animation, then a 0.35 s shrink back to 1 with a second
    /// shine, a 0.35 s pause, a shine reset and onComplete.
    /// </summary>
    public Sequence PlayCorrectAnswer(AudioController audioController, Action updateAnswerCounter, Action onComplete)
    {
        // Killing first stops an earlier reveal from still changing sprites on this button.
        if (answerSequence != null)
        {
            answerSequence.Kill();
        }
        answerSequence = DOTween.Sequence();
        for (int i = 0; i < 3; i++)
        {
            answerSequence.AppendCallback(() =>
            {
                AnswerBackground.sprite = AnswerDefault;
            });
            answerSequence.AppendInterval(0.1f);
            answerSequence.AppendCallback(() =>
            {
                AnswerBackground.sprite = AnswerSelected;
            });
            answerSequence.AppendInterval(0.1f);
        }
        answerSequence.AppendCallback(() =>
        {
            AnswerBackground.sprite = AnswerDefault;
        });
        answerSequence.AppendInterval(0.1f);
        answerSequence.AppendCallback(() =>
        {
            AnswerBackground.sprite = AnswerSelected;
        });
        answerSequence.Append(PlayShine(0.4f));
        // Join runs the grow alongside the shine instead of after it.
        answerSequence.Join(backgroundRect
            .DOScale(1.1f, 0.35f)
            .SetEase(Ease.OutQuart));
        answerSequence.AppendCallback(() =>
        {
            AnswerBackground.sprite = AnswerCorrect;
            updateAnswerCounter?.Invoke();
            CrossAnimator.Play("AnimateCross");
        });
        answerSequence.Append(backgroundRect
            .DOScale(1f, 0.35f)
            .SetEase(Ease.OutQuart));
        answerSequence.Join(PlayShine(0.35f));
        answerSequence.AppendInterval(0.35f);
        answerSequence.AppendCallback(() =>
        {
            ShineInit();
        });
        answerSequence.OnComplete(() =>
        {
            onComplete?.Invoke();
        });


        return answerSequence; 
    }

    /// <summary>
    /// Flashes like PlayCorrectAnswer, then settles on the default sprite, plays the wrong-answer
    /// sound, waits 0.25 s, shows the wrong sprite and calls onComplete; there is no shine or
    /// scaling.
    /// </summary>
    public Sequence PlayWrongAnswer(AudioController audioController, Action onComplete)
    {
        if (answerSequence != null)
        {
            answerSequence.Kill();
        }
        answerSequence = DOTween.Sequence();
        for (int i = 0; i < 3; i++)
        {
            answerSequence.AppendCallback(() =>
            {
                AnswerBackground.sprite = AnswerDefault;
            });
            answerSequence.AppendInterval(0.1f);
            answerSequence.AppendCallback(() =>
            {
                AnswerBackground.sprite = AnswerSelected;
            });
            answerSequence.AppendInterval(0.1f);
        }
        answerSequence.AppendCallback(() =>
        {
            AnswerBackground.sprite = AnswerDefault;
        });
        answerSequence.AppendCallback(() =>
        {
            audioController.PlaySound(Constants.SFX_FINAL_ROUND_QUESTION_WRONG_ANSWER);
        });
        answerSequence.AppendInterval(0.25f);
        answerSequence.AppendCallback(() =>
        {
            AnswerBackground.sprite = AnswerWrong;
        });
        answerSequence.OnComplete(() =>
        {
            onComplete?.Invoke();
        });
        return answerSequence;
    }

    /// <summary>
    /// Runs on disable as well as destroy, so hiding the button mid-reveal still finishes or stops
    /// its tweens.
    /// </summary>
    void OnDisable()
    {
        KillAnimations();
    }

    void OnDestroy()
    {
        KillAnimations();
    }

    /// <summary>
    /// The answer sequence is killed with complete set, so its remaining callbacks and onComplete
    /// run at once and the button ends on its final sprite; the shine is only stopped.
    /// </summary>
    public void KillAnimations()
    {
        if (shineSequence != null)
        {
            shineSequence.Kill();
        }
        if (answerSequence != null)
        {
            answerSequence.Kill(true);
        }
    }

    public enum State
    {
        Default,
        Selected,
        Correct,
        Incorrect,
        Hidden,
        NotIntractable
    }
}
