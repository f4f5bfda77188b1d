/*
 * Drives the match and outpost HUD components on live GameObjects and checks what they show: the
 * kill feed, hit feed, match queue overlay, team scoreboard, health bar, postgame screen, outpost
 * race HUD and Finders Falls HUD. Each scenario builds its component on an inactive object, fills
 * its serialized fields by reflection, then activates it and advances time with EngineHost. Tests
 * share static state, such as singleton instances, NetworkManager.startMode, ScoreManager flags
 * and Team.markerVoxels, so each scenario resets what it reads and mostly restores it at the end.
 * The two outpost scenarios start a GameServer and tear it down through Leave in a finally block.
 */
using DarkTonic.MasterAudio;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class U3_Tests : EngineTest
    {
        /// <summary>
        /// Creates a fresh instance of the named field's declared type, stores it into owner and
        /// returns it so the caller can fill its fields. The binding flags reach public and private
        /// instance fields alike, and a misspelled name gives a null FieldInfo, which throws at
        /// f.FieldType.
        /// </summary>
        static object Nested(object owner, string field)
        {
            var f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // Passing true lets a non-public parameterless constructor be used. Whatever the field
            // held before, including values from field initializers, is replaced.
            var v = Activator.CreateInstance(f.FieldType, true);
            f.SetValue(owner, v);
            return v;
        }

        /// <summary>
        /// Builds a template KillFeedElement for the feed to clone. It has three Images and an
        /// offset RectTransform inside its component block and a default data block.
        /// </summary>
        static KillFeedElement EntryPrefab()
        {
            var go = new GameObject("KillEntry", typeof(RectTransform), typeof(CanvasGroup));
            // Unity delays Awake for components added to an inactive object, so the element does
            // not initialise before its parts are set.
            go.SetActive(false);
            var e = go.AddComponent<KillFeedElement>();
            var c = Nested(e, "_components");
            foreach (var n in new[] { "actionLeft", "actionRight", "methodIcon" }) Set(c, n, new GameObject(n).AddComponent<Image>());
            Set(c, "offset", new GameObject("offset").AddComponent<RectTransform>());
            Nested(e, "_data");
            return e;
        }

        /// <summary>
        /// Checks four things: kill and infection entries show, a fourth entry recycles the oldest
        /// one, entries fade out, and nothing shows when the HUD is hidden or the mode is
        /// pre-lobby.
        /// </summary>
        [Fact]
        public void U3_KillFeedShowsRecyclesAndExpiresEntries()
        {
            NetworkManager.startMode = StartMode.joinLevel;
            RecordingTools.showHud = true;
            // Clears any KillFeed singleton left by an earlier test, so the one created here is
            // the one in use.
            SingleMonoBehaviour<KillFeed>.instance = null;
            var go = new GameObject("KillFeed");
            // Stays inactive until the prefab and anchor are set, so Awake sees both when the
            // object is activated.
            go.SetActive(false);
            var feed = go.AddComponent<KillFeed>();
            Set(feed, "killEntryPrefab", EntryPrefab());
            Set(feed, "parentAnchor", new GameObject("anchor").transform);
            go.SetActive(true); // Awake builds a pool of 4
            // The anchor is read back from the feed because the pooled entries are parented under
            // it.
            var anchor = Get<Transform>(feed, "parentAnchor");
            Assert.Equal(4, anchor.childCount);

            // unknown player ids: the entry still shows, with no names filled in
            for (int i = 0; i < 4; i++) { feed.RegisterKill(100 + i, 200 + i); EngineHost.RunFor(0.5f); }
            // Counts the pooled entries that are currently shown. Hidden pool members stay as
            // children, so childCount alone would always be 4.
            int Visible() { int n = 0; foreach (Transform t in anchor) if (t.gameObject.activeSelf) n++; return n; }
            // Kills are registered at t=0, 0.5, 1.0 and 1.5 s. At t=2.0 the oldest is only 2 s
            // old, inside its 3 s display, so the cap of three hides it, not expiry.
            Assert.Equal(3, Visible()); // deathmatch keeps three, the oldest is recycled
            // The youngest entry was registered at t=1.5 s. At t=6.5 s it is 5 s old, past 3 s of
            // display plus 1 s of fade, so every entry is hidden.
            EngineHost.RunFor(4.5f); // 3 s display and 1 s fade-out
            Assert.Equal(0, Visible());
            feed.RegisterInfection(100, 200); // so does an infection between players who have left
            Assert.Equal(1, Visible());
            // Lets the infection entry expire, so the hidden-HUD and pre-lobby checks start from
            // zero visible entries.
            EngineHost.RunFor(4.5f);

            // nothing is shown with the HUD hidden or in the outpost (pre-lobby)
            RecordingTools.showHud = false;
            // With showHud off this kill must not show. The check is combined with the pre-lobby
            // case in the single assertion below.
            feed.RegisterKill(1, 2);
            RecordingTools.showHud = true;
            NetworkManager.startMode = StartMode.preLobby;
            feed.RegisterKill(1, 2);
            Assert.Equal(0, Visible());
            // Puts startMode back to overmap, the value Leave also restores for later tests.
            NetworkManager.startMode = StartMode.overmap;
        }

        /// <summary>
        /// Checks that the match queue overlay sets its exit button, labels and state panels from
        /// NUX state and queue state, and hides while another window is pushed.
        /// </summary>
        [Fact]
        public void U3_MatchQueueOverlayFollowsStateAndWindows()
        {
            // Empties both window stacks so that only the Shop window pushed later can hide the
            // overlay.
            WindowManager.stack.Clear();
            WindowManager.nonWindowStack.Clear();
            PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            LoginManager.player = null;
            // Gives a new NUXManager an empty sequence list instead of leaving it unset.
            Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>());
            SingleMonoBehaviour<GameStateManager>.instance = null;
            Add<GameStateManager>();
            var go = new GameObject("MatchQueue");
            go.SetActive(false);
            var q = go.AddComponent<MatchQueue>();
            var c = Nested(q, "_components");
            foreach (var n in new[] { "container", "exitButton", "matchQueued", "matchSearching", "matchLaunching" }) Set(c, n, new GameObject(n));
            foreach (var n in new[] { "queuedLabel", "searchingLabel", "launchingLabel" }) Set(c, n, new GameObject(n).AddComponent<TMPro.TextMeshProUGUI>());
            var p = Nested(q, "_portraits");
            // Three portrait slots. With an empty profile list, the searching label asks for 3
            // more players and no slot is shown.
            var slots = new[] { new GameObject("p0").AddComponent<Image>(), new GameObject("p1").AddComponent<Image>(), new GameObject("p2").AddComponent<Image>() };
            Set(p, "matchedPortraits", slots);
            // Activating after the fields are set lets the queue's Awake run against the wired
            // component and portrait blocks.
            go.SetActive(true);

            q.Open("BATTLE");
            Assert.False(Get<GameObject>(c, "exitButton").activeSelf); // no leaving the queue during the tutorial
            // The first Open ran before nUXState was set to Passive. Reopening after the switch
            // must show the exit button.
            SettingsManager.nUXState = NUXState.Passive;
            q.Open("BATTLE");
            Assert.Equal("QUEUED FOR BATTLE", Get<TMPro.TextMeshProUGUI>(c, "queuedLabel").text);
            Assert.True(q.isActive && Get<GameObject>(c, "matchQueued").activeSelf && Get<GameObject>(c, "exitButton").activeSelf);
            // Switching to Launching must swap the visible panel from matchQueued to
            // matchLaunching.
            q.SetState(MatchQueue.QueueState.Launching);
            Assert.True(Get<GameObject>(c, "matchLaunching").activeSelf && !Get<GameObject>(c, "matchQueued").activeSelf);
            q.UpdatePortraits(new System.Collections.Generic.List<global::UI.Systems.Social.Profile.ProfileData>());
            Assert.Equal("Looking for 3 more players", Get<TMPro.TextMeshProUGUI>(c, "searchingLabel").text);
            Assert.DoesNotContain(slots, s => s.gameObject.activeSelf);

            // an open window hides the overlay until it closes
            SingleWindow<LevelUpScreen>.instance = null;
            // A LevelUpScreen and a ModalWindow are created and deactivated before a window is
            // pushed. Each singleton is cleared first so the new one is used.
            Add<LevelUpScreen>().gameObject.SetActive(false);
            SingleWindow<ModalWindow>.instance = null;
            Add<ModalWindow>().gameObject.SetActive(false);
            var win = Add<Window>("Shop");
            win.Push();
            // One engine step is taken after Push and after Pop so the overlay's frame update can
            // react before each check.
            EngineHost.Step(1);
            Assert.False(q.isActive);
            win.Pop();
            EngineHost.Step(1);
            Assert.True(q.isActive);
            q.Open("RACE", reset: false); // already open: labels kept
            Assert.Equal("QUEUED FOR BATTLE", Get<TMPro.TextMeshProUGUI>(c, "queuedLabel").text);
        }
            /// <summary>
            /// Checks that the team scoreboard shows one element per team marker, colours it from
            /// the team colour asset, and shows points added during the match one frame later, but
            /// not after the game ends.
            /// </summary>
            [Fact]
        public void U3_TeamScoreboardFollowsTeamPoints()
        {
            // Reuses the agent tests' room setup. It supplies the GameStateManager instance read
            // just below.
            Tests.AI.A3_AgentTests.JoinRoom(); // in a room, with a local player (team 0)
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            // Team 1 is blue and the others are red, so the colour check on element 1 can only
            // pass if the board reads that team's entry.
            colors.team1 = new TeamColor { primary = Color.blue }; colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            // Registers the colour asset under the resource path it is loaded from.
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors);
            var gsm = SingleMonoBehaviour<GameStateManager>.instance; gsm.enabled = true;
            GameStateManager.gameState = GameState.destruction; ScoreManager.gameMode = GameMode.death_match;
            // Resets teamPoints to its default so scores from earlier tests do not appear in the
            // labels.
            ScoreManager.hasGameEnded = false; ScoreManager.teamPoints = default; NetworkManager.startMode = StartMode.joinLevel;
            // Empties the cached marker list before two new markers are added; the length check
            // below confirms both are found.
            Team.markerVoxels = new TeamMarkerVoxel[0];
            for (int i = 0; i < 2; i++) new GameObject("marker" + i).AddComponent<TeamMarkerVoxel>(); // two team spawns in the level
            Assert.Equal(2, Team.GetMarkers().Length); // the match start places the players at them
            SingleMonoBehaviour<ScoreboardController>.instance = null;
            var go = new GameObject("Scoreboard"); go.SetActive(false);
            var board = go.AddComponent<ScoreboardController>();
            // Four elements, one per possible team. With two markers, only elements 0 and 1 should
            // be shown.
            var elements = new ScoreboardElement[4];
            for (int i = 0; i < 4; i++)
            {
                elements[i] = new GameObject("team" + i).AddComponent<ScoreboardElement>();
                Set(elements[i], "scoreLabel", new GameObject("l").AddComponent<TMPro.TextMeshProUGUI>()); Set(elements[i], "scoreBG", new GameObject("bg").AddComponent<Image>());
            }
            Set(board, "teamScores", elements);
            // Activation runs the board's setup, which picks the shown teams and their colours.
            go.SetActive(true);
            string Score(int i) => Get<TMPro.TextMeshProUGUI>(elements[i], "scoreLabel").text;
            Assert.True(elements[0].gameObject.activeSelf && elements[1].gameObject.activeSelf && !elements[2].gameObject.activeSelf);
            Assert.Equal(Team.GetTeamColor(1).primary, Get<Graphic>(elements[1], "scoreBG").color);
            Assert.Equal(("0", "0"), (Score(0), Score(1)));

            ScoreManager.AddTeamPoints(1, 2); // kills credited to team 1: shown on the next frame
            // The label still reads 0 right after AddTeamPoints; it updates on the next step.
            Assert.Equal("0", Score(1));
            EngineHost.Step(1);
            Assert.Equal(("0", "2"), (Score(0), Score(1)));
            ScoreManager.hasGameEnded = true; // after the end no more points count
            // After hasGameEnded is set, a further point for team 0 must leave its label at 0.
            ScoreManager.AddTeamPoints(0);
            EngineHost.Step(1);
            Assert.Equal("0", Score(0));
            // Restores game state, the end flag and the marker list for later tests.
            GameStateManager.gameState = GameState.earlyMenus; ScoreManager.hasGameEnded = false; Team.markerVoxels = new TeamMarkerVoxel[0];
        }
            /// <summary>
            /// Builds a hit-feed template of type T with four child labels. The object's single
            /// CanvasGroup fills both canvasGroup and animGroup, so Alpha reads the same group the
            /// animation changes.
            /// </summary>
            static T HitEntry<T>() where T : HitFeedElement
        {
            var go = EngineHost.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
            var e = go.GetComponent<T>();
            foreach (var n in new[] { "hitLabel", "hitLabelShadow", "hitScore", "hitScoreShadow" }) { var l = new GameObject(n).AddComponent<TMPro.TextMeshProUGUI>(); l.transform.SetParent(go.transform); Set(e, n, l); }
            Set(e, "canvasGroup", go.GetComponent<CanvasGroup>()); Set(e, "animGroup", go.GetComponent<CanvasGroup>());
            return e;
        }

        /// <summary>
        /// Checks that the hit feed shows one combo entry at a time, holds the next one for the
        /// feed delay, plays a streak sound and fades out, and shows nothing in races.
        /// </summary>
        [Fact]
        public void U3_HitFeedQueuesCombosOneAtATime()
        {
            SingleMonoBehaviour<HitFeed>.instance = null;
            NetworkManager.startMode = StartMode.joinLevel; ScoreManager.gameMode = GameMode.death_match;
            var go = new GameObject("HitFeed"); go.SetActive(false);
            var feed = go.AddComponent<HitFeed>();
            // Both entry kinds get their own template; activation builds two of each, as the next
            // check counts.
            Set(feed, "hitEntryPrefab", HitEntry<HitFeedElement>()); Set(feed, "playgroundEntryPrefab", HitEntry<HitFeedPlaygroundElement>());
            var anchor = new GameObject("anchor").transform; Set(feed, "parentAnchor", anchor);
            go.SetActive(true); // two entries of each kind, hidden
            Assert.Equal(4, anchor.childCount);
            // Child 0 of the anchor is taken as the entry currently on show.
            HitFeedElement Top() => anchor.GetChild(0).GetComponent<HitFeedElement>();
            string Label(HitFeedElement e) => Get<TMPro.TextMeshProUGUI>(e, "hitLabel").text;
            float Alpha(HitFeedElement e) => e.GetComponent<CanvasGroup>().alpha;

            // Two kills with counts 1 and 3 are queued in the same frame. The count-1 one shows
            // first as "Elimination!".
            feed.RegisterHit(HitType.Kill, 1);
            feed.RegisterHit(HitType.Kill, 3);
            EngineHost.Step(1);
            Assert.Equal("Elimination!", Label(Top()));
            // An entry on show has full alpha.
            Assert.Equal(1f, Alpha(Top()));
            EngineHost.RunFor(1.5f); // the next waits for the 2 s feed delay
            // At about 1.5 s the first entry is still shown; the second has not replaced it.
            Assert.Equal("Elimination!", Label(Top()));
            EngineHost.RunFor(0.6f);
            // At about 2.1 s, past the 2 s delay, the count-3 kill shows as "Triple Elimination!".
            Assert.Equal("Triple Elimination!", Label(Top()));
            // The last sound played must belong to the Streak group.
            Assert.Equal("Streak", MasterAudio.Played[^1].GroupName);
            EngineHost.RunFor(3f); // shown 2.5 s, then faded out
            Assert.Equal(0f, Alpha(Top()));
            NetworkManager.startMode = StartMode.race; // races show no hit feed
            // In race mode an assist must not bring the faded entry back.
            feed.RegisterHit(HitType.Assist);
            EngineHost.Step(2);
            Assert.Equal(0f, Alpha(Top()));
            NetworkManager.startMode = StartMode.overmap;
        }
            /// <summary>
            /// Checks that the health bar follows the local player's hp: it colours the fill from a
            /// gradient, holds then catches up the delta bar, and fires the low, safe and reduced
            /// events.
            /// </summary>
            [Fact]
        public void U3_HealthBarFollowsTheLocalPlayer()
        {
            var me = new GameObject("me"); me.SetActive(false);
            // An inactive local PlayerCharacter at 100 of 100 hp is the one the bar follows.
            var pc = PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>(); pc.hp = pc.maxHp = 100;
            // Calls the private static generic Scene helper of U4_Tests through reflection to
            // build a wired HUDHealthBar.
            var bar = (HUDHealthBar)typeof(U4_Tests).GetMethod("Scene", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(HUDHealthBar)).Invoke(null, null);
            var d = Get<object>(bar, "_data"); var c = Get<object>(bar, "_components"); var e = Get<object>(bar, "_events");
            // Red at 0 and green at 1, so a full bar must be exactly green.
            var grad = new Gradient(); grad.SetKeys(new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.green, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            // Low health is below 25%. The delta bar waits 0.5 s, then moves 0.5 of the bar a
            // second.
            Set(d, "colorOverFill", grad); Set(d, "lowHealthRatio", 0.25f); Set(d, "deltaCatchupScale", 0.5f); Set(d, "deltaCatchupWaitDuration", 0.5f);
            // These counters record how often each UnityEvent fires.
            int low = 0, safe = 0, hurt = 0;
            Get<UnityEngine.Events.UnityEvent>(e, "onHealthLow").AddListener(() => low++); Get<UnityEngine.Events.UnityEvent>(e, "onHealthSafe").AddListener(() => safe++);
            Get<UnityEngine.Events.UnityEvent>(e, "onHealthReduced").AddListener(() => hurt++);
            Image Fill(string n) => Get<Image>(c, n);
            EngineHost.Step(1);
            Assert.Equal(1f, Fill("healthFillImage").fillAmount);
            // Full health samples the gradient at 1, which is green.
            Assert.Equal(Color.green, Fill("healthFillImage").color);
            // For a player, the player cosmetics container shows and the gizmo one is hidden.
            Assert.True(Get<GameObject>(c, "playerHealthCosmeticsContainer").activeSelf && !Get<GameObject>(c, "gizmoHealthCosmeticsContainer").activeSelf);

            pc.hp = 20; // a hit: the bar drops at once, the delta bar holds, then catches up
            EngineHost.Step(1);
            // 20 of 100 hp gives a 0.2 fill at once. The delta bar stays at 1.
            Assert.Equal((0.2f, 1f), (Fill("healthFillImage").fillAmount, Fill("deltaHealthFillImage").fillAmount));
            // One reduction event, and one low event because 0.2 is below the 0.25 mark.
            Assert.Equal((1, 1), (hurt, low));
            EngineHost.RunFor(0.4f);
            // After 0.4 s, still inside the 0.5 s wait, the delta bar has not moved.
            Assert.Equal(1f, Fill("deltaHealthFillImage").fillAmount);
            EngineHost.RunFor(0.6f);
            // At 1.0 s the bar has moved for 0.5 s at 0.5 a second: 1 - 0.25 = 0.75.
            Assert.InRange(Fill("deltaHealthFillImage").fillAmount, 0.7f, 0.8f); // 0.5 a second after the 0.5 s wait
            EngineHost.RunFor(2f);
            // From 0.75 the delta bar needs about 1.1 s more to reach 0.2. It stops there instead
            // of passing the real fill.
            Assert.Equal(0.2f, Fill("deltaHealthFillImage").fillAmount, 3);
            pc.hp = 60; // healed above the low mark
            EngineHost.Step(1);
            // Moving to 60 hp, above the 0.25 mark, fires safe once, and low is not fired again.
            Assert.Equal((1, 1), (low, safe));
            PlayerCharacter.localInstance = null;
        }
            // A prefab's serialized parts: every object, text and graphic field of its nested component block.
        static T Wired<T>(string name) where T : Component
        {
            // Reads the private _components block, or creates one if it is null. GameObject fields
            // are always replaced with new objects named after the field. Component fields are
            // filled only when null, each on a new RectTransform object. Graphic is abstract, so
            // Image is used for it. Fields of other types, such as arrays, are left untouched.
            var comp = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
            var f = typeof(T).GetField("_components", BindingFlags.Instance | BindingFlags.NonPublic);
            var c = f.GetValue(comp) ?? Activator.CreateInstance(f.FieldType, true);
            foreach (var p in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (p.FieldType == typeof(GameObject)) p.SetValue(c, new GameObject(p.Name));
                else if (typeof(Component).IsAssignableFrom(p.FieldType) && p.GetValue(c) == null) p.SetValue(c, new GameObject(p.Name, typeof(RectTransform)).AddComponent(p.FieldType == typeof(Graphic) ? typeof(Image) : p.FieldType));
            // Writes the block back. This is needed when it was just created, since the new
            // instance is not yet referenced by comp.
            f.SetValue(comp, c);
            return comp;
        }

        /// <summary>
        /// Checks that the postgame screen shows the result, level name, personal stats, best-stat
        /// flags and team rows for a won deathmatch, and updates the stored best.
        /// </summary>
        [Fact]
        public void U3_PostgameShowsTheResultAndTeamStats()
        {
            Tests.AI.A3_AgentTests.JoinRoom();
            WindowManager.stack.Clear();
            SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleWindow<PostgameMultiplayer>.instance = null;
            Add<LevelUpScreen>().gameObject.SetActive(false); Add<ModalWindow>().gameObject.SetActive(false);
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            colors.team1 = new TeamColor { primary = Color.blue }; colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors);
            ScoreManager.gameMode = GameMode.death_match; NetworkManager.startMode = StartMode.joinLevel; ScoreManager.teamPoints = default;
            Team.markerVoxels = new TeamMarkerVoxel[0];
            for (int i = 0; i < 2; i++) new GameObject("marker" + i).AddComponent<TeamMarkerVoxel>();
            // Called for its effect: it collects the two markers just created, as the scoreboard
            // test's length check shows.
            Team.GetMarkers();
            var slm = new GameObject("slm"); slm.SetActive(false);
            // The SaveLoadManager sits on an inactive object and is set directly as the instance.
            // Its active level supplies the level name shown as Canyon.
            SingleMonoBehaviour<SaveLoadManager>.instance = slm.AddComponent<SaveLoadManager>();
            SaveLoadManager.active = new LevelRef("Canyon", 0);
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            // Removing the stored stats makes this the first match, so every stat counts as a
            // personal best.
            PlayerPrefs.DeleteKey("stats");
            var me = PlayerCharacter.localInstance; me.team = 0;
            // Three records of one shape and one of another. The screen reports 3 for the first
            // stat (Kills) and 1 for the third.
            for (int i = 0; i < 3; i++) me.hits.Add(new HitRecord(9, true, false, false, false, WeaponFamily.melee));
            me.hits.Add(new HitRecord(9, false, true, false, false, WeaponFamily.melee));
            var foeGo = new GameObject("foe"); foeGo.SetActive(false);
            // The opponent is on team 1 and has a PhotonView, so it can be listed among the
            // losers.
            var foe = foeGo.AddComponent<PlayerCharacter>(); foe.team = 1; foe.photonView = foeGo.AddComponent<Photon.Pun.PhotonView>();
            PlayerOrAi.all.Clear(); PlayerOrAi.all.Add(me); PlayerOrAi.all.Add(foe);
            // Team 0 gets 3 points, which is the winning team score expected on the stats page.
            ScoreManager.AddTeamPoints(0, 3);

            var post = Wired<PostgameMultiplayer>("Postgame");
            var page = Wired<MatchEndStatsPage>("page");
            var pc = Get<object>(page, "_components");
            // Wired leaves array fields unset, so each row group gets two wired rows by hand. Team
            // 0 has one player, leaving its second winners row empty.
            foreach (var n in new[] { "winners", "losers", "ffa" }) Set(pc, n, new[] { Wired<MatchEndStatsRow>(n + "0"), Wired<MatchEndStatsRow>(n + "1") });
            Set(page, "_data", Activator.CreateInstance(typeof(MatchEndStatsPage).GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic).FieldType, true));
            var c = Get<object>(post, "_components"); Set(c, "matchEndStatsPage", page);
            Set(post, "_data", Activator.CreateInstance(typeof(PostgameMultiplayer).GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic).FieldType, true));
            // The screen starts inactive; Populate must make it active, as asserted below.
            post.gameObject.SetActive(false);

            // If StatisticsManager has no instance, an empty SummaryPlayerSession is passed
            // instead.
            post.Populate(StatisticsManager.instance?.BuildPlayerSessionSummary(me, UserMetricsManager.LevelResult.won) ?? new SummaryPlayerSession(), 0); // match end: team 0 won
            string T(object o, string f) => Get<TMPro.TextMeshProUGUI>(o, f).text;
            Assert.True(PostgameMultiplayer.isActive);
            Assert.Equal(("VICTORY!", "Canyon"), (T(c, "matchResultLabel"), T(c, "levelName")));
            Assert.Equal(("Kills", "3", "1"), (T(c, "stat0TitleLabel"), T(c, "stat0Match"), T(c, "stat2Match")));
            Assert.True(Get<GameObject>(c, "stat0PersonalBest").activeSelf); // first match: every stat is a best
            Assert.Equal("3", T(pc, "winningTeamScoreLabel"));
            var winners = Get<MatchEndStatsRow[]>(pc, "winners"); var losers = Get<MatchEndStatsRow[]>(pc, "losers");
            Assert.Equal(("3", "1"), (T(Get<object>(winners[0], "_components"), "stat0Label"), T(Get<object>(winners[0], "_components"), "stat2Label")));
            Assert.Equal("", T(Get<object>(winners[1], "_components"), "playerNameLabel")); // empty slot
            Assert.Equal("0", T(Get<object>(losers[0], "_components"), "stat0Label"));
            // The stored best kill count must be raised to this match's 3.
            Assert.Equal(3f, SettingsManager.persistentStats.killCountBest);
            PlayerOrAi.all.Clear(); Team.markerVoxels = new TeamMarkerVoxel[0];
        }
    
        // The movement outpost's time trial (the kiosk's start): the race HUD shows and counts down, the navigation bar hides; ending it swaps them back.
        [Fact]
        public void U3_OutpostRaceSwapsRaceHudAndNavigation()
        {
            // Leave runs in finally, so a failed assertion still stops the server and clears the
            // shared statics.
            var srv = GameServer.Server.Start();
            try { OutpostRace(srv); } finally { Leave(srv); }
        }

        // Back out of the outpost: server, socket and its handlers gone, as the other server tests leave it.
        static void Leave(GameServer.Server srv)
        {
            // Shuts the socket, stops the server and clears the global handler and in-flight
            // tables so later server tests start empty.
            u.SocketManager.Shutdown(); srv.Stop(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); Tests.Meta.M6_Tests.Clean();
            // The race test replaces the level voxels and the local player; both are reset here.
            ProgressionDataManager.playerForceFactorResponse = null; PlayerCharacter.localInstance = null; SaveLoadManager.active = null; u.VoxelLevel.voxels = null;
            NetworkManager.commonsInstance = -1; NetworkManager.startMode = StartMode.overmap; GameStateManager.gameState = GameState.earlyMenus;
        }

        /// <summary>
        /// Signs in, sets up the movement outpost and its HUDs, then runs a time trial: countdown,
        /// restart, quit, and switching between outposts and into a match.
        /// </summary>
        void OutpostRace(GameServer.Server srv)
        {
            Tests.Meta.M5_Tests.SignIn(srv, "Ada");
            Tests.Meta.M5_Tests.Windows();
            // The outpost is selected by its enum value minus one, the same mapping used in the
            // outpost loop below and in the Finders Falls test.
            NetworkManager.startMode = StartMode.preLobby; NetworkManager.commonsInstance = (int)OvermapOutpostType.Movement - 1; ScoreManager.gameMode = GameMode.death_match;
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; SettingsManager.nUXState = NUXState.Passive;
            Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>());
            // Clears every race, brawl and HUD singleton so the instances built below are the ones
            // in use.
            HUDBehaviour<HUDRace>.instance = null; MiniGame.QuickMatchRace.instance = null; MiniGame.OutpostRace.instance = null; BackyardBrawlMiniGame.instance = null;
            SingleMonoBehaviour<RaceGoalManager>.instance = null; SingleMonoBehaviour<SaveLoadManager>.instance = null; SaveLoadManager.active = new LevelRef("Gizmo Speedway!", 5); SingleMonoBehaviour<RaceDirectionalArrow>.instance = null; LeaderboardManager.instance = null;
            LoginManager.settingsRecord.leaderboardRolloverTime = "Monday"; LeaderboardLegends.instance = null; Tests.Meta.M5_Tests.Ui<LeaderboardLegends>();
            SingleWindow<QuestView>.instance = null; Tests.Meta.M5_Tests.Ui<QuestView>(active: false); // the bar's quest badge asks it
            var nav = Tests.Social.S6_Tests.Nav();
            // Four countdown elements. At 2.5 s into the race, element 2 (labelled 1) must be the
            // one shown.
            var hud = Tests.Meta.M5_Tests.Ui<HUDRace>(h => { var c = Get<object>(h, "_components"); Set(c, "countDownElements", new System.Collections.Generic.List<GameObject> { new("3"), new("2"), new("1"), new("go") }); });
            HUDBehaviour<HUDBackyardBrawl>.instance = null; HUDBehaviour<HUDFindersFalls>.instance = null;
            var brawlHud = Tests.Meta.M5_Tests.Ui<HUDBackyardBrawl>(); var beeHud = Tests.Meta.M2_Tests.Scene<HUDFindersFalls>();
            // Filled inside Build, where the goal objects and the leaderboard are created.
            var goals = new VoxelData[2]; LeaderboardManager board = null;
            EngineHost.Build(() =>
            {
                new GameObject("quick").AddComponent<MiniGame.QuickMatchRace>().enabled = false;
                new GameObject("race").AddComponent<MiniGame.OutpostRace>().enabled = false; new GameObject("brawl").AddComponent<BackyardBrawlMiniGame>().enabled = false;
                new GameObject("save").AddComponent<SaveLoadManager>(); new GameObject("socket").AddComponent<u.SocketManager>();
                new GameObject("goals").AddComponent<RaceGoalManager>(); Set(new GameObject("arrow").AddComponent<RaceDirectionalArrow>(), "_scaleOverLifetime", AnimationCurve.Linear(0, 1, 1, 1));
                board = Tests.Meta.M5_Tests.Wire(new GameObject("board").AddComponent<LeaderboardManager>());
                // Two inactive goals typed as race goals. The checkpoint label counts them as 0/2.
                for (int i = 0; i < 2; i++) { var g = Tests.Meta.M5_Tests.Wire(new GameObject("goal" + i).AddComponent<RaceGoal>()); g.gameObject.SetActive(false); goals[i] = g.gameObject.AddComponent<VoxelData>(); goals[i].voxelType = VoxelType.raceGoal; }
            });
            // The goal voxels are set before the leaderboard is awakened.
            u.VoxelLevel.voxels = goals; board.AwakenInstance(); // the profile view starts it
            // An inactive local player, with its transform and rigidbody assigned, is moved by the
            // race start and end.
            var pc = new GameObject("me"); pc.SetActive(false); var me = PlayerCharacter.localInstance = pc.AddComponent<PlayerCharacter>(); me.tr = pc.transform; me.rb = pc.AddComponent<Rigidbody>();
            // The spawn point at z=100 is where ending the race returns the player; the check
            // allows 90 to 110.
            new GameObject("spawn") { tag = "SpawnPoint" }.transform.position = new Vector3(0, 0, 100); Team.markerVoxels = new TeamMarkerVoxel[0];
            UIManager.RefreshForContextChange(); // arriving at the outpost
            // Looks up a GameObject by field name in a component's _components block.
            GameObject Part(Component o, string n) => Get<GameObject>(Get<object>(o, "_components"), n);
            // On arrival, the navigation bar shows and the race HUD is hidden.
            Assert.True(Part(nav, "container").activeSelf && !Part(hud, "container").activeSelf);

            MiniGame.OutpostRace.instance.enabled = true;
            MiniGame.OutpostRace.instance.StartOutpostRace();
            Assert.True(Part(hud, "container").activeSelf && !Part(nav, "container").activeSelf);
            Assert.True(Part(hud, "checkpointContainer").activeSelf && !Part(hud, "lapContainer").activeSelf && !Part(hud, "racePlaceGrid").activeSelf); // one lap, not a quick match
            // No goal is reached yet out of the two goal voxels.
            Assert.Equal("0/2", Get<TMPro.TextMeshProUGUI>(Get<object>(hud, "_components"), "checkpointLabel").text);
            Assert.False(Part(hud, "hudContainer").activeSelf); // hidden during the countdown
            EngineHost.RunFor(2.5f);
            Assert.True(Get<System.Collections.Generic.List<GameObject>>(Get<object>(hud, "_components"), "countDownElements")[2].activeSelf);
            EngineHost.RunFor(4f);
            // At 6.5 s the countdown is over: the race HUD is shown and the race is in progress.
            Assert.True(Part(hud, "hudContainer").activeSelf && MiniGame.RaceComposable.activeInstance.IsRaceInProgress);
            // In this outpost time trial, restart is offered and reverting to the last checkpoint
            // is not.
            Assert.True(Part(hud, "restartRaceButton").activeSelf && !Part(hud, "revertToLastCheckpointButton").activeSelf);

            // An inactive gizmo moving at (1,1,1) lets the restart be checked for stopping it.
            var gz = new GameObject("gizmo"); gz.SetActive(false); var grb = gz.AddComponent<Rigidbody>(); Set(u.Gizmo.localInstance = gz.AddComponent<u.Gizmo>(), "rb", grb); grb.velocity = Vector3.one;
            // The start square at (10,0,20); the restart must place the player 2 units above it.
            var start = new GameObject("start"); start.SetActive(false); start.transform.position = new Vector3(10, 0, 20); var sv = start.AddComponent<VoxelData>(); sv.voxelType = VoxelType.raceMiniGameStart;
            u.VoxelLevel.voxels = new[] { goals[0], goals[1], sv };
            // One second is run after recording StartTime, so a restarted race must have a later
            // start.
            var started = MiniGame.RaceComposable.activeInstance.StartTime; EngineHost.RunFor(1);
            hud.UE_ResetRace(); // the restart button: back on the start square, stopped, the clock from zero
            Assert.Equal((new Vector3(10, 2, 20), Vector3.zero), (me.tr.position, grb.velocity));
            Assert.True(MiniGame.RaceComposable.activeInstance.IsRaceInProgress && MiniGame.RaceComposable.activeInstance.StartTime > started);
            // Clears the gizmo so later steps do not act on it.
            u.Gizmo.localInstance = null;

            hud.UE_EndRace(); // the quit button
            Assert.False(MiniGame.OutpostRace.SessionIsActive);
            Assert.True(Part(nav, "container").activeSelf && !Part(hud, "container").activeSelf);
            Assert.InRange(me.tr.position.z, 90, 110); // back at the outpost's spawn

            // each outpost's own HUD: the brawl arena, Finders Falls (its bee goals come from the server); none of them in a match
            foreach (var (outpost, brawl, bees) in new[] { (OvermapOutpostType.PVP_0, true, false), (OvermapOutpostType.Discovery, false, true), (OvermapOutpostType.Movement, false, false) })
            {
                NetworkManager.commonsInstance = (int)outpost - 1;
                UIManager.RefreshForContextChange();
                // In each outpost only its own HUD shows, the race HUD stays hidden, and the
                // navigation bar stays visible.
                Assert.Equal((brawl, bees, false, true), (Part(brawlHud, "container").activeSelf, Part(beeHud, "container").activeSelf, Part(hud, "container").activeSelf, Part(nav, "container").activeSelf));
            }
            // Waits until the bee HUD has received its reward data from the server.
            Assert.True(Tests.Network.N1_Tests.Wait(() => Get<GetOutpostRewardResponse>(Get<object>(beeHud, "_data"), "prospectRewards") != null));

            // Joining a level in the destruction state counts as a match, so the navigation bar
            // and the brawl HUD must hide.
            NetworkManager.startMode = StartMode.joinLevel; GameStateManager.gameState = GameState.destruction;
            UIManager.RefreshForContextChange();
            Assert.False(Part(nav, "container").activeSelf || Part(brawlHud, "container").activeSelf);
        }
    
        // Finders Falls: the HUD shows in its outpost, counts caught bees and trades full sets of them in at the keeper (goal from the server).
        [Fact]
        public void U3_FindersFallsCountsBeesAndTurnsThemIn()
        {
            var srv = GameServer.Server.Start();
            try
            {
                var me = Tests.Meta.M5_Tests.SignIn(srv, "Bea"); Tests.Meta.M5_Tests.Windows();
                // Seeds one reward tier for lobby2 bees with a goal of 3, under the lock on
                // srv.State that is also held when its log is read below.
                lock (srv.State) srv.OutpostRewards.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { outpost = "lobby2", metric = "bees", tier = 1, goal = 3, rewards = new int[0] }));
                NetworkManager.startMode = StartMode.preLobby; NetworkManager.commonsInstance = (int)OvermapOutpostType.Discovery - 1;
                // The active level matches the outpost key in the seeded reward.
                SingleMonoBehaviour<SaveLoadManager>.instance = null; SaveLoadManager.active = new LevelRef("lobby2", 0); SingleMonoBehaviour<NPCManager>.instance = null;
                MiniGame.QuickMatchRace.instance = null; MiniGame.OutpostRace.instance = null; MiniGame.ChallengeRace.instance = null; BackyardBrawlMiniGame.instance = null;
                SingleWindow<OutpostMiniGamePostMatch>.instance = null; HUDBehaviour<HUDFindersFalls>.instance = null;
                SingleMonoBehaviour<UIManager>.instance = null; LeaderboardManager.instance = null; LeaderboardLegends.instance = null; LoginManager.settingsRecord.leaderboardRolloverTime = "Monday"; Tests.Meta.M5_Tests.Ui<LeaderboardLegends>();
                EngineHost.Build(() =>
                {
                    new GameObject("save").AddComponent<SaveLoadManager>(); new GameObject("socket").AddComponent<u.SocketManager>();
                    // Creates each mini-game disabled so the singletons exist without running.
                    foreach (var t in new[] { typeof(MiniGame.QuickMatchRace), typeof(MiniGame.OutpostRace), typeof(MiniGame.ChallengeRace), typeof(BackyardBrawlMiniGame) }) ((Behaviour)new GameObject(t.Name).AddComponent(t)).enabled = false;
                });
                // The post-match window starts inactive; turning bees in must show it.
                Tests.Meta.M5_Tests.Ui<NPCManager>(active: false); Tests.Meta.M5_Tests.Ui<UIManager>(); Tests.Meta.M5_Tests.Ui<LeaderboardManager>().AwakenInstance(); var post = Tests.Meta.M5_Tests.Ui<OutpostMiniGamePostMatch>(active: false);
                var hud = Tests.Meta.M2_Tests.Scene<HUDFindersFalls>();
                // Re-reads the HUD's _data block on each call, so the waits see values set later.
                object D() => Get<object>(hud, "_data");
                UIManager.RefreshForContextChange(); // arriving at Finders Falls
                Assert.True(Get<GameObject>(Get<object>(hud, "_components"), "container").activeSelf);
                Assert.True(Tests.Network.N1_Tests.Wait(() => Get<GetOutpostRewardResponse>(D(), "prospectRewards") != null));
                hud.SyncWithServer(); // the wallet's refresh
                // The server goal of 3 becomes the HUD's target score.
                Assert.True(Tests.Network.N1_Tests.Wait(() => Get<int>(D(), "targetScore") == 3));
                // Waits for the socket connection before collecting bees, since each bee must be
                // logged on the server.
                Assert.True(Tests.Network.N1_Tests.Wait(() => srv.IsConnected(me.Ugid)));
                for (int i = 0; i < 7; i++) hud.CollectBee(); // the bees caught
                Assert.Equal("7", Get<TMPro.TextMeshProUGUI>(Get<object>(hud, "_components"), "beeCountLabel").text);
                // 7 bees is at least the target of 3.
                Assert.True(hud.hasEnoughScore);
                hud.UE_TurnInBees(); // two sets of 3 go in, one bee stays
                Assert.Equal("1", Get<TMPro.TextMeshProUGUI>(Get<object>(hud, "_components"), "beeCountLabel").text);
                // Turning the bees in opens the post-match window.
                Assert.True(post.gameObject.activeSelf);
                // Waits until the server's context log holds seven matching entries, one for each
                // bee collected.
                Assert.True(Tests.Network.N1_Tests.Wait(() => { lock (srv.State) return System.Linq.Enumerable.Count(srv.State.ContextLog, l => l.body == "31:1") == 7; })); // one capture metric a bee
            }
            finally { Leave(srv); }
        }
    }
}
