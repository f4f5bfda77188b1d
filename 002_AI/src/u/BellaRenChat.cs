/*
 * Shows other players in the current outpost instance as local avatar proxies and manages the room
 * chat subscription. Update runs at most once every sendDelay seconds. Once the Photon room, the
 * commons instance and roomChatChannel (set by JoinRoom) exist, it starts the social server and
 * private chat and subscribes to room chat. In outposts outside PVP it also listens for children
 * added and removed under the instance's database path. Those handlers change the shared static
 * proxies list on the Unity thread, and MightChangeCommons removes the listeners so a later Update
 * can add them again.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using Firebase.Database;
using Firebase.Storage;
using Photon.Pun;
using Daldatec;
using u;
using UnityEngine;
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine.Networking;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using EvviNex;

namespace u
{
public class BellaRenChat : MonoBehaviour
{
    /// <summary>
    /// Entries are found by ugid through GetProxy, and RemoveAllProxies destroys their objects and
    /// empties the list.
    /// </summary>
    internal static readonly List<AvatarProxy> proxies = new List<AvatarProxy>();
    public const string roomChatPrefix = "Chat";

    public static List<string> allUserCache;
    public static Action onCommonsInstancesChanged;

    
    static float nextSendTime;

    /// <summary>
    /// The proxy cap shrinks as the room fills: 10 players give min(8, 6) = 6. With 16 or more
    /// players the cap is zero or negative, so no new proxies are made, and it is 0 with no room.
    /// </summary>
    static int maxProxies => PhotonNetwork.CurrentRoom == null ? 0 : min(8,16 - PhotonNetwork.CurrentRoom.PlayerCount);

    public static Vector3 commonsPositionHint;
    public static byte instanceOfCommonsPositionHint;
    
    internal static bool connected => BellaRenFirebase.databaseInitialized;
    const float sendDelay = 4;
    
    public static OutpostDataCollection OutpostData => DataCollectionManager.instance.OutpostData;
    static string[] commonsDataNames = null;

    public static GameObject maleProxyPrefab;
    public static GameObject femaleProxyPrefab;


    internal static void RemoveAllProxies()
    {
        foreach (var p in proxies)
        {
            var go = p.gameObject;
            if (go)
                Destroy(go);
        }
        proxies.Clear();
    }

    public static AvatarProxy GetProxy(int _ugid)
    {
        foreach (var p in proxies)
            if (p.ugid == _ugid)
                return p;
        return null;
    }

    public static void RefreshProxyNameplates()
    {
        foreach (var p in proxies)
            p.Healthbar?.Refresh();
    }

    public static void Shutdown()
    {
        BellaRenFirebase.ShutdownPrivateChat();
        MightChangeCommons();
    }

    private void OnDestroy()
    {
        Shutdown();
    }
    
    private void Update()
    {
        if (!connected || GameStateManager.isRestarting || Time.time <= nextSendTime)
            return;
        // The timer is reset before the remaining checks, so a failed check also waits the full
        // sendDelay before trying again.
        nextSendTime = Time.time + sendDelay;

        if (NetworkManager.commonsInstance == -1
            || GameStateManager.isRestarting
            || !PhotonNetwork.InRoom
            || roomChatChannel == null)
            return;

        if (!SocialServer.isInitialized)
        {
            SocialServer.Initialize();
            BellaRenFirebase.InitializePrivateChat();
        }
        

        if (!BellaRenFirebase.isSubscribedToRoomChat)
            SubScribeToRoomChat();

        if (!registeredFirebaseCallbacks && NetworkManager.isOutpostAndNotPVP)
        {
            var reference = BellaRenFirebase.chatDb.GetReference($"o/{NetworkManager.commonsInstance}");

            if (reference != null)
            {
                reference.ChildAdded += HandleChildAdded;
                reference.ChildRemoved += HandleChildRemoved;
                registeredFirebaseCallbacks = true;
            }
        }
    }

    static void SubScribeToRoomChat()
    {
        SocialServer.onEnterRoom?.Invoke(roomChatChannel);
        SocialServer.SendWelcomeMessage();   
        BellaRenFirebase.SubscribeToRoomChat(roomChatChannel);
    }

    public static void MightChangeCommons()
    {
        nextSendTime = Time.time + sendDelay;

        if (registeredFirebaseCallbacks)
        {

            // The path is rebuilt from commonsInstance, which matches the one Update registered on
            // only while that instance is unchanged; the reset timer above also keeps Update from
            // re-registering for sendDelay seconds.
            var reference = BellaRenFirebase.chatDb.GetReference($"o/{NetworkManager.commonsInstance}");

            if (reference != null)
            {
                reference.ChildAdded -= HandleChildAdded;
                reference.ChildRemoved -= HandleChildRemoved;
                registeredFirebaseCallbacks = false;
            }
        }
    }

    static bool registeredFirebaseCallbacks;


    public static void LeavingCommonsInstance()
    {
        MightChangeCommons();
    }
    
    static void HandleChildAdded(object a, ChildChangedEventArgs args)
    {
        if (!NetworkManager.isOutpostAndNotPVP)
            return;
        
        if (args.DatabaseError != null)
        {
            return;
        }

        // Child keys are player ugids. int.Parse throws if a key is not an integer, and the local
        // player's own entry is skipped.
        var key = int.Parse(args.Snapshot.Key);
        
        if (key == LoginManager.ugid)
            return;
        
        // Firebase events may arrive off the Unity thread, so the proxy list is read and changed
        // on the main thread.
        SyncContext.RunOnUnityThread(() =>
        {
        var proxy = GetProxy(key);

        
        // The cap is checked here to skip the player-info request when it is already reached, and
        // again in the callback, since proxies may have been added while the request was pending.
        if (!proxy && proxies.Count >= maxProxies)
            return;
        
        BellaRenFirebase.GetPlayerInfo(key, _pi =>
        {
            var pi = (BellaRenFirebase.PlayerInfo) _pi;

            if (pi == null)
                return;

            if (!proxy)
            {
                if (proxies.Count >= maxProxies)
                    return;

                var go = Instantiate(pi.appearance[AvatarOutfitData.bodyTypeOffset] != 0 ? femaleProxyPrefab : maleProxyPrefab);
                go.SetActive(true);
                
                proxy = go.GetComponent<AvatarProxy>();
                proxies.Add(proxy);
                // UpdateAvatar runs only for new proxies; an existing proxy keeps its look and
                // only gets new info, a new position and a new random yaw.
                proxy.UpdateAvatar(key, pi.appearance);
                
            }

            proxy.info = pi;
            
            proxy.transform.SetPositionAndRotation(pi.commonsLocation,
                Quaternion.Euler(0, UGen.random.NextFloat() * 360, 0));
            
            proxy.Healthbar?.SetSource(proxy);
            proxy.Healthbar?.Refresh();
        });
        });
    }
    
    /// <summary>
    /// Unlike HandleChildAdded, this does not check the outpost mode, so any removal destroys a
    /// matching proxy; keys with no proxy are ignored.
    /// </summary>
    static void HandleChildRemoved(object sender, ChildChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            return;
        }

        var key = int.Parse(args.Snapshot.Key);
        
        SyncContext.RunOnUnityThread(() =>
        {
            var p = GetProxy(key);

            if (p)
            {
                proxies.Remove(p);
                Destroy(p.gameObject);
            }
        });
    }

    internal static string roomChatChannel;

    internal static void JoinRoom(string id)
    {
        roomChatChannel = roomChatPrefix + id;
        nextSendTime = Time.time + sendDelay;
    }
    internal static void LeaveRoom()
    {
        BellaRenFirebase.UnsubscribeFromRoomChat();
        
        MightChangeCommons();
    }

    
    internal static string[] commonsInstanceNames
    {
        get
        {
            // The names are fetched again whenever the cache is null or empty, so an empty result
            // is requested again on the next read.
            if (commonsDataNames.IsNullOrEmpty())
                commonsDataNames = OutpostData.GetAllDataNames();
            return commonsDataNames;
        }
    }

    internal static string GetNameById(int id)
    {
        // C#'s % keeps the sign of id, so a negative id stays negative and returns "error", as
        // does a remainder beyond the name list.
        id = id % UGen.lobbyCount;
        if (id >= 0 && id < commonsInstanceNames.Length)
            return commonsInstanceNames[id];
        return "error";
    }
    
   
    internal static void GetNameFromUGID(int ugid, Action<string> action)
    {
        // Lookups go from cheapest to costliest: cached profiles, then Photon nicknames in the
        // room, then the chat database, then the server record. action may therefore run later,
        // from a callback.
        foreach (var pd in ProfileData.profileDatas)
        {
            if (pd.ugid == ugid)
            {
                action.Invoke(pd.name);
                return; 
            }
        }
        
        // Update the current room data, if the player is not in the room then we can save a DB call 
        if (PhotonNetwork.InRoom)
        {
            foreach (var player in NetworkManager.roomPlayers)
            {
                if (player.GetUGID() == ugid)
                {
                    action.Invoke(player.NickName);
                    return;  
                }
            }
        }

        
        BellaRenFirebase.GetPlayerName(ugid, _rv =>
        {
            if (_rv != null)
                action.Invoke((string) _rv);
            else
            {
                Server.GetPlayerRecord(ugid, response =>
                {
                    action.Invoke(response.Get<Daldatec.Player>().Name.S());
                });
            }
        });
    }
    

    internal static Vector3 FindGoodProxyPosition()
    {
        var pc = PlayerCharacter.localInstance;
        
        if (pc == null)
            return new Vector3(0,1024,0);
        
        var pos = pc.tr.position;
        var portals = DestructionGameStateManager.FindVoxelsOfType<QuickPlayPortalBlock>();
        
        // Only portals within 10 horizontal units count. dist ends as the nearest one's distance,
        // and normal points from that portal to the player with y zeroed.
        var dist = 10f;
        var normal = new Vector3();
        
        for (var i = 0; i < portals.Count; i++)
        {
            var q = pos - portals[i].transform.position;
            q.y = 0;
            var m = q.magnitude;
            if (m <= dist)
            {
                dist = m;
                normal = q;
            }
        }

        // This pushes the position out to the 10-unit ring: at 4 units from a portal edgeDistOf3
        // is 6, and normal scaled by 6/4 moves pos 6 units further out. With no portal in range it
        // is 0, and the player's own position is used and stored. A wall hit in the raycast below
        // stops 2 units short of that wall.
        var edgeDistOf3 = 10 - dist;
        if (edgeDistOf3 > 0)
        {
            pos.y += 4;

            if (Physics.Raycast(pos, normal, out var hit, edgeDistOf3, Layer.cubeMask | Layer.playspaceBoundMask))
                pos = hit.point - hit.normal * 2;
            else
                pos += normal * (edgeDistOf3 / normal.magnitude);
            
            // The position snaps down to ground within 12 units. Without ground it is returned
            // without being stored as the commons hint.
            if (Physics.Raycast(pos, Vector3.down, out var hit2, 12, Layer.constructionLayersMask | Layer.playspaceBoundMask))
                pos = hit2.point;
            else
                return pos;
        }

        commonsPositionHint = pos;
        instanceOfCommonsPositionHint = (byte)NetworkManager.commonsInstance;
        
        
        return pos;
    }
}
}
