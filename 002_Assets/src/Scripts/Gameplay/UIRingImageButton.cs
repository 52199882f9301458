/*
 * Drives one colour-swatch answer button. Init tints the background by parsing the answer as an
 * HTML colour, resets state, and turns the card edge-on so InitAnimation can rotate it into view.
 * A click reports the answer string through OnTapped unless IsSelected. SetState toggles the
 * border, the correct and wrong icons, alpha and raycasts. Each Animate method returns a DOTween
 * Sequence. All of them share one animation field, so starting one kills whichever is running, and
 * OnDestroy kills the last.
 */
using Meldaren.Controllers;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIRingImageButton : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Optional and used only in AnimateWrongAnswer, where a null controller skips the sound.
    /// </summary>
    private AudioController audioController;

    [HideInInspector]
    public string answer;

    public Action<string> OnTapped;
    public string ButtonName;
    public TMP_Text Answer;
    public CanvasGroup CanvasGroup;
    public RawImage AnswerBackground;
    public Image BorderBackground;

    public bool IsSelected;

    [SerializeField]
    private RectTransform rect;
    [SerializeField]
    private Image correctIcon;
    [SerializeField]
    private Image wrongIcon;
    [SerializeField]
    private RectTransform wrongIconRect;
    [SerializeField]
    private CanvasGroup glow;

    public State CurrentState;
    public enum State
    {
        Default,
        Selected,
        Correct,
        Incorrect,
        Hidden,
        NotIntractable
    }

    private Sequence animation;

    public void Init(string answer, bool isCorrectAnswer, AudioController audioController = null)
    {
        this.audioController = audioController;
        IsSelected = false;
        SetState(State.Default);
        Answer.text = string.Empty;
        this.glow.alpha = 0;
        this.answer = answer;
        Color index;
        // Strings that TryParseHtmlString accepts, such as "#FF0000" or "red", tint the
        // background. Any other string leaves the colour unchanged from earlier use.
        if (ColorUtility.TryParseHtmlString(answer, out index))
        {
            this.AnswerBackground.color = index;
        }

        // The text was cleared above, so in debug builds the correct button shows only " (C)".
        if (Debug.isDebugBuild && isCorrectAnswer)
            Answer.text += " (C)";

        // At 90° on Y the card is edge-on and unseen until InitAnimation rotates it back to zero
        // over 0.2 s.
        this.rect.eulerAngles = new Vector3(0f, 90f, 0f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (IsSelected)
            return;
        OnTapped?.Invoke(answer);
    }

    /// <summary>
    /// Correct and Incorrect each show one icon, and every other state hides both. Hidden is the
    /// only state that leaves BorderBackground as it was.
    /// </summary>
    public void SetState(State state)
    {
        if (state == State.Default)
        {
            this.CurrentState = state;
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = true;
            this.BorderBackground.gameObject.SetActive(false);
            this.correctIcon.enabled = false;
            this.wrongIcon.enabled = false;
        }
        else if (state == State.Selected)
        {
            this.CurrentState = state;
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = true;
            this.BorderBackground.gameObject.SetActive(true);
            this.correctIcon.enabled = false;
            this.wrongIcon.enabled = false;
        }
        else if (state == State.Correct)
        {
            this.CurrentState = state;
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = false;
            this.BorderBackground.gameObject.SetActive(false);
            this.correctIcon.enabled = true;
            this.wrongIcon.enabled = false;
        }
        else if (state == State.Incorrect)
        {
            this.CurrentState = state;
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = false;
            this.BorderBackground.gameObject.SetActive(false);
            this.correctIcon.enabled = false;
            this.wrongIcon.enabled = true;
        }
        else if (state == State.Hidden)
        {
            this.CurrentState = state;
            this.CanvasGroup.alpha = 0;
            this.CanvasGroup.blocksRaycasts = false;
            this.correctIcon.enabled = false;
            this.wrongIcon.enabled = false;
        }
        else if (state == State.NotIntractable)
        {
            this.CurrentState = state;
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = false;
            this.BorderBackground.gameObject.SetActive(false);
            this.correctIcon.enabled = false;
            this.wrongIcon.enabled = false;
        }
    }

    public Sequence InitAnimation()
    {
        // Kills any running sequence so two sequences never fight over the same rotation or alpha.
        if (animation != null)
        {
            animation.Kill();
        }

        animation = DOTween.Sequence()
            .Append(rect.DOLocalRotate(Vector3.zero, 0.2f).SetEase(Ease.Linear));

        return animation;
    }

    public Sequence AnimateCorrectAnswer()
    {
        if (animation != null)
        {
            animation.Kill();
        }

        // Flips edge-on around X in 0.25 s and switches to Correct while the card is unseen, so
        // the icon swap is hidden. It then flips back, taking 0.5 s in all.
        animation = DOTween.Sequence()
                .Append(rect.DOLocalRotate(new Vector3(90f, 0f, 0f), 0.25f).SetEase(Ease.Linear))
                .AppendCallback(() => { SetState(State.Correct); })
                .Append(rect.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.Linear));

        return animation;
    }

    public Sequence AnimateWrongAnswer()
    {
        if (animation != null)
        {
            animation.Kill();
        }

        // The same flip as AnimateCorrectAnswer is followed by the sound. The glow then fades in
        // while the wrong icon grows to 1.3x over 0.7 s, holds 0.2 s, and both return over 0.7 s,
        // so 0.25+0.25+0.7+0.2+0.7 = 2.1 s.
        animation = DOTween.Sequence()
                .Append(rect.DOLocalRotate(new Vector3(90f, 0f, 0f), 0.25f).SetEase(Ease.Linear))
                .AppendCallback(() => { SetState(State.Incorrect); })
                .Append(rect.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.Linear))
                .AppendCallback(() => { audioController?.PlaySound("Ring Wrong Answer"); })
                .Append(glow.DOFade(1, 0.7f))
                .Join(wrongIconRect.DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.7f))
                .AppendInterval(0.2f)
                .Append(glow.DOFade(0, 0.7f))
                .Join(wrongIconRect.DOScale(Vector3.one, 0.7f));


        return animation;
    }

    public Sequence AnimateDisplayCorrectAnswer()
    {
        if (animation != null)
        {
            animation.Kill();
        }

        animation = DOTween.Sequence();
        // Four 0.1 s blinks come first, each fading out and back in 0.05 s. The first blink sets
        // Correct and the later callbacks repeat it. Blinks of 0.2, 0.4, 0.38 and 0.24 s follow,
        // giving 1.62 s in all.
        for (int i = 0; i < 4; i++)
        {
            animation.Append(CanvasGroup.DOFade(0f, 0.05f))
                     .AppendCallback(() => { SetState(State.Correct); })
                     .Append(CanvasGroup.DOFade(1f, 0.05f));
        }

        animation.Append(CanvasGroup.DOFade(0f, 0.1f))
                 .Append(CanvasGroup.DOFade(1f, 0.1f));

        animation.Append(CanvasGroup.DOFade(0f, 0.2f))
                 .Append(CanvasGroup.DOFade(1f, 0.2f));

        animation.Append(CanvasGroup.DOFade(0f, 0.19f))
                 .Append(CanvasGroup.DOFade(1f, 0.19f));


        animation.Append(CanvasGroup.DOFade(0f, 0.12f))
                 .Append(CanvasGroup.DOFade(1f, 0.12f));

        return animation;
    }

    /// <summary>
    /// Kills the sequence so its tweens and callbacks no longer touch this destroyed object's
    /// components.
    /// </summary>
    private void OnDestroy()
    {
        if (animation != null)
        {
            animation.Kill();
        }
    }
}
