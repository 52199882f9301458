// Stand-in for Photon Realtime's LoadBalancingClient and PUN's PhotonHandler: the TCP connection to the relay
// (setting PHOTON_SERVER, default 127.0.0.1:5055). Frames are read on a socket thread, queued, and applied on the
// player loop by a hidden MonoBehaviour's Update, which then calls the callback targets as PUN does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Photon.Realtime
{
    internal class PhotonHandler : MonoBehaviour
    {
        void Update() => PhotonClient.Dispatch();

        void OnApplicationQuit() => PhotonClient.Close(DisconnectCause.ApplicationQuit);
    }

    internal static class PhotonClient
    {
        internal static ClientState State = ClientState.PeerCreated;
        internal static Room Room;
        internal static Player LocalPlayer = new Player(-1, null, "", true);
        internal static string NickName = "";
        internal static bool IsMessageQueueRunning = true;
        internal static readonly List<object> Targets = new List<object>();

        static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        static readonly object sendLock = new object();
        static TcpClient tcp;
        static Stream stream;
        static int generation;
        static DisconnectCause closeCause = DisconnectCause.None;
        static string rejoinAfterConnect;
        static string lastRoomName;
        static long serverMsAtWelcome;
        static Stopwatch sinceWelcome;
        static PhotonHandler handler;

        internal static bool IsConnected => tcp != null && stream != null;
        internal static bool IsReady => tcp != null && sinceWelcome != null && State != ClientState.Disconnecting;
        internal static double ServerTimeMs => sinceWelcome == null ? 0 : serverMsAtWelcome + sinceWelcome.ElapsedMilliseconds;

        internal static bool Connect(string rejoinRoom)
        {
            if (tcp != null)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + State);
                return false;
            }
            if (handler == null)
            {
                var go = new GameObject("PhotonMono");
                UnityEngine.Object.DontDestroyOnLoad(go);
                handler = go.AddComponent<PhotonHandler>();
            }
            if (PhotonNetwork.AuthValues == null) PhotonNetwork.AuthValues = new AuthenticationValues();
            if (string.IsNullOrEmpty(PhotonNetwork.AuthValues.UserId)) PhotonNetwork.AuthValues.UserId = SystemInfo.deviceUniqueIdentifier;
            LocalPlayer = new Player(-1, PhotonNetwork.AuthValues.UserId, NickName, true);
            rejoinAfterConnect = rejoinRoom;
            closeCause = DisconnectCause.None;
            sinceWelcome = null;
            State = ClientState.ConnectingToMasterServer;
            int gen = ++generation;
            string endpoint = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            if (string.IsNullOrEmpty(endpoint)) endpoint = "127.0.0.1:5055";
            string[] parts = endpoint.Split(':');
            var client = new TcpClient { NoDelay = true };
            tcp = client;
            string userId = LocalPlayer.UserId, nick = NickName ?? "";
            new Thread(() => Run(client, parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 5055, gen, userId, nick))
                { IsBackground = true, Name = "Photon socket" }.Start();
            return true;
        }

        static void Run(TcpClient client, string host, int port, int gen, string userId, string nick)
        {
            try
            {
                client.Connect(host, port);
                lock (sendLock)
                {
                    if (gen != generation) return;
                    stream = client.GetStream();
                }
                Send(w => { w.Write(PhotonWire.OpHello); w.Write(userId); w.Write(nick); });
            }
            catch (Exception e)
            {
                Debug.LogWarning("Photon: cannot connect to " + host + ":" + port + ": " + e.Message);
                Post(gen, () => Disconnected(closeCause != DisconnectCause.None ? closeCause : DisconnectCause.ExceptionOnConnect));
                return;
            }
            DisconnectCause cause = DisconnectCause.DisconnectByServerLogic;
            try
            {
                var reader = new BinaryReader(client.GetStream(), Encoding.UTF8);
                while (true)
                {
                    int length = reader.ReadInt32();
                    byte[] payload = reader.ReadBytes(length);
                    if (payload.Length < length) break;
                    Post(gen, Read(new BinaryReader(new MemoryStream(payload), Encoding.UTF8)));
                }
            }
            catch (EndOfStreamException) { }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                cause = DisconnectCause.Exception;
            }
            Post(gen, () => Disconnected(closeCause != DisconnectCause.None ? closeCause : cause));
        }

        static void Post(int gen, Action action) => inbox.Enqueue(() => { if (gen == generation) action(); });

        // Runs on the player loop (PhotonHandler.Update).
        internal static void Dispatch()
        {
            while (IsMessageQueueRunning && inbox.TryDequeue(out Action action)) action();
        }

        // Decodes a frame on the socket thread into the work the player loop does with it.
        static Action Read(BinaryReader r)
        {
            byte ev = r.ReadByte();
            switch (ev)
            {
                case PhotonWire.EvWelcome:
                {
                    long ms = r.ReadInt64();
                    return () => Welcome(ms);
                }
                case PhotonWire.EvJoined:
                {
                    bool created = r.ReadBoolean();
                    var room = new Room { Name = r.ReadString() };
                    int me = r.ReadInt32();
                    room.MasterClientId = r.ReadInt32();
                    room.MaxPlayers = r.ReadInt32();
                    room.PlayerTtl = r.ReadInt32();
                    room.EmptyRoomTtl = r.ReadInt32();
                    ((RoomInfo)room).IsOpen = r.ReadBoolean();
                    ((RoomInfo)room).IsVisible = r.ReadBoolean();
                    int n = r.ReadInt32();
                    var players = new List<Player>();
                    for (int i = 0; i < n; i++)
                    {
                        var p = new Player(r.ReadInt32(), null, null, false);
                        string userId = r.ReadString();
                        p.UserId = userId.Length == 0 ? null : userId;
                        p.NickName = r.ReadString();
                        p.IsInactive = r.ReadBoolean();
                        players.Add(p);
                    }
                    Hashtable props = PhotonWire.ReadProps(r);
                    return () => Joined(created, room, me, players, props);
                }
                case PhotonWire.EvOpFailed:
                {
                    byte op = r.ReadByte();
                    short code = r.ReadInt16();
                    string message = r.ReadString();
                    return () => OpFailed(op, code, message);
                }
                case PhotonWire.EvLeft:
                    return Left;
                case PhotonWire.EvPlayerJoined:
                {
                    int actor = r.ReadInt32();
                    string userId = r.ReadString(), nick = r.ReadString();
                    return () => PlayerJoined(actor, userId.Length == 0 ? null : userId, nick);
                }
                case PhotonWire.EvPlayerLeft:
                {
                    int actor = r.ReadInt32();
                    bool inactive = r.ReadBoolean();
                    return () => PlayerLeft(actor, inactive);
                }
                case PhotonWire.EvMaster:
                {
                    int actor = r.ReadInt32();
                    return () => MasterSwitched(actor);
                }
                case PhotonWire.EvProps:
                {
                    Hashtable changed = PhotonWire.ReadProps(r);
                    return () => PropertiesChanged(changed);
                }
                case PhotonWire.EvRpc:
                {
                    int sender = r.ReadInt32(), viewId = r.ReadInt32();
                    string method = r.ReadString();
                    int timestamp = r.ReadInt32();
                    object[] args = PhotonWire.DecodeArgs(r.ReadBytes(r.ReadInt32()));
                    return () => RpcReceived(sender, viewId, method, timestamp, args);
                }
                case PhotonWire.EvRoomFlags:
                {
                    bool isOpen = r.ReadBoolean(), isVisible = r.ReadBoolean();
                    return () =>
                    {
                        if (Room == null) return;
                        ((RoomInfo)Room).IsOpen = isOpen;
                        ((RoomInfo)Room).IsVisible = isVisible;
                    };
                }
                default:
                    throw new InvalidDataException("Unknown Photon relay event " + ev);
            }
        }

        static void Welcome(long serverMs)
        {
            serverMsAtWelcome = serverMs;
            sinceWelcome = Stopwatch.StartNew();
            State = ClientState.ConnectedToMasterServer;
            Call<IConnectionCallbacks>(t => t.OnConnected());
            if (rejoinAfterConnect != null)
            {
                string name = rejoinAfterConnect;
                rejoinAfterConnect = null;
                Join(2, name, null);
                return;
            }
            Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
        }

        static void Joined(bool created, Room room, int me, List<Player> players, Hashtable props)
        {
            foreach (Player p in players)
            {
                Player player = p.ActorNumber == me ? LocalPlayer : p;
                if (player == LocalPlayer) { LocalPlayer.ActorNumber = me; LocalPlayer.IsInactive = false; }
                room.Players[player.ActorNumber] = player;
            }
            foreach (KeyValuePair<object, object> kv in props) room.CustomProperties[kv.Key] = kv.Value;
            Room = room;
            lastRoomName = room.Name;
            State = ClientState.Joined;
            if (created) Call<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            Call<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        static void OpFailed(byte op, short code, string message)
        {
            State = ClientState.ConnectedToMasterServer;
            Debug.LogWarning("Photon: " + (op == PhotonWire.OpCreate ? "CreateRoom" : "JoinRoom") + " failed (" + code + "): " + message);
            if (op == PhotonWire.OpCreate) Call<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(code, message));
            else Call<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, message));
        }

        // As in PUN, leaving a room brings the client back to the master server: OnLeftRoom, then OnConnectedToMaster.
        static void Left()
        {
            LeaveLocally();
            State = ClientState.ConnectedToMasterServer;
            Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
            Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
        }

        static void LeaveLocally()
        {
            Room = null;
            LocalPlayer.ActorNumber = -1;
        }

        static void PlayerJoined(int actor, string userId, string nick)
        {
            if (Room == null) return;
            Player player = Room.GetPlayer(actor);
            if (player == null) Room.Players[actor] = player = new Player(actor, userId, nick, false);
            player.IsInactive = false;
            player.NickName = nick;
            Call<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
        }

        static void PlayerLeft(int actor, bool inactive)
        {
            Player player = Room?.GetPlayer(actor);
            if (player == null) return;
            if (inactive) player.IsInactive = true;
            else Room.Players.Remove(actor);
            Call<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(player));
        }

        static void MasterSwitched(int actor)
        {
            if (Room == null) return;
            Room.MasterClientId = actor;
            Player master = Room.GetPlayer(actor);
            Call<IInRoomCallbacks>(t => t.OnMasterClientSwitched(master));
        }

        static void PropertiesChanged(Hashtable changed)
        {
            if (Room == null) return;
            foreach (KeyValuePair<object, object> kv in changed) Room.CustomProperties[kv.Key] = kv.Value;
            Call<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
        }

        static void RpcReceived(int sender, int viewId, string method, int timestamp, object[] args)
        {
            if (Room == null) return;
            PhotonView view = PhotonView.Find(viewId);
            if (view == null)
            {
                Debug.LogWarning("Received RPC \"" + method + "\" for viewID " + viewId + " but this PhotonView does not exist!");
                return;
            }
            Player from = Room.GetPlayer(sender) ?? new Player(sender, null, null, false);
            view.ExecuteRpc(method, args, new PhotonMessageInfo(from, timestamp, view));
        }

        // As in PUN, a client that was in a room hears OnLeftRoom before OnDisconnected.
        static void Disconnected(DisconnectCause cause)
        {
            bool wasInRoom = Room != null;
            tcp = null;
            lock (sendLock) stream = null;
            sinceWelcome = null;
            LeaveLocally();
            State = ClientState.Disconnected;
            if (wasInRoom) Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
            Call<IConnectionCallbacks>(t => t.OnDisconnected(cause));
        }

        // Callback targets are called on the player loop, each in turn; one that throws does not stop the others.
        internal static void Call<T>(Action<T> callback) where T : class
        {
            foreach (object target in Targets.ToArray())
            {
                if (!(target is T t)) continue;
                if (target is UnityEngine.Object o && o == null) continue;
                try { callback(t); }
                catch (Exception e) { Debug.LogError(e.ToString()); }
            }
        }

        /// <summary>
        /// The frame goes out at once on the calling thread, whereas PUN queues operations and
        /// sends them from its handler at the send rate.
        /// </summary>
        internal static bool Send(Action<BinaryWriter> write)
        {
            byte[] frame = PhotonWire.Frame(write);
            lock (sendLock)
            {
                if (stream == null) return false;
                try { stream.Write(frame, 0, frame.Length); return true; }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { return false; }
            }
        }

        internal static void Close(DisconnectCause cause)
        {
            if (tcp == null || State == ClientState.Disconnecting) return;
            closeCause = cause;
            State = ClientState.Disconnecting;
            tcp.Close();
        }

        static bool CanMatchmake(string operation)
        {
            if (IsReady && State == ClientState.ConnectedToMasterServer && Room == null) return true;
            Debug.LogError(operation + " failed. Client is in state " + State + "; it must be connected to the master server and not in a room.");
            return false;
        }

        internal static bool Create(string name, RoomOptions options)
        {
            if (!CanMatchmake("CreateRoom")) return false;
            State = ClientState.Joining;
            return Send(w => { w.Write(PhotonWire.OpCreate); w.Write(name ?? Guid.NewGuid().ToString()); PhotonWire.WriteOptions(w, options); });
        }

        // mode: 0 join, 1 join or create, 2 rejoin.
        internal static bool Join(byte mode, string name, RoomOptions options)
        {
            if (!CanMatchmake(mode == 2 ? "RejoinRoom" : "JoinRoom")) return false;
            State = ClientState.Joining;
            return Send(w => { w.Write(PhotonWire.OpJoin); w.Write(mode); w.Write(name ?? ""); PhotonWire.WriteOptions(w, options); });
        }

        internal static bool Leave(bool becomeInactive)
        {
            if (Room == null) return false;
            State = ClientState.Leaving;
            return Send(w => { w.Write(PhotonWire.OpLeave); w.Write(becomeInactive); });
        }

        internal static bool ReconnectAndRejoin()
        {
            if (lastRoomName == null) return false;
            return Connect(lastRoomName);
        }

        internal static bool SetProperties(Hashtable props)
        {
            return Send(w => { w.Write(PhotonWire.OpSetProps); PhotonWire.WriteProps(w, props); });
        }

        internal static void SetRoomFlags(bool isOpen, bool isVisible)
        {
            if (Room == null) return;
            Send(w => { w.Write(PhotonWire.OpRoomFlags); w.Write(isOpen); w.Write(isVisible); });
        }

        internal static bool SetMaster(Player player)
        {
            if (Room == null || player == null) return false;
            return Send(w => { w.Write(PhotonWire.OpSetMaster); w.Write(player.ActorNumber); });
        }

        internal static void SendRpc(int viewId, string method, byte to, int targetActor, bool buffered, object[] args)
        {
            byte[] blob = PhotonWire.EncodeArgs(args);
            Send(w =>
            {
                w.Write(PhotonWire.OpRpc); w.Write(viewId); w.Write(method); w.Write(to); w.Write(targetActor); w.Write(buffered);
                w.Write(blob.Length); w.Write(blob);
            });
        }

        internal static void RemoveBuffered(int viewId, string method, int[] callers)
        {
            Send(w =>
            {
                w.Write(PhotonWire.OpRemoveBuffered); w.Write(viewId); w.Write(method ?? "");
                w.Write(callers == null ? 0 : callers.Length);
                if (callers != null) foreach (int c in callers) w.Write(c);
            });
        }
    }
}
