// Stand-in for Photon PUN 2 (the game's fork): PhotonView, RPC dispatch by [PunRPC] method name, stream and message info.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
    public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public interface IPunObservable { void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info); }
    public interface IPunInstantiateMagicCallback { void OnPhotonInstantiate(PhotonMessageInfo info); }
    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public PhotonMessageInfo(Player player, PhotonView view) { Sender = player; photonView = view; }
    }

    // Data written in OnPhotonSerializeView (IsWriting) or handed to it to read back in the same order.
    public class PhotonStream
    {
        readonly List<object> data;
        int readIndex;
        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }
        public bool IsWriting { get; }
        public int Count => data.Count;
        public void SendNext(object obj) { if (!IsWriting) { Debug.LogError("Error: you cannot write/send to a stream that is in read mode!"); return; } data.Add(obj); }
        public object ReceiveNext() { if (IsWriting) { Debug.LogError("Error: you cannot read this stream for you are writing!"); return null; } return data[readIndex++]; }
        public object[] ToArray() => data.ToArray();
    }

    public class PhotonView : MonoBehaviour
    {
        [SerializeField] int viewIdField;
        [NonSerialized] public object[] InstantiationData;
        public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;
        internal int ownerActorNr;

        public int ViewID
        {
            get => viewIdField;
            set
            {
                if (viewIdField != 0) PhotonNetwork.UnregisterView(this);
                viewIdField = value;
                if (value != 0) PhotonNetwork.RegisterView(this);
            }
        }

        public int OwnerActorNr { get => ownerActorNr; set => ownerActorNr = value; }
        // The fork's lower-case owner id (PUN Classic name): the owner's actor number, 0 for a scene object.
        public int ownerId => ownerActorNr;
        public Player Owner => ownerActorNr == 0 ? null : PhotonNetwork.FindPlayer(ownerActorNr);
        public Player Controller => Owner ?? PhotonNetwork.MasterClient;
        public int ControllerActorNr => Controller?.ActorNumber ?? -1;
        public bool IsMine => PhotonNetwork.InRoom ? ControllerActorNr == PhotonNetwork.LocalPlayer.ActorNumber
                                                  : ownerActorNr == 0 || ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        void Awake() { if (viewIdField != 0) PhotonNetwork.RegisterView(this); }
        void OnDestroy() { if (viewIdField != 0) PhotonNetwork.UnregisterView(this); }

        public static PhotonView Get(Component component) => component == null ? null : component.GetComponentInParent<PhotonView>();
        public static PhotonView Find(int viewID) => PhotonNetwork.GetPhotonView(viewID);

        public void TransferOwnership(Player newOwner) => TransferOwnership(newOwner?.ActorNumber ?? 0);
        /// <summary>
        /// Here a transfer only sets the owner on this client. In PUN the new owner is also sent to
        /// the other clients in the room.
        /// </summary>
        public void TransferOwnership(int newOwnerId) => ownerActorNr = newOwnerId;

        public void RPC(string methodName, RpcTarget target, params object[] parameters) => PhotonNetwork.RPC(this, methodName, target, null, false, parameters);
        public void RPC(string methodName, RpcTarget target, bool encrypt, params object[] parameters) => PhotonNetwork.RPC(this, methodName, target, null, encrypt, parameters);
        public void RPC(string methodName, Player targetPlayer, params object[] parameters) => PhotonNetwork.RPC(this, methodName, RpcTarget.Others, targetPlayer, false, parameters);
        public void RPC(string methodName, Player targetPlayer, bool encrypt, params object[] parameters) => PhotonNetwork.RPC(this, methodName, RpcTarget.Others, targetPlayer, encrypt, parameters);
        // Fork form: to targetPlayer when given, else to target.
        public void RPC(string methodName, Player targetPlayer, RpcTarget target, bool encrypt, params object[] parameters)
            => PhotonNetwork.RPC(this, methodName, target, targetPlayer, encrypt, parameters);

        static readonly Dictionary<Type, MethodInfo[]> rpcMethodCache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] RpcMethods(Type t)
        {
            if (rpcMethodCache.TryGetValue(t, out var found)) return found;
            var list = new List<MethodInfo>();
            for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                foreach (var m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(PunRPC), true) && !list.Exists(x => x.Name == m.Name && x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
            return rpcMethodCache[t] = list.ToArray();
        }

        // Calls every [PunRPC] method of that name whose parameters fit, on each MonoBehaviour of this GameObject.
        internal void ExecuteRpc(string methodName, object[] args, PhotonMessageInfo info)
        {
            if (this == null) return;
            args = args ?? Array.Empty<object>();
            bool found = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                foreach (var m in RpcMethods(mb.GetType()))
                {
                    if (m.Name != methodName) continue;
                    var call = Fit(m.GetParameters(), args, info);
                    if (call == null) continue;
                    found = true;
                    object result;
                    try { result = m.Invoke(mb, call); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); continue; }
                    if (result is IEnumerator routine) mb.StartCoroutine(routine);
                    break;
                }
            }
            if (!found)
                Debug.LogError($"PhotonView with ID {ViewID} has no (non-static) method \"{methodName}\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: {string.Join(", ", Array.ConvertAll(args, a => a?.GetType().Name ?? "null"))}");
        }

        static object[] Fit(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
        {
            bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (ps.Length != args.Length && !withInfo) return null;
            var call = new object[ps.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var pt = ps[i].ParameterType;
                var a = args[i];
                if (a == null) { if (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null) return null; }
                else if (!pt.IsInstanceOfType(a))
                {
                    if (pt.IsEnum && Enum.GetUnderlyingType(pt) == a.GetType()) a = Enum.ToObject(pt, a);
                    else return null;
                }
                call[i] = a;
            }
            if (withInfo) call[ps.Length - 1] = info;
            return call;
        }
    }
}
