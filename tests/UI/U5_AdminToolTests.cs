/*
 * Drives the admin tools end to end against a game server started in the same process: each test
 * builds a tool's UI by hand, calls its handlers, then checks the server's records or the widgets.
 * xUnit makes a new instance for each test, so the constructor seeds a fresh server with an admin
 * and a second player and gives the client the admin's token, and Dispose stops that server. Tool
 * components go onto inactive GameObjects, their private holders are created through Part and
 * filled by name, and only then are they activated, so their start-up code finds every reference.
 * Server records are touched only inside lock(srv.State), and asynchronous results are polled with
 * Wait. Tests that change statics such as LoginManager.isAdmin or the level record cache reset
 * them at the end, because statics outlive the test instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// Add, Set and Get are called here without qualification, so they come from EngineTest or its
    /// bases.
    /// </summary>
    public class U5_Tests : EngineTest
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the server is already up when the
        /// constructor seeds it.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// Set once in the constructor; tests keep these references and read their fields later,
        /// again under the state lock.
        /// </summary>
        readonly GameServer.PlayerRec me, bob;

        public U5_Tests()
        {
            // Reset for each test, because a static keeps its value from one test instance to the
            // next.
            StatisticsManager.tokenIsClosed = false;
            lock (srv.State)
            {
                // These are the starting holdings the tests count from: 70 credits and 5 crystals
                // for the admin, 9 crystals for Bob.
                me = srv.State.CreatePlayer("Admin"); me.IsAdmin = true; me.Credits = 70; me.Crystals = 5;
                bob = srv.State.CreatePlayer("Bob"); bob.Crystals = 9;
                // The token is made from the admin's record, so client requests go out as that
                // player.
                LoginManager.SetToken(srv.State.NewToken(me), true);
            }
            LoginManager.user.ugid = me.Ugid;
            Add<u.Server>();
        }

        public override void Dispose() { srv.Stop(); base.Dispose(); }

        /// <summary>
        /// Polls the condition for up to ms milliseconds and, as the assertions use it, returns
        /// whether it came true; a condition that is never true turns it into a fixed pause.
        /// </summary>
        static bool Wait(Func<bool> c, int ms = 8000) => Tests.Network.N1_Tests.Wait(c, ms);

        [Fact]
        public void U5_AdminCheatsChangeHoldingsOnTheServer()
        {
            // The singleton is cleared first so that Add builds a fresh instance for this test
            // instead of reusing one left by an earlier test.
            AdminUtils.instance = null;
            Add<AdminUtils>();
            LoginManager.user.ugid = me.Ugid;
            // All four cheats go out before any check, so the single Wait below needs every effect
            // at once: 70 + 50 = 120 credits, one token under key 1, two block kinds, and Bob's 9
            // − 4 = 5 crystals.
            AdminUtils.AddCredits(50);
            AdminUtils.AddBronzeToken();
            AdminUtils.AddBlocks(new Dictionary<string, int> { ["stone"] = 3, ["glass"] = 1 });
            AdminUtils.RemoveCrystal(4, bob.Ugid);
            Assert.True(Wait(() => { lock (srv.State) return me.Credits == 120 && me.Tokens.GetValueOrDefault(1) == 1 && me.Blocks.Count == 2 && bob.Crystals == 5; }));
            Assert.True(Wait(() => LoginManager.player?.credits == 120)); // the cheat reloads the player record
            // Read without the lock only after Wait has already seen the update land.
            Assert.Equal(3, me.Blocks["stone"]);
            // RemoveCrystal was given Bob's id, so the admin's own 5 crystals are untouched.
            Assert.Equal(5, me.Crystals);

            // a non-admin's cheat is refused by the server: nothing changes
            lock (srv.State) me.IsAdmin = false;
            // The admin flag was cleared on the server's own record, so a refusal here comes from
            // the server's check and not from the client.
            AdminUtils.AddCredits(500);
            // Nothing positive marks a refusal, so this is a plain 1.5 s pause that gives the
            // request time to arrive.
            Wait(() => false, 1500);
            // Still 120, not 620.
            Assert.Equal(120, me.Credits);
        }

        /// <summary>
        /// Creates a fresh instance of a private instance field's type, allowing a non-public
        /// parameterless constructor, stores it in that field on owner in place of whatever was
        /// there, and returns it so the test can fill its members. GetField on the runtime type
        /// finds only private fields that type declares itself, not private ones of its base
        /// classes. An unknown name leaves f null, and the next line then throws.
        /// </summary>
        static object Part(object owner, string field)
        {
            var f = owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            // Edits made through the returned object reach the owner only when the field's type is
            // a class; a struct would be boxed here and SetValue would store a copy.
            var v = Activator.CreateInstance(f.FieldType, true); f.SetValue(owner, v); return v;
        }

        [Fact]
        public void U5_BanningToolSuspendsAndLifts()
        {
            // Starting inactive keeps Unity from running the tool's Awake on AddComponent;
            // activating the object after wiring runs that start-up with every part in place.
            var go = new GameObject("Banning"); go.SetActive(false);
            var tool = go.AddComponent<BanningAdminTool>();
            // The tool's private _components and _dynamics holders are replaced by fresh
            // instances, and the Set calls below fill them.
            var c = Part(tool, "_components"); var d = Part(tool, "_dynamics");
            // Each call makes a separate input field on its own GameObject.
            TMP_InputField Input() => new GameObject("in").AddComponent<TMP_InputField>();
            var ugid = Input(); var duration = Input(); var reason = Input();
            Set(c, "ugidInput", ugid); Set(c, "durationInput", duration); Set(c, "reasonInput", reason);
            // Plain GameObjects are enough for these parts, since the test only reads their active
            // state.
            foreach (var n in new[] { "durationObject", "reasonObject", "banTypeDropDown", "successScreen", "sendJuice", "deselectBanType" }) Set(c, n, new GameObject(n));
            Get<GameObject>(c, "successScreen").SetActive(false); // shown once a reply is in
            Set(c, "banTypeText", new GameObject("t").AddComponent<TextMeshProUGUI>());
            Set(c, "usersInInstance", new GameObject("u").AddComponent<TextMeshProUGUI>());
            Set(d, "suspendText", "Suspend"); Set(d, "unbanText", "Unban");
            go.SetActive(true);

            tool.UE_SwitchBanType();          // picker open: apply only closes it
            tool.UE_Apply();
            Assert.False(Get<GameObject>(c, "banTypeDropDown").activeSelf);

            tool.UE_SwitchBanTypeToSuspend();
            Assert.True(Get<GameObject>(c, "durationObject").activeSelf);
            // Bob's id, a duration and a reason go into the inputs the tool reads when apply is
            // pressed.
            ugid.text = bob.Ugid.ToString(); duration.text = "2"; reason.text = "griefing";
            tool.UE_Apply();
            tool.UE_Apply();                  // double press while applying: ignored
            Assert.True(Wait(() => { lock (srv.State) return srv.Restrictions.Count > 0; }));
            // Single also proves the second press sent nothing, because exactly one restriction
            // must exist.
            var r = srv.Restrictions.Single();
            Assert.Equal(bob.Ugid, r.Ugid);
            // Allowed false marks the suspension; the unban further down must turn it to true.
            Assert.False(r.Allowed);
            Assert.Equal("griefing", r.Note);
            // Duration 2 is taken as days: 2 × 24 = 48 hours ahead, with an hour either way to
            // allow for timing and clock rounding.
            Assert.InRange((DateTime.Parse(r.EndedAt).ToUniversalTime() - DateTime.UtcNow).TotalHours, 47, 49);
            Assert.True(Wait(() => Get<GameObject>(c, "successScreen").activeSelf)); // the reply, then 2.5 s of spinner: applying again is let through

            // The earlier apply has finished, as the success screen showed, so this apply is
            // accepted; it passes once all restrictions read Allowed.
            tool.UE_SwitchBanTypeToUnban();
            tool.UE_Apply();
            Assert.True(Wait(() => { lock (srv.State) return srv.Restrictions.All(x => x.Allowed); }));
        }
            [Fact]
        public void U5_ForcedAdsRewardThroughTheContextSocket()
        {
            // Handlers left by earlier tests are cleared so that only this test's handler sees the
            // replies.
            u.ContextServer.globalMessageHandlers.Clear();
            // The handler fills kinds, and the lock around it shows it may run alongside the
            // test's own reads; login turns true on the login reply.
            var kinds = new List<Daldatec.PlayerAdKind>(); bool login = false;
            u.ContextServer.RegisterGlobalMessageHandler(r =>
            {
                if (r.BodyType == Daldatec.Response.PlayerLogin) login = true;
                if (r.BodyType == Daldatec.Response.PlayerAdReward) lock (kinds) kinds.Add(r.Body<Daldatec.PlayerAd>().Value.Kind);
            });
            LoginManager.user.ugid = me.Ugid;
            Add<u.SocketManager>();
            // The login reply is awaited before any ad is forced.
            Assert.True(Wait(() => login));
            // A dynamic daily ad and a static match ad should come back as the DailyLogin and
            // Match reward kinds.
            AdminUtils.ForceCompleteDynamicAd(AdManager.AdKind.daily);
            AdminUtils.ForceCompleteStaticAd(AdManager.AdKind.match);
            Assert.True(Wait(() => { lock (kinds) return kinds.Count == 2; }));
            // Replies may arrive in either order, so the kinds are sorted descending; the expected
            // order holds only if DailyLogin's enum value is above Match's.
            Assert.Equal(new[] { Daldatec.PlayerAdKind.DailyLogin, Daldatec.PlayerAdKind.Match }, kinds.OrderByDescending(k => k).ToArray());
            // The server recorded one ad event for each forced ad.
            Assert.Equal(2, srv.AdEvents.Count);
            lock (srv.State) me.IsAdmin = false; // only admins may force an ad
            // With admin taken away, a forced quest ad brings no reward; the 1.5 s pause gives any
            // reply time to arrive before the count is checked.
            AdminUtils.ForceCompleteStaticAd(AdManager.AdKind.quest);
            Wait(() => false, 1500);
            Assert.Equal(2, kinds.Count);
            // Shutting down and clearing again keeps this test's socket and handler away from
            // later tests.
            u.SocketManager.Shutdown(); u.ContextServer.globalMessageHandlers.Clear();
        }
        /// <summary>
        /// Builds a log tab the way the scene would: every part the tool and its row refer to is
        /// made by hand, the row is turned into a prefab and set as the tool's log template, and
        /// Initialize runs only after activation. It returns the components holder and the row
        /// container through out parameters, so tests can read the counters and the rows.
        /// </summary>
        static Trackmania.Admin.LogAdminTool LogTab(out object c, out RectTransform list)
        {
            // Both are statics, set here so that an earlier test cannot leave them in another
            // state.
            SettingsManager.showAdminToolLog = true; LoginManager.isAdmin = false;
            // Starts inactive for the same reason as the banning tool: start-up must wait until
            // the parts exist.
            var go = new GameObject("Log"); go.SetActive(false);
            var tool = go.AddComponent<Trackmania.Admin.LogAdminTool>();
            c = Part(tool, "_components");
            list = new GameObject("list").AddComponent<RectTransform>();
            Set(c, "logContainer", list); Set(c, "logAdminToolLogs", new List<Trackmania.Admin.LogAdminToolLog>());
            foreach (var n in new[] { "logCountText", "errorCountText", "warningCountText", "stackText" }) Set(c, n, new GameObject(n).AddComponent<TextMeshProUGUI>());
            foreach (var n in new[] { "showLogObject", "showErrorObject", "showWarningObject" }) Set(c, n, new GameObject(n).AddComponent<RectTransform>());
            foreach (var n in new[] { "togglePushOnError", "loggingEnabledToggle", "copiedScreen" }) Set(c, n, new GameObject(n));
            Set(c, "stackScrollRect", new GameObject("s").AddComponent<UnityEngine.UI.ScrollRect>());
            var row = new GameObject("row").AddComponent<Trackmania.Admin.LogAdminToolLog>();
            var rc = Part(row, "_components");
            Set(rc, "text", new GameObject("t").AddComponent<UnityEngine.UI.Text>()); Set(rc, "timeText", new GameObject("tt").AddComponent<UnityEngine.UI.Text>());
            Set(rc, "icon", new GameObject("i").AddComponent<UnityEngine.UI.Image>()); Set(rc, "background", new GameObject("b").AddComponent<UnityEngine.UI.Image>());
            // IconByType is a non-public nested type, so it is found by name and created with its
            // non-public constructor allowed.
            var icon = Activator.CreateInstance(typeof(Trackmania.Admin.LogAdminToolLog).GetNestedType("IconByType", BindingFlags.NonPublic), true);
            // The element type is only known at run time, so the list type is built with
            // MakeGenericType and then given the single entry.
            var icons = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(icon.GetType())); icons.Add(icon);
            Set(row, "_iconByType", icons);
            EngineHost.MakePrefab(row.gameObject);
            Set(Part(tool, "_prefabs"), "log", row);
            go.SetActive(true);
            // Initialize is called after activation, once the component's own start-up has run.
            tool.Initialize();
            return tool;
        }

            [Fact]
        public void U5_LogTabMirrorsTheLogWithFiltersSearchAndCap()
        {
            var tool = LogTab(out var c, out var list);
            // One message at each level (plain, warning, error), and each is mirrored as a row.
            Debug.Log("match started"); Debug.LogWarning("slow frame"); Debug.LogError("lost socket");
            TextMeshProUGUI T(string n) => Get<TextMeshProUGUI>(c, n);
            Assert.Equal(3, list.childCount);
            // Each counter counts only its own level, so each reads 1.
            Assert.Equal(("1", "1", "1"), (T("logCountText").text, T("errorCountText").text, T("warningCountText").text));
            // A message counts as shown only if its row is active; filtered rows stay in the
            // container but inactive.
            bool Shown(string m) => list.Cast<Transform>().Any(t => t.gameObject.activeSelf && t.GetComponent<Trackmania.Admin.LogAdminToolLog>().data.message == m);
            Assert.False(Shown("slow frame")); // warnings are filtered out at first
            // The upper-case SOCKET still finds "lost socket", so the search ignores case.
            tool.UE_SearchString("SOCKET");
            Assert.True(Shown("lost socket") && !Shown("match started"));
            // After the search is cleared, the two toggles flip the filters: errors become hidden
            // and warnings become visible.
            tool.UE_SearchString(""); tool.UE_ToggleShowErrors(); tool.UE_ToggleShowWarnings();
            Assert.True(Shown("slow frame") && Shown("match started") && !Shown("lost socket"));
            // Forty more messages make 43 in all, more than the 30 rows kept.
            for (int i = 0; i < 40; i++) Debug.Log("tick " + i);
            Assert.Equal(30, list.childCount); // capped: the oldest row is reused at the top
            // The newest message sits at index 0, so the rows run newest first.
            Assert.Equal("tick 39", list.GetChild(0).GetComponent<Trackmania.Admin.LogAdminToolLog>().data.message);
            tool.UE_Clear();
            Assert.Equal("0", T("logCountText").text);
        }

        // A message logged while the log viewer is off shows once, when the viewer is turned back on.
        [Fact]
        public void U5_LogTabShowsAMessageFromWhileItWasOffOnce()
        {
            var tool = LogTab(out _, out var list);
            tool.UE_ToggleActive();                    // off
            Debug.LogError("lost socket");
            tool.UE_ToggleActive();                    // on: the unseen message is replayed
            // One row: the replayed message is shown and is not added a second time.
            Assert.Equal(1, list.childCount);
        }
            [Fact]
        public void U5_CheatTabAppliesCurrencyToAPlayer()
        {
            AdminUtils.instance = null; GameStateManager.gameState = GameState.earlyMenus; // no match left by an earlier test
            Add<AdminUtils>();
            LoginManager.user.ugid = me.Ugid;
            // Bob starts at 100 credits here, so −30 leaves 70; his crystals start at 9, so +4
            // makes 13.
            lock (srv.State) bob.Credits = 100;
            var go = new GameObject("Cheat"); go.SetActive(false);
            var tool = go.AddComponent<CheatAdminTool>();
            var c = Part(tool, "_components");
            // Creates each input on its own GameObject and stores it in the components field of
            // the same name.
            TMP_InputField In(string n) { var f = new GameObject(n).AddComponent<TMP_InputField>(); Set(c, n, f); return f; }
            var ugid = In("ugidInput"); var credits = In("creditsInput"); var crystals = In("crystalsInput");
            // These inputs stay empty; only credits and crystals carry values in this apply.
            foreach (var n in new[] { "basicTokenInput", "commonTokenInput", "uncommonTokenInput", "treasureInput", "fFCommonInput", "fFUncommonInput" }) In(n);
            foreach (var n in new[] { "appliedScreen", "applyJuice", "winMatch", "loseMatch" }) Set(c, n, new GameObject(n));
            go.SetActive(true);
            Assert.Equal(me.Ugid.ToString(), ugid.text); // opens on the admin's own id
            Assert.False(Get<GameObject>(c, "winMatch").activeSelf); // no match running

            // The negative amount is typed as is, and Bob's credits go down.
            ugid.text = bob.Ugid.ToString(); credits.text = "-30"; crystals.text = "4";
            tool.UE_Apply();
            Assert.True(Wait(() => { lock (srv.State) return bob.Credits == 70 && bob.Crystals == 13; }));
            // Engine time moves on 1.6 s so that the tool's delayed after-apply state can appear.
            EngineHost.RunFor(1.6f);
            Assert.True(Get<GameObject>(c, "appliedScreen").activeSelf && !Get<GameObject>(c, "applyJuice").activeSelf);
            Assert.Equal("", credits.text); // cleared for the next change
        }
            [Fact]
        public void U5_GizmosTabListsChallengeMapsAndAppliesStartupPresets()
        {
            // Four levels: two live race challenges, one race challenge never activated, and one
            // live ranked level, so only two should be listed.
            lock (srv.State)
                foreach (var (title, tag, live) in new[] { ("Zig Zag", "race_challenge_easy", true), ("Apex", "race_challenge_hard", true), ("Draft", "race_challenge_easy", false), ("Arena", "ranked", true) })
                {
                    var id = srv.State.NextId();
                    srv.State.Levels[id] = new GameServer.LevelRec { Id = id, Owner = bob.Ugid, Title = title, Tags = { tag }, CreatedAt = GameServer.State.Now(), ActivatedAt = live ? GameServer.State.Now() : null };
                }
            LoginManager.user.ugid = me.Ugid; LoginManager.isAdmin = true;
            // Cleared here so that the later check proves the preset turned it on.
            u.Gizmo.infiniteHealth = false;
            // the admin window's start-up preset makes gizmos invulnerable
            var ago = new GameObject("AdminTool"); ago.SetActive(false);
            var admin = ago.AddComponent<AdminTool>();
            // The preset type is a non-public nested type, so it is reached by name and built with
            // Activator.
            var pt = typeof(AdminTool).GetNestedType("StartUpAdminActions", BindingFlags.NonPublic);
            var preset = Activator.CreateInstance(pt, true);
            Set(preset, "active", true); Set(preset, "actions", new List<StartupAdminAction> { StartupAdminAction.gizmosInvulnerable });
            // Array.CreateInstance gives an array of the runtime element type, which the field's
            // type needs; an object array would not fit it.
            var presets = Array.CreateInstance(pt, 1); presets.SetValue(preset, 0);
            Set(admin, "_startUpAdminActions", presets);
            // The window singleton is cleared, and then one activate and deactivate runs the
            // tool's enable logic once, which applies the invulnerable preset.
            SingleWindow<AdminTool>.instance = null; ago.SetActive(true); ago.SetActive(false);

            var go = new GameObject("Gizmos"); go.SetActive(false);
            var tool = go.AddComponent<Trackmania.Admin.GizmosAdminTool>();
            var c = Part(tool, "_components"); Part(tool, "_data");
            // The toggles start inactive, so their active state after Initialize shows the gizmo
            // settings.
            foreach (var n in new[] { "toggleGizmoGas", "toggleGizmoDamage", "toggleGizmoCharge" }) { var t = new GameObject(n); t.SetActive(false); Set(c, n, t); }
            var list = new GameObject("maps").AddComponent<RectTransform>(); Set(c, "mapContainer", list);
            var row = EngineHost.CreatePrefab("map", typeof(Trackmania.Admin.GizmoAdminToolChallengeMap));
            var label = new GameObject("name").AddComponent<TextMeshProUGUI>(); label.transform.SetParent(row.transform);
            Set(Part(row.GetComponent<Trackmania.Admin.GizmoAdminToolChallengeMap>(), "_components"), "nameText", label);
            Set(Part(tool, "_prefabs"), "gizmoAdminToolChallengeMap", row.GetComponent<Trackmania.Admin.GizmoAdminToolChallengeMap>());
            go.SetActive(true);
            tool.Initialize();
            // The preset made gizmos invulnerable, and the damage toggle shows that state.
            Assert.True(u.Gizmo.infiniteHealth && Get<GameObject>(c, "toggleGizmoDamage").activeSelf);
            Assert.True(Wait(() => list.childCount == 2)); // published race challenges only, by name
            // Zig Zag was inserted before Apex, so Apex coming first shows the list is sorted by
            // title.
            Assert.Equal(new[] { "Apex", "Zig Zag" }, list.Cast<Transform>().Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text));
            // Damage ends invulnerability and gas stops fuel drain; pressing gas again turns drain
            // back on, so each press flips it.
            tool.UE_ToggleDamage(); tool.UE_ToggleGas();
            Assert.False(u.Gizmo.infiniteHealth || u.Gizmo.allowFuelDrain);
            tool.UE_ToggleGas();
            Assert.True(u.Gizmo.allowFuelDrain);
            LoginManager.isAdmin = false;
        }
        // The search tab: opens on the admin's own profile, then a searched player's details, online status, avatar and maps.
        [Fact]
        public void U5_SearchingToolShowsAPlayerAndTheirMaps()
        {
            // Two live levels for Bob, so his result reports two maps while the admin owns none.
            lock (srv.State) foreach (var t in new[] { "Fort", "Dam" }) { var id = srv.State.NextId(); srv.State.Levels[id] = new GameServer.LevelRec { Id = id, Owner = bob.Ugid, Title = t, CreatedAt = GameServer.State.Now(), ActivatedAt = GameServer.State.Now() }; }
            Tests.Meta.M6_Tests.ResetCatalog(); Add<Daldatec.Catalog.AvatarItemManager>();   // the catalog: the default outfit for a player without one
            var d = ScriptableObject.CreateInstance<Daldatec.Catalog.AvatarDataDefaults>(); d.Body = ScriptableObject.CreateInstance<Daldatec.Catalog.BodyTypeData>();
            // One dye object serves as both the hair dye and the skin colour in these defaults.
            d.HairDye = d.SkinColor = ScriptableObject.CreateInstance<Daldatec.Catalog.DyeItemData>(); EngineHost.RegisterResource("Data/AvatarDataDefaults", d);
            var row = EngineHost.CreatePrefab("map", typeof(RectTransform), typeof(SearchingAdminUserMap));
            // The name label is a child of the row and is set on the row's components holder.
            Set(Part(row.GetComponent<SearchingAdminUserMap>(), "_components"), "nameText", new GameObject("n") { transform = { parent = row.transform } }.AddComponent<TextMeshProUGUI>());
            var tool = Tests.Network.N3_Tests.Ui<SearchingAdminTool>(t =>
            {
                // The animator is cleared so that the later non-null check proves the tool
                // assigned it.
                var c = Get<object>(t, "_components"); Set(c, "animator", null); Set(c, "proxyContainer", new GameObject("proxy").transform);
                // Each of the two avatars gets a child rig that carries an Animator.
                foreach (var n in new[] { "playerAvatar", "playerAvatarFemale" }) new GameObject("rig", typeof(Animator)).transform.SetParent(Get<PlayerAvatar>(c, n).transform);
                Set(Get<object>(t, "_prefabs"), "searchingAdminUserMap", row.GetComponent<SearchingAdminUserMap>());
            });
            var comp = Get<object>(tool, "_components"); var details = Get<TextMeshProUGUI>(comp, "detailsText");
            // On opening, the admin's own profile loads: name Admin, no maps.
            Assert.True(Wait(() => details.text.StartsWith("Name: Admin") && details.text.Contains("Maps: 0")));
            Get<TMP_InputField>(comp, "searchInput").text = bob.Ugid.ToString();
            tool.UE_Search();
            Assert.True(Wait(() => details.text.Contains("Maps: 2")));
            // Bob never logged in, so he reads as offline; his crystals are the 9 set in the
            // constructor.
            Assert.Contains("Name: Bob", details.text); Assert.Contains("Crystals: 9", details.text); Assert.Contains("Online Status: Offline", details.text);
            var maps = Get<List<SearchingAdminUserMap>>(comp, "searchingAdminUserMaps");
            // The names are sorted before comparing, since the map rows may come in any order.
            Assert.Equal(new[] { "Dam", "Fort" }, maps.Select(m => Get<TextMeshProUGUI>(Get<object>(m, "_components"), "nameText").text).OrderBy(x => x));
            Assert.NotNull(Get<Animator>(comp, "animator"));  // the shown rig's animator, its entry played
            Get<TMP_InputField>(comp, "searchInput").text = "999999";   // no such player: the list and the details empty
            tool.UE_Search();
            // A fixed 0.8 s pause, since no positive condition marks an empty result.
            Wait(() => false, 800);
            // maps is the list read before this search, so its being empty shows the tool clears
            // that same list in place.
            Assert.Empty(maps); Assert.Equal("", details.text);
        }

        /// <summary>
        /// Adds a level owned by owner under the state lock and returns its id; live sets
        /// ActivatedAt, and a null ActivatedAt is what the pending filter lists, as the moderation
        /// test shows.
        /// </summary>
        int Level(string title, bool live, int owner) { lock (srv.State) { var id = srv.State.NextId(); srv.State.Levels[id] = new GameServer.LevelRec { Id = id, Owner = owner, Title = title, CreatedAt = GameServer.State.Now(), UpdatedAt = GameServer.State.Now(), ActivatedAt = live ? GameServer.State.Now() : null }; return id; } }

        // The admin index as the scene has it: a row prefab with its parts, the grid, the multi-action modal.
        AdminIndexController Index()
        {
            LoginManager.user.ugid = me.Ugid; LoginManager.isAdmin = true;
            // Both manager singletons are cleared before Add, so the index works with fresh
            // instances.
            SingleMonoBehaviour<SaveLoadManager>.instance = null; Add<SaveLoadManager>();
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            var row = EngineHost.CreatePrefab("row", typeof(RectTransform), typeof(AdminIndexElement));
            var el = row.GetComponent<AdminIndexElement>();
            // Fields are read per declaring type with DeclaredOnly, because GetFields on the row
            // type would not return its base class's private fields. Each serialized field gets
            // its own child GameObject: GameObject fields take the object itself, component fields
            // a new component of their type, and the context-menu controller field stays unset.
            foreach (var f in new[] { typeof(AdminIndexElement), typeof(IndexElement) }.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).Where(f => f.IsDefined(typeof(SerializeField), false)))
            {
                var go = new GameObject(f.Name); go.transform.SetParent(row.transform);
                if (f.FieldType == typeof(GameObject)) f.SetValue(el, go); else if (f.FieldType != typeof(AdminContextMenuController)) f.SetValue(el, go.AddComponent(f.FieldType));
            }
            Set(Get<DaldatecRatingController>(el, "daldatecRating"), "ratingStars", new UnityEngine.UI.Button[0]); // the stars, left out here
            var go2 = new GameObject("Admin"); go2.SetActive(false);
            var index = go2.AddComponent<AdminIndexController>();
            index.gridView = go2.AddComponent<LevelScrollList>(); Set(index.gridView, "elementPrefab", row);
            index.multiActionModal = new GameObject("multi").AddComponent<LevelAdminActions>();
            index.hiddenGameModes = new[] { new GameObject("rampageFilter") }; // the filter buttons only admins see
            // The window singleton is cleared before activation, as with the AdminTool in the
            // gizmos test.
            SingleWindow<AdminIndexController>.instance = null; go2.SetActive(true);
            return index;
        }

            [Fact]
        public void U5_ModerationListsPendingLevelsAndRejectsTheSelected()
        {
            // Two pending levels and one live one, all owned by Bob.
            var castle = Level("Castle", false, bob.Ugid); var moat = Level("Moat", false, bob.Ugid); Level("Hill", true, bob.Ugid);
            var index = Index();
            Assert.True(Wait(() => index.gridView.MenuItems.Count(m => m.activeSelf) == 3) && index.hiddenGameModes[0].activeSelf); // opened: all levels, the admin's filters shown
            index.FilterPending();
            Assert.True(Wait(() => index.gridView.MenuItems.Count(m => m.activeSelf) == 2)); // the two pending levels only
            // Finds the first active row whose title label matches; inactive rows are skipped.
            AdminIndexElement Row(string t) => index.gridView.MenuItems.Select(m => m.GetComponent<AdminIndexElement>()).First(r => r.gameObject.activeSelf && Get<TextMeshProUGUI>(r, "title").text == t);
            // Castle was never activated and reads Pending New.
            Assert.Equal("Pending New", Get<TextMeshProUGUI>(Row("Castle"), "subStatus").text);
            Row("Castle").Checkbox.isOn = true;
            index.OpenMultiActionModal(); // collects the ticked rows
            Assert.Equal(new[] { "Castle" }, index.SelectedLevelList.Select(l => l.title));
            SingleMonoBehaviour<SaveLoadManager>.instance.SetMultipleTagsAndFeatures(index.SelectedLevelList.ToArray(), new[] { "ranked" }, new[] { "race" }); // the selection's tags and features, set at once
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[castle].Tags.Contains("ranked") && srv.State.Levels[castle].Feature.Contains("race"); }));
            // Rejects each level in the collected selection, here Castle only.
            index.RejectSelectedLevels();
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[castle].RejectedAt != null; }));
            EngineHost.RunFor(2.6f); // then the list is fetched again
            // Castle has left the pending list, so only Moat remains.
            Assert.True(Wait(() => index.gridView.MenuItems.Count(m => m.activeSelf) == 1));
            // The rebuilt list shows Moat unticked even though Castle was ticked before.
            Assert.False(Row("Moat").Checkbox.isOn);
            Row("Moat").Checkbox.isOn = true; index.OpenMultiActionModal();
            index.ApproveSelectedLevels(); EngineHost.Step(2); // activated on the server, then (2.5 s on) the list is fetched again
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { lock (srv.State) return srv.State.Levels[moat].ActivatedAt != null; }, 8000));
            // After the refetch no pending rows remain.
            Assert.True(Wait(() => !index.gridView.MenuItems.Any(m => m.activeSelf)));
            // Statics are reset so later tests start without admin rights or cached levels.
            LoginManager.isAdmin = false; SaveLoadManager.levelRecordCache = new LevelRecord[0];
        }

        // One row's own approve: its context menu opens the action modal (the index locked behind it); accepting publishes that level only.
        [Fact]
        public void U5_RowApproveDialogPublishesThatLevel()
        {
            // Two pending levels, so approving one can be checked against the other.
            var tower = Level("Tower", false, bob.Ugid); var gate = Level("Gate", false, bob.Ugid);
            // A CanvasGroup on the index lets the test see the index locked while the modal is
            // open.
            var index = Index(); var group = index.gameObject.AddComponent<CanvasGroup>();
            var modal = index.actionModal = Tests.Gameplay.G1_Tests.Place<AdminActionModal>(); modal.gameObject.SetActive(false);
            index.FilterPending();
            Assert.True(Wait(() => index.gridView.MenuItems.Count(m => m.activeSelf) == 2));
            AdminIndexElement Row(string t) => index.gridView.MenuItems.Select(m => m.GetComponent<AdminIndexElement>()).First(r => r.gameObject.activeSelf && Get<TextMeshProUGUI>(r, "title").text == t);
            TextMeshProUGUI Header() => Get<TextMeshProUGUI>(modal, "header");

            Row("Gate").OpenApproveQuickmatchDialog(); // the quick-match variant, then cancelled: nothing changes
            // The modal is up, the index group no longer takes input, and the quick-match section
            // is showing.
            Assert.True(modal.gameObject.activeSelf && !group.interactable && Get<GameObject>(modal, "quickmatchGroup").activeSelf);
            Assert.Equal("Approve this DALDATEC for Quickmatch!", Header().text);
            modal.Close();
            Assert.True(group.interactable && !modal.gameObject.activeSelf);

            // The general variant hides both the quick-match section and the reject section.
            Row("Tower").OpenApproveGeneralDialog();
            Assert.Equal(("Approve this DALDATEC", "Approve"), (Header().text, Get<TextMeshProUGUI>(modal, "acceptButtonLabel").text));
            Assert.False(Get<GameObject>(modal, "quickmatchGroup").activeSelf || Get<GameObject>(modal, "rejectGroup").activeSelf);
            // The accept button is pressed through its onClick, just as a click would.
            Get<UnityEngine.UI.Button>(modal, "acceptButton").onClick.Invoke();
            Assert.True(group.interactable && !modal.gameObject.activeSelf);
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[tower].ActivatedAt != null; }));
            // Gate was only offered the quick-match dialog, which was cancelled, so it stays
            // unpublished.
            lock (srv.State) Assert.Null(srv.State.Levels[gate].ActivatedAt);
            LoginManager.isAdmin = false; SaveLoadManager.levelRecordCache = new LevelRecord[0];
        }

        // Approving an update to a level already live (same title and owner): the update's blocks go into the live level, the pending copy is deleted.
        [Fact]
        public void U5_ApprovingAnUpdateMergesItIntoTheLiveLevel()
        {
            var live = Level("Tower", true, bob.Ugid); var update = Level("Tower", false, bob.Ugid);
            // The update carries its own voxel file with bytes 7, 7, so the live level holding
            // those bytes afterwards proves the merge.
            lock (srv.State) { srv.State.Levels[update].Voxels = srv.State.SaveFile(new byte[] { 7, 7 }, "uga"); srv.State.Levels[update].Image = srv.State.SaveFile(new byte[] { 1 }, "png"); }
            var index = Index(); index.gameObject.AddComponent<CanvasGroup>();
            var modal = index.actionModal = Tests.Gameplay.G1_Tests.Place<AdminActionModal>(); modal.gameObject.SetActive(false);
            index.FilterAllQuirks(); // the live level and its pending update
            Assert.True(Wait(() => index.gridView.MenuItems.Count(m => m.activeSelf) == 2));
            // Single picks the one row whose status starts with Pending, the update, and fails if
            // there were two.
            var row = index.gridView.MenuItems.Select(m => m.GetComponent<AdminIndexElement>()).Single(r => r.gameObject.activeSelf && Get<TextMeshProUGUI>(r, "subStatus").text.StartsWith("Pending"));
            row.OpenApproveGeneralDialog();
            Get<UnityEngine.UI.Button>(modal, "acceptButton").onClick.Invoke();
            // The pending copy stays in the table and is marked deleted, which is why its record
            // can still be read here.
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[update].DeletedAt != null; }));
            // The live level's voxel reference now points at a file holding the update's bytes.
            lock (srv.State) Assert.Equal(new byte[] { 7, 7 }, srv.State.Files[srv.State.Levels[live].Voxels]);
            LoginManager.isAdmin = false; SaveLoadManager.levelRecordCache = new LevelRecord[0];
        }
    }
}
