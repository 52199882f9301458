/*
 * Test screen that initialises the final round with the assigned config once the test room is
 * joined, then segues to the final round when the model reports it is initialised. Handlers are
 * attached when the view appears and removed before it disappears.
 */
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;

public class FinalRoundTestView : UIView
{
    public FinalRoundModel FinalRoundModel;
    public FinalRoundTestPhotonModel FinalRoundTestPhotonModel;
    public UISegue SegueToFinalRound;

    public FinalRoundConfigs FinalRoundConfig;

    public override void ViewAppeared()
    {
        base.ViewAppeared();
        
        FinalRoundTestPhotonModel.OnRoomJoined += RoomJoined;

        FinalRoundModel.OnInitialized += Initialized;
    }

    public override void ViewWillDissappear()
    {
        base.ViewWillDissappear();
        
        FinalRoundTestPhotonModel.OnRoomJoined -= RoomJoined;
        
        FinalRoundModel.OnInitialized -= Initialized;
    }

    private void RoomJoined()
    {
        // In the editor, the second argument is true and the third is 1000; elsewhere they are
        // false and 1.
        FinalRoundModel.InitFinalRound(FinalRoundConfig, Application.isEditor ,Application.isEditor ? 1000 : 1);
    }

    private void Initialized()
    {
        SegueToFinalRound.Perform();
    }
}
