// Stand-in for Photon PUN's PhotonView, [PunRPC], PhotonMessageInfo, MonoBehaviourPun and MonoBehaviourPunCallbacks.
// A scene view's ViewID comes from its place in the hierarchy (see ViewID), so the same scene built on each device
// gives each view the same ViewID there; an RPC runs the [PunRPC] methods of that name on the components of the
// GameObject whose view has the ViewID, with a PhotonMessageInfo as last argument where the method asks for one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public readonly int SentServerTimestamp;

        public PhotonMessageInfo(Player player, int timestamp, PhotonView view)
        {
            Sender = player;
            SentServerTimestamp = timestamp;
            photonView = view;
        }

        public double SentServerTime => (uint)SentServerTimestamp / 1000.0;

        public override string ToString() => "[PhotonMessageInfo: Sender='" + Sender + "' Senttime=" + SentServerTime + "]";
    }

    public class PhotonView : MonoBehaviour
    {
        static readonly List<PhotonView> views = new List<PhotonView>();
        static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();

        int viewId;
        bool viewIdSet;

        public PhotonView()
        {
            views.Add(this);
        }

        // Set by the scene when it names one; otherwise a scene view's id: the FNV-1a hash (31 bits, never 0) of the
        // path of GameObject names from the root down to this one, "Root/Child/Leaf", where a child that has
        // same-named siblings before it gets "[k]" (k = how many) after its name.
        public int ViewID
        {
            get => viewIdSet ? viewId : SceneViewId(transform);
            set { viewId = value; viewIdSet = true; }
        }

        // Scene views belong to the room: the master client controls them (or this client while not in a room).
        public bool IsMine => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

        public Player Owner => PhotonNetwork.MasterClient;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
            => PhotonNetwork.RPC(this, methodName, target, null, parameters);

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
            => PhotonNetwork.RPC(this, methodName, RpcTarget.All, targetPlayer, parameters);

        void OnDestroy() => views.Remove(this);

        internal static PhotonView Find(int id)
        {
            views.RemoveAll(v => v == null);
            PhotonView found = null;
            foreach (PhotonView v in views)
            {
                if (v.ViewID != id) continue;
                if (found != null) Debug.LogError("Two PhotonViews have ViewID " + id + ": " + PathOf(found.transform) + " and " + PathOf(v.transform));
                else found = v;
            }
            return found;
        }

        internal static int SceneViewId(Transform t)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(PathOf(t))) { hash ^= b; hash *= 16777619; }
            int id = (int)(hash & 0x7FFFFFFF);
            return id == 0 ? 1 : id;
        }

        static string PathOf(Transform t)
        {
            var parts = new List<string>();
            for (; t != null; t = t.parent)
            {
                string part = t.name;
                Transform parent = t.parent;
                if (parent != null)
                {
                    int before = 0;
                    for (int i = 0; i < parent.childCount; i++)
                    {
                        Transform sibling = parent.GetChild(i);
                        if (sibling == t) break;
                        if (sibling.name == t.name) before++;
                    }
                    if (before > 0) part += "[" + before + "]";
                }
                parts.Insert(0, part);
            }
            return string.Join("/", parts);
        }

        internal void ExecuteRpc(string methodName, object[] args, PhotonMessageInfo info)
        {
            bool found = false;
            foreach (MonoBehaviour component in GetComponents<MonoBehaviour>())
            {
                if (component == null) continue;
                foreach (MethodInfo method in RpcMethods(component.GetType(), methodName))
                {
                    ParameterInfo[] ps = method.GetParameters();
                    bool wantsInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                    int count = wantsInfo ? ps.Length - 1 : ps.Length;
                    if (count != args.Length) continue;
                    bool fits = true;
                    for (int i = 0; i < count && fits; i++)
                        fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    if (!fits) continue;
                    found = true;
                    object[] call = args;
                    if (wantsInfo)
                    {
                        call = new object[args.Length + 1];
                        args.CopyTo(call, 0);
                        call[args.Length] = info;
                    }
                    try { method.Invoke(component, call); }
                    catch (TargetInvocationException e) { Debug.LogError(e.InnerException != null ? e.InnerException.ToString() : e.ToString()); }
                }
            }
            if (!found)
                Debug.LogError("PhotonView with ID " + ViewID + " has no (non-static) method \"" + methodName + "\" marked with the [PunRPC] attribute that takes "
                    + args.Length + " argument(s): " + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)));
        }

        static MethodInfo[] RpcMethods(Type type, string name)
        {
            if (rpcMethods.TryGetValue((type, name), out MethodInfo[] cached)) return cached;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.IsDefined(typeof(PunRPC), true) && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add(m);
            return rpcMethods[(type, name)] = list.ToArray();
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView pvCache;

        // The view on this GameObject or a parent; the stand-in adds one here when the (absent) scene gave none.
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponentInParent<PhotonView>();
                if (pvCache == null) pvCache = gameObject.AddComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);

        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
