/*
 * Drives one answer button of a question: Init resets it, writes the answer text and in debug
 * builds marks the right answer, taps go out through OnTapped, and SetState recolours the index
 * and answer backgrounds and turns raycasts on or off. A caller calls Init for each new question,
 * subscribes to OnTapped, and then moves the button through its states as answers are chosen and
 * revealed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIAnswerButton : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Receives ButtonName, not the answer text, so listeners tell buttons apart by name.
    /// </summary>
    public Action<string> OnTapped;

    public string ButtonName;
    public TMP_Text Answer;
    public CanvasGroup CanvasGroup;

    public Image IndexBackground;
    public Image AnswerBackground;

    /// <summary>
    /// While true, OnPointerClick ignores taps; Init clears it, so outside code must set it for
    /// taps to be blocked.
    /// </summary>
    public bool IsSelected = false;

    [SerializeField] private TMP_FontAsset defaultFont;
    [SerializeField] private TMP_FontAsset goviaFont;
    

    [Header("Button colours")]
    public Color IndexDefault;
    public Color IndexCorrect;
    public Color IndexWrong;
    public Color IndexSelected;
    public Color AnswerDefault;
    public Color AnswerCorrect;
    public Color AnswerWrong;
    public Color AnswerSelected;

    public State CurrentState;

    public void Init(string answer, string correctAnswer)
    {
        IsSelected = false;
        SetState(State.Default);
        Answer.text = Utilities.TextUtils.PreventOrphans(answer, Answer);
        Answer.color = Color.white;

        // In debug builds the button whose ButtonName equals correctAnswer gets " (C)" appended,
        // so correctAnswer must be compared as a button name, not as answer text.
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
            OnTapped?.Invoke(ButtonName);
        }
    }

    /// <summary>
    /// Every state keeps the group visible except Hidden, and only Default and Selected keep
    /// blocksRaycasts on, so Correct, Incorrect, Hidden and NotIntractable buttons cannot be
    /// tapped.
    /// </summary>
    public void SetState(State state)
    {
        switch (state)
        {
            case State.Default:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = true;
                    IndexBackground.color = IndexDefault;
                    AnswerBackground.color = AnswerDefault;
                }
                break;
            case State.Selected:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = true;
                    IndexBackground.color = IndexSelected;
                    AnswerBackground.color = AnswerSelected;
                }
                break;
            case State.Correct:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = false;
                    IndexBackground.color = IndexCorrect;
                    AnswerBackground.color = AnswerCorrect;
                }
                break;
            case State.Incorrect:
                {
                    CurrentState = state;
                    CanvasGroup.alpha = 1;
                    CanvasGroup.blocksRaycasts = false;
                    IndexBackground.color = IndexWrong;
                    AnswerBackground.color = AnswerWrong;
                }
                break;
            // Hidden only fades the group to zero and leaves the background colours as they were.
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
                    IndexBackground.color = IndexDefault;
                    AnswerBackground.color = AnswerDefault;
                }
                break;
        }
    }

    /// <summary>
    /// Picks goviaFont when the text has superscripts or subscripts, otherwise defaultFont; both
    /// must be assigned in the inspector.
    /// </summary>
    public void UpdateFont(bool containsSuperscriptOrSubscript)
    {
        Answer.font = containsSuperscriptOrSubscript ? goviaFont : defaultFont;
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
