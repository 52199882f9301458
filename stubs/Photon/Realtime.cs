// Stand-in for Photon Realtime (the load-balancing client's types): players, rooms, room options, the
// authentication values, disconnect causes, error codes, client states and the callback interfaces PUN calls.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class AuthenticationValues
    {
        public string UserId { get; set; }

        public AuthenticationValues() { }

        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class RoomOptions
    {
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; set; } = true;
        public int MaxPlayers;
        public int PlayerTtl;
        public int EmptyRoomTtl;
        public bool CleanupCacheOnLeave { get; set; } = true;
        public Hashtable CustomRoomProperties;
        public bool PublishUserId { get; set; }
    }

    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string UserId { get; internal set; }
        public string NickName { get; set; }
        public bool IsInactive { get; internal set; }
        public bool IsLocal { get; internal set; }
        public bool IsMasterClient => PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.MasterClientId == ActorNumber;

        internal Player(int actorNumber, string userId, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            UserId = userId;
            NickName = nickName;
            IsLocal = isLocal;
        }

        public override bool Equals(object obj) => obj is Player other && other.ActorNumber == ActorNumber;

        public override int GetHashCode() => ActorNumber;

        public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'" + (IsInactive ? " (inactive)" : "");
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public virtual int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsOpen { get; internal set; }
        public bool IsVisible { get; internal set; }
    }

    public class Room : RoomInfo
    {
        public int PlayerTtl { get; internal set; }
        public int EmptyRoomTtl { get; internal set; }
        public int MasterClientId { get; internal set; }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public override int PlayerCount => Players.Count;

        public new bool IsOpen
        {
            get => base.IsOpen;
            set { base.IsOpen = value; PhotonClient.SetRoomFlags(value, IsVisible); }
        }

        public new bool IsVisible
        {
            get => base.IsVisible;
            set { base.IsVisible = value; PhotonClient.SetRoomFlags(IsOpen, value); }
        }

        public Player GetPlayer(int actorNumber) => Players.TryGetValue(actorNumber, out Player p) ? p : null;

        // The new values are kept here at once and sent to the relay, which tells every client (this one too).
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webFlags = null)
        {
            // This stub ignores expectedProperties and webFlags, so it sets values without the
            // check-and-set Photon does when expected values are given.
            if (propertiesToSet == null || PhotonClient.Room != this) return false;
            foreach (KeyValuePair<object, object> kv in propertiesToSet)
                if (kv.Key is string) CustomProperties[kv.Key] = kv.Value;
            return PhotonClient.SetProperties(propertiesToSet);
        }
    }

    public class WebFlags
    {
    }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, DnsExceptionOnConnect, ServerAddressInvalid, Exception, ServerTimeout, ClientTimeout,
        DisconnectByServerLogic, DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed,
        AuthenticationTicketExpired, MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState,
        DisconnectByClientLogic, DisconnectByOperationLimit, DisconnectByDisconnectMessage, ApplicationQuit
    }

    public enum ClientState
    {
        PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, Joining, Joined, Leaving, Disconnecting, Disconnected
    }

    public static class ErrorCode
    {
        public const int Ok = 0;
        public const int OperationNotAllowedInCurrentState = -3;
        public const int GameIdAlreadyExists = 32766;
        public const int GameFull = 32765;
        public const int GameClosed = 32764;
        public const int GameDoesNotExist = 32758;
        public const int JoinFailedFoundInactiveJoiner = 32749;
        public const int JoinFailedWithRejoinerNotFound = 32748;
        public const int JoinFailedFoundActiveJoiner = 32746;
    }

    /// <summary>
    /// Photon's interface also declares region-list and custom-authentication callbacks; this
    /// stub's has only these three.
    /// </summary>
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    /// <summary>
    /// Photon's interface also has OnFriendListUpdate and OnJoinRandomFailed.
    /// </summary>
    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    /// <summary>
    /// Photon's interface also has OnPlayerPropertiesUpdate.
    /// </summary>
    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnMasterClientSwitched(Player newMasterClient);
    }
}
