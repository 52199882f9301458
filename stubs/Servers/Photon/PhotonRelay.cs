// Stand-in for Photon's cloud (the game server PUN talks to): a relay on 127.0.0.1 that holds rooms by name with
// their players (by UserId, PlayerTtl keeping a leaver rejoinable), the master client, the room's custom properties
// and its ordered buffered RPCs, relays RPCs to their targets and tells each client of joins, leaves, property and
// master changes. The wire format is written out again, small, in stubs/Photon/PhotonWire.cs (the client side):
// a frame is an int32 length and a payload whose first byte is the op code; RPC arguments and property values are
// opaque byte blobs here, encoded and decoded by the client only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers.Photon
{
    public static class PhotonRelay
    {
        // client -> relay
        const byte OpHello = 1, OpCreate = 2, OpJoin = 3, OpLeave = 4, OpSetProps = 5, OpRpc = 6, OpRemoveBuffered = 7,
            OpSetMaster = 8, OpRoomFlags = 9;
        // relay -> client
        const byte EvWelcome = 101, EvJoined = 102, EvOpFailed = 103, EvLeft = 104, EvPlayerJoined = 105,
            EvPlayerLeft = 106, EvMaster = 107, EvProps = 108, EvRpc = 109, EvRoomFlags = 110;
        // RPC delivery modes
        const byte ToOthers = 0, ToAll = 1, ToMaster = 2, ToActor = 3;
        // Photon error codes
        const short GameFull = 32765, GameClosed = 32764, GameIdAlreadyExists = 32766, GameDoesNotExist = 32758,
            JoinFailedFoundActiveJoiner = 32746, JoinFailedWithRejoinerNotFound = 32748, OperationNotAllowedInCurrentState = -3;

        static readonly object gate = new object();
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static TcpListener listener;

        class Client
        {
            public TcpClient Tcp;
            public Stream Stream;
            public readonly object SendLock = new object();
            public string UserId = "";
            public string NickName = "";
            public Room Room;
            public Actor Actor;
        }

        class Actor
        {
            public int Number;
            public string UserId;
            public string NickName;
            public Client Client;      // null while inactive
            public long InactiveSince;
            public bool Active => Client != null;
        }

        class Buffered
        {
            public int Sender, ViewId, Timestamp;
            public string Method;
            public byte[] Args;
        }

        class Room
        {
            public string Name;
            public int MaxPlayers, PlayerTtl, EmptyRoomTtl;
            public bool IsOpen, IsVisible, PublishUserId, CleanupCacheOnLeave;
            public int NextActor = 1, Master;
            public long EmptySince = -1;
            public readonly List<Actor> Actors = new List<Actor>();
            public readonly List<KeyValuePair<string, byte[]>> Props = new List<KeyValuePair<string, byte[]>>();
            public readonly List<Buffered> Buffer = new List<Buffered>();
            public IEnumerable<Actor> ActiveActors => Actors.Where(a => a.Active);
        }

        /// <summary>
        /// The relay is one TCP endpoint that is both the way in and the game server, unlike Photon
        /// Cloud, which routes a client through a name server and a master server before it reaches
        /// a game server.
        /// </summary>
        public static void Start(string endpoint)
        {
            string[] parts = (endpoint ?? "127.0.0.1:5055").Split(':');
            IPAddress address = IPAddress.Parse(parts[0]);
            int port = parts.Length > 1 ? int.Parse(parts[1]) : 5055;
            listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("Photon relay listening on " + address + ":" + port);
            new Thread(AcceptLoop) { IsBackground = true, Name = "PhotonRelay.Accept" }.Start();
            new Thread(SweepLoop) { IsBackground = true, Name = "PhotonRelay.Sweep" }.Start();
        }

        static int Now => (int)clock.ElapsedMilliseconds;

        static void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                var client = new Client { Tcp = tcp, Stream = tcp.GetStream() };
                new Thread(() => ReadLoop(client)) { IsBackground = true, Name = "PhotonRelay.Client" }.Start();
            }
        }

        static void ReadLoop(Client client)
        {
            try
            {
                var reader = new BinaryReader(client.Stream, Encoding.UTF8);
                while (true)
                {
                    int length = reader.ReadInt32();
                    byte[] payload = reader.ReadBytes(length);
                    if (payload.Length < length) break;
                    var r = new BinaryReader(new MemoryStream(payload), Encoding.UTF8);
                    lock (gate) Handle(client, r.ReadByte(), r);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (gate) LeaveRoom(client, true, false);
            client.Tcp.Close();
        }

        static void Handle(Client c, byte op, BinaryReader r)
        {
            switch (op)
            {
                // The UserId is taken as sent, with no app id or authentication check, and an
                // empty one stays empty. Photon assigns a unique UserId when none is given; here
                // every client without one shares the empty id, so a second such client in a room
                // fails as an already active joiner.
                case OpHello:
                    c.UserId = r.ReadString();
                    c.NickName = r.ReadString();
                    Send(c, w => { w.Write(EvWelcome); w.Write((long)Now); });
                    break;
                case OpCreate:
                {
                    string name = r.ReadString();
                    Room options = ReadOptions(r, name);
                    if (c.Room != null) { Fail(c, op, OperationNotAllowedInCurrentState, "Already in a room."); break; }
                    if (rooms.ContainsKey(name)) { Fail(c, op, GameIdAlreadyExists, "A game with the name " + name + " already exists."); break; }
                    rooms[name] = options;
                    Enter(c, options, true);
                    break;
                }
                case OpJoin:
                {
                    byte mode = r.ReadByte(); // 0 join, 1 join or create, 2 rejoin
                    string name = r.ReadString();
                    Room options = ReadOptions(r, name);
                    if (c.Room != null) { Fail(c, op, OperationNotAllowedInCurrentState, "Already in a room."); break; }
                    if (!rooms.TryGetValue(name, out Room room))
                    {
                        if (mode == 1) { rooms[name] = options; Enter(c, options, true); }
                        else Fail(c, op, GameDoesNotExist, "Game " + name + " does not exist.");
                        break;
                    }
                    Actor known = room.Actors.FirstOrDefault(a => a.UserId == c.UserId);
                    if (known != null && known.Active) { Fail(c, op, JoinFailedFoundActiveJoiner, "User " + c.UserId + " is already active in " + name + "."); break; }
                    if (known == null && mode == 2) { Fail(c, op, JoinFailedWithRejoinerNotFound, "User " + c.UserId + " was not in " + name + "."); break; }
                    if (known == null && !room.IsOpen) { Fail(c, op, GameClosed, "Game " + name + " is closed."); break; }
                    if (known == null && room.MaxPlayers > 0 && room.Actors.Count >= room.MaxPlayers) { Fail(c, op, GameFull, "Game " + name + " is full."); break; }
                    Enter(c, room, false);
                    break;
                }
                case OpLeave:
                {
                    bool becomeInactive = r.ReadBoolean();
                    LeaveRoom(c, becomeInactive, true);
                    break;
                }
                // Only room properties are kept, and every change is applied as sent. Photon also
                // keeps per-player properties and can make a change conditional on expected
                // values.
                case OpSetProps:
                {
                    var changed = ReadProps(r);
                    if (c.Room == null) break;
                    foreach (var kv in changed)
                    {
                        int i = c.Room.Props.FindIndex(p => p.Key == kv.Key);
                        if (i >= 0) c.Room.Props[i] = kv; else c.Room.Props.Add(kv);
                    }
                    foreach (Actor a in c.Room.ActiveActors.ToList())
                        Send(a.Client, w => { w.Write(EvProps); WriteProps(w, changed); });
                    break;
                }
                case OpRpc:
                {
                    int viewId = r.ReadInt32();
                    string method = r.ReadString();
                    byte to = r.ReadByte();
                    int targetActor = r.ReadInt32();
                    bool buffered = r.ReadBoolean();
                    byte[] args = r.ReadBytes(r.ReadInt32());
                    Room room = c.Room;
                    if (room == null) break;
                    var rpc = new Buffered { Sender = c.Actor.Number, ViewId = viewId, Method = method, Args = args, Timestamp = Now };
                    if (buffered) room.Buffer.Add(rpc);
                    foreach (Actor a in room.ActiveActors.ToList())
                    {
                        bool deliver = to == ToAll || (to == ToOthers && a != c.Actor) || (to == ToMaster && a.Number == room.Master)
                            || (to == ToActor && a.Number == targetActor);
                        if (deliver) SendRpc(a.Client, rpc);
                    }
                    break;
                }
                case OpRemoveBuffered:
                {
                    int viewId = r.ReadInt32();
                    string method = r.ReadString();
                    int n = r.ReadInt32();
                    var callers = new HashSet<int>();
                    for (int i = 0; i < n; i++) callers.Add(r.ReadInt32());
                    c.Room?.Buffer.RemoveAll(b => (viewId == 0 || b.ViewId == viewId) && (method.Length == 0 || b.Method == method)
                        && (callers.Count == 0 || callers.Contains(b.Sender)));
                    break;
                }
                case OpSetMaster:
                {
                    int actor = r.ReadInt32();
                    Room room = c.Room;
                    if (room == null || !room.ActiveActors.Any(a => a.Number == actor)) break;
                    SetMaster(room, actor);
                    break;
                }
                case OpRoomFlags:
                {
                    bool isOpen = r.ReadBoolean(), isVisible = r.ReadBoolean();
                    Room room = c.Room;
                    if (room == null) break;
                    room.IsOpen = isOpen;
                    // IsVisible is only stored and echoed to the room's clients. This relay has no
                    // lobby or room list, so the flag hides nothing, unlike Photon, which leaves
                    // invisible rooms out of its lobby listings.
                    room.IsVisible = isVisible;
                    foreach (Actor a in room.ActiveActors.ToList())
                        Send(a.Client, w => { w.Write(EvRoomFlags); w.Write(isOpen); w.Write(isVisible); });
                    break;
                }
            }
        }

        static Room ReadOptions(BinaryReader r, string name)
        {
            var room = new Room
            {
                Name = name, MaxPlayers = r.ReadInt32(), PlayerTtl = r.ReadInt32(), EmptyRoomTtl = r.ReadInt32(),
                IsOpen = r.ReadBoolean(), IsVisible = r.ReadBoolean(), PublishUserId = r.ReadBoolean(), CleanupCacheOnLeave = r.ReadBoolean()
            };
            room.Props.AddRange(ReadProps(r));
            return room;
        }

        static List<KeyValuePair<string, byte[]>> ReadProps(BinaryReader r)
        {
            int n = r.ReadInt32();
            var list = new List<KeyValuePair<string, byte[]>>();
            for (int i = 0; i < n; i++)
            {
                string key = r.ReadString();
                list.Add(new KeyValuePair<string, byte[]>(key, r.ReadBytes(r.ReadInt32())));
            }
            return list;
        }

        static void WriteProps(BinaryWriter w, List<KeyValuePair<string, byte[]>> props)
        {
            w.Write(props.Count);
            foreach (var kv in props) { w.Write(kv.Key); w.Write(kv.Value.Length); w.Write(kv.Value); }
        }

        // A user enters a room: a new actor, or its inactive actor comes back with its number.
        static void Enter(Client c, Room room, bool created)
        {
            Actor actor = room.Actors.FirstOrDefault(a => a.UserId == c.UserId);
            if (actor == null)
            {
                actor = new Actor { Number = room.NextActor++, UserId = c.UserId };
                room.Actors.Add(actor);
            }
            actor.Client = c;
            actor.NickName = c.NickName;
            c.Room = room;
            c.Actor = actor;
            room.EmptySince = -1;
            if (!room.ActiveActors.Any(a => a.Number == room.Master)) room.Master = actor.Number;
            Send(c, w =>
            {
                w.Write(EvJoined); w.Write(created); w.Write(room.Name); w.Write(actor.Number); w.Write(room.Master);
                w.Write(room.MaxPlayers); w.Write(room.PlayerTtl); w.Write(room.EmptyRoomTtl); w.Write(room.IsOpen); w.Write(room.IsVisible);
                w.Write(room.Actors.Count);
                foreach (Actor a in room.Actors)
                {
                    w.Write(a.Number); w.Write(a == actor || room.PublishUserId ? a.UserId : ""); w.Write(a.NickName ?? ""); w.Write(!a.Active);
                }
                WriteProps(w, room.Props);
            });
            foreach (Actor other in room.ActiveActors.Where(a => a != actor).ToList())
                Send(other.Client, w => { w.Write(EvPlayerJoined); w.Write(actor.Number); w.Write(room.PublishUserId ? actor.UserId : ""); w.Write(actor.NickName ?? ""); });
            foreach (Buffered rpc in room.Buffer.ToList()) SendRpc(c, rpc);
            Console.WriteLine("Photon relay: " + c.UserId + " " + (created ? "created" : "joined") + " room " + room.Name + " as actor " + actor.Number);
        }

        static void LeaveRoom(Client c, bool becomeInactive, bool answer)
        {
            Room room = c.Room;
            Actor actor = c.Actor;
            c.Room = null;
            c.Actor = null;
            if (answer) Send(c, w => w.Write(EvLeft));
            if (room == null) return;
            actor.Client = null;
            bool inactive = becomeInactive && room.PlayerTtl != 0;
            if (inactive) actor.InactiveSince = Now;
            else RemoveActor(room, actor);
            foreach (Actor a in room.ActiveActors.ToList())
                Send(a.Client, w => { w.Write(EvPlayerLeft); w.Write(actor.Number); w.Write(inactive); });
            if (room.Master == actor.Number)
            {
                Actor next = room.ActiveActors.OrderBy(a => a.Number).FirstOrDefault();
                if (next != null) SetMaster(room, next.Number);
            }
            Console.WriteLine("Photon relay: " + actor.UserId + " left room " + room.Name + (inactive ? " (inactive)" : ""));
            if (!room.ActiveActors.Any())
            {
                room.EmptySince = Now;
                if (room.EmptyRoomTtl <= 0) DropRoom(room);
            }
        }

        static void RemoveActor(Room room, Actor actor)
        {
            room.Actors.Remove(actor);
            if (room.CleanupCacheOnLeave) room.Buffer.RemoveAll(b => b.Sender == actor.Number);
        }

        static void SetMaster(Room room, int actor)
        {
            room.Master = actor;
            foreach (Actor a in room.ActiveActors.ToList())
                Send(a.Client, w => { w.Write(EvMaster); w.Write(actor); });
        }

        static void DropRoom(Room room)
        {
            rooms.Remove(room.Name);
            Console.WriteLine("Photon relay: room " + room.Name + " closed");
        }

        // Once a second: inactive players past their PlayerTtl leave for good; empty rooms past EmptyRoomTtl close.
        static void SweepLoop()
        {
            while (true)
            {
                Thread.Sleep(1000);
                lock (gate)
                {
                    foreach (Room room in rooms.Values.ToList())
                    {
                        foreach (Actor gone in room.Actors.Where(a => !a.Active && room.PlayerTtl > 0 && Now - a.InactiveSince >= room.PlayerTtl).ToList())
                        {
                            RemoveActor(room, gone);
                            foreach (Actor a in room.ActiveActors.ToList())
                                Send(a.Client, w => { w.Write(EvPlayerLeft); w.Write(gone.Number); w.Write(false); });
                        }
                        if (room.EmptySince >= 0 && Now - room.EmptySince >= room.EmptyRoomTtl) DropRoom(room);
                    }
                }
            }
        }

        static void Fail(Client c, byte op, short code, string message)
        {
            Send(c, w => { w.Write(EvOpFailed); w.Write(op); w.Write(code); w.Write(message); });
        }

        static void SendRpc(Client c, Buffered rpc)
        {
            Send(c, w =>
            {
                w.Write(EvRpc); w.Write(rpc.Sender); w.Write(rpc.ViewId); w.Write(rpc.Method); w.Write(rpc.Timestamp);
                w.Write(rpc.Args.Length); w.Write(rpc.Args);
            });
        }

        static void Send(Client c, Action<BinaryWriter> write)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body, Encoding.UTF8);
            write(w);
            w.Flush();
            try
            {
                lock (c.SendLock)
                {
                    c.Stream.Write(BitConverter.GetBytes((int)body.Length), 0, 4);
                    body.Position = 0;
                    body.CopyTo(c.Stream);
                }
            }
            catch (Exception) { c.Tcp.Close(); }
        }
    }
}
