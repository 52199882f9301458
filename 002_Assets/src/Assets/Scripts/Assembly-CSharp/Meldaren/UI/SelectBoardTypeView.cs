/*
 * A modal for choosing a physical or virtual board, which defaults to virtual each time it
 * appears. Its two toggle buttons act as a radio pair, and confirming sends the choice through
 * PhotonController and closes the view. Several PhotonModel events also close it through Hide:
 * leaving the room, disconnecting, a host update with true status, moves to the virtual board or
 * ring question, and category data. Soft masks and event subscriptions are switched on in
 * ViewWillAppear and off in ViewWillDissappear.
 */
using System.Collections.Generic;
using Meldaren.Controllers;
using Meldaren.Models;
using SoftMasking;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BoardType = Meldaren.Data.Board.Type;
using DisconnectCause = Photon.Realtime.DisconnectCause;

namespace Meldaren.UI
{
  public class SelectBoardTypeView : UIView
  {
    public PhotonModel PhotonModel;
    public PhotonController PhotonController;
    public AudioController AudioController;
    
    [SerializeField] private UIBoardTypeButton physicalBoard;
    [SerializeField] private UIBoardTypeButton virtualBoard;
    [SerializeField] private List<SoftMask> masks;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Image confirmButtonBackground;
    [SerializeField] private Color disableColor;
    [SerializeField] private Color enableColor;
    
    [SerializeField] private UISegue segueClose;

    /// <summary>
    /// Holds the current selection sent on confirm. ViewWillAppear resets it to Virtual to match
    /// the initial toggle states.
    /// </summary>
    private BoardType Type = BoardType.Virtual;
    
    public override void ViewWillAppear(UIView sourceView = null)
    {
      base.ViewWillAppear(sourceView);

      foreach (var mask in masks)
      {
        mask.enabled = true;
      }
      
      physicalBoard.Init(false);
      virtualBoard.Init(true);
      // Every call in this class passes true, so the confirm button is always enabled here.
      SetConfirmButtonState(true);
      this.Type = BoardType.Virtual;

      physicalBoard.OnToggleSet += OnPhysicalBoardSet;
      virtualBoard.OnToggleSet += OnVirtualBoardSet;

      PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
      PhotonModel.OnServerDisconnected += OnServerDisconnected;
      PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
      PhotonModel.MoveToVirtualBoardEvent += MoveToVirtualBoardEvent;
      PhotonModel.MoveToRingQuestionEvent += MoveToRingQuestionEvent;
      PhotonModel.SetCurrentCategoryDataEvent += SetCurrentCategoryDataEvent;
    }

    public override void ViewWillDissappear()
    {
      base.ViewWillDissappear();
      physicalBoard.OnToggleSet -= OnPhysicalBoardSet;
      virtualBoard.OnToggleSet -= OnVirtualBoardSet;

      PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
      PhotonModel.OnServerDisconnected -= OnServerDisconnected;
      PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;
      PhotonModel.MoveToVirtualBoardEvent -= MoveToVirtualBoardEvent;
      PhotonModel.MoveToRingQuestionEvent -= MoveToRingQuestionEvent;
      PhotonModel.SetCurrentCategoryDataEvent -= SetCurrentCategoryDataEvent;

      foreach (var mask in masks)
      {
        mask.enabled = false;
      }
    }

    private void OnPhysicalBoardSet()
    {
      // The tap sound plays only when physicalBoard.IsOn is false at the time the handler runs.
      // Turning the virtual toggle off keeps the pair exclusive.
      if (!physicalBoard.IsOn) AudioController.PlaySound("Button Tap");
      virtualBoard.SetState(false);
      SetConfirmButtonState(true);
      this.Type = BoardType.Physical;
    }

    private void OnVirtualBoardSet()
    {
      // This handler mirrors OnPhysicalBoardSet for the virtual toggle.
      if (!virtualBoard.IsOn) AudioController.PlaySound("Button Tap");
      physicalBoard.SetState(false);
      SetConfirmButtonState(true);
      this.Type = BoardType.Virtual;
    }

    void SetConfirmButtonState(bool isEnable)
    {
      confirmButton.interactable = isEnable;
      confirmButtonBackground.color = isEnable?enableColor:disableColor;
    }

    private void OnServerDisconnected(DisconnectCause cause)
    {
      Hide();
    }

    private void OnLeftRoomSuccessEvent() => Hide();

    private void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
    {
      // Only a true status closes the view, and isGameStart is not consulted.
      if (status)
      {
        Hide();
      }
    }

    private void MoveToVirtualBoardEvent()
    {
      Hide();
    }

    private void MoveToRingQuestionEvent()
    {
      Hide();
    }

    private void SetCurrentCategoryDataEvent(string categoryData)
    {
      Hide();
    }

    /// <summary>
    /// Shared close path for all Photon events: it hides any loading overlay and then performs
    /// segueClose.
    /// </summary>
    void Hide()
    {
      LoadingView.Instance.Hide();
      segueClose.Perform();
    }

    /// <summary>
    /// Run by name through Invoke in ButtonConfirmTapped, so renaming this method breaks that call
    /// without a compile error.
    /// </summary>
    void Reset()
    {
      LoadingView.Instance.Hide();
    }
    
    public void ButtonConfirmTapped()
    {
      // The loading overlay stays up until Hide runs from a Photon event or Reset runs 3 seconds
      // later.
      LoadingView.Instance.Show();

      AudioController.PlaySound("Button Tap");
      PhotonController.SelectBoardType(this.Type);
      Invoke("Reset", 3.0f);
      segueClose.Perform();
    }
  }
}
