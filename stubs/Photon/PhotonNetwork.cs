// Stand-in for Photon PUN's PhotonNetwork and RpcTarget: the static face of the client of the relay in
// stubs/Servers/Photon (connect, rooms, players, master client, RPC routing, buffered-RPC removal, callback targets).
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer
    }

    public static class PhotonNetwork
    {
        public static AuthenticationValues AuthValues { get; set; }

        public static string NickName
        {
            get => PhotonClient.NickName;
            set { PhotonClient.NickName = value; PhotonClient.LocalPlayer.NickName = value; }
        }

        // How long (seconds) the connection is kept while the app is in the background; kept as a setting only.
        public static float KeepAliveInBackground { get; set; } = 60f;

        public static bool IsMessageQueueRunning
        {
            get => PhotonClient.IsMessageQueueRunning;
            set => PhotonClient.IsMessageQueueRunning = value;
        }

        public static bool IsConnected => PhotonClient.IsConnected;
        public static bool IsConnectedAndReady => PhotonClient.IsReady && PhotonClient.State != ClientState.Joining && PhotonClient.State != ClientState.Leaving;
        public static ClientState NetworkClientState => PhotonClient.State;
        public static bool InRoom => PhotonClient.Room != null;
        public static Room CurrentRoom => PhotonClient.Room;
        public static Player LocalPlayer => PhotonClient.LocalPlayer;

        public static Player[] PlayerList =>
            PhotonClient.Room == null ? new Player[0] : PhotonClient.Room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

        public static Player[] PlayerListOthers => PlayerList.Where(p => !p.IsLocal).ToArray();

        public static Player MasterClient => PhotonClient.Room?.GetPlayer(PhotonClient.Room.MasterClientId);

        public static bool IsMasterClient => PhotonClient.Room != null && PhotonClient.Room.MasterClientId == LocalPlayer.ActorNumber;

        // Server time in seconds, and in milliseconds, as the relay counts it.
        public static double Time => PhotonClient.ServerTimeMs / 1000.0;
        public static int ServerTimestamp => (int)(long)PhotonClient.ServerTimeMs;

        public static bool ConnectUsingSettings() => PhotonClient.Connect(null);

        public static bool Reconnect() => PhotonClient.Connect(null);

        public static bool ReconnectAndRejoin() => PhotonClient.ReconnectAndRejoin();

        public static void Disconnect() => PhotonClient.Close(DisconnectCause.DisconnectByClientLogic);

        /// <summary>
        /// This stub ignores the lobby and the expected users; PUN sends both with the create
        /// request.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
            => PhotonClient.Create(roomName, roomOptions);

        /// <summary>
        /// This stub ignores the expected users; PUN sends them with the join request.
        /// </summary>
        public static bool JoinRoom(string roomName, string[] expectedUsers = null) => PhotonClient.Join(0, roomName, null);

        /// <summary>
        /// This stub ignores the lobby and the expected users; PUN sends both with the request.
        /// </summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
            => PhotonClient.Join(1, roomName, roomOptions);

        public static bool RejoinRoom(string roomName) => PhotonClient.Join(2, roomName, null);

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (PhotonClient.Room == null)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room.");
                return false;
            }
            return PhotonClient.Leave(becomeInactive);
        }

        // Only the current master client may hand the role to another player.
        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (!IsMasterClient) return false;
            return PhotonClient.SetMaster(masterClientPlayer);
        }

        // Drops buffered RPCs on the relay: of one view (0 = any), of one method (null = any), sent by given actors (null = any).
        public static void RemoveBufferedRPCs(int viewId = 0, string methodName = null, int[] callersActorNumbers = null)
        {
            if (PhotonClient.Room == null) return;
            PhotonClient.RemoveBuffered(viewId, methodName, callersActorNumbers);
        }

        public static void AddCallbackTarget(object target)
        {
            if (!PhotonClient.Targets.Contains(target)) PhotonClient.Targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => PhotonClient.Targets.Remove(target);

        // As PUN: All/AllBuffered/MasterClient-when-master/the local player run here at once, the rest goes via the relay.
        internal static void RPC(PhotonView view, string methodName, RpcTarget target, Player player, object[] parameters)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                Debug.LogError("RPC method name cannot be null or empty.");
                return;
            }
            if (!IsConnected)
            {
                Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
                return;
            }
            if (PhotonClient.Room == null)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
                return;
            }
            int viewId = view.ViewID;
            bool runHere = false;
            if (player != null)
            {
                if (player.ActorNumber == LocalPlayer.ActorNumber) runHere = true;
                else PhotonClient.SendRpc(viewId, methodName, PhotonWire.ToActor, player.ActorNumber, false, parameters);
            }
            else switch (target)
            {
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    PhotonClient.SendRpc(viewId, methodName, PhotonWire.ToOthers, 0, target == RpcTarget.AllBuffered, parameters);
                    runHere = true;
                    break;
                case RpcTarget.Others:
                case RpcTarget.OthersBuffered:
                    PhotonClient.SendRpc(viewId, methodName, PhotonWire.ToOthers, 0, target == RpcTarget.OthersBuffered, parameters);
                    break;
                case RpcTarget.MasterClient:
                    if (IsMasterClient) runHere = true;
                    else PhotonClient.SendRpc(viewId, methodName, PhotonWire.ToMaster, 0, false, parameters);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    PhotonClient.SendRpc(viewId, methodName, PhotonWire.ToAll, 0, target == RpcTarget.AllBufferedViaServer, parameters);
                    break;
            }
            if (runHere) view.ExecuteRpc(methodName, parameters ?? new object[0], new PhotonMessageInfo(LocalPlayer, ServerTimestamp, view));
        }
    }
}
