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
        static object Nested(object owner, string field)
        {
            var f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            var v = Activator.CreateInstance(f.FieldType, true);
            f.SetValue(owner, v);
            return v;
        }

        static KillFeedElement EntryPrefab()
        {
            var go = new GameObject("KillEntry", typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(false);
            var e = go.AddComponent<KillFeedElement>();
            var c = Nested(e, "_components");
            foreach (var n in new[] { "actionLeft", "actionRight", "methodIcon" }) Set(c, n, new GameObject(n).AddComponent<Image>());
            Set(c, "offset", new GameObject("offset").AddComponent<RectTransform>());
            Nested(e, "_data");
            return e;
        }

        [Fact]
        public void U3_KillFeedShowsRecyclesAndExpiresEntries()
        {
            NetworkManager.startMode = StartMode.joinLevel;
            RecordingTools.showHud = true;
            SingleMonoBehaviour<KillFeed>.instance = null;
            var go = new GameObject("KillFeed");
            go.SetActive(false);
            var feed = go.AddComponent<KillFeed>();
            Set(feed, "killEntryPrefab", EntryPrefab());
            Set(feed, "parentAnchor", new GameObject("anchor").transform);
            go.SetActive(true); // Awake builds a pool of 4
            var anchor = Get<Transform>(feed, "parentAnchor");
            Assert.Equal(4, anchor.childCount);

            // unknown player ids: the entry still shows, with no names filled in
            for (int i = 0; i < 4; i++) { feed.RegisterKill(100 + i, 200 + i); EngineHost.RunFor(0.5f); }
            int Visible() { int n = 0; foreach (Transform t in anchor) if (t.gameObject.activeSelf) n++; return n; }
            Assert.Equal(3, Visible()); // deathmatch keeps three, the oldest is recycled
            EngineHost.RunFor(4.5f); // 3 s display and 1 s fade-out
            Assert.Equal(0, Visible());

            // nothing is shown with the HUD hidden or in the outpost (pre-lobby)
            RecordingTools.showHud = false;
            feed.RegisterKill(1, 2);
            RecordingTools.showHud = true;
            NetworkManager.startMode = StartMode.preLobby;
            feed.RegisterKill(1, 2);
            Assert.Equal(0, Visible());
            NetworkManager.startMode = StartMode.overmap;
        }

        [Fact]
        public void U3_MatchQueueOverlayFollowsStateAndWindows()
        {
            WindowManager.stack.Clear();
            WindowManager.nonWindowStack.Clear();
            PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            LoginManager.player = null;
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
            var slots = new[] { new GameObject("p0").AddComponent<Image>(), new GameObject("p1").AddComponent<Image>(), new GameObject("p2").AddComponent<Image>() };
            Set(p, "matchedPortraits", slots);
            go.SetActive(true);

            q.Open("BATTLE");
            Assert.False(Get<GameObject>(c, "exitButton").activeSelf); // no leaving the queue during the tutorial
            SettingsManager.nUXState = NUXState.Passive;
            q.Open("BATTLE");
            Assert.Equal("QUEUED FOR BATTLE", Get<TMPro.TextMeshProUGUI>(c, "queuedLabel").text);
            Assert.True(q.isActive && Get<GameObject>(c, "matchQueued").activeSelf && Get<GameObject>(c, "exitButton").activeSelf);
            q.SetState(MatchQueue.QueueState.Launching);
            Assert.True(Get<GameObject>(c, "matchLaunching").activeSelf && !Get<GameObject>(c, "matchQueued").activeSelf);
            q.UpdatePortraits(new System.Collections.Generic.List<global::UI.Systems.Social.Profile.ProfileData>());
            Assert.Equal("Looking for 3 more players", Get<TMPro.TextMeshProUGUI>(c, "searchingLabel").text);
            Assert.DoesNotContain(slots, s => s.gameObject.activeSelf);

            // an open window hides the overlay until it closes
            SingleWindow<LevelUpScreen>.instance = null;
            Add<LevelUpScreen>().gameObject.SetActive(false);
            SingleWindow<ModalWindow>.instance = null;
            Add<ModalWindow>().gameObject.SetActive(false);
            var win = Add<Window>("Shop");
            win.Push();
            EngineHost.Step(1);
            Assert.False(q.isActive);
            win.Pop();
            EngineHost.Step(1);
            Assert.True(q.isActive);
            q.Open("RACE", reset: false); // already open: labels kept
            Assert.Equal("QUEUED FOR BATTLE", Get<TMPro.TextMeshProUGUI>(c, "queuedLabel").text);
        }
            [Fact]
        public void U3_TeamScoreboardFollowsTeamPoints()
        {
            Tests.AI.A3_AgentTests.JoinRoom(); // in a room, with a local player (team 0)
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            colors.team1 = new TeamColor { primary = Color.blue }; colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors);
            var gsm = SingleMonoBehaviour<GameStateManager>.instance; gsm.enabled = true;
            GameStateManager.gameState = GameState.destruction; ScoreManager.gameMode = GameMode.death_match;
            ScoreManager.hasGameEnded = false; ScoreManager.teamPoints = default; NetworkManager.startMode = StartMode.joinLevel;
            Team.markerVoxels = new TeamMarkerVoxel[0];
            for (int i = 0; i < 2; i++) new GameObject("marker" + i).AddComponent<TeamMarkerVoxel>(); // two team spawns in the level
            Assert.Equal(2, Team.GetMarkers().Length); // the match start places the players at them
            SingleMonoBehaviour<ScoreboardController>.instance = null;
            var go = new GameObject("Scoreboard"); go.SetActive(false);
            var board = go.AddComponent<ScoreboardController>();
            var elements = new ScoreboardElement[4];
            for (int i = 0; i < 4; i++)
            {
                elements[i] = new GameObject("team" + i).AddComponent<ScoreboardElement>();
                Set(elements[i], "scoreLabel", new GameObject("l").AddComponent<TMPro.TextMeshProUGUI>()); Set(elements[i], "scoreBG", new GameObject("bg").AddComponent<Image>());
            }
            Set(board, "teamScores", elements);
            go.SetActive(true);
            string Score(int i) => Get<TMPro.TextMeshProUGUI>(elements[i], "scoreLabel").text;
            Assert.True(elements[0].gameObject.activeSelf && elements[1].gameObject.activeSelf && !elements[2].gameObject.activeSelf);
            Assert.Equal(Team.GetTeamColor(1).primary, Get<Graphic>(elements[1], "scoreBG").color);
            Assert.Equal(("0", "0"), (Score(0), Score(1)));

            ScoreManager.AddTeamPoints(1, 2); // kills credited to team 1: shown on the next frame
            Assert.Equal("0", Score(1));
            EngineHost.Step(1);
            Assert.Equal(("0", "2"), (Score(0), Score(1)));
            ScoreManager.hasGameEnded = true; // after the end no more points count
            ScoreManager.AddTeamPoints(0);
            EngineHost.Step(1);
            Assert.Equal("0", Score(0));
            GameStateManager.gameState = GameState.earlyMenus; ScoreManager.hasGameEnded = false; Team.markerVoxels = new TeamMarkerVoxel[0];
        }
            static T HitEntry<T>() where T : HitFeedElement
        {
            var go = EngineHost.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
            var e = go.GetComponent<T>();
            foreach (var n in new[] { "hitLabel", "hitLabelShadow", "hitScore", "hitScoreShadow" }) { var l = new GameObject(n).AddComponent<TMPro.TextMeshProUGUI>(); l.transform.SetParent(go.transform); Set(e, n, l); }
            Set(e, "canvasGroup", go.GetComponent<CanvasGroup>()); Set(e, "animGroup", go.GetComponent<CanvasGroup>());
            return e;
        }

        [Fact]
        public void U3_HitFeedQueuesCombosOneAtATime()
        {
            SingleMonoBehaviour<HitFeed>.instance = null;
            NetworkManager.startMode = StartMode.joinLevel; ScoreManager.gameMode = GameMode.death_match;
            var go = new GameObject("HitFeed"); go.SetActive(false);
            var feed = go.AddComponent<HitFeed>();
            Set(feed, "hitEntryPrefab", HitEntry<HitFeedElement>()); Set(feed, "playgroundEntryPrefab", HitEntry<HitFeedPlaygroundElement>());
            var anchor = new GameObject("anchor").transform; Set(feed, "parentAnchor", anchor);
            go.SetActive(true); // two entries of each kind, hidden
            Assert.Equal(4, anchor.childCount);
            HitFeedElement Top() => anchor.GetChild(0).GetComponent<HitFeedElement>();
            string Label(HitFeedElement e) => Get<TMPro.TextMeshProUGUI>(e, "hitLabel").text;
            float Alpha(HitFeedElement e) => e.GetComponent<CanvasGroup>().alpha;

            feed.RegisterHit(HitType.Kill, 1);
            feed.RegisterHit(HitType.Kill, 3);
            EngineHost.Step(1);
            Assert.Equal("Elimination!", Label(Top()));
            Assert.Equal(1f, Alpha(Top()));
            EngineHost.RunFor(1.5f); // the next waits for the 2 s feed delay
            Assert.Equal("Elimination!", Label(Top()));
            EngineHost.RunFor(0.6f);
            Assert.Equal("Triple Elimination!", Label(Top()));
            Assert.Equal("Streak", MasterAudio.Played[^1].GroupName);
            EngineHost.RunFor(3f); // shown 2.5 s, then faded out
            Assert.Equal(0f, Alpha(Top()));
            NetworkManager.startMode = StartMode.race; // races show no hit feed
            feed.RegisterHit(HitType.Assist);
            EngineHost.Step(2);
            Assert.Equal(0f, Alpha(Top()));
            NetworkManager.startMode = StartMode.overmap;
        }
            [Fact]
        public void U3_HealthBarFollowsTheLocalPlayer()
        {
            var me = new GameObject("me"); me.SetActive(false);
            var pc = PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>(); pc.hp = pc.maxHp = 100;
            var bar = (HUDHealthBar)typeof(U4_Tests).GetMethod("Scene", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(HUDHealthBar)).Invoke(null, null);
            var d = Get<object>(bar, "_data"); var c = Get<object>(bar, "_components"); var e = Get<object>(bar, "_events");
            var grad = new Gradient(); grad.SetKeys(new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.green, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            Set(d, "colorOverFill", grad); Set(d, "lowHealthRatio", 0.25f); Set(d, "deltaCatchupScale", 0.5f); Set(d, "deltaCatchupWaitDuration", 0.5f);
            int low = 0, safe = 0, hurt = 0;
            Get<UnityEngine.Events.UnityEvent>(e, "onHealthLow").AddListener(() => low++); Get<UnityEngine.Events.UnityEvent>(e, "onHealthSafe").AddListener(() => safe++);
            Get<UnityEngine.Events.UnityEvent>(e, "onHealthReduced").AddListener(() => hurt++);
            Image Fill(string n) => Get<Image>(c, n);
            EngineHost.Step(1);
            Assert.Equal(1f, Fill("healthFillImage").fillAmount);
            Assert.Equal(Color.green, Fill("healthFillImage").color);
            Assert.True(Get<GameObject>(c, "playerHealthCosmeticsContainer").activeSelf && !Get<GameObject>(c, "gizmoHealthCosmeticsContainer").activeSelf);

            pc.hp = 20; // a hit: the bar drops at once, the delta bar holds, then catches up
            EngineHost.Step(1);
            Assert.Equal((0.2f, 1f), (Fill("healthFillImage").fillAmount, Fill("deltaHealthFillImage").fillAmount));
            Assert.Equal((1, 1), (hurt, low));
            EngineHost.RunFor(0.4f);
            Assert.Equal(1f, Fill("deltaHealthFillImage").fillAmount);
            EngineHost.RunFor(0.6f);
            Assert.InRange(Fill("deltaHealthFillImage").fillAmount, 0.7f, 0.8f); // 0.5 a second after the 0.5 s wait
            EngineHost.RunFor(2f);
            Assert.Equal(0.2f, Fill("deltaHealthFillImage").fillAmount, 3);
            pc.hp = 60; // healed above the low mark
            EngineHost.Step(1);
            Assert.Equal((1, 1), (low, safe));
            PlayerCharacter.localInstance = null;
        }
            // A prefab's serialized parts: every object, text and graphic field of its nested component block.
        static T Wired<T>(string name) where T : Component
        {
            var comp = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
            var f = typeof(T).GetField("_components", BindingFlags.Instance | BindingFlags.NonPublic);
            var c = f.GetValue(comp) ?? Activator.CreateInstance(f.FieldType, true);
            foreach (var p in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (p.FieldType == typeof(GameObject)) p.SetValue(c, new GameObject(p.Name));
                else if (typeof(Component).IsAssignableFrom(p.FieldType) && p.GetValue(c) == null) p.SetValue(c, new GameObject(p.Name, typeof(RectTransform)).AddComponent(p.FieldType == typeof(Graphic) ? typeof(Image) : p.FieldType));
            f.SetValue(comp, c);
            return comp;
        }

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
            Team.GetMarkers();
            var slm = new GameObject("slm"); slm.SetActive(false);
            SingleMonoBehaviour<SaveLoadManager>.instance = slm.AddComponent<SaveLoadManager>();
            SaveLoadManager.active = new LevelRef("Canyon", 0);
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            PlayerPrefs.DeleteKey("stats");
            var me = PlayerCharacter.localInstance; me.team = 0;
            for (int i = 0; i < 3; i++) me.hits.Add(new HitRecord(9, true, false, false, false, WeaponFamily.melee));
            me.hits.Add(new HitRecord(9, false, true, false, false, WeaponFamily.melee));
            var foeGo = new GameObject("foe"); foeGo.SetActive(false);
            var foe = foeGo.AddComponent<PlayerCharacter>(); foe.team = 1; foe.photonView = foeGo.AddComponent<Photon.Pun.PhotonView>();
            PlayerOrAi.all.Clear(); PlayerOrAi.all.Add(me); PlayerOrAi.all.Add(foe);
            ScoreManager.AddTeamPoints(0, 3);

            var post = Wired<PostgameMultiplayer>("Postgame");
            var page = Wired<MatchEndStatsPage>("page");
            var pc = Get<object>(page, "_components");
            foreach (var n in new[] { "winners", "losers", "ffa" }) Set(pc, n, new[] { Wired<MatchEndStatsRow>(n + "0"), Wired<MatchEndStatsRow>(n + "1") });
            Set(page, "_data", Activator.CreateInstance(typeof(MatchEndStatsPage).GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic).FieldType, true));
            var c = Get<object>(post, "_components"); Set(c, "matchEndStatsPage", page);
            Set(post, "_data", Activator.CreateInstance(typeof(PostgameMultiplayer).GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic).FieldType, true));
            post.gameObject.SetActive(false);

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
            Assert.Equal(3f, SettingsManager.persistentStats.killCountBest);
            PlayerOrAi.all.Clear(); Team.markerVoxels = new TeamMarkerVoxel[0];
        }
    }
}
