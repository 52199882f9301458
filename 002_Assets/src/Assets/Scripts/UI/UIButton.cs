/*
 * Wraps a pointer-driven button whose look is set by the alpha and interactivity of its
 * CanvasGroup: enter, press, release and exit move it between Normal, Hover and Clicked, and a
 * click fires onClickEvent. IsActive switches it between Normal and Disable, and every pointer
 * handler does nothing while it is false.
 */
using System;
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class UIButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Serializable]
    public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }

    [SerializeField]
    public ButtonClickedEvent onClickEvent = new ButtonClickedEvent();

    private State currentState = State.Normal;
    private bool isActive = true;

    public TMP_Text Text;

    /// <summary>
    /// Whether this UIButton is enabled for gameplay interaction
    /// </summary>
    public bool IsActive
    {
        // Write-only; setting true always lands on Normal even if the pointer is over the button,
        // and false dims it to Disable.
        set
        {
            isActive = value;
            if (isActive)
            {
                // Return to default hover state if toggling activation.
                SetState(State.Normal);
            }
            else
            {
                SetState(State.Disable);
            }
        }
    }

    /// <summary>
    /// Looked up on every access; RequireComponent guarantees the component exists.
    /// </summary>
    CanvasGroup CanvasGroup => GetComponent<CanvasGroup>();

    public ButtonData buttonData;

    /// <summary>
    /// Stores the data and shows its Text; Text must be assigned beforehand.
    /// </summary>
    public void SetButtonData(ButtonData buttonData)
    {
        this.buttonData = buttonData;

        Text.text = buttonData.Text;
    }

    /// <summary>
    /// Virtual so subclasses can change how states look. Alpha steps through 1, 0.9, 0.7 and 0.4
    /// for Normal, Hover, Clicked and Disable; only Disable turns off interaction and raycasts.
    /// </summary>
    public virtual void SetState(State state)
    {
        switch (state)
        {
            case State.Hover:
                {
                    currentState = State.Hover;
                    CanvasGroup.alpha = 0.9f;
                    CanvasGroup.interactable = true;
                    CanvasGroup.blocksRaycasts = true;
                }
                break;

            case State.Clicked:
                {
                    currentState = State.Clicked;
                    CanvasGroup.alpha = 0.7f;
                    CanvasGroup.interactable = true;
                    CanvasGroup.blocksRaycasts = true;
                }
                break;

            case State.Disable:
                {
                    currentState = State.Disable;
                    CanvasGroup.alpha = 0.4f;
                    CanvasGroup.interactable = false;
                    CanvasGroup.blocksRaycasts = false;
                }
                break;

            // Normal and any unlisted value end here.
            default:
                // Fallthrough to Normal state.
                currentState = State.Normal;
                CanvasGroup.alpha = 1f;
                CanvasGroup.interactable = true;
                CanvasGroup.blocksRaycasts = true;
                break;

        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isActive)
        {
            onClickEvent.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (isActive)
        {
            SetState(State.Clicked);
        }
    }

    /// <summary>
    /// Release returns to Hover, not Normal, because the pointer is still over the button; exit
    /// then brings it back to Normal.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (isActive)
        {
            SetState(State.Hover);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isActive)
        {
            SetState(State.Hover);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (isActive)
        {
            SetState(State.Normal);
        }
    }

    public enum State
    {
        Normal,
        Hover,
        Clicked,
        Disable
    }
}
