// Stand-in for Photon PUN 2 (the game's fork): PhotonNetwork and PhotonHandler for one process and an in-memory "server" of rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    // Used when no PrefabPool is set: prefabs registered in ResourceCache by the host, else Resources.Load.
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out var res))
            {
                res = Resources.Load<GameObject>(prefabId);
                if (res == null) { Debug.LogError("DefaultPool failed to load \"" + prefabId + "\". Make sure it's in a \"Resources\" folder."); return null; }
                ResourceCache[prefabId] = res;
            }
            bool wasActive = res.activeSelf;
            if (wasActive) res.SetActive(false);
            var instance = UnityEngine.Object.Instantiate(res, position, rotation);
            if (wasActive) res.SetActive(true);
            return instance;
        }

        public void Destroy(GameObject gameObject) => UnityEngine.Object.Destroy(gameObject);
    }

    public static class PhotonNetwork
    {
        public const int MAX_VIEW_IDS = 1000;

        static PhotonNetwork()
        {
            EngineHost.EarlyUpdate += Dispatch;
            EngineHost.Resetting += ResetAll;
        }

        // A fresh client and server for a new run of the engine (EngineHost.Reset).
        static void ResetAll()
        {
            pending.Clear(); targets.Clear(); views.Clear(); lastSubId.Clear(); instantiated.Clear(); PhotonServer.rooms.Clear(); PhotonServer.Sent.Clear();
            CurrentRoom = null; NetworkClientState = ClientState.PeerCreated; wasConnected = false; PrefabPool = null; AuthValues = null;
            LocalPlayer = new Player(string.Empty, -1, true);
            NetworkingClient.LoadBalancingPeer.connected = false;
            DefaultPool.ResourceCache.Clear();
            disableSends = disableStateUpdates = false;
        }

        public static readonly ServerSettings PhotonServerSettings = new ServerSettings();
        public static readonly LoadBalancingClient NetworkingClient = new LoadBalancingClient();
        public static readonly DefaultPool DefaultPool = new DefaultPool();
        public static AuthenticationValues AuthValues;
        /// <summary>
        /// MaxResendsBeforeDisconnect, QuickResends and UseAlternativeUdpPorts are plain fields
        /// here that nothing in this stub reads. In PUN they configure the peer's resend behaviour
        /// and UDP ports before a connection.
        /// </summary>
        public static int MaxResendsBeforeDisconnect = 7, QuickResends;
        public static bool UseAlternativeUdpPorts, UseRpcMonoBehaviourCache;
        // Fork switches: stop sending / stop applying state updates (kept, nothing is sent in one process).
        public static bool disableSends, disableStateUpdates;

        public static IPunPrefabPool PrefabPool;

        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static Player LocalPlayer { get; private set; } = new Player(string.Empty, -1, true);
        public static Room CurrentRoom { get; private set; }
        static bool wasConnected;

        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static bool IsConnected => NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected
                                          && NetworkClientState != ClientState.ConnectingToNameServer;
        public static bool InRoom => CurrentRoom != null && NetworkClientState == ClientState.Joined;
        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static Player[] PlayerList => CurrentRoom == null ? Array.Empty<Player>() : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        /// <summary>
        /// The count comes from the in-memory rooms, plus this client when it is connected but not
        /// in a room. PUN reports this figure from the server's application statistics.
        /// </summary>
        public static int CountOfPlayers => PhotonServer.rooms.Values.Sum(r => r.PlayerCount) + (IsConnected && !InRoom ? 1 : 0);
        public static int GetPing() => NetworkingClient.LoadBalancingPeer.RoundTripTime;

        internal static Player FindPlayer(int actorNr)
        {
            var p = CurrentRoom?.GetPlayer(actorNr);
            return p ?? (actorNr == LocalPlayer.ActorNumber ? LocalPlayer : null);
        }

        #region callbacks, delivered on later frames
        static readonly List<object> targets = new List<object>();
        static readonly List<(int frame, Action action)> pending = new List<(int, Action)>();
        static bool dispatching;

        public static void AddCallbackTarget(object target) { if (target != null && !targets.Contains(target)) targets.Add(target); }
        public static void RemoveCallbackTarget(object target) => targets.Remove(target);

        internal static void Enqueue(Action action) => pending.Add((Time.frameCount, action));

        // Runs what was queued in earlier frames: at the start of each engine frame and from PhotonHandler.LateUpdate.
        internal static void Dispatch()
        {
            if (dispatching) return;
            dispatching = true;
            try
            {
                int now = Time.frameCount;
                while (pending.Count > 0 && pending[0].frame < now)
                {
                    var a = pending[0].action;
                    pending.RemoveAt(0);
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            finally { dispatching = false; }
        }

        static void Raise<T>(Action<T> call) where T : class
        {
            foreach (var t in targets.ToArray())
                if (t is T cb && !(t is UnityEngine.Object o && o == null)) call(cb);
        }

        internal static void RaisePlayerPropertiesUpdate(Player p, Hashtable props) => Raise<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(p, props));
        internal static void RaiseRoomPropertiesUpdate(Hashtable props) => Raise<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(props));
        internal static void RaisePlayerEntered(Player p) => Raise<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(p));
        internal static void RaisePlayerLeft(Player p) => Raise<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(p));
        internal static void RaiseMasterSwitched(Player p) => Raise<IInRoomCallbacks>(c => c.OnMasterClientSwitched(p));
        #endregion

        #region connection and matchmaking
        public static bool ConnectUsingSettings()
        {
            if (IsConnected && NetworkClientState != ClientState.Disconnecting) { Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + NetworkClientState); return false; }
            NetworkClientState = ClientState.ConnectingToNameServer;
            if (AuthValues?.UserId != null) LocalPlayer.UserId = AuthValues.UserId;
            // PUN reaches the master server through a name-server round trip over the network.
            // Here one queued step completes the connection on a later frame and raises
            // OnConnected and OnConnectedToMaster together, without choosing a region or a lobby.
            Enqueue(() =>
            {
                if (NetworkClientState != ClientState.ConnectingToNameServer) return;
                NetworkClientState = ClientState.ConnectedToMasterServer;
                NetworkingClient.LoadBalancingPeer.connected = wasConnected = true;
                Raise<IConnectionCallbacks>(c => c.OnConnected());
                Raise<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        public static bool Reconnect()
        {
            if (!wasConnected || NetworkClientState != ClientState.Disconnected) return false;
            return ConnectUsingSettings();
        }

        public static void Disconnect() => Disconnect(DisconnectCause.DisconnectByClientLogic);

        internal static void Disconnect(DisconnectCause cause)
        {
            if (NetworkClientState == ClientState.Disconnected || NetworkClientState == ClientState.PeerCreated) return;
            bool inRoom = CurrentRoom != null;
            NetworkClientState = ClientState.Disconnecting;
            Enqueue(() =>
            {
                if (inRoom && CurrentRoom != null) { LeaveCurrentRoom(); Raise<IMatchmakingCallbacks>(c => c.OnLeftRoom()); }
                NetworkClientState = ClientState.Disconnected;
                NetworkingClient.LoadBalancingPeer.connected = false;
                Raise<IConnectionCallbacks>(c => c.OnDisconnected(cause));
            });
        }

        static bool CanMatchmake(string what)
        {
            if (NetworkClientState == ClientState.ConnectedToMasterServer || NetworkClientState == ClientState.JoinedLobby) return true;
            Debug.LogError(what + " failed. Client is on " + NetworkClientState + " (must be Master Server for matchmaking)");
            return false;
        }

        /// <summary>
        /// typedLobby and expectedUsers are ignored here. PUN sends both to the server, where
        /// expected users hold slots in the room.
        /// </summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
            => StartJoin("JoinOrCreateRoom", roomName, roomOptions, true);
        public static bool JoinRoom(string roomName, string[] expectedUsers = null) => StartJoin("JoinRoom", roomName, null, false);

        static bool StartJoin(string what, string roomName, RoomOptions options, bool create)
        {
            if (!CanMatchmake(what)) return false;
            if (string.IsNullOrEmpty(roomName)) { Debug.LogError(what + " failed. A roomname is required."); return false; }
            NetworkClientState = ClientState.Joining;
            Enqueue(() =>
            {
                if (NetworkClientState != ClientState.Joining) return;
                PhotonServer.rooms.TryGetValue(roomName, out var room);
                short code = 0; string msg = null;
                if (room == null && !create) { code = ErrorCode.GameDoesNotExist; msg = "Game does not exist"; }
                else if (room != null && !room.IsOpen) { code = ErrorCode.GameClosed; msg = "Game closed"; }
                else if (room != null && room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers) { code = ErrorCode.GameFull; msg = "Game full"; }
                if (code != 0)
                {
                    NetworkClientState = ClientState.ConnectedToMasterServer;
                    Raise<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(code, msg));
                    return;
                }
                bool created = room == null;
                if (created) room = PhotonServer.CreateRoom(roomName, options);
                LocalPlayer.ActorNumber = 0;
                room.AddPlayer(LocalPlayer);
                CurrentRoom = room;
                NetworkClientState = ClientState.Joined;
                if (created) Raise<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                Raise<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
            });
            return true;
        }

        /// <summary>
        /// becomeInactive is ignored, and LeaveCurrentRoom removes the player from the room. PUN
        /// can instead keep a leaving player inactive in a room that has a player time-to-live.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (CurrentRoom == null) { Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one."); return false; }
            NetworkClientState = ClientState.Leaving;
            Enqueue(() =>
            {
                if (NetworkClientState != ClientState.Leaving) return;
                LeaveCurrentRoom();
                NetworkClientState = ClientState.ConnectedToMasterServer;
                Raise<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Raise<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        static void LeaveCurrentRoom()
        {
            var room = CurrentRoom;
            LeftRoomCleanup();
            CurrentRoom = null;
            if (room == null) return;
            room.RemovePlayer(LocalPlayer);
            if (room.PlayerCount == 0) PhotonServer.rooms.Remove(room.Name);
            LocalPlayer.ActorNumber = -1;
        }

        // Destroys what this client instantiated over the network and forgets all views, as on leaving a room.
        public static void LeftRoomCleanup()
        {
            foreach (var go in instantiated.ToArray()) if (go != null) Destroy(go, true);
            instantiated.Clear();
        }

        // A leaving player's networked objects go with them (their view ids carry the creator's actor number).
        internal static void DestroyPlayerObjects(int actorNr)
        {
            foreach (var go in instantiated.ToArray())
            {
                var v = go != null ? go.GetComponent<PhotonView>() : null;
                if (v != null && v.ViewID / MAX_VIEW_IDS == actorNr) Destroy(go, true);
            }
        }

        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (!InRoom || masterClientPlayer == null || CurrentRoom.GetPlayer(masterClientPlayer.ActorNumber) == null) return false;
            var room = CurrentRoom;
            int id = masterClientPlayer.ActorNumber;
            Enqueue(() =>
            {
                if (CurrentRoom != room || room.MasterClientId == id || room.GetPlayer(id) == null) return;
                room.MasterClientId = id;
                RaiseMasterSwitched(room.GetPlayer(id));
            });
            return true;
        }
        #endregion

        #region views, instantiation and RPCs
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly Dictionary<int, int> lastSubId = new Dictionary<int, int>();
        static readonly List<GameObject> instantiated = new List<GameObject>();

        internal static void RegisterView(PhotonView v)
        {
            if (views.TryGetValue(v.ViewID, out var old) && old != null && old != v)
                Debug.LogError($"PUN-instantiated '{v.gameObject.name}' got ViewID {v.ViewID} which is already used by '{old.gameObject.name}'.");
            views[v.ViewID] = v;
        }
        internal static void UnregisterView(PhotonView v) { if (views.TryGetValue(v.ViewID, out var old) && ReferenceEquals(old, v)) views.Remove(v.ViewID); }

        public static PhotonView GetPhotonView(int viewID) => views.TryGetValue(viewID, out var v) && v != null ? v : null;

        static int AllocateViewID(int ownerId)
        {
            lastSubId.TryGetValue(ownerId, out int sub);
            for (int tries = 1; tries < MAX_VIEW_IDS; tries++)
            {
                sub = sub % (MAX_VIEW_IDS - 1) + 1;
                int id = ownerId * MAX_VIEW_IDS + sub;
                if (GetPhotonView(id) == null) { lastSubId[ownerId] = sub; return id; }
            }
            throw new Exception($"AllocateViewID() failed. The player {ownerId} has no free view ids.");
        }

        /// <summary>
        /// group is ignored here, while PUN sends it as the interest group of the instantiate
        /// event.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (CurrentRoom == null) { Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when connected to a Game Server (in a room). Client State: " + NetworkClientState); return null; }
            return NetworkInstantiate(prefabName, position, rotation, data, LocalPlayer.ActorNumber);
        }

        internal static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int owner)
        {
            var go = (PrefabPool ?? DefaultPool).Instantiate(prefabName, position, rotation);
            if (go == null) return null;
            var pvs = go.GetComponentsInChildren<PhotonView>(true);
            if (pvs.Length == 0) { Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName); return go; }
            foreach (var v in pvs)
            {
                v.ViewID = 0;
                v.ownerActorNr = owner;
                v.InstantiationData = data;
                v.ViewID = AllocateViewID(owner);
            }
            instantiated.Add(go);
            if (!go.activeSelf) go.SetActive(true);
            var info = new PhotonMessageInfo(FindPlayer(owner) ?? LocalPlayer, pvs[0]);
            foreach (var mb in go.GetComponents<MonoBehaviour>())
                if (mb is IPunInstantiateMagicCallback cb) cb.OnPhotonInstantiate(info);
            return go;
        }

        public static void Destroy(GameObject targetGo) => Destroy(targetGo, false);

        /// <summary>
        /// Removal here is local only and nothing is added to PhotonServer.Sent. PUN also sends a
        /// destroy event, so the object goes away on the other clients too.
        /// </summary>
        static void Destroy(GameObject targetGo, bool localOnly)
        {
            if (targetGo == null) return;
            var view = targetGo.GetComponent<PhotonView>();
            if (view == null) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
            if (!localOnly && CurrentRoom != null && !view.IsMine && !IsMasterClient) { Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + view); return; }
            bool pooled = instantiated.Remove(targetGo);
            foreach (var v in targetGo.GetComponentsInChildren<PhotonView>(true)) v.ViewID = 0;
            if (pooled) (PrefabPool ?? DefaultPool).Destroy(targetGo);
            else UnityEngine.Object.Destroy(targetGo);
        }

        /// <summary>
        /// encrypt is ignored. Buffered targets act like their unbuffered forms, so a player who
        /// joins later gets none of these calls, unlike with PUN's server-side buffer.
        /// RpcTarget.Others and OthersBuffered match no case below, so such a call runs nowhere and
        /// is not recorded in PhotonServer.Sent, whereas PUN delivers it to every other player in
        /// the room.
        /// </summary>
        internal static void RPC(PhotonView view, string methodName, RpcTarget target, Player player, bool encrypt, object[] parameters)
        {
            if (string.IsNullOrEmpty(methodName)) { Debug.LogError("RPC method name cannot be null or empty."); return; }
            if (CurrentRoom == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return; }
            var info = new PhotonMessageInfo(LocalPlayer, view);
            if (player != null)
            {
                if (player.IsLocal) view.ExecuteRpc(methodName, parameters, info); else PhotonServer.Relay(player, methodName, parameters);
                return;
            }
            switch (target)
            {
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    view.ExecuteRpc(methodName, parameters, info);
                    break;
                case RpcTarget.MasterClient:
                    if (IsMasterClient) view.ExecuteRpc(methodName, parameters, info); else PhotonServer.Relay(MasterClient, methodName, parameters);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    Enqueue(() => { if (view != null) view.ExecuteRpc(methodName, parameters, info); });
                    break;
            }
        }
        #endregion
    }

    // The fork's static handler: the game drives the frame service itself (Awake/LateUpdate) and reads these settings.
    public static class PhotonHandler
    {
        public static int KeepAliveInBackground = 60000;
        public static bool SendAsap, disableSends;
        public static void Awake() { }
        public static void LateUpdate() => PhotonNetwork.Dispatch();
        public static void StopFallbackSendAckThread() { }
        public static void DoApplicationQuit() => PhotonNetwork.Disconnect();
    }

    // Host and test API: the in-memory Photon server's rooms and the other players in them.
    public static class PhotonServer
    {
        internal static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        // RPCs this client sent to one other player (a named one or the remote master): what that player's client receives.
        public static readonly List<(Player to, string method, object[] args)> Sent = new List<(Player, string, object[])>();
        internal static void Relay(Player to, string method, object[] args) { if (to != null) Sent.Add((to, method, args)); }

        public static IReadOnlyCollection<Room> Rooms => rooms.Values;

        public static Room CreateRoom(string name, RoomOptions options = null)
        {
            if (!rooms.TryGetValue(name, out var room)) rooms[name] = room = new Room(name, options);
            return room;
        }

        // Adds another client's player to a room (the current one when null); the local client hears OnPlayerEnteredRoom next frame.
        public static Player AddPlayer(string nickName, Room room = null, string userId = null)
        {
            room = room ?? PhotonNetwork.CurrentRoom;
            if (room == null) throw new InvalidOperationException("No room to add a player to.");
            var p = new Player(nickName, 0, false) { UserId = userId };
            room.AddPlayer(p);
            if (room == PhotonNetwork.CurrentRoom) PhotonNetwork.Enqueue(() => PhotonNetwork.RaisePlayerEntered(p));
            return p;
        }

        public static void RemovePlayer(Player player)
        {
            var room = player?.room;
            if (room == null || player.IsLocal) return;
            bool masterChanged = room.RemovePlayer(player);
            if (room.PlayerCount == 0) rooms.Remove(room.Name);
            if (room != PhotonNetwork.CurrentRoom) return;
            PhotonNetwork.Enqueue(() =>
            {
                PhotonNetwork.DestroyPlayerObjects(player.ActorNumber);
                PhotonNetwork.RaisePlayerLeft(player);
                if (masterChanged) PhotonNetwork.RaiseMasterSwitched(room.GetPlayer(room.MasterClientId));
            });
        }

        // Another player's client instantiates a networked object (owned by that player); the local client sees it at once.
        public static GameObject InstantiateFor(Player owner, string prefabName, Vector3 position, Quaternion rotation, object[] data = null)
            => PhotonNetwork.NetworkInstantiate(prefabName, position, rotation, data, owner.ActorNumber);

        // Another player's client calls an RPC that reaches this client (delivered next frame).
        public static void SendRpc(Player sender, PhotonView view, string methodName, params object[] parameters)
            => PhotonNetwork.Enqueue(() => { if (view != null) view.ExecuteRpc(methodName, parameters, new PhotonMessageInfo(sender, view)); });

        // The connection drops as if the server went away.
        public static void DropConnection(DisconnectCause cause = DisconnectCause.ServerTimeout) => PhotonNetwork.Disconnect(cause);
    }
}
