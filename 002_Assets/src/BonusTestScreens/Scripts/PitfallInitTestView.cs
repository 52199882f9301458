/*
 * Test screen for the pitfall bonus. The room-joined event from the test network model initializes
 * the pitfall model with its config. The model's OnInitialized event then performs the segue into
 * the game.
 */
using Meldaren.BonusFramework;
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;

public class PitfallInitTestView : UIView
{
    public PitfallModel BonusModel;
    public BonusTestPhotonModel BonusTestPhotonModel;
    public UISegue SegueToBonusGame;
    public PitfallConfig PitfallConfig;
    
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
        // Host status and player id both depend on Application.isEditor: the editor hosts with id
        // 1000, and builds join with id 1.
        BonusModel.InitBonus(PitfallConfig, isHost: Application.isEditor, playerId: Application.isEditor ? 1000 : 1);
    }

    private void Initialized()
    {
        SegueToBonusGame.Perform();
    }
}
