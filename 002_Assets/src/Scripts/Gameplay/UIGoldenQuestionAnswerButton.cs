/*
 * Drives one answer button of a multiple-choice question. Init resets it to Default, sets its text
 * and clears IsSelected. A pointer click reports ButtonName through OnTapped unless IsSelected is
 * true. SetState restyles sprites, colours, visibility and raycast blocking for each State.
 * Callers subscribe to OnTapped and choose the states, and UpdateFont swaps the answer font.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

public class UIGoldenQuestionAnswerButton : MonoBehaviour, IPointerClickHandler
{
    public Action<string> OnTapped;
    public string ButtonName;
    public TMP_Text Answer;
    public TMP_Text IndexLabel;
    public CanvasGroup CanvasGroup;
    public Image IndexBackground;
    public Image AnswerBackground;
    public Sprite DefalutIndexBackground;
    public Sprite AnimateIndexBackground;
    public Sprite DefalutAnswerBackground;
    public Sprite AnimateAnswerBackground;
    public Sprite SelectedAnswerBackground;

    [SerializeField]
    private TMP_FontAsset defaultFont;
    [SerializeField]
    private TMP_FontAsset goviaFont;

    /// <summary>
    /// Init resets this to false; while it is true, OnPointerClick ignores taps, so OnTapped is not
    /// raised again.
    /// </summary>
    public bool IsSelected;

    [Header("Button colours")]
    public Color IndexDefault;
    public Color IndexCorrect;
    public Color IndexWrong;
    public Color IndexSelected;
    public Color AnswerDefault;
    public Color AnswerCorrect;
    public Color AnswerWrong;
    public Color AnswerSelected;

    public Color IndexLabelDefalut;
    public Color IndexLabelAnimated;

    public State CurrentState;

    /// <summary>
    /// Default and Selected keep raycasts on; every other state turns them off, so only those two
    /// states can receive clicks.
    /// </summary>
    public enum State
    {
        Default,
        Selected,
        Correct,
        Incorrect,
        Hidden,
        NotIntractable
    }

    public void Init(string answer, string correctAnswer)
    {
        IsSelected = false;
        SetState(State.Default);
        // The debug marker below is appended after PreventOrphans, so it is not part of the
        // processed text.
        Answer.text = TextUtils.PreventOrphans(answer, Answer);
        Answer.color = UnityEngine.Color.white;
        // In development builds the correct button gets a " (C)" suffix. The match compares
        // ButtonName, not the answer text, with correctAnswer.
        if (Debug.isDebugBuild)
        {
            if (ButtonName == correctAnswer)
                Answer.text += " (C)";
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (IsSelected)
            return;
        OnTapped?.Invoke(ButtonName);
    }

    public void SetState(State state)
    {
        this.CurrentState = state;

        // Sprite pass: NotIntractable shares the default sprites, Selected changes only the answer
        // background, and Correct, Incorrect and Hidden all use the animated set.
        if (state == State.NotIntractable || state == State.Default)
        {
            //default style
            this.IndexBackground.sprite = DefalutIndexBackground;
            this.AnswerBackground.sprite = DefalutAnswerBackground;
            this.IndexLabel.color = IndexLabelDefalut;
        }
        else if (state == State.Selected)
        {
            //default - selected style
            this.IndexBackground.sprite = DefalutIndexBackground;
            this.AnswerBackground.sprite = SelectedAnswerBackground;
            this.IndexLabel.color = IndexLabelDefalut;
        }
        else
        {
            //animated style
            this.IndexBackground.sprite = AnimateIndexBackground;
            this.AnswerBackground.sprite = AnimateAnswerBackground;
            this.IndexLabel.color = IndexLabelAnimated;
        }

        // Colour and visibility pass. Hidden sets only alpha and raycasts, so its background
        // colours stay as the previous state left them.
        if (state == State.Default)
        {
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = true;
            this.IndexBackground.color = IndexDefault;
            this.AnswerBackground.color = AnswerDefault;
        }
        else if (state == State.Selected)
        {
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = true;
            this.IndexBackground.color = IndexDefault;
            this.AnswerBackground.color = AnswerDefault;
        }
        else if (state == State.Correct)
        {
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = false;
            this.IndexBackground.color = IndexCorrect;
            this.AnswerBackground.color = AnswerCorrect;
        }
        else if (state == State.Incorrect)
        {
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = false;
            this.IndexBackground.color = IndexWrong;
            this.AnswerBackground.color = AnswerWrong;
        }
        else if (state == State.Hidden)
        {
            this.CanvasGroup.alpha = 0;
            this.CanvasGroup.blocksRaycasts = false;
        }
        else if (state == State.NotIntractable)
        {
            this.CanvasGroup.alpha = 1;
            this.CanvasGroup.blocksRaycasts = false;
            this.IndexBackground.color = IndexDefault;
            this.AnswerBackground.color = AnswerDefault;
        }
    }

    public void UpdateFont(bool containsSuperscriptOrSubscript)
    {
        Answer.font = containsSuperscriptOrSubscript ? goviaFont : defaultFont;
    }
}
