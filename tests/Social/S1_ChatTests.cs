/*
 * Drives the chat UI end to end against an in-process GameServer.Server, Firebase and Photon.
 * BuildChat assembles ChatManager, its ChatList, the chat page and message prefabs, the widget
 * lines and PrivacyManager in code, filling their private serialized blocks by reflection.
 * EnterCommons then connects, joins a room and adds u.BellaRenChat so the chat listens on the room
 * channel. Tests type into the input or inject other players' lines with Say, and read results
 * back through Messages and Text. Each chat test calls BuildChat before EnterCommons, and the
 * internal helpers are reused by the friend tests through a static import.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UI.Systems.Social;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Notifications;
using UI.Systems.Social.Privacy;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Rec = GameServer.PlayerRec;
using PN = Photon.Pun.PhotonNetwork;

namespace Tests.Social
{
    public class S1_Tests : EngineTest
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test starts its own server
        /// here and Dispose stops it.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// Snapshot of the static start mode, commons instance and player, taken before BuildChat
        /// overwrites them; Dispose assigns the tuple back in one deconstruction.
        /// </summary>
        readonly (StartMode, int, ServerPlayer) where = (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player);
        /// <summary>
        /// Also resets the admin flag set by the recall step and the metric definitions set for the
        /// profile stats, before Firebase, Photon and the server are shut down.
        /// </summary>
        public override void Dispose() { (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player) = where; LoginManager.isAdmin = false; ProgressionDataManager.getPlayerMetricsDefinitionsResponse = null; u.BellaRenFirebase.Shutdown(); PN.Disconnect(); srv.Stop(); base.Dispose(); }   // leaving the room ends the chat subscriptions

        /// <summary>
        /// The RectTransform lets UI components sit on it; SetParent with false keeps local
        /// placement rather than world placement. A null parent leaves the object at the scene
        /// root.
        /// </summary>
        internal static GameObject Go(string n = "go", GameObject parent = null) { var g = new GameObject(n, typeof(RectTransform)); if (parent) g.transform.SetParent(parent.transform, false); return g; }
        /// <summary>
        /// The child is named after the component type unless a name is given.
        /// </summary>
        internal static T C<T>(GameObject parent, string n = null) where T : Component => Go(n ?? typeof(T).Name, parent).AddComponent<T>();
        /// <summary>
        /// Walks a dot-separated path of nested types, public or not. For example,
        /// "Prefabs.ChatById" resolves ChatList.Prefabs and then its ChatById. A missing segment
        /// leaves owner null, so the next call throws.
        /// </summary>
        internal static object Box(Type owner, string nested, params (string, object)[] v)
        {
            foreach (var n in nested.Split('.')) owner = owner.GetNestedType(n, BindingFlags.NonPublic | BindingFlags.Public);
            // The nonpublic constructor is allowed. Each (name, value) pair is then passed to Set
            // on the new instance.
            var o = Activator.CreateInstance(owner, true); foreach (var (n, x) in v) Set(o, n, x); return o;
        }
        // Sets the serialized block _x of o from its nested type X, as the prefab holds it.
        internal static void Put(object o, string nested, params (string, object)[] v) => Set(o, "_" + char.ToLower(nested[0]) + nested.Substring(1), Box(o.GetType(), nested, v));
        internal static UnityEngine.Events.UnityEvent Ev() => new UnityEngine.Events.UnityEvent();
        internal static TextMeshProUGUI Tx(GameObject p, string n = null) => C<TextMeshProUGUI>(p, n);
        /// <summary>
        /// Delegates to the network tests' Wait with an eight-second default; callers assert on
        /// what it returns.
        /// </summary>
        internal static bool W(Func<bool> c, int ms = 8000) => Tests.Network.N1_Tests.Wait(c, ms);
        /// <summary>
        /// Returns the private _components block, which Text and the assertions read fields from.
        /// </summary>
        internal static object Parts(object o) => Get<object>(o, "_components");
        /// <summary>
        /// Direct access to the main Firebase database, used to write player status and read
        /// private-message nodes without going through the client.
        /// </summary>
        internal static Firebase.Database.DatabaseReference Fb(string path) => u.BellaRenFirebase.database.GetReference(path);
        /// <summary>
        /// Tests null cached statics such as chatColorData, commonsDataNames and blackList so that
        /// a value left by an earlier test is not reused.
        /// </summary>
        static void Static(Type t, string f, object v) => t.GetField(f, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, v);
        /// <summary>
        /// One colour for every channel, so each id maps to a single colour. Color.green is (0, 1,
        /// 0), matching the #00FF00 the widget line is checked for.
        /// </summary>
        internal static ChatColor Col(string id, Color c) => new ChatColor { id = id, text = c, miniChatMessage = c, miniChatUsername = c, background = c };

        /// <summary>
        /// Message prefabs are named after their kind. An instantiated copy keeps that name plus
        /// Unity's "(Clone)" suffix, which lets the filter test find the blocked placeholder by
        /// name.
        /// </summary>
        static GameObject MessagePrefab(string n)
        {
            var g = Go(n); var m = g.AddComponent<ChatMessage>();
            Put(m, "Components", ("textOutput", Tx(g, "text")), ("usernameOutput", Tx(g, "name")), ("timeOutput", Tx(g, "time")));
            return EngineHost.MakePrefab(g);
        }

        // The chat window as the scene holds it: ChatManager with its list, commons chat prefab, widget, privacy window and colours.
        internal static (ChatManager cm, ChatWidgetMessage[] widget, PrivacyManager pm) BuildChat(GameServer.Server srv, Rec me, int instance = 0)
        {
            // Drops handlers and flags left by an earlier test, so callbacks bound to a destroyed
            // ChatManager do not fire and the social server starts uninitialised.
            u.SocialServer.onChatMessage = null; u.SocialServer.onBlockedListUpdated = null; u.SocialServer.isInitialized = false;
            ProfileData.profileDatas.Clear(); u.SocialServer.friends.Clear();
            // Singleton slots are emptied before the Add calls, so no instance from an earlier
            // test stays in them.
            SingleWindow<ChatManager>.instance = null; SingleWindow<PrivacyManager>.instance = null; SingleMonoBehaviour<CameraManager>.instance = null;
            SingleWindow<ModalWindow>.instance = null; WindowManager.stack.Clear(); Add<ModalWindow>().gameObject.SetActive(false); Add<CameraManager>(); Add<u.Server>();
            // LevelUpScreen gets an empty Data block and starts hidden.
            SingleMonoBehaviour<GameStateManager>.instance = null; Add<GameStateManager>(); SingleWindow<LevelUpScreen>.instance = null; var lvl = Add<LevelUpScreen>(); Put(lvl, "Data"); lvl.gameObject.SetActive(false);
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>()); SettingsManager.nUXState = NUXState.Passive;   // past the tutorial
            // Every access to srv.State from the test thread takes its lock; here it issues the
            // login token for this player.
            lock (srv.State) LoginManager.SetToken(srv.State.NewToken(me), true);
            // Mirrors the Rec into the login state. Its ugid is the key the tests later use in
            // Firebase paths such as pm/ and players/.
            LoginManager.user.ugid = me.Ugid; LoginManager.user.created_at = me.CreatedAt; LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = me.Name, approved = true }; LoginManager.isAdmin = false;
            NetworkManager.startMode = StartMode.preLobby; NetworkManager.commonsInstance = instance;
            var colors = ScriptableObject.CreateInstance<ChatColorData>();
            // Six ids, each with a single colour. InitializeColorMap builds the lookup before the
            // asset is registered under its resources path.
            Set(colors, "Colors", new[] { Col("player", Color.green), Col("stranger", Color.gray), Col("friend", Color.blue), Col("notification", Color.yellow), Col("admin", Color.red), Col("group", Color.cyan) }.ToList());
            colors.InitializeColorMap(); EngineHost.RegisterResource("Data/Templates/ChatColors", colors); Static(typeof(ColorManager), "chatColorData", null);
            var outposts = ScriptableObject.CreateInstance<OutpostDataCollection>();
            // A single commons outpost named "Commons".
            var commons = ScriptableObject.CreateInstance<OutpostData>(); Set(commons, "type", OvermapOutpostType.Commons); Set(commons, "name", "Commons");
            Set(outposts, "collection", new[] { commons }); Static(typeof(u.BellaRenChat), "commonsDataNames", null);
            SingleMonoBehaviour<DataCollectionManager>.instance = null; Set(Add<DataCollectionManager>(), "outpostDataCollection", outposts);

            // Prefabs: a list row, a chat page (input, messages, emoji window and toolbar) and the message kinds.
            ChatListItem li = null; Chat chat = null;
            EngineHost.Build(() => {
            // The list row's selection graphic sits on the row itself.
            var row = Go("row"); li = row.AddComponent<ChatListItem>(); Put(li, "SelectionValues", ("selectionGraphic", row.AddComponent<Image>()));
            EngineHost.MakePrefab(row);
            var page = Go("Commons"); chat = page.AddComponent<Chat>();
            // The base limit is 40 characters. The spacer sits inside the message container, and
            // tests order messages by sibling index.
            var input = C<TMP_InputField>(page); input.characterLimit = 40; var container = Go("messages", page); var spacer = Go("spacer", container);
            // The emoji window starts hidden until ToggleEmojiWindow.
            var win = Go("emoji", page); win.SetActive(false); var ew = win.AddComponent<ChatEmojiWindow>();
            // The item template is inactive but still a child of the page, which is why tests
            // count only active emoji items.
            var item = Go("item"); var eli = item.AddComponent<ChatEmojiListItem>(); item.SetActive(false); item.transform.SetParent(page.transform, false);
            Put(eli, "Components", ("background", item.AddComponent<Image>()), ("text", Tx(item)));
            Put(ew, "Components", ("listItemTemplate", eli), ("content", win.transform));
            var tb = C<ChatEmojiToolbar>(page);
            Put(tb, "Components", ("chatEmojiWindow", ew), ("background", C<TopTaperedRectangle>(page)), ("icon", C<Image>(page)), ("leftChevron", C<Image>(page)), ("rightChevron", C<Image>(page)), ("bgColorOpen", Color.white));
            Put(tb, "Events", ("onShow", Ev()), ("onHide", Ev()));
            Put(chat, "Components", ("messageInputField", input), ("messageContainer", container.transform), ("spacer", spacer.transform),
                ("contextText", Tx(page)), ("instanceText", Tx(page)), ("scrollToBottomGameObject", Go("down", page)), ("sendButton", C<Button>(page)),
                ("emojiToolbar", tb), ("emojiWindow", ew));
            // One prefab for each message kind; Chat picks among them per line.
            Put(chat, "Prefabs", ("externalChatMessage", MessagePrefab("ext").GetComponent<ChatMessage>()), ("internalChatMessage", MessagePrefab("int").GetComponent<ChatMessage>()),
                ("blockedChatMessage", MessagePrefab("blocked").GetComponent<ChatMessage>()), ("specialChatMessage", MessagePrefab("special").GetComponent<ChatMessage>()));
            // Once registered, the page is referred to below by id "commons" and also as the
            // peer-to-peer chat.
            EngineHost.MakePrefab(page);
            });

            // The object stays inactive while its blocks are filled, so Unity runs no Awake or
            // OnEnable on half-wired components; it is activated just before Init.
            var go = Go("ChatManager"); go.SetActive(false);
            var cm = go.AddComponent<ChatManager>(); var list = C<ChatList>(go);
            // ChatById is a private nested type, so the List<ChatById> is built with
            // MakeGenericType and filled through IList.
            var byId = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(typeof(ChatList).GetNestedType("Prefabs", BindingFlags.NonPublic).GetNestedType("ChatById", BindingFlags.NonPublic)));
            byId.Add(Box(typeof(ChatList), "Prefabs.ChatById", ("id", "commons"), ("chat", chat)));
            Put(list, "Prefabs", ("chatListItem", li), ("chatById", byId), ("peerToPeerChat", chat));
            Put(list, "Components", ("chatListContainer", Go("rows", go).transform), ("chatContainer", Go("pages", go).transform));
            // Four widget lines: the first three carry messages and the last is the header.
            var widget = C<ChatWidget>(go); var lines = Enumerable.Range(0, 4).Select(i => C<ChatWidgetMessage>(go)).ToArray();
            // Each line rewrites "<sprite=" as "<sprite size=2 ". This is why the widget check
            // expects "<sprite size=2 1>" where the chat shows "<sprite=1>".
            foreach (var l in lines) { Set(l, "_text", l.gameObject.AddComponent<TextMeshProUGUI>()); Set(l, "_emojiSizeString", "<sprite="); Set(l, "_emojiSizeReplacement", "<sprite size=2 "); }
            Put(widget, "Components", ("titleText", Tx(go)), ("chatWidgetMessages", lines.Take(3).ToList()), ("headerChatWidgetMessage", lines[3]), ("container", go.transform));
            Put(widget, "Data", ("isSocial", true));
            var button = Go("emojiButton"); Set(button.AddComponent<ChatEmojiButton>(), "_image", button.AddComponent<Image>()); EngineHost.MakePrefab(button);
            Put(cm, "EmojiValues", ("emojiMenuContainer", Go("menu", go)), ("buttonContainer", Go("buttons", go).transform), ("buttonPrefab", button.GetComponent<ChatEmojiButton>()));
            // Typing ":)" becomes "<sprite=1>" and "<3" becomes "<sprite=2>", so "hi :)
            // <b>all</b>" is sent as "hi <sprite=1> all".
            Set(cm, "_emojiDefinitions", new[] { (":)", "<sprite=1>"), ("<3", "<sprite=2>") }.Select(d => new ChatManager.EmojiDefinition { standardString = d.Item1, structuralString = d.Item2 }).ToArray());
            // The two canned text lines plus the two emoji make the four emoji-window items. Each
            // sprite raises the input limit by 10: with one sprite, 40 + 10 = 50.
            Set(cm, "_textDefinitions", new[] { "gg", "hi!" }); Set(cm, "emojiCharacterLength", 10);
            Put(cm, "Data");
            Put(cm, "Components", ("chatList", list), ("chatContainerRectTransform", Go("box", go).transform), ("chatTabRectTransform", Go("tabs", go).transform),
                ("socialChatWidget", widget), ("generalTabBackgroundGraphic", C<Image>(go)), ("groupTabBackgroundGraphic", C<Image>(go)));

            // The privacy window is also built inactive.
            var pgo = Go("Privacy"); pgo.SetActive(false); var pm = pgo.AddComponent<PrivacyManager>();
            // The blocked-user row prefab; PrivacyManager adds one to its list for each blocked
            // player.
            var blockRow = Go("blocked"); Put(blockRow.AddComponent<BlockedUserListItem>(), "Components", ("usernameText", blockRow.AddComponent<TextMeshProUGUI>()));
            var note = C<DismissableNotification>(pgo); Set(note, "_text", note.gameObject.AddComponent<TextMeshProUGUI>()); Set(note, "_onShow", Ev());
            Put(pm, "Prefabs", ("blockedPlayerListItem", EngineHost.MakePrefab(blockRow).GetComponent<BlockedUserListItem>()));
            Put(pm, "Components", ("listContainer", Go("list", pgo).transform), ("noBlocks", Go("none", pgo).transform), ("dismissableNotification", note));
            // Activating before Init lets Awake run with every block already filled.
            go.SetActive(true); cm.Init(); pm.Init();   // as the WindowLoader initialises its windows
            // The widget lines are returned so tests can read their rendered text.
            return (cm, lines, pm);
        }

        // In a commons room with Firebase up; the chat joins the room channel on its own.
        internal static void EnterCommons(Rec me, params Rec[] others)
        {
            u.BellaRenFirebase.InitializeFirebase(); EngineHost.Step(2);
            // The room is named "c2". The server log later records the sent line under "Chatc2",
            // the room name with "Chat" in front.
            PN.ConnectUsingSettings(); EngineHost.Step(); PN.JoinOrCreateRoom("c2", null, null); EngineHost.Step();
            PN.LocalPlayer.SetUGID(me.Ugid); PN.LocalPlayer.NickName = me.Name;
            // Each other player joins the fake Photon room tagged with a ugid; these are the names
            // the player list window shows.
            foreach (var o in others) Photon.Pun.PhotonServer.AddPlayer(o.Name).SetUGID(o.Ugid);
            u.BellaRenChat.JoinRoom(PN.CurrentRoom.Name);   // NetworkManager on joining the room
            // The chat component comes after JoinRoom, and the run gives it time to subscribe
            // before any line is sent.
            Add<u.BellaRenChat>(); EngineHost.RunFor(4.5f);
        }

        /// <summary>
        /// Writes a line as another player straight into the room channel under rc/, bypassing the
        /// client's send path. s is the sender's ugid, t the text and ts the UTC ticks (now, unless
        /// given); a and f are fixed. An older ts lets the test check ordering by time.
        /// </summary>
        static void Say(Rec who, string text, long ticks = 0)
            => u.BellaRenFirebase.chatDb.GetReference("rc/" + u.BellaRenChat.roomChatChannel).Push().SetValueAsync(new System.Collections.Generic.Dictionary<string, object>
                { { "s", who.Ugid }, { "t", text }, { "ts", ticks == 0 ? DateTime.UtcNow.Ticks : ticks }, { "a", false }, { "f", 255 } });

        /// <summary>
        /// Only messages that carry data count.
        /// </summary>
        static ChatMessage[] Messages(ChatManager cm) => cm.GetGeneralChat().GetComponentsInChildren<ChatMessage>().Where(m => m.chatMessageData != null).ToArray();
        /// <summary>
        /// A pattern "is var c" always matches, so this always reads textOutput from the message's
        /// components.
        /// </summary>
        static string Text(ChatMessage m) => Parts(m) is var c ? Get<TextMeshProUGUI>(c, "textOutput").text : null;

        [Fact]
        public void S1_ChatSendReceiveBlockAndRecall()
        {
            Rec ada, bob, cid;
            // Three players are created under the state lock.
            lock (srv.State) { ada = srv.State.CreatePlayer("Ada"); bob = srv.State.CreatePlayer("Bob"); cid = srv.State.CreatePlayer("Cid"); }
            var (cm, lines, pm) = BuildChat(srv, ada);
            EnterCommons(ada, bob, cid);
            cm.ShowChat(-1);
            var chat = cm.GetGeneralChat();
            Assert.True(chat.gameObject.activeSelf);
            Assert.True(W(() => Messages(cm).Any(m => Text(m) == "Ada has entered Commons!")));   // the welcome notice, through the room channel
            // The player list window is not part of BuildChat, so it is built here and stored into
            // the chat's components block. That block is read, changed and written back to
            // _components so the chat sees the change.
            var who = Go("who", chat.gameObject); var roster = who.AddComponent<ChatAllPlayersList>(); var row = C<ChatAllPlayersListItem>(who); row.Text = Tx(row.gameObject);
            Put(roster, "Components", ("listItemTemplate", row), ("windowTitle", Tx(who)), ("windowSubtitle", Tx(who)), ("content", Go("rows", who).transform)); var parts = Parts(chat); Set(parts, "allPlayersList", roster); Set(chat, "_components", parts);
            chat.UE_ShowPlayerListWindow();   // the room's other players by name, not me
            // Rows are pooled, so only active ones count; Ada is not listed.
            Assert.Equal(new[] { "Bob", "Cid" }, Get<System.Collections.Generic.List<ChatAllPlayersListItem>>(roster, "_listItems").Where(i => i.gameObject.activeSelf).Select(i => i.Text.text));

            // Typed text: emoji become sprites, other rich text is stripped; the room channel and the server log get it.
            var input = Get<TMP_InputField>(Parts(chat), "messageInputField");
            input.text = "hi :) <b>all</b>";
            chat.UE_TrySendMessage();
            // A successful send empties the input.
            Assert.Equal("", input.text);
            Assert.True(W(() => Messages(cm).Any(m => Text(m) == "hi <sprite=1> all")));
            // The server log's last entry holds the text as sent, the room "Chat" + "c2" and Ada
            // as sender.
            lock (srv.State) Assert.Equal(("hi <sprite=1> all", "Chatc2", ada.Ugid), (srv.State.Chat.Last().Message, srv.State.Chat.Last().Room, srv.State.Chat.Last().Sender));
            Assert.True(W(() => lines.Any(l => l.GetComponent<TextMeshProUGUI>().text.Contains("<b>You:</b></color> <color=#00FF00>hi <sprite size=2 1> all"))));

            // Others: Bob and an older line from Cid, sorted by time; Bob is blocked from his message, later lines of his are dropped.
            Say(bob, "yo"); Say(cid, "earlier", DateTime.UtcNow.AddMinutes(-30).Ticks);
            // Four messages with data: the welcome notice, Ada's line, "yo" and "earlier".
            Assert.True(W(() => Messages(cm).Length == 4));
            // Cid's line is stamped 30 minutes back, so it takes the lowest sibling index, above
            // the welcome notice and Ada's line.
            Assert.Equal("earlier", Text(Messages(cm).OrderBy(m => m.transform.GetSiblingIndex()).First()));
            var yo = Messages(cm).Single(m => Text(m) == "yo");
            yo.Copy(); Assert.Equal("yo", GUIUtility.systemCopyBuffer); // copying a line, off Android
            // The username is waited for rather than read at once.
            Assert.True(W(() => Get<TextMeshProUGUI>(Parts(yo), "usernameOutput").text == "Bob"));
            // PeerProfileView comes from the meta tests' scene builder and starts hidden.
            SingleWindow<PeerProfileView>.instance = null; var peer = Tests.Meta.M2_Tests.Scene<PeerProfileView>(); peer.gameObject.SetActive(false);
            lock (srv.State) { bob.Metrics["100"] = 90; bob.Metrics["101"] = 7; }   // his stats: a viewable one with its display data, a hidden one
            // Metric 100 is named "Time", with the English title "Played", and is viewable; metric
            // 101 has an empty meta. Only 100 is expected to show as a stat.
            ProgressionDataManager.getPlayerMetricsDefinitionsResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<GetPlayerMetricsDefinitionsResponse>("{definitions:[{id:100,name:'Time',content:{en:{title:'Played'}},meta:{viewable:true}},{id:101,name:'X',meta:{}}]}");
            // "Time" displays as a duration: Bob's 90 renders as "1h 30m".
            var statData = ScriptableObject.CreateInstance<ProfileStatData>(); Set(statData, "_metricDataAssociation", new[] { new ProfileStatData.MetricDataAssociation { metric = "Time", profileStatDisplayType = ProfileStatDisplayType.Time } });
            Set(Get<object>(peer.profileView, "_data"), "profileStatData", statData); SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            yo.UE_Select(); // tapping the line opens the sender's profile
            Assert.True(W(() => peer.isPushed && Get<TextMeshProUGUI>(Get<object>(peer.profileView, "_components"), "nameLabel").text == "Bob"));
            var stats = Get<System.Collections.Generic.List<ProfileStat>>(Parts(peer.profileView), "profileStats");
            Assert.True(W(() => stats.Count == 1) && (Get<TextMeshProUGUI>(Parts(stats[0]), "nameLabel").text, Get<TextMeshProUGUI>(Parts(stats[0]), "valueLabel").text) == ("Played", "1h 30m"));
            // The profile is closed before blocking.
            peer.Pop();
            yo.Block();
            // Blocking hides the line at once and updates the local block list at once; the server
            // record is waited for.
            Assert.False(yo.gameObject.activeSelf);
            Assert.True(pm.BlockListContains(bob.Ugid));
            Assert.True(W(() => { lock (srv.State) return ada.Blocked.Contains(bob.Ugid); }));
            // After three steps, Bob's new line has still not been added.
            Say(bob, "still here?"); EngineHost.Step(3);
            Assert.DoesNotContain("still here?", Messages(cm).Select(Text));

            // An admin recalls Cid's line for everyone in the room.
            LoginManager.isAdmin = true;
            // With isAdmin set, deleting removes Cid's line; the test waits until it is gone.
            Messages(cm).Single(m => Text(m) == "earlier").UE_AdminDelete();
            Assert.True(W(() => !Messages(cm).Any(m => Text(m) == "earlier")));
        }

        [Fact]
        public void S1_LimitsFilterNoiseAndEmojiWindow()
        {
            Rec ada;
            lock (srv.State) ada = srv.State.CreatePlayer("Ada");
            var (cm, _, _) = BuildChat(srv, ada);
            EnterCommons(ada);
            cm.ShowChat(-1);
            var chat = cm.GetGeneralChat(); var parts = Parts(chat);
            var input = Get<TMP_InputField>(parts, "messageInputField");

            // Each sprite widens the limit by the emoji length; the send button follows the text.
            input.text = new string('a', 50);
            // Fifty characters typed, forty kept.
            Assert.Equal(40, input.text.Length);
            // "<sprite=1>" is ten characters and raises the limit to 50, so only 40 of the
            // appended letters fit.
            input.text = "<sprite=1>"; input.text += new string('a', 50);
            Assert.Equal(50, input.text.Length);
            input.text = "";
            // An empty input leaves the send button disabled.
            Assert.False(Get<Button>(parts, "sendButton").interactable);

            // Emoji menu button and emoji window: the first inserts markup, the second sends the standard text.
            cm.GetComponentsInChildren<ChatEmojiButton>().Last().UE_Click();
            Assert.Equal("<sprite=2>", input.text);
            chat.ToggleEmojiWindow();
            var items = chat.GetComponentsInChildren<ChatEmojiListItem>().Where(i => i.gameObject.activeSelf).ToArray();
            Assert.Equal(4, items.Length);   // two text lines and two emoji
            // The third item is the first emoji after the two text lines. Clicking it sends ":)",
            // which shows as "<sprite=1>", and the window closes.
            items[2].UE_OnClick();
            Assert.False(Get<ChatEmojiWindow>(parts, "emojiWindow").gameObject.activeSelf);
            Assert.True(W(() => Messages(cm).Any(m => Text(m) == "<sprite=1>")));

            // The local filter blocks a profane line before it leaves; a placeholder shows instead.
            var words = ScriptableObject.CreateInstance<TxtAssetDataCollection>(); words.profanityBlackList = new TextAsset("darn,\n heck");
            Set(SingleMonoBehaviour<DataCollectionManager>.instance, "textAssetDataCollection", words); Static(typeof(SimpleProfanityFilter), "blackList", null);
            // The local filter is switched on for this one send only.
            Config.useLocalProfanityFilter = 1;
            int logged; lock (srv.State) logged = srv.State.Chat.Count;
            chat.TrySendMessage("oh daaarn");
            Config.useLocalProfanityFilter = -1;
            EngineHost.Step(3);
            // The server log count is unchanged: nothing left the client.
            lock (srv.State) Assert.Equal(logged, srv.State.Chat.Count);
            // The placeholder is found by its prefab name.
            Assert.Contains(chat.GetComponentsInChildren<ChatMessage>(), m => m.name.Contains("blocked"));

            // Notices: a repeat of the last one is dropped, and past ten within ten seconds the rest are too.
            int before = Messages(cm).Length;
            // The second, identical notice is dropped.
            cm.LogEventMessage("Flowers!", true); cm.LogEventMessage("Flowers!", true);
            Assert.Equal(before + 1, Messages(cm).Length);
            // Twelve more notices; the range allows anywhere from one to ten of them through,
            // since the window began with the first notice.
            for (int i = 0; i < 12; i++) cm.LogEventMessage("n" + i, true);
            Assert.InRange(Messages(cm).Length, before + 2, before + 11);
            // After eleven seconds the window has passed, so a new notice shows and is last.
            EngineHost.RunFor(11);
            cm.LogEventMessage("later", true);
            Assert.Equal("later", Text(Messages(cm).Last()));
        }

        [Fact]
        public void S1_PartyChatArrivesWhileCommonsIsOpen()
        {
            Rec ada;
            lock (srv.State) ada = srv.State.CreatePlayer("Ada");
            var (cm, _, _) = BuildChat(srv, ada);
            // Selects the commons chat without entering a room.
            cm.SelectChat(-1);
            cm.LogPartyMessage("Group Created");   // the party chat is made by its first line
            Assert.True(cm.GetGeneralChat().gameObject.activeSelf);
            Assert.False(cm.GetPartyChat().gameObject.activeSelf);   // one chat page shows at a time
            // The party page's context text reads "Party".
            Assert.Equal("Party", Get<TextMeshProUGUI>(Parts(cm.GetPartyChat()), "contextText").text);
        }

        [Fact]
        public void S1_ProfanityEntryWithDoubledLetter()
        {
            var words = ScriptableObject.CreateInstance<TxtAssetDataCollection>(); words.profanityBlackList = new TextAsset("darn,\n shoot");
            // This test skips BuildChat, so it installs its own DataCollectionManager with the
            // blacklist and clears the cached list.
            SingleMonoBehaviour<DataCollectionManager>.instance = null; Set(Add<DataCollectionManager>(), "textAssetDataCollection", words); Static(typeof(SimpleProfanityFilter), "blackList", null);
            Assert.True(SimpleProfanityFilter.IsProfane("oh shoot"));   // the listed word, typed as listed
            Assert.False(SimpleProfanityFilter.IsProfane("nice shot"));   // one letter short of it is not the word
            // The cached list is cleared again so it does not carry over to later tests.
            Static(typeof(SimpleProfanityFilter), "blackList", null);
        }

    }
}
