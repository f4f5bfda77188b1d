// Stand-in for Photon.Realtime: players, rooms, options, client states and callback interfaces (one process, one room).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated, Authenticating, Authenticated, JoiningLobby, JoinedLobby, DisconnectingFromMasterServer,
        ConnectingToGameServer, ConnectedToGameServer, Joining, Joined, Leaving, DisconnectingFromGameServer,
        ConnectingToMasterServer, Disconnecting, Disconnected, ConnectedToMasterServer, ConnectingToNameServer,
        ConnectedToNameServer, DisconnectingFromNameServer, ConnectWithFallbackProtocol
    }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, DnsExceptionOnConnect, ServerAddressInvalid, Exception, ServerTimeout, ClientTimeout,
        DisconnectByServerLogic, DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed,
        AuthenticationTicketExpired, MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState, DisconnectByClientLogic,
        DisconnectByOperationLimit, DisconnectByDisconnectMessage
    }

    public static class Extensions
    {
        // Copies every entry of addHash into target, replacing equal keys.
        public static void Merge(this System.Collections.IDictionary target, System.Collections.IDictionary addHash)
        {
            if (addHash == null || target == null || target.Equals(addHash)) return;
            foreach (var key in addHash.Keys) target[key] = addHash[key];
        }
    }

    public static class ErrorCode
    {
        public const short GameFull = 32765, GameClosed = 32764, GameDoesNotExist = 32758;
    }

    // One lobby here: the game passes null.
    public class TypedLobby { }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public AuthenticationValues() { }
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public class AppSettings
    {
        public string AppVersion, FixedRegion;
        public ConnectionProtocol Protocol = ConnectionProtocol.Udp;
    }

    public class LoadBalancingPeer : PhotonPeer { }

    public class LoadBalancingClient
    {
        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
    }

    // Named by the callback signatures only: there is one region and no friend list here.
    public class RegionHandler { }
    public class FriendInfo { public string UserId { get; internal set; } }

    public class RoomOptions
    {
        public bool IsVisible = true, IsOpen = true;
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
    }

    public class Player
    {
        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string UserId { get; internal set; }
        public object TagObject;
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        internal Room room;
        string nickName = string.Empty;

        public Player(string nickName, int actorNumber, bool isLocal) { this.nickName = nickName ?? string.Empty; ActorNumber = actorNumber; IsLocal = isLocal; }

        public string NickName
        {
            get => nickName;
            // A null name is ignored and a new name is only stored locally. In Photon, the local
            // player's new name is also sent to the room.
            set { if (value != null) nickName = value; }
        }
        public bool IsMasterClient => room != null && room.MasterClientId == ActorNumber;

        // Outside a room the properties change at once; in a room they change (and callbacks fire) when the "server" echoes them next frame.
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, object webFlags = null)
        {
            // webFlags is never read in this stub. Photon passes it on to the server for web
            // hooks.
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            var props = (Hashtable)propertiesToSet.Clone();
            if (room == null) { Merge(CustomProperties, props); return true; }
            if (!PhotonNetwork.InRoom && IsLocal) return false;
            PhotonNetwork.Enqueue(() =>
            {
                if (room == null) return;
                if (expectedValues != null && !Matches(CustomProperties, expectedValues)) return;
                Merge(CustomProperties, props);
                PhotonNetwork.RaisePlayerPropertiesUpdate(this, props);
            });
            return true;
        }

        internal static void Merge(Hashtable into, Hashtable props)
        {
            foreach (var kv in props)
                if (kv.Value == null) into.Remove(kv.Key); else into[kv.Key] = kv.Value;
        }
        internal static bool Matches(Hashtable have, Hashtable expected) => expected.All(kv => Equals(have[kv.Key], kv.Value));

        /// <summary>
        /// A player whose actor number is -1 equals only itself here. Photon's Player compares
        /// actor numbers alone, so two such players are equal there.
        /// </summary>
        public override bool Equals(object obj) => obj is Player p && p.ActorNumber == ActorNumber && (ActorNumber != -1 || ReferenceEquals(p, this));
        public override int GetHashCode() => ActorNumber;
        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        internal bool isOpen = true, isVisible = true;
        internal byte maxPlayers;
        /// <summary>
        /// A RoomInfo that is not a Room always reports 0 in this stub. In Photon, a listed room
        /// reports the player count it received from the server.
        /// </summary>
        public virtual int PlayerCount => 0;
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        public byte MaxPlayers => maxPlayers;
    }

    // The fork's room player table: Values is a list (by actor number), as the game reads it as IList<Player>.
    public class PlayerTable : Dictionary<int, Player>
    {
        public new List<Player> Values => base.Values.OrderBy(p => p.ActorNumber).ToList();
    }

    public class Room : RoomInfo
    {
        public PlayerTable Players { get; } = new PlayerTable();
        public int MasterClientId { get; internal set; }
        internal int lastActorNumber;

        public Room(string roomName, RoomOptions options)
        {
            Name = roomName;
            if (options == null) return;
            isOpen = options.IsOpen; isVisible = options.IsVisible; maxPlayers = options.MaxPlayers;
            if (options.CustomRoomProperties != null) Player.Merge(CustomProperties, options.CustomRoomProperties);
        }

        public override int PlayerCount => Players.Count;
        /// <summary>
        /// Setting this only changes the local flag. Photon also sends the change to the server as
        /// a room property.
        /// </summary>
        public new bool IsOpen { get => isOpen; set => isOpen = value; }

        public Player GetPlayer(int id) => Players.TryGetValue(id, out var p) ? p : null;

        /// <summary>
        /// webFlags is ignored here as well. In Photon it goes to the server with the property
        /// change.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, object webFlags = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            if (PhotonNetwork.CurrentRoom != this) { Player.Merge(CustomProperties, propertiesToSet); return true; }
            var props = (Hashtable)propertiesToSet.Clone();
            PhotonNetwork.Enqueue(() =>
            {
                if (expectedProperties != null && !Player.Matches(CustomProperties, expectedProperties)) return;
                Player.Merge(CustomProperties, props);
                if (PhotonNetwork.CurrentRoom == this) PhotonNetwork.RaiseRoomPropertiesUpdate(props);
            });
            return true;
        }

        internal void AddPlayer(Player p)
        {
            if (p.ActorNumber <= 0) p.ActorNumber = ++lastActorNumber; else lastActorNumber = Math.Max(lastActorNumber, p.ActorNumber);
            p.room = this;
            Players[p.ActorNumber] = p;
            if (MasterClientId == 0 || !Players.ContainsKey(MasterClientId)) MasterClientId = p.ActorNumber;
        }

        // Returns true when the master client changed because the leaving player was it.
        internal bool RemovePlayer(Player p)
        {
            Players.Remove(p.ActorNumber);
            p.room = null;
            if (MasterClientId != p.ActorNumber) return false;
            MasterClientId = Players.Count == 0 ? 0 : Players.Keys.Min();
            return MasterClientId != 0;
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }
}
