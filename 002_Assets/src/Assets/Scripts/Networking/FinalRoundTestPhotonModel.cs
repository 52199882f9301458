/*
 * Connects to Photon on Start with the device's unique identifier as user ID. When the master
 * server is reached, it creates the room TestRoomName, whose custom properties name the local user
 * as "Host" and set the host state to waiting for players. Entering the room fires OnRoomJoined.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Meldaren.Data;
using Meldaren;
using Meldaren.Controllers;
using System;
using ExitGames.Client.Photon;

public class FinalRoundTestPhotonModel : MonoBehaviourPunCallbacks
{   
    public string MasterServerName = "Test";
    public String TestRoomName = "FinalRound";
    public Action OnRoomJoined;
    /// <summary>
    /// PlayerTtl -1 holds a dropped player's slot without limit, EmptyRoomTtl 0 ends the room once
    /// nobody is left, and CleanupCacheOnLeave false retains cached events of players who leave.
    /// </summary>
    RoomOptions roomOptions = new RoomOptions { PublishUserId = true,MaxPlayers = 24, IsVisible = true, PlayerTtl = -1, EmptyRoomTtl = 0, IsOpen = true, CleanupCacheOnLeave = false};
    public void Start()
    {
        PhotonNetwork.AuthValues = new AuthenticationValues();
        PhotonNetwork.AuthValues.UserId = SystemInfo.deviceUniqueIdentifier;
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnectedToMaster()
    {
        base.OnConnectedToMaster();
        Debug.Log("CreateRoom " + TestRoomName);
        roomOptions.CustomRoomProperties = new Hashtable() { { "Host", PhotonNetwork.LocalPlayer.UserId }, { PhotonData.hostStateKey, "WaitingForPlayers" } };
        PhotonNetwork.CreateRoom(TestRoomName, roomOptions);
        // Value in milliseconds: the connection survives up to a minute with the app in the
        // background.
        PhotonNetwork.KeepAliveInBackground = 60000f;
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log("Joined room");
        OnRoomJoined?.Invoke();
    }
 

}
