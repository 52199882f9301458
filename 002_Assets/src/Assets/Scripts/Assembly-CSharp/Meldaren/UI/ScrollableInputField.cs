/*
 * Lets a drag that starts on a TMP input field scroll the enclosing ScrollRect instead of editing
 * text. Drag events are forwarded with SendMessage, and the field is disabled for the duration of
 * the drag. A tap without any drag re-enables the field and focuses it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Meldaren.UI
{
  [RequireComponent(typeof(TMP_InputField))]
  public class ScrollableInputField : MonoBehaviour,
                                      IBeginDragHandler,
                                      IEndDragHandler,
                                      IDragHandler,
                                      IPointerClickHandler
  {
    ScrollRect _scrollRect;
    TMP_InputField _input;
    bool _isDragging;

    void Start()
    {
      // GetComponentInParent also checks this object. If no ScrollRect is found, every handler
      // below does nothing.
      _scrollRect = GetComponentInParent<ScrollRect>();
      _input = GetComponent<TMP_InputField>();
    }

    public void OnBeginDrag(PointerEventData data)
    {
      if (_scrollRect != null && _input != null)
      {
        _isDragging = true;
        // Disabling and deactivating the field keeps it from taking focus or opening the keyboard
        // mid-drag, and OnEndDrag restores it.
        _input.enabled = false;
        _input.DeactivateInputField();
        _scrollRect.SendMessage("OnBeginDrag", data);
      }
    }

    public void OnEndDrag(PointerEventData data)
    {
      if (_scrollRect != null && _input != null)
      {
        _isDragging = false;
        _input.ActivateInputField();
        _input.enabled = true;
        _scrollRect.SendMessage("OnEndDrag", data);
      }
    }

    public void OnDrag(PointerEventData data)
    {
      if (_scrollRect != null && _input != null)
      {
        _scrollRect.SendMessage("OnDrag", data);
      }
    }

    public void OnPointerClick(PointerEventData data)
    {
      if (_scrollRect != null && _input != null)
      {
        // Both the local flag and data.dragging are checked, so the click that ends a drag does
        // not focus the field.
        if (!_isDragging && !data.dragging)
        {
          _input.enabled = true;
          _input.ActivateInputField();
        }
      }
    }
  }
}
