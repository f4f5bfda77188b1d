/*
 * Wraps the Firebase SDK for the game: start-up and remote config lookups, player presence,
 * outpost and match room listings, the matchmaking queue, room and private chat, party membership
 * and signalling, and portrait storage. InitializeFirebase must finish before the database is
 * used. Most methods check databaseInitialized or signedIn first; otherwise they do nothing, or
 * hand back null or an empty result. Presence nodes register server-side disconnect writes. The
 * static references that track the commons proxy, the queue entry and the room kill trigger are
 * cleared before being replaced, so only one of each is armed. Callback-style reads continue on
 * the main thread through ContinueWithOnMainThread, while the Task methods await the SDK calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Messaging;
using Firebase.RemoteConfig;
using Firebase.Storage;
using UI.Systems.Social.Chat.Data;
using UnityEngine;

namespace u
{
/// <summary>
/// The game's Firebase wrapper: remote config, player status and info, outpost and match rooms, the
/// matchmaking queue, room and private chat, parties (members, invites, chat, queue signals) and
/// portrait storage. Database layout:
/// players/&lt;ugid&gt;/{status,info,party,partyInvites/&lt;pid&gt;}, parties/&lt;pid&gt;/{members,chat,queue,queueRequests},
/// o/&lt;instance&gt;/&lt;ugid&gt; (proxies left in a commons), op/&lt;instance&gt; (outpost player counts),
/// m/&lt;prefix&gt;/&lt;id&gt; (match rooms), q/&lt;prefix&gt;/&lt;ugid&gt; (queued players), pm/&lt;ugid&gt;, rc/&lt;channel&gt;.
/// </summary>
public static class BellaRenFirebase
{
    /// <summary>
    /// Becomes true once the dependency check has ended, whether or not Firebase turned out usable.
    /// </summary>
    public static bool dependenciesChecked;
    /// <summary>
    /// Means only that the fetch ended, not that it succeeded.
    /// </summary>
    public static bool remoteConfigInitialized;
    public static bool databaseInitialized;
    /// <summary>
    /// True only when the database is up and a login has assigned a nonzero ugid.
    /// </summary>
    public static bool isUserValid => signedIn;
    public static string firebaseMessagingToken;
    public static FirebaseDatabase database;
    /// <summary>
    /// After start-up, database and chatDb refer to the same default instance.
    /// </summary>
    public static FirebaseDatabase chatDb;
    public static FirebaseStorage storage;

    const string portraitBucket = "gs://game-storage.example/ugw/portraits";
    /// <summary>
    /// 1 &lt;&lt; 20 is 1,048,576 bytes. DownloadPortrait asks for no more than this.
    /// </summary>
    const long maxPortraitSize = 1 << 20;
    // Queue entries older than this are from clients that never unregistered.
    const int queueStaleSeconds = 300;

    /// <summary>
    /// The mode is remembered even while signed out, so UpdatePlayerInfo and EndPause publish the
    /// latest one later.
    /// </summary>
    static global::StartMode currentMode = global::StartMode.offline;

    #region Start-up and remote config

    /// <summary>
    /// With Firebase disabled both flags are set at once, so nothing waits on it.
    /// </summary>
    public static void InitializeFirebase()
    {
        if (UGen.firebaseDisabled)
        {
            // Both flags are marked so that code polling them proceeds, and TryConfig then returns
            // defaults.
            dependenciesChecked = remoteConfigInitialized = true;
            return;
        }

        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task =>
        {
            // Only a completed check that reports Available sets up the database. A faulted task
            // or any other status takes the fallback.
            if (task.Status == TaskStatus.RanToCompletion && task.Result == DependencyStatus.Available)
            {
                database = chatDb = FirebaseDatabase.DefaultInstance;
                databaseInitialized = true;
                storage = FirebaseStorage.DefaultInstance;
                // The handler only stores the newest messaging token.
                FirebaseMessaging.TokenReceived += (s, e) => firebaseMessagingToken = e.Token;
                // The flag is set when the fetch finishes in any way, so a failed fetch still
                // unblocks waiting callers.
                FirebaseRemoteConfig.DefaultInstance.FetchAndActivateAsync().ContinueWithOnMainThread(t => remoteConfigInitialized = true);
            }
            else
            {
                Debug.LogError("Firebase dependencies unavailable: " + (task.Exception?.Message ?? task.Result.ToString()));
                // Disabling Firebase here makes TryConfig and later start-up behave as in the
                // disabled branch.
                UGen.firebaseDisabled = true;
                remoteConfigInitialized = true;
            }
            dependenciesChecked = true;
        });
    }

    /// <summary>
    /// A key the console does not hold gives the caller's default.
    /// </summary>
    static bool TryConfig(string key, out ConfigValue value)
    {
        value = default;
        // Before remote config finishes, or with Firebase disabled, every ConfigGet call returns
        // the caller's default.
        if (UGen.firebaseDisabled || !remoteConfigInitialized) return false;
        value = FirebaseRemoteConfig.DefaultInstance.GetValue(key);
        // StaticValue means neither the console nor in-app defaults hold the key, so the caller's
        // default is used instead.
        return value.Source != ValueSource.StaticValue;
    }

    /// <summary>
    /// Remote config numbers are read as long or double and then narrowed to the requested type.
    /// </summary>
    public static int ConfigGetInt(string key, int defaultValue = 0) => TryConfig(key, out var v) ? (int)v.LongValue : defaultValue;
    public static float ConfigGetFloat(string key, float defaultValue = 0) => TryConfig(key, out var v) ? (float)v.DoubleValue : defaultValue;
    public static string ConfigGetString(string key, string defaultValue = "") => TryConfig(key, out var v) ? v.StringValue : defaultValue;

    #endregion

    #region Player status and info

    [Serializable]
    public class PlayerInfo
    {
        public string name;
        public string avatarUrl;
        public byte[] appearance;
        public Vector3 commonsLocation;
        public global::StartMode startMode;
        public float skill;

        /// <summary>
        /// Packed as stored: bits 0-7 the start mode, bits 8-15 the commons instance (0xFF none).
        /// 0xFF00 is offline.
        /// </summary>
        public struct Status
        {
            public int data;

            internal static Status offline => new Status { data = 0xFF00 };

            /// <summary>
            /// Example: a mode with value 3 and instance 5 pack to 3 | (5 &lt;&lt; 8) = 1283, and a
            /// negative instance stores 0xFF in the high byte. Only the low 8 bits of the instance
            /// are kept, so instances 0 to 254 round-trip and 255 reads back as -1.
            /// </summary>
            internal Status(global::StartMode mode, int instance) { data = (byte)mode | ((instance < 0 ? 0xFF : instance & 0xFF) << 8); }

            public global::StartMode startMode => (global::StartMode)(data & 0xFF);
            /// <summary>
            /// Decoding mirrors the constructor: a high byte of 0xFF gives -1.
            /// </summary>
            public int outpostInstance => ((data >> 8) & 0xFF) == 0xFF ? -1 : (data >> 8) & 0xFF;
            public bool isOnline => startMode != global::StartMode.offline && startMode != global::StartMode.invalid;
            /// <summary>
            /// Used for display: offline and invalid modes both show as Offline.
            /// </summary>
            public string GetStatus() => isOnline ? startMode.Name() : "Offline";
        }

        internal static PlayerInfo FromSnapshot(DataSnapshot s)
        {
            // A missing node gives null, which callers treat the same as a failed read.
            if (!s.Exists) return null;
            return new PlayerInfo
            {
                name = s.Child("n").Value as string,
                avatarUrl = s.Child("a").Value as string,
                appearance = s.Child("p").Value is string p ? Convert.FromBase64String(p) : new byte[64],
                commonsLocation = new Vector3(F(s, "x"), F(s, "y"), F(s, "z")),
                startMode = (global::StartMode)(int)F(s, "m"),
                skill = F(s, "s"),
            };
        }

        /// <summary>
        /// Any missing child reads as 0. Stored numbers may come back as long or double, hence
        /// Convert.
        /// </summary>
        static float F(DataSnapshot s, string key) => s.Child(key).Value is object o ? Convert.ToSingle(o) : 0;
    }

    static DatabaseReference PlayerRef(int ugid) => database.GetReference("players/" + ugid);
    static bool signedIn => databaseInitialized && LoginManager.ugid != 0;

    /// <summary>
    /// Publishes where this player is; the database sets the player offline when the connection drops.
    /// </summary>
    public static void SetPlayerStatus(global::StartMode mode)
    {
        currentMode = mode;
        if (!signedIn) return;
        var status = PlayerRef(LoginManager.ugid).Child("status");
        // The commons instance is only published in preLobby. Other modes store 0xFF (none) in the
        // high byte.
        status.SetValueAsync(new PlayerInfo.Status(mode, mode == global::StartMode.preLobby ? NetworkManager.commonsInstance : -1).data);
        // Registered again on each call. The server writes 0xFF00 after this client's connection
        // drops.
        status.OnDisconnect().SetValue(PlayerInfo.Status.offline.data);
        UpdatePlayerInfo();
    }

    public static void UpdatePlayerInfo()
    {
        if (!signedIn) return;
        var update = new Dictionary<string, object>
        {
            { "m", (int)currentMode },
            { "s", LoginManager.player?.meta != null ? LoginManager.GetSkill() : 0f },
        };
        // Optional fields are only written when known. Because UpdateChildrenAsync merges, absent
        // values leave the stored ones, and the x, y, z position, alone.
        if (LoginManager.player != null) update["n"] = LoginManager.player.name;
        if (!string.IsNullOrEmpty(LoginManager.character.avatar_url)) update["a"] = LoginManager.character.avatar_url;
        if (LoginManager.appearance != null) update["p"] = Convert.ToBase64String(LoginManager.appearance);
        PlayerRef(LoginManager.ugid).Child("info").UpdateChildrenAsync(update);
    }

    /// <summary>
    /// Leaves this player's proxy in the current commons at pos, so others there can see and follow them.
    /// </summary>
    public static void UpdatePlayerCommonsPosition(Vector3 pos)
    {
        // A negative commonsInstance means the player is not in a commons, so nothing is left
        // behind.
        if (!signedIn || NetworkManager.commonsInstance < 0) return;
        UpdatePlayerInfo();
        // Merged into info beside the fields UpdatePlayerInfo writes.
        PlayerRef(LoginManager.ugid).Child("info").UpdateChildrenAsync(new Dictionary<string, object> { { "x", pos.x }, { "y", pos.y }, { "z", pos.z } });
        // Set replaces any earlier proxy, so moving between commons leaves a single node.
        avatarProxyRef.Set(chatDb.GetReference($"o/{NetworkManager.commonsInstance}/{LoginManager.ugid}"));
    }

    /// <summary>
    /// The node this player's commons proxy lives at; Clear(true) removes it from the commons.
    /// </summary>
    public sealed class ProxyRef
    {
        DatabaseReference reference;

        internal void Set(DatabaseReference r)
        {
            // The previous node and its disconnect hook are removed before the new one is taken.
            Clear(true);
            reference = r;
            // The node holds the server time it was written, and the server deletes it if this
            // client disconnects.
            r.SetValueAsync(ServerValue.Timestamp);
            r.OnDisconnect().RemoveValue();
        }

        public void Clear(bool remove)
        {
            if (reference == null) return;
            // Clear(false) keeps the node in the database but stops its automatic removal and
            // forgets it.
            if (remove) reference.RemoveValueAsync();
            reference.OnDisconnect().Cancel();
            reference = null;
        }
    }

    public static readonly ProxyRef avatarProxyRef = new ProxyRef();

    /// <summary>
    /// The callback gets the player's PlayerInfo, or null when none is stored; it runs on the main thread.
    /// </summary>
    public static void GetPlayerInfo(int ugid, Action<object> onResult)
    {
        // Without a database the callback still runs, synchronously, with null.
        if (!databaseInitialized) { onResult?.Invoke(null); return; }
        PlayerRef(ugid).Child("info").GetValueAsync().ContinueWithOnMainThread(t =>
            onResult?.Invoke(t.Status == TaskStatus.RanToCompletion ? PlayerInfo.FromSnapshot(t.Result) : null));
    }

    public static void GetPlayerName(int ugid, Action<object> onResult) =>
        GetPlayerInfo(ugid, o => onResult?.Invoke(string.IsNullOrEmpty((o as PlayerInfo)?.name) ? null : ((PlayerInfo)o).name));

    public static void GetPlayerAvatarUrl(int ugid, Action<object> onResult) =>
        GetPlayerInfo(ugid, o => onResult?.Invoke(string.IsNullOrEmpty((o as PlayerInfo)?.avatarUrl) ? null : ((PlayerInfo)o).avatarUrl));

    /// <summary>
    /// A player with no stored status is offline.
    /// </summary>
    public static async Task GetStatusAsync(int ugid, Action<int, PlayerInfo.Status> onStatus)
    {
        var status = PlayerInfo.Status.offline;
        if (databaseInitialized)
        {
            // A failed read throws out of the await, so onStatus is not called in that case.
            var snap = await PlayerRef(ugid).Child("status").GetValueAsync();
            if (snap.Exists) status.data = Convert.ToInt32(snap.Value);
        }
        onStatus?.Invoke(ugid, status);
    }

    public static void StartPause()
    {
        // Only the status is changed and currentMode stays, so EndPause can restore it and
        // register the disconnect write again.
        if (signedIn) PlayerRef(LoginManager.ugid).Child("status").SetValueAsync(PlayerInfo.Status.offline.data);
    }

    /// <summary>
    /// Republishes the mode saved in currentMode, including its disconnect write.
    /// </summary>
    public static void EndPause() => SetPlayerStatus(currentMode);

    /// <summary>
    /// Going offline runs the disconnect writes: status offline, proxy, queue entry and room trigger.
    /// </summary>
    public static void Shutdown()
    {
        // Listeners are detached before the connection closes.
        ShutdownPrivateChat();
        UnsubscribeFromRoomChat();
        database?.GoOffline();
    }

    #endregion

    #region Outposts, match rooms and the matchmaking queue

    public class OutpostRoomData
    {
        public int id;
        public int playerCount;
    }

    public class MatchRoomData
    {
        public int id;
        public RoomData d = new RoomData();

        public class RoomData
        {
            public int timeCreated;
            public int levelId;
            public int playerCount;
        }
    }

    static List<OutpostRoomData> ReadOutposts(DataSnapshot s) =>
        s.Children.Select(c => new OutpostRoomData { id = int.Parse(c.Key), playerCount = Convert.ToInt32(c.Value) }).ToList();

    public static void UpdateOutpostPlayerCount(int instance, int count)
    {
        // Overwrites the count for this instance. GetOutpostPlayerCounts reads every op entry.
        if (databaseInitialized) database.GetReference("op/" + instance).SetValueAsync(count);
    }

    /// <summary>
    /// The rooms of one commons: instance, instance + lobbyCount, instance + 2 * lobbyCount and so on.
    /// </summary>
    public static void GetOutpostPlayerCounts(int instance, Action<List<OutpostRoomData>> onResult)
    {
        if (!databaseInitialized) { onResult?.Invoke(new List<OutpostRoomData>()); return; }
        database.GetReference("op").GetValueAsync().ContinueWithOnMainThread(t =>
            onResult?.Invoke(t.Status != TaskStatus.RanToCompletion ? new List<OutpostRoomData>()
                : ReadOutposts(t.Result).Where(r => r.id % UGen.lobbyCount == instance % UGen.lobbyCount).ToList()));
    }

    /// <summary>
    /// The callback runs once for each outpost room known.
    /// </summary>
    public static void GetOutpostPlayerCounts(Action<OutpostRoomData> onEach)
    {
        // With no database or a failed read the callback never runs, unlike the list overload.
        if (!databaseInitialized) return;
        database.GetReference("op").GetValueAsync().ContinueWithOnMainThread(t =>
        {
            if (t.Status == TaskStatus.RanToCompletion)
                foreach (var r in ReadOutposts(t.Result)) onEach?.Invoke(r);
        });
    }

    /// <summary>
    /// Rooms are grouped by a one-character pool prefix, so ids only need to be unique within a
    /// pool.
    /// </summary>
    static DatabaseReference MatchRef(char prefix, int id) => database.GetReference($"m/{prefix}/{id}");

    static MatchRoomData ReadMatch(DataSnapshot c) => new MatchRoomData
    {
        id = int.Parse(c.Key),
        d = new MatchRoomData.RoomData
        {
            timeCreated = c.HasChild("t") ? Convert.ToInt32(c.Child("t").Value) : 0,
            levelId = c.HasChild("l") ? Convert.ToInt32(c.Child("l").Value) : 0,
            playerCount = c.HasChild("p") ? Convert.ToInt32(c.Child("p").Value) : 0,
        }
    };

    public static void GetMatchRooms(char prefix, Action<List<MatchRoomData>> onResult)
    {
        if (!databaseInitialized) { onResult?.Invoke(new List<MatchRoomData>()); return; }
        database.GetReference("m/" + prefix).GetValueAsync().ContinueWithOnMainThread(t =>
            onResult?.Invoke(t.Status != TaskStatus.RanToCompletion ? new List<MatchRoomData>() : t.Result.Children.Select(ReadMatch).ToList()));
    }

    /// <summary>
    /// Claims the room id; when another host got there first with a level, the callback gets that level.
    /// </summary>
    public static void SetMatchData(char prefix, MatchRoomData room, Action<int> onLevelId)
    {
        if (!databaseInitialized) { onLevelId?.Invoke(room.d.levelId); return; }
        // Captured by both the transaction function and the continuation; it holds the level the
        // callback reports.
        int levelId = room.d.levelId;
        // An existing room with a nonzero level is kept and its level reported. Otherwise this
        // room's t, l and p are written, so a room zeroed by ZeroMatchLevelId can be claimed
        // again.
        MatchRef(prefix, room.id).RunTransaction(data =>
        {
            var existing = data.Value as Dictionary<string, object>;
            if (existing != null && existing.TryGetValue("l", out var l) && Convert.ToInt32(l) != 0)
                levelId = Convert.ToInt32(l);
            else
                data.Value = new Dictionary<string, object> { { "t", room.d.timeCreated }, { "l", room.d.levelId }, { "p", room.d.playerCount } };
            return TransactionResult.Success(data);
        }).ContinueWithOnMainThread(t => onLevelId?.Invoke(levelId));
    }

    /// <summary>
    /// A zero level id closes the room to matchmaking.
    /// </summary>
    public static void ZeroMatchLevelId(char prefix, int id)
    {
        // SetMatchData treats l == 0 as free, so this also lets a later host reclaim the id.
        if (databaseInitialized) MatchRef(prefix, id).Child("l").SetValueAsync(0);
    }

    public static void UpdateMatchPlayers(char prefix, int id, int playerCount)
    {
        if (databaseInitialized) MatchRef(prefix, id).Child("p").SetValueAsync(playerCount);
    }

    /// <summary>
    /// The single room armed for removal on disconnect, or null.
    /// </summary>
    static DatabaseReference roomKillRef;

    /// <summary>
    /// The last player in a room arms its removal for when the connection drops.
    /// </summary>
    public static void SetRoomKillTrigger(char prefix, int id)
    {
        if (!databaseInitialized) return;
        // Any room armed before is disarmed without being deleted, so only one room is armed at a
        // time.
        ClearRoomKillTrigger(false);
        roomKillRef = MatchRef(prefix, id);
        // The whole room node, not just l or p, is deleted on disconnect.
        roomKillRef.OnDisconnect().RemoveValue();
    }

    /// <summary>
    /// Disarms the trigger; removeNow carries out the removal first.
    /// </summary>
    public static void ClearRoomKillTrigger(bool removeNow)
    {
        if (roomKillRef == null) return;
        if (removeNow) roomKillRef.RemoveValueAsync();
        roomKillRef.OnDisconnect().Cancel();
        roomKillRef = null;
    }

    /// <summary>
    /// This player's queue entry, or null when not queued.
    /// </summary>
    static DatabaseReference quepidRef;

    static void QuepidRegister(char prefix, bool inMatch)
    {
        if (!signedIn) return;
        // Any earlier entry is replaced, so this player is queued in one pool at a time.
        QuepidUnregister();
        quepidRef = database.GetReference($"q/{prefix}/{LoginManager.ugid}");
        // t is the registration time that GetQueuedPlayers compares with queueStaleSeconds; m set
        // to 1 marks a player already in a match.
        quepidRef.SetValueAsync(new Dictionary<string, object> { { "t", SmallTime.Now() }, { "m", inMatch ? 1 : 0 } });
        quepidRef.OnDisconnect().RemoveValue();
    }

    public static void QuepidRegisterWaiting(char prefix) => QuepidRegister(prefix, false);
    public static void QuepidRegisterInMatch(char prefix) => QuepidRegister(prefix, true);

    public static void QuepidUnregister()
    {
        if (quepidRef == null) return;
        quepidRef.RemoveValueAsync();
        // Also cancels the disconnect removal registered with the entry.
        quepidRef.OnDisconnect().Cancel();
        quepidRef = null;
    }

    /// <summary>
    /// The callback gets a QueuedPlayersResult: the players waiting in this pool (and those already in a
    /// match when join-in-progress is allowed); count -1 when the read failed.
    /// </summary>
    public static void GetQueuedPlayers(char prefix, bool allowJoinInProgress, Action<object> onResult)
    {
        // A count of -1 tells the caller the count is unknown, as opposed to an empty queue.
        if (!databaseInitialized) { onResult?.Invoke(new QueuedPlayersResult { count = -1, ugids = new int[0] }); return; }
        database.GetReference("q/" + prefix).GetValueAsync().ContinueWithOnMainThread(t =>
        {
            if (t.Status != TaskStatus.RanToCompletion) { onResult?.Invoke(new QueuedPlayersResult { count = -1, ugids = new int[0] }); return; }
            int now = SmallTime.Now();
            var ugids = t.Result.Children
                .Where(c => now - Convert.ToInt32(c.Child("t").Value ?? 0) < queueStaleSeconds)
                .Where(c => allowJoinInProgress || Convert.ToInt32(c.Child("m").Value ?? 0) == 0)
                .Select(c => int.Parse(c.Key)).ToArray();
            onResult?.Invoke(new QueuedPlayersResult { count = ugids.Length, ugids = ugids });
        });
    }

    #endregion

    #region Room chat and private messages

    static DatabaseReference roomChatRef;
    /// <summary>
    /// ChildAdded also reports children already present when it is attached, so messages sent
    /// before this time are flagged as history.
    /// </summary>
    static DateTime roomChatSubscribedAt;
    static DatabaseReference privateChatRef;

    public static bool isSubscribedToRoomChat => roomChatRef != null;

    public static void SubscribeToRoomChat(string channel)
    {
        // Unsubscribes first, so only one channel is listened to. An empty channel leaves it
        // unsubscribed.
        UnsubscribeFromRoomChat();
        if (!databaseInitialized || string.IsNullOrEmpty(channel)) return;
        roomChatSubscribedAt = DateTime.UtcNow;
        roomChatRef = chatDb.GetReference("rc/" + channel);
        roomChatRef.ChildAdded += HandleRoomChatAdded;
    }

    public static void UnsubscribeFromRoomChat()
    {
        if (roomChatRef == null) return;
        // The same handler instance is detached, so later ChildAdded events for that channel stop.
        roomChatRef.ChildAdded -= HandleRoomChatAdded;
        roomChatRef = null;
    }

    static void HandleRoomChatAdded(object sender, ChildChangedEventArgs e)
    {
        if (e.DatabaseError != null || !(e.Snapshot.Value is Dictionary<string, object> m)) return;
        // ts holds DateTime ticks as written by Send. A missing ts gives tick 0, which always
        // counts as history.
        var sent = new DateTime(m.TryGetValue("ts", out var ts) ? Convert.ToInt64(ts) : 0, DateTimeKind.Utc);
        // Missing fields default to sender 0, empty text, not admin and a team filter of
        // byte.MaxValue.
        var data = new ChatMessageData(UI.Systems.Social.Chat.Chat.chatIdCommons, m.TryGetValue("s", out var s) ? Convert.ToInt32(s) : 0, e.Snapshot.Key,
            m.TryGetValue("t", out var t) ? t as string ?? "" : "", new List<ChatMessageData.Reaction>(), new List<int>(),
            m.TryGetValue("a", out var a) && a is bool admin && admin, sent, sent < roomChatSubscribedAt,
            m.TryGetValue("f", out var f) ? Convert.ToByte(f) : byte.MaxValue);
        // Handed to SocialServer listeners; with none attached, the message is dropped.
        SocialServer.onChatMessage?.Invoke(data);
    }

    /// <summary>
    /// Posts a room chat message to the current room channel; every subscriber, the sender too, receives it.
    /// </summary>
    internal static void Send(ChatMessageData message)
    {
        // When not subscribed, the message still goes to the channel BellaRenChat names, if any.
        // With neither, nothing is sent.
        var channel = roomChatRef ?? (databaseInitialized && BellaRenChat.roomChatChannel != null ? chatDb.GetReference("rc/" + BellaRenChat.roomChatChannel) : null);
        if (channel == null) return;
        var r = channel.Push();
        // The push key is known before the write, so the sender's message id matches the key its
        // own copy arrives with.
        message.messageId = r.Key;
        r.SetValueAsync(new Dictionary<string, object>
        {
            { "s", message.senderUGID }, { "t", message.text }, { "ts", DateTime.UtcNow.Ticks },
            { "a", message.isAdminMessage }, { "f", message.teamFilter },
        });
    }

    public static void InitializePrivateChat()
    {
        // Guards against attaching the handler twice.
        if (!signedIn || privateChatRef != null) return;
        // Each player's mailbox is pm/<ugid>, the path SendPrivateMessage pushes to.
        privateChatRef = database.GetReference("pm/" + LoginManager.ugid);
        privateChatRef.ChildAdded += HandlePrivateMessage;
    }

    public static void ShutdownPrivateChat()
    {
        if (privateChatRef == null) return;
        privateChatRef.ChildAdded -= HandlePrivateMessage;
        privateChatRef = null;
    }

    // Each message is read once: it is removed from the mailbox as it is handed on.
    static void HandlePrivateMessage(object sender, ChildChangedEventArgs e)
    {
        if (e.DatabaseError != null) return;
        // Removed before the checks, so malformed messages are deleted too and not delivered
        // again.
        e.Snapshot.Reference.RemoveValueAsync();
        if (e.Snapshot.Value is Dictionary<string, object> message && message.ContainsKey(SocialServer.keyPMType) && message.ContainsKey(SocialServer.keyPMSender))
            SocialServer.OnPrivateMessage(message);
    }

    internal static void SendPrivateMessage(int ugid, SocialServer.MessageType type, Dictionary<string, object> data = null)
    {
        if (!signedIn) return;
        // Copies data so the caller's dictionary is not changed. Type and sender overwrite any
        // same-named keys.
        var message = data != null ? new Dictionary<string, object>(data) : new Dictionary<string, object>();
        message[SocialServer.keyPMType] = (long)type;
        message[SocialServer.keyPMSender] = (long)LoginManager.ugid;
        // Push gives each message its own key, so several sends don't overwrite one another.
        database.GetReference("pm/" + ugid).Push().SetValueAsync(message);
    }

    #endregion

    #region Parties

    /// <summary>
    /// Values stored per member under parties/&lt;pid&gt;/members; a non-member reads as Unknown, the same as Invalid.
    /// </summary>
    public enum PlayerPartyMemberStatus
    {
        /// <summary>
        /// The order matters: values from Member up count as active members in
        /// GetPartyPlayerHighestSkill.
        /// </summary>
        Invalid = 0,
        Pending = 1,
        Member = 2,
        Leader = 3,
        Unknown = Invalid,
    }

    public class PlayerParty
    {
        public long id;
        /// <summary>
        /// Maps each member's ugid to a PlayerPartyMemberStatus value.
        /// </summary>
        public Dictionary<int, int> members = new Dictionary<int, int>();
    }

    [Serializable]
    public class FirebaseChatMessage
    {
        public int senderId;
        public string text;
        public long timestampUtc;
        /// <summary>
        /// Holds the push key; NonSerialized keeps it out of JsonUtility parsing.
        /// </summary>
        [NonSerialized] public string firebaseMessageId;
    }

    static DatabaseReference PartyRef(long pid) => database.GetReference("parties/" + pid);

    public static async Task<long> GetPlayerPartyAsync(int ugid)
    {
        if (!databaseInitialized) return 0;
        var s = await PlayerRef(ugid).Child("party").GetValueAsync();
        // 0 means no party, and is also returned when the database is down.
        return s.Exists ? Convert.ToInt64(s.Value) : 0;
    }

    /// <summary>
    /// Null when the party no longer exists.
    /// </summary>
    public static async Task<PlayerParty> GetPartyAsync(long pid)
    {
        if (!databaseInitialized) return null;
        var s = await PartyRef(pid).Child("members").GetValueAsync();
        if (!s.Exists) return null;
        // Only the members node is read, so chat and queue data are not loaded.
        return new PlayerParty { id = pid, members = s.Children.ToDictionary(c => int.Parse(c.Key), c => Convert.ToInt32(c.Value)) };
    }

    public static async Task<PlayerParty> CreatePartyAsync(long pid, int leaderUgid)
    {
        if (!databaseInitialized) return null;
        // One multi-path update writes the membership and the leader's pointer together. The party
        // is then read back, giving null if the read finds nothing.
        await database.RootReference.UpdateChildrenAsync(new Dictionary<string, object>
        {
            { $"parties/{pid}/members/{leaderUgid}", (int)PlayerPartyMemberStatus.Leader },
            { $"players/{leaderUgid}/party", pid },
        });
        return await GetPartyAsync(pid);
    }

    /// <summary>
    /// Every member, pending ones too, is removed, so each subscriber hears its own removal.
    /// </summary>
    public static async Task DestroyPartyAsync(long pid)
    {
        // Without a database GetPartyAsync returns null, so nothing is written.
        var party = await GetPartyAsync(pid);
        if (party == null) return;
        var update = new Dictionary<string, object> { { $"parties/{pid}", null } };
        // Member pointers and invites live under players/, so the member list is read first to
        // know which ones to clear.
        foreach (var m in party.members) AddLeave(update, pid, m.Key, m.Value);
        await database.RootReference.UpdateChildrenAsync(update);
    }

    // An invitee's own party pointer may name another party, so only a joined member's is cleared.
    static void AddLeave(Dictionary<string, object> update, long pid, int ugid, int status)
    {
        update[$"parties/{pid}/members/{ugid}"] = null;
        update[$"players/{ugid}/partyInvites/{pid}"] = null;
        if (status != (int)PlayerPartyMemberStatus.Pending) update[$"players/{ugid}/party"] = null;
    }

    public static async Task RemovePartyMemberAsync(long pid, int ugid)
    {
        if (!databaseInitialized) return;
        var status = await PartyRef(pid).Child($"members/{ugid}").GetValueAsync();
        var update = new Dictionary<string, object>();
        // A member with no stored status is treated as Pending, so their party pointer is left
        // alone.
        AddLeave(update, pid, ugid, status.Exists ? Convert.ToInt32(status.Value) : (int)PlayerPartyMemberStatus.Pending);
        await database.RootReference.UpdateChildrenAsync(update);
    }

    public static Task SendPartyRequestAsync(long pid, int fromUgid, int toUgid)
    {
        if (!databaseInitialized) return Task.CompletedTask;
        // The Pending membership and the invite mailbox entry holding the inviter's ugid are
        // written together.
        return database.RootReference.UpdateChildrenAsync(new Dictionary<string, object>
        {
            { $"parties/{pid}/members/{toUgid}", (int)PlayerPartyMemberStatus.Pending },
            { $"players/{toUgid}/partyInvites/{pid}", fromUgid },
        });
    }

    /// <summary>
    /// Same as removing: the invitee's pending entry and invite go, and their own party pointer
    /// stays.
    /// </summary>
    public static Task CancelPartyRequestAsync(long pid, int ugid) => RemovePartyMemberAsync(pid, ugid);

    public static Task AcceptPartyRequestAsync(long pid)
    {
        if (!signedIn) return Task.CompletedTask;
        int me = LoginManager.ugid;
        // Joins in one update: status Member, party pointer set and invite removed.
        return database.RootReference.UpdateChildrenAsync(new Dictionary<string, object>
        {
            { $"parties/{pid}/members/{me}", (int)PlayerPartyMemberStatus.Member },
            { $"players/{me}/party", pid },
            { $"players/{me}/partyInvites/{pid}", null },
        });
    }

    /// <summary>
    /// Drops the invite and, while still only pending, this player's place in the party.
    /// </summary>
    public static async Task DeclinePartyRequestAsync(long pid)
    {
        if (!signedIn) return;
        int me = LoginManager.ugid;
        var status = await PartyRef(pid).Child($"members/{me}").GetValueAsync();
        var update = new Dictionary<string, object> { { $"players/{me}/partyInvites/{pid}", null } };
        // A player who has already accepted keeps their membership; only the invite is dropped.
        if (status.Exists && Convert.ToInt32(status.Value) == (int)PlayerPartyMemberStatus.Pending)
            update[$"parties/{pid}/members/{me}"] = null;
        await database.RootReference.UpdateChildrenAsync(update);
    }

    /// <summary>
    /// Each entry is (party id, inviting player's ugid).
    /// </summary>
    public static async Task<List<(long, int)>> GetPartyRequestsAsync(int ugid)
    {
        if (!databaseInitialized) return new List<(long, int)>();
        var s = await PlayerRef(ugid).Child("partyInvites").GetValueAsync();
        // Example: an invite key "42" with value 7 gives (42, 7).
        return s.Children.Select(c => (long.Parse(c.Key), Convert.ToInt32(c.Value))).ToList();
    }

    public static Task SetMemberStatusAsync(long pid, int ugid, PlayerPartyMemberStatus status)
    {
        if (!databaseInitialized) return Task.CompletedTask;
        return PartyRef(pid).Child($"members/{ugid}").SetValueAsync((int)status);
    }

    public static void SubscribeToPartyInviteMailbox(EventHandler<ChildChangedEventArgs> added, EventHandler<ChildChangedEventArgs> removed)
    {
        if (!signedIn) return;
        var r = PlayerRef(LoginManager.ugid).Child("partyInvites");
        // ChildAdded also fires for invites already waiting at the time of subscribing.
        r.ChildAdded += added;
        r.ChildRemoved += removed;
    }

    public static void SubscribeToPartyEvents(long pid, EventHandler<ChildChangedEventArgs> added, EventHandler<ChildChangedEventArgs> changed, EventHandler<ChildChangedEventArgs> removed)
    {
        if (!databaseInitialized) return;
        var r = PartyRef(pid).Child("members");
        r.ChildAdded += added;
        r.ChildChanged += changed;
        r.ChildRemoved += removed;
    }

    /// <summary>
    /// To detach, pass the same handler instances that were given to SubscribeToPartyEvents.
    /// </summary>
    public static void UnsubscribeFromPartyEvents(long pid, EventHandler<ChildChangedEventArgs> added, EventHandler<ChildChangedEventArgs> changed, EventHandler<ChildChangedEventArgs> removed)
    {
        if (!databaseInitialized) return;
        var r = PartyRef(pid).Child("members");
        r.ChildAdded -= added;
        r.ChildChanged -= changed;
        r.ChildRemoved -= removed;
    }

    public static void SubscribeToPartyChat(long pid, EventHandler<ChildChangedEventArgs> added, EventHandler<ChildChangedEventArgs> removed)
    {
        if (!databaseInitialized) return;
        var r = PartyRef(pid).Child("chat");
        r.ChildAdded += added;
        r.ChildRemoved += removed;
    }

    public static void UnsubscribeFromPartyChat(long pid, EventHandler<ChildChangedEventArgs> added, EventHandler<ChildChangedEventArgs> removed)
    {
        if (!databaseInitialized) return;
        var r = PartyRef(pid).Child("chat");
        r.ChildAdded -= added;
        r.ChildRemoved -= removed;
    }

    public static Task SendPartyChatAsync(long pid, int ugid, string message)
    {
        if (!databaseInitialized) return Task.CompletedTask;
        // The field names match FirebaseChatMessage, so GetRecentPartyChat can parse entries with
        // JsonUtility.
        return PartyRef(pid).Child("chat").Push().SetValueAsync(new Dictionary<string, object>
        {
            { "senderId", ugid }, { "text", message }, { "timestampUtc", DateTime.UtcNow.Ticks },
        });
    }

    public static async Task<List<FirebaseChatMessage>> GetRecentPartyChat(long pid, int count)
    {
        // Returns null, not an empty list, when the database is down.
        if (!databaseInitialized) return null;
        // LimitToLast keeps the newest count entries by push-key order, which follows push time.
        var s = await PartyRef(pid).Child("chat").LimitToLast(count).GetValueAsync();
        return s.Children.Select(c =>
        {
            var m = JsonUtility.FromJson<FirebaseChatMessage>(c.GetRawJsonValue());
            m.firebaseMessageId = c.Key;
            return m;
        }).ToList();
    }

    /// <summary>
    /// queue holds the leader's last signal (its first character is the pool), queueRequests each
    /// member's suggested mode by ugid.
    /// </summary>
    public static void SubscribeToPartyQueue(long pid, EventHandler<ValueChangedEventArgs> queueEventSet, EventHandler<ValueChangedEventArgs> queueRequested)
    {
        if (!databaseInitialized) return;
        PartyRef(pid).Child("queue").ValueChanged += queueEventSet;
        PartyRef(pid).Child("queueRequests").ValueChanged += queueRequested;
    }

    public static void UnsubscribeFromPartyQueue(long pid, EventHandler<ValueChangedEventArgs> queueEventSet, EventHandler<ValueChangedEventArgs> queueRequested)
    {
        if (!databaseInitialized) return;
        PartyRef(pid).Child("queue").ValueChanged -= queueEventSet;
        PartyRef(pid).Child("queueRequests").ValueChanged -= queueRequested;
    }

    public static Task RequestPartyQueueAsync(long pid, int ugid, string mode)
    {
        if (!databaseInitialized) return Task.CompletedTask;
        // Each member holds one request, which is overwritten by their next one.
        return PartyRef(pid).Child($"queueRequests/{ugid}").SetValueAsync(mode);
    }

    public static Task ClearPartyQueueRequestAsync(long pid)
    {
        if (!databaseInitialized) return Task.CompletedTask;
        // Removes every member's request at once.
        return PartyRef(pid).Child("queueRequests").RemoveValueAsync();
    }

    // The time makes every signal a new value, so members hear a repeat of the same pool.
    public static Task SignalPartyQueueEventAsync(long pid, char queuePrefix)
    {
        if (!databaseInitialized) return Task.CompletedTask;
        // Example: pool 'r' gives "r:" followed by the current ticks.
        return PartyRef(pid).Child("queue").SetValueAsync(queuePrefix + ":" + DateTime.UtcNow.Ticks);
    }

    public static Task ResetPartyQueueEventAsync(long pid)
    {
        if (!databaseInitialized) return Task.CompletedTask;
        return PartyRef(pid).Child("queue").RemoveValueAsync();
    }

    /// <summary>
    /// The callback gets the active member with the highest stored skill; with none stored, this player.
    /// </summary>
    public static async void GetPartyPlayerHighestSkill(long pid, Action<int, float> onResult)
    {
        // Defaults to this player and their own skill, which are used when no member has a stored
        // skill.
        int best = LoginManager.ugid;
        float bestSkill = LoginManager.player?.meta != null ? LoginManager.GetSkill() : 0;
        var party = await GetPartyAsync(pid);
        if (party != null)
        {
            bool found = false;
            // Pending members are skipped, while Member and Leader count. Skills are read one
            // member at a time.
            foreach (var m in party.members.Where(m => m.Value >= (int)PlayerPartyMemberStatus.Member))
            {
                var s = await PlayerRef(m.Key).Child("info/s").GetValueAsync();
                if (!s.Exists) continue;
                float skill = Convert.ToSingle(s.Value);
                // The first stored skill replaces the default even when lower. Example: own skill
                // 50 and members with 30 then 40 give 40: 30 replaces 50, then 40 beats 30.
                if (!found || skill > bestSkill) { best = m.Key; bestSkill = skill; found = true; }
            }
        }
        onResult?.Invoke(best, bestSkill);
    }

    #endregion

    #region Portraits and invites

    /// <summary>
    /// The path joins the bucket, the server suffix, the outpost name and the ugid as a PNG.
    /// </summary>
    static StorageReference PortraitRef(string outpost, int ugid) => storage.GetReferenceFromUrl($"{portraitBucket}{Server.serverSuffix}/{outpost}/{ugid}.png");

    public static void UploadPortrait(string outpost, int ugid, byte[] png)
    {
        // Without storage or data nothing is uploaded, and the upload result is not observed.
        if (storage == null || png == null) return;
        PortraitRef(outpost, ugid).PutBytesAsync(png);
    }

    /// <summary>
    /// The callback gets null when no portrait was uploaded.
    /// </summary>
    public static void DownloadPortrait(string outpost, int ugid, Action<Sprite> onSprite)
    {
        if (storage == null) { onSprite?.Invoke(null); return; }
        // Files larger than maxPortraitSize fail the read, which gives null.
        PortraitRef(outpost, ugid).GetBytesAsync(maxPortraitSize).ContinueWithOnMainThread(t =>
        {
            Sprite sprite = null;
            if (t.Status == TaskStatus.RanToCompletion)
            {
                // LoadImage resizes the 2x2 placeholder to the image's size; bytes that don't
                // decode give null.
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(t.Result))
                    sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            onSprite?.Invoke(sprite);
        });
    }

    /// <summary>
    /// The invite link carries this player's ugid; the base comes from remote config.
    /// </summary>
    public static void GenerateInvite(bool shortLink, Action<string> onLink)
    {
        string link = ConfigGetString("inviteUrl", "https://sandboxgame.example/invite") + "?inviter=" + LoginManager.ugid;
        // The long form appends the escaped player name, or an empty name when no player is
        // loaded.
        onLink?.Invoke(shortLink ? link : link + "&name=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(LoginManager.player?.name ?? ""));
    }

    public static void SendInvites()
    {
        // Opens a mailto URL whose subject comes from remote config and whose body is the short
        // invite link.
        GenerateInvite(true, link => Application.OpenURL("mailto:?subject=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(ConfigGetString("shareText", "Come play with me!"))
                                                         + "&body=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(link)));
    }

    #endregion
}
}
