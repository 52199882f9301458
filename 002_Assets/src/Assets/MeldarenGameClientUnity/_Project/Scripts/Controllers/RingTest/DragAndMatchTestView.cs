/*
 * Waits for the room-joined event from RingTestPhotonModel, then starts the drag-and-match ring
 * model, and moves to the ring question once that model reports it is initialized. The handlers
 * are attached only between ViewAppeared and ViewWillDissappear.
 */
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

public class DragAndMatchTestView : UIView
{
	public RingDragAndMatchModel RingModel;
	public RingTestPhotonModel RingTestPhotonModel;
	public UISegue SegueToRingQuestion;
	public RingDragAndMatchConfig RingDragAndMatchConfig;

	public override void ViewAppeared()
	{
		base.ViewAppeared();

		RingTestPhotonModel.OnRoomJoined += RoomJoined;
		RingModel.OnInitialized += Initialized;
	}

	public override void ViewWillDissappear()
	{
		base.ViewWillDissappear();
		RingTestPhotonModel.OnRoomJoined -= RoomJoined;
		RingModel.OnInitialized -= Initialized;
	}

	private void RoomJoined()
	{
		// In the Unity Editor the model receives true and 1000; in a player build it receives
		// false and 1.
		RingModel.InitBonus(RingDragAndMatchConfig, Application.isEditor, Application.isEditor ? 1000 : 1);
	}

	private void Initialized()
	{
		SegueToRingQuestion.Perform();
	}
}
