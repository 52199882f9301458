/*
 * Test screen for the points grab bonus. Once the test room is joined, it initializes the bonus
 * model. When the model raises OnInitialized, it performs the segue into the bonus game.
 */
using Meldaren.BonusFramework;
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;

public class GrabBucksInitTestView : UIView
{
    public PointsGrabModel BonusModel;
    public BonusTestPhotonModel BonusTestPhotonModel;
    public UISegue SegueToBonusGame;
    public PointsGrabConfig QuizBombConfig;
    
    override public void ViewAppeared()
    {
        base.ViewAppeared();

        this.BonusTestPhotonModel.OnRoomJoined += RoomJoined;
        BonusModel.OnInitialized += Initialized;
    }

    override public void ViewWillDissappear()
    {
        base.ViewWillDissappear();
        this.BonusTestPhotonModel.OnRoomJoined -= RoomJoined;
        BonusModel.OnInitialized -= Initialized;
    }

    private void RoomJoined()
    {
        // In the editor this client initializes as host with player id 1000; in a build it joins
        // as non-host with id 1.
        BonusModel.InitBonus(QuizBombConfig, isHost: Application.isEditor, playerId: Application.isEditor ? 1000 : 1);
    }

    private void Initialized()
    {
        SegueToBonusGame.Perform();
    }
}
