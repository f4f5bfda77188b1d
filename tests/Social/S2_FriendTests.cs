/*
 * Tests the friends side of the social UI against the same in-process server, Firebase and Photon,
 * reusing S1_Tests' builders through the static import. BuildSocial wires SocialManager and its
 * FriendManagerView in code, and Inspector wires the PeerInspector profile window with its
 * buttons. Each test seeds friendships and requests on both players' Rec lists under the state
 * lock, then brings the client into the commons. Results are read back from row names, button
 * visibility and the server's records. Fresh empties the long-lived FriendManager between tests,
 * and Dispose restores the saved network and login state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UI.Systems.Social;
using UI.Systems.Social.Friends;
using UI.Systems.Social.Notifications;
using UI.Systems.Social.Privacy;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Rec = GameServer.PlayerRec;
using static Tests.Social.S1_Tests;

namespace Tests.Social
{
    public class S2_Tests : EngineTest
    {
        /// <summary>
        /// Each test instance gets its own server, stopped in Dispose.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// Saved before BuildChat changes these statics, and restored in Dispose.
        /// </summary>
        readonly (StartMode, int, ServerPlayer) where = (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player);
        public override void Dispose() { (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player) = where; LoginManager.isAdmin = false; ProgressionDataManager.getPlayerMetricsDefinitionsResponse = null; Fresh(FriendManager.instance); /* drop this test's view handlers */ u.BellaRenFirebase.Shutdown(); Photon.Pun.PhotonNetwork.Disconnect(); srv.Stop(); base.Dispose(); }

        // A manager singleton outlives scenes: its lists and listeners start empty for each test.
        internal static void Fresh(object manager)
        {
            // Walks the type and each base type, since DeclaredOnly lists only a level's own
            // fields. Delegate fields are nulled, dictionaries are cleared in place and TRoutine
            // fields are set to TRoutine.Null; other fields are left as they are.
            for (var t = manager.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(manager, null);
                    else if (f.GetValue(manager) is System.Collections.IDictionary d) d.Clear();
                    else if (f.FieldType == typeof(EvviNex.TRoutines.TRoutine)) f.SetValue(manager, EvviNex.TRoutines.TRoutine.Null);
        }

        /// <summary>
        /// Every row gets an icon and a name text. Friend rows also get the pending flag, a status
        /// text and "Offline" as the offline text, so one type serves both friends and outgoing
        /// requests.
        /// </summary>
        static T Row<T>(string n, bool pending = false) where T : Component
        {
            var g = Go(n); var r = g.AddComponent<T>();
            var parts = new List<(string, object)> { ("icon", g.AddComponent<Image>()), ("nameText", Tx(g, "name")) };
            if (r is Friend) { Set(r, "pending", pending); parts.Add(("statusText", Tx(g, "status"))); Put(r, "StatusValues", ("offlineText", "Offline")); }
            Put(r, "Components", parts.ToArray());
            return EngineHost.MakePrefab(g).GetComponent<T>();
        }

        // The social window with the friends view, as the scene holds it; the window loader initialises it.
        static (SocialManager sm, FriendManagerView view, TextMeshProUGUI online) BuildSocial()
        {
            // Drops handlers left by earlier views so they do not fire on destroyed rows.
            u.SocialServer.onFriendsListsUpdated = null; u.SocialServer.onRecentPlayersUpdated = null; u.SocialServer.onFriendRequestAccepted = null; u.SocialServer.onFriendRequestDeclined = null;
            Fresh(FriendManager.instance); SingleWindow<SocialManager>.instance = null;
            // Built inactive and wired before Init, as in BuildChat.
            var go = Go("Social"); go.SetActive(false); var sm = go.AddComponent<SocialManager>();
            var vgo = Go("Friends", go); var view = vgo.AddComponent<FriendManagerView>();
            var note = C<DismissableNotification>(vgo); Set(note, "_text", note.gameObject.AddComponent<TextMeshProUGUI>()); Set(note, "_onShow", Ev());
            RectTransform Rt(string n) => Go(n, vgo).GetComponent<RectTransform>();
            Put(view, "Components", ("friendsContainer", Rt("friends")), ("friendRequestHeader", Rt("reqHead")), ("friendRequestContainer", Rt("requests")),
                ("friendRequestScrollContainer", Rt("reqScroll")), ("friendsSpacer", Rt("spacer")), ("recentPlayersContainer", Rt("recent")), ("dismissableNotification", note),
                ("recentSearchHeader", Go()), ("recentSearchContent", Go()), ("recentSearchInput", C<TMP_InputField>(vgo)), ("recentSearchClear", Go()), ("friendSearchInput", C<TMP_InputField>(vgo)), ("friendSearchClear", Go()));
            // Friends, outgoing requests (the pending friend rows), incoming requests and recent
            // players each have their own prefab.
            Put(view, "Prefabs", ("friend", Row<Friend>("friend")), ("outgoingFriendRequest", Row<Friend>("pending", true)),
                ("incommingFriendRequest", Row<FriendRequest>("request")), ("recentPlayer", Row<RecentPlayer>("recent")));
            var online = Tx(vgo, "online");
            // One online friend gives "1 friend online"; more use the plural suffix.
            Put(view, "FriendsCount", ("addFriendsNudge", Go()), ("friendOnlineSuffix", " friend online"), ("friendsOnlineSuffix", " friends online"),
                ("friendsText", online), ("friendRequestBangA", Go()), ("friendRequestBangB", Go()));
            Set(sm, "_container", Go("container", go));
            Put(sm, "Components", ("friendManager", view), ("searchFriends", Go()), ("friendsListTabContent", Go()), ("recentPlayersTabContent", Go()),
                ("inviteAFriendTabContent", Go()), ("friendsTabGraphic", C<Image>(go)), ("recentPlayersTabGraphic", C<Image>(go)), ("inviteAFriendTabGraphic", C<Image>(go)));
            sm.Init();
            return (sm, view, online);
        }

        /// <summary>
        /// Row names in display order, by sibling index.
        /// </summary>
        static string[] Names<T>(FriendManagerView view, string list) where T : Component
            => Get<List<T>>(Parts(view), list).OrderBy(r => r.transform.GetSiblingIndex()).Select(r => Get<TextMeshProUGUI>(Parts(r), "nameText").text).ToArray();

        [Fact]
        public void S2_FriendRequestsListsStatusAndRecentPlayers()
        {
            Rec ada, bob, cid, dee, zed, eve;
            lock (srv.State)
            {
                (ada, bob, cid, dee, zed, eve) = (srv.State.CreatePlayer("Ada"), srv.State.CreatePlayer("Bob"), srv.State.CreatePlayer("Cid"), srv.State.CreatePlayer("Dee"), srv.State.CreatePlayer("Zed"), srv.State.CreatePlayer("Eve"));
                // Zed and Bob asked Ada, Cid is her friend and Ada asked Dee. Both sides of each
                // link are set.
                foreach (var p in new[] { zed, bob }) { p.RequestsOut.Add(ada.Ugid); ada.RequestsIn.Add(p.Ugid); }
                ada.Friends.Add(cid.Ugid); cid.Friends.Add(ada.Ugid); ada.RequestsOut.Add(dee.Ugid); dee.RequestsIn.Add(ada.Ugid);
            }
            // BuildChat supplies the login and the privacy window the social views rely on.
            var (cm, _, pm) = BuildChat(srv, ada);
            var nav = S6_Tests.Nav();
            var (sm, view, online) = BuildSocial();
            EnterCommons(ada, eve);   // the social server starts with the commons

            // Opening the friends tab fetches the lists: requests sorted by name, the pending request among the friends.
            sm.UE_Show();
            // Two friend rows: Cid, and the pending request to Dee.
            Assert.True(W(() => Names<FriendRequest>(view, "friendRequests").Length == 2 && Names<Friend>(view, "friends").Length == 2));
            Assert.Equal(new[] { "Bob", "Zed" }, Names<FriendRequest>(view, "friendRequests"));
            Assert.True(S6_Tests.Lit(nav, "friends"));

            // Accepting Bob: the server makes them friends, Bob hears of it, his row moves to the friends.
            Get<List<FriendRequest>>(Parts(view), "friendRequests")[0].UE_AcceptRequest();
            Assert.True(W(() => Names<Friend>(view, "friends").Contains("Bob")));
            lock (srv.State) Assert.Contains(ada.Ugid, bob.Friends);
            Assert.True(u.SocialServer.IsFriend(bob.Ugid));
            Assert.Equal(new[] { "Zed" }, Names<FriendRequest>(view, "friendRequests"));
            // Exactly one private-message node under Bob's ugid.
            Assert.Single(Fb("pm/" + bob.Ugid).GetValueAsync().Result.Children);

            // Cid comes online: the status poll counts him and puts him on top.
            Fb($"players/{cid.Ugid}/status").SetValueAsync(new u.BellaRenFirebase.PlayerInfo.Status(StartMode.preLobby, 0).data);
            // One online friend uses the singular suffix.
            Assert.True(W(() => online.text == "1 friend online"));
            Assert.Equal("Cid", Names<Friend>(view, "friends")[0]);

            // Eve asks through the server and a private message; after the delayed refresh her request shows, and is declined.
            lock (srv.State) { eve.RequestsOut.Add(ada.Ugid); ada.RequestsIn.Add(eve.Ugid); }
            // The message type is stored as a long under t, and Eve's ugid under s.
            Fb("pm/" + ada.Ugid).Push().SetValueAsync(new Dictionary<string, object> { { "t", (long)u.SocialServer.MessageType.friendRequest }, { "s", (long)eve.Ugid } });
            // Covers the delayed refresh before the wait.
            EngineHost.RunFor(9);
            Assert.True(W(() => Names<FriendRequest>(view, "friendRequests").Contains("Eve")));
            // Eve's request is found by ugid rather than by position.
            Get<List<FriendRequest>>(Parts(view), "friendRequests").Single(r => r.profileData.ugid == eve.Ugid).UE_DeclineRequest();
            Assert.True(W(() => { lock (srv.State) return !ada.RequestsIn.Contains(eve.Ugid); }));

            // Recent players: Eve in the room, not a friend; the search filters by name.
            sm.UE_ShowRecentPlayers();
            // Only Eve: she is in the room and is not a friend.
            Assert.Equal(new[] { "Eve" }, Names<RecentPlayer>(view, "recentPlayers"));
            // "zz" matches no name, so her row hides.
            Get<TMP_InputField>(Parts(view), "recentSearchInput").text = "zz";
            Assert.False(Get<List<RecentPlayer>>(Parts(view), "recentPlayers")[0].gameObject.activeSelf);

            // Removing Cid and cancelling the request to Dee clear both rows and the server's records.
            FriendManager.instance.RemoveMember(FriendManagerMemberArgs.Create(ProfileData.Find(cid.Ugid)));
            FriendManager.instance.CancelRequest(FriendManagerRequestArgs.Create(ProfileData.Find(dee.Ugid)));
            // The rows go at once; the server records are waited for.
            Assert.Equal(new[] { "Bob" }, Names<Friend>(view, "friends"));
            Assert.True(W(() => { lock (srv.State) return !ada.Friends.Contains(cid.Ugid) && !dee.RequestsIn.Contains(ada.Ugid); }));
        }

        [Fact]
        public void S2_NotificationsShowOneAtATime()
        {
            var note = C<DismissableNotification>(Go("Friends")); var text = note.gameObject.AddComponent<TextMeshProUGUI>(); Set(note, "_text", text); Set(note, "_onShow", Ev());
            // The second notification is queued while the first is showing.
            note.Enqueue("FRIEND REQUEST SENT");
            note.Enqueue("PLAYER BLOCKED");          // while the first one shows
            Assert.Equal("FRIEND REQUEST SENT", text.text);
            note.UE_TryShowNext();                   // its hide animation ends
            Assert.Equal("PLAYER BLOCKED", text.text);
            note.UE_TryShowNext();
            // With the queue empty, the notification hides.
            Assert.False(note.gameObject.activeSelf);
        }

        // The profile window with its buttons, as the scene wires it.
        static PeerInspector Inspector(out Dictionary<string, Button> buttons)
        {
            SingleWindow<PeerInspector>.instance = null; var ig = Go("Peer"); ig.SetActive(false); var pi = ig.AddComponent<PeerInspector>();
            // Ten buttons, keyed by their field names so tests look them up with the same strings.
            buttons = new[] { "pokeButton", "addFriendButton", "cancelRequestButton", "reportButton", "removeButton", "kickButton", "joinGameButton", "joinInstanceButton", "visitHomeBase", "moreButton" }.ToDictionary(n => n, n => C<Button>(ig, n));
            Put(pi, "Components", buttons.Select(b => (b.Key, (object)b.Value)).Concat(new (string, object)[] { ("container", Go()), ("profileViewContainer", Go("views", ig).transform),
                ("moreMenuContainer", Go()), ("gameLevelTitle", Tx(ig)), ("instanceLevelTitle", Tx(ig)), ("homeBaseBG", C<Image>(ig)), ("homeBaseClosed", Go()) }).ToArray());
            Put(pi, "Prefabs", ("friend", Row<Friend>("f")), ("pending", Row<Friend>("p", true)), ("recentPlayer", Row<RecentPlayer>("r")));
            // Initialised while inactive, as the window loader does.
            pi.Init();
            return pi;
        }

        [Fact]
        public void S2_FriendInAHomeBaseGetsFriendButtons()
        {
            Rec ada, cid, dee;
            lock (srv.State)
            {
                (ada, cid, dee) = (srv.State.CreatePlayer("Ada"), srv.State.CreatePlayer("Cid"), srv.State.CreatePlayer("Dee"));
                ada.Friends.Add(cid.Ugid); cid.Friends.Add(ada.Ugid); ada.RequestsOut.Add(dee.Ugid); dee.RequestsIn.Add(ada.Ugid);
            }
            BuildChat(srv, ada);
            var pi = Inspector(out var buttons);
            EnterCommons(ada, cid, dee);
            // Refreshes the lists directly; this test never opens the social window.
            u.SocialServer.RefreshFriendsLists();
            Assert.True(W(() => u.SocialServer.friends.Count == 1 && u.SocialServer.outgoingFriendRequests.Length == 1));

            // In a home base: Dee's profile offers cancel; Cid's, shown next, offers remove and not cancel.
            NetworkManager.startMode = StartMode.personalDaldatec;
            pi.Show(ProfileData.Find(dee.Ugid));
            Assert.True(W(() => buttons["cancelRequestButton"].gameObject.activeSelf));
            pi.Show(ProfileData.Find(cid.Ugid));
            // Showing Cid after Dee has to hide the cancel button that Dee's profile turned on.
            Assert.True(W(() => buttons["removeButton"].gameObject.activeSelf && !buttons["cancelRequestButton"].gameObject.activeSelf));
            Assert.False(buttons["addFriendButton"].gameObject.activeSelf);
        }

        [Fact]
        public void S2_BlockListAndPeerInspectorButtons()
        {
            Rec ada, bob, cid, dee;
            lock (srv.State)
            {
                (ada, bob, cid, dee) = (srv.State.CreatePlayer("Ada"), srv.State.CreatePlayer("Bob"), srv.State.CreatePlayer("Cid"), srv.State.CreatePlayer("Dee"));
                bob.RequestsOut.Add(ada.Ugid); ada.RequestsIn.Add(bob.Ugid); ada.Friends.Add(cid.Ugid); cid.Friends.Add(ada.Ugid); ada.RequestsOut.Add(dee.Ugid); dee.RequestsIn.Add(ada.Ugid);
            }
            var (_, _, pm) = BuildChat(srv, ada);
            S6_Tests.Nav();
            var (sm, view, _) = BuildSocial();
            var pi = Inspector(out var buttons);
            EnterCommons(ada, cid, dee);

            // Blocking Bob drops his request on the server; his row in the privacy list unblocks him.
            pm.Block(bob.Ugid);
            sm.UE_Show();
            // Two friend rows: Cid and the pending Dee.
            Assert.True(W(() => Names<Friend>(view, "friends").Length == 2));
            Assert.Empty(Names<FriendRequest>(view, "friendRequests"));
            lock (srv.State) Assert.True(ada.Blocked.Contains(bob.Ugid) && !ada.RequestsIn.Contains(bob.Ugid));
            // includeInactive is needed because the privacy window is inactive.
            pm.GetComponentInChildren<BlockedUserListItem>(true).UE_Unblock();
            Assert.False(pm.BlockListContains(bob.Ugid));
            Assert.True(W(() => { lock (srv.State) return !ada.Blocked.Contains(bob.Ugid); }));

            // A friend hanging out in the commons: join and remove are offered; removing clears the friendship.
            Fb($"players/{cid.Ugid}/status").SetValueAsync(new u.BellaRenFirebase.PlayerInfo.Status(StartMode.preLobby, 0).data);
            pi.Show(ProfileData.Find(cid.Ugid));
            Assert.True(W(() => buttons["joinInstanceButton"].gameObject.activeSelf));
            Assert.True(buttons["removeButton"].gameObject.activeSelf && !buttons["addFriendButton"].gameObject.activeSelf && !buttons["kickButton"].gameObject.activeSelf);
            // The title is "Hanging out" followed by the outpost name.
            Assert.Equal("Hanging out Commons", Get<TextMeshProUGUI>(Parts(pi), "gameLevelTitle").text);
            pi.UE_RemoveFriend();
            Assert.True(W(() => { lock (srv.State) return !cid.Friends.Contains(ada.Ugid); }));

            // A player with a pending request from us, offline: only cancel (and report); cancelling withdraws it.
            pi.Show(ProfileData.Find(dee.Ugid));
            Assert.True(W(() => buttons["cancelRequestButton"].gameObject.activeSelf));
            // Dee is offline, so join is not offered either.
            Assert.False(buttons["addFriendButton"].gameObject.activeSelf || buttons["joinInstanceButton"].gameObject.activeSelf);
            pi.UE_CancelRequest();
            Assert.True(W(() => { lock (srv.State) return !dee.RequestsIn.Contains(ada.Ugid); }));

            // Her force factor: level and xp, and a row per defined metric she has (lifetime, then today); closing goes back to her profile.
            var a11 = "[1,2,3,4,5,6,7,8,9,10,11]";
            // The first level needs 100 xp, so Dee's 40 xp shows as "40/100 XP" at level 1.
            lock (srv.State) { srv.XpLevels.Add(100); dee.Xp = 40; dee.Metrics["101"] = 3; dee.Metrics["100"] = 90; dee.Appearance = $"{{\"bodyType\":1,\"itemIDs\":{a11},\"altIDs\":{a11},\"primaryDyeIDs\":{a11},\"teamDyeIDs\":{a11}}}"; }
            // "Strikes" has an English title, while "Time" has none; its row uses the category's
            // nameOverride.
            ProgressionDataManager.getPlayerMetricsDefinitionsResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<GetPlayerMetricsDefinitionsResponse>("{definitions:[{id:100,name:'Time'},{id:101,name:'Strikes',content:{en:{title:'Strikes'}}}]}"); // loaded at sign-in
            Tests.Meta.M6_Tests.ResetCatalog(); Add<Daldatec.Catalog.AvatarItemManager>();
            T Ui<T>(Action<T> f = null) where T : Component => Tests.Network.N3_Tests.Ui<T>(f ?? (_ => { }));
            var row = Ui<ForceFactorMetric>(); EngineHost.MakePrefab(row.gameObject);
            ForceFactorCategory Cat(params ForceFactorCategory.MetricDefinition[] defs) => Ui<ForceFactorCategory>(c => { Set(Get<object>(c, "_prefabs"), "forceFactorMetric", row); Set(c, "_metricDefinitions", defs.ToList());
                foreach (var f in new[] { "filterLifetimeImage", "filterWeekImage", "filterDaytimeImage" }) Set(Parts(c), f, C<Image>(c.gameObject)); });
            // Three definitions, but Dee has no "Maps" metric, so two rows show.
            var play = Cat(new("Strikes"), new("Time") { type = ForceFactorMetricDisplayType.Time, nameOverride = "Time played" }, new("Maps"));
            SingleWindow<ForceFactorPeerView>.instance = null;
            var ff = Ui<ForceFactorPeerView>(v => { var c = Parts(v); Set(c, "playCategory", play); Set(c, "buildCategory", Cat()); Set(c, "citizenCategory", Cat()); Set(c, "graphic", C<Image>(v.gameObject));
                Get<ScrollRect>(c, "scrollRect").content = Go("content", v.gameObject).GetComponent<RectTransform>(); Set(Get<object>(v, "_dynamics"), "colorOverScrollFade", new Gradient());
                // Each avatar gets a child with an Animator.
                foreach (var n in new[] { "playerAvatar", "playerAvatarFemale" }) new GameObject("rig", typeof(Animator)).transform.SetParent(Get<PlayerAvatar>(c, n).transform); });
            pi.UE_ViewForceFactor();
            var rows = Get<List<ForceFactorMetric>>(Parts(play), "forceFactorMetrics");
            string Text(object o, string f) => Get<TextMeshProUGUI>(Parts(o), f).text;
            (string, string)[] Rows() => rows.Select(r => (Text(r, "descriptionText"), Text(r, "countText"))).ToArray();
            Assert.True(W(() => Text(ff, "playerNameText") == "Dee" && rows.Count == 2 && Text(ff, "levelText") == "Level 1"));
            Assert.Equal("40/100 XP", Text(ff, "levelProgressText"));
            // Lifetime values: 3 strikes, and 90 shown as "1h 30m".
            Assert.Equal(new[] { ("Strikes", "3"), ("Time played", "1h 30m") }, Rows());
            play.UE_SwitchViewTypeDaily();
            // The daily view starts both rows at zero.
            Assert.Equal(new[] { ("Strikes", "0"), ("Time played", "0h 0m") }, Rows());
            rows[1].IncreaseData(1500); Assert.Equal("26h 30m", Text(rows[1], "countText")); // lifetime 90 + 1500 minutes: the day counts in the hours
            ff.Pop();
            // Closing the force factor view leaves the profile window open.
            Assert.True(pi.IsOpen && !ff.IsOpen);

            // Requests switched off in the settings: a new one is not listed.
            SettingsManager.allowFriendRequests = false;
            lock (srv.State) { bob.RequestsOut.Add(ada.Ugid); ada.RequestsIn.Add(bob.Ugid); }
            // W must stay false for the full 1.5 seconds, so no request may appear; finally turns
            // requests back on even if the assertion fails.
            try { u.SocialServer.RefreshFriendsLists(); Assert.False(W(() => FriendManager.instance.IncomingRequestCount > 0, 1500)); }
            finally { SettingsManager.allowFriendRequests = true; }
        }
    }
}
