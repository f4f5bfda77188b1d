using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json.Linq;
using TMPro;
using Xunit;

namespace Tests.Meta
{
    public class M5_Tests : EngineTest
    {
        // Fills a component's empty serialized fields as its prefab would: UI parts on child objects, nested data blocks, lists, events.
        internal static T Wire<T>(T target) where T : class { Fill(target, (target as Component)?.transform, 0); return target; }

        static void Fill(object o, Transform parent, int depth)
        {
            for (var t = o.GetType(); t != null && t != typeof(object) && !(t.Namespace ?? "").StartsWith("UnityEngine"); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    var v = f.GetValue(o); var ft = f.FieldType;
                    if (ft.IsValueType ? !Nested(ft) : v != null) continue;
                    if ((v = ft.IsValueType ? v : Make(ft, f.Name, parent)) == null) continue;
                    if (Nested(ft) && depth < 3) Fill(v, parent, depth + 1);
                    f.SetValue(o, v);
                }
        }

        static bool Nested(Type t) => t.DeclaringType != null && t.IsDefined(typeof(SerializableAttribute)) && !t.IsEnum && !typeof(UnityEngine.Object).IsAssignableFrom(t);

        static object Make(Type ft, string name, Transform parent)
        {
            bool unity = (ft.Namespace ?? "").StartsWith("UnityEngine") || ft.Namespace == "TMPro";
            if (ft == typeof(GameObject) || unity && typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
            {
                var g = new GameObject(name, typeof(RectTransform)); g.transform.SetParent(parent, false);
                return ft == typeof(GameObject) ? g : ft == typeof(RectTransform) || ft == typeof(Transform) ? g.transform : g.AddComponent(ft);
            }
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (Nested(ft) || unity && ft.IsDefined(typeof(SerializableAttribute)) && ft.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(ft, true);
            return null;
        }

        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose() { NetworkManager.startMode = StartMode.overmap; NetworkManager.instance = null; ProgressionDataManager.playerForceFactorResponse = null; u.SocketManager.Shutdown(); srv.Stop(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); M6_Tests.Clean(); base.Dispose(); }
        static bool Wait(Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
        static T Part<T>(object owner, string name, string holder = "_components") => Get<T>(Get<object>(owner, holder), name);
        static GameObject Prefab(Component c) => EngineHost.MakePrefab(c.gameObject);
        static JObject J(string json) => JObject.Parse(json);
        static object Arr(Type t, params object[] items) { var a = Array.CreateInstance(t, items.Length); Array.Copy(items, a, items.Length); return a; }

        // The progression definitions the server hands out (ids of metrics: 101 strikes, 103 maps, 104 days).
        void Define()
        {
            string Text(string t, string d = "") => $"content:{{en:{{title:'{t}',desc:'{d}'}}}},meta:{{hidden:false}}";
            lock (srv.State)
            {
                srv.MetricDefs.AddRange(new[] { J("{id:100,name:'TimeSpentPlaying'}"), J("{id:101,name:'BowlingStrikesPerformed'}"), J("{id:103,name:'MapsSubmitted'}"), J("{id:104,name:'DaysLoggedIn'}"), J("{id:113,name:'QuestClaimed'}") });
                srv.AchievementDefs.AddRange(new[] { J($"{{id:1,kind:'play',metric:101,tier:1,goal:2,rewards:[1],{Text("Striker", "Bowl [GOAL] strikes")}}}"), J($"{{id:1,kind:'play',metric:101,tier:2,goal:5,rewards:[3],{Text("Striker II", "Bowl [GOAL] strikes")}}}"),
                    J($"{{id:2,kind:'build',metric:103,tier:1,goal:1,rewards:[1],{Text("Architect", "Submit a map")}}}"), J($"{{id:3,kind:'play',metric:104,tier:1,goal:3,rewards:[1],{Text("Regular", "Log in [GOAL] days")}}}") });
                srv.RewardDefs.AddRange(new[] { J("{id:1,kind:'credits',count:50}"), J("{id:2,kind:'xp',count:120}"), J("{id:3,kind:'crystals',count:5}") });
                srv.QuestDefs.AddRange(new[] { J($"{{id:10,kind:'daily',rewards:[2],ad_rewards:[3],goals:[{{metric:101,goal:2,content:{{en:{{title:'Strikes'}}}}}}],{Text("Bowl")}}}"), J($"{{id:11,kind:'daily',rewards:[1],ad_rewards:[],goals:[{{metric:103,goal:1,content:{{en:{{title:'Maps'}}}}}}],{Text("Build")}}}"),
                    J($"{{id:12,kind:'directed',rewards:[1],ad_rewards:[],goals:[{{metric:104,goal:1,content:{{en:{{title:'Days'}}}}}}],{Text("Story")}}}") });
                srv.XpLevels.AddRange(new long[] { 100, 400 }); srv.LevelRewardSkus[2] = 77;
            }
        }

        static AchievementElement AchievementPrefab()
        {
            var colors = ScriptableObject.CreateInstance<AchievementColorData>(); var ct = typeof(AchievementColorData).GetNestedType("ColorData", BindingFlags.NonPublic);
            Set(colors, "_colorData", Arr(ct, new[] { AchievementCategory.Play, AchievementCategory.Build, AchievementCategory.Citizen }.Select(c => { var d = Activator.CreateInstance(ct, true); Set(d, "achievementCategory", c); return d; }).ToArray()));
            var e = Ui<AchievementElement>(x => { var d = Get<object>(x, "_data"); Set(d, "achievementColorData", colors); Set(d, "metricFormattingData", Wire(ScriptableObject.CreateInstance<MetricFormattingData>()));
                var tier = Ui<AchievementElementCompleteTier>(t => Set(Get<object>(t, "_data"), "achievementColorData", colors)); Prefab(tier); Set(Get<object>(x, "_prefabs"), "achievementElementCompleteTier", tier); });
            Prefab(e); return e;
        }

        [Fact]
        public void M5_AchievementsAndQuestsFromMetricsToClaims()
        {
            Define();
            var me = SignIn(srv, "Ada"); Windows();
            LoginManager.user.activated_at = DateTime.UtcNow.ToString("o"); LoginManager.settingsRecord.leaderboardRolloverTime = "Monday";
            u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear();
            ProgressionDataManager.playerForceFactorResponse = null; ProgressionDataManager.getPlayerQuestsResponse = null;
            foreach (var f in new[] { typeof(PersonalProfileView), typeof(QuestView), typeof(LeaderboardManager), typeof(UIManager), typeof(AchievementPopup), typeof(QuestPopup) })
                f.BaseType.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, null);
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; Ui<NUXManager>(active: false);
            HUDBehaviour<NavigationPanel>.instance = null;                          // its quest badge reads the quest list when the window closes
            Ui<NavigationPanel>(n => { var c = Get<object>(n, "_components"); foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(NotificationBang))) f.SetValue(c, Ui<NotificationBang>()); }, active: false);
            SingleMonoBehaviour<NPCManager>.instance = null; Ui<NPCManager>(active: false);
            Ui<UIManager>(); Ui<AchievementPopup>(); Ui<QuestPopup>(); NetworkManager.startMode = StartMode.preLobby;
            QuestViewQuest Quest() => Ui<QuestViewQuest>(q => { Set(Get<object>(q, "_components"), "singleGoal", Ui<QuestViewQuestGoal>());
                var pf = Get<object>(q, "_prefabs"); Set(pf, "questViewQuestGoal", Ui<QuestViewQuestGoal>()); Set(pf, "questViewQuestReward", Ui<QuestViewQuestReward>()); Prefab(Get<Component>(pf, "questViewQuestGoal")); Prefab(Get<Component>(pf, "questViewQuestReward")); });
            var questPrefab = Quest(); Prefab(questPrefab);
            var quests = Ui<QuestView>(v => { Set(Get<object>(v, "_prefabs"), "questViewQuest", questPrefab); Set(Get<object>(v, "_components"), "masterQuest", Quest()); Set(Get<object>(v, "_components"), "questClaimView", Ui<QuestClaimView>()); }, active: false);
            var levelUp = SingleWindow<LevelUpScreen>.instance; var reward = Ui<LevelUpScreenReward>(r => { var art = new[] { Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) }; Set(Get<object>(r, "_data"), "randomBackgroundSprites", art); Set(Get<object>(r, "_data"), "randomBorderSprites", art); }); Prefab(reward); Set(Get<object>(levelUp, "_prefabs"), "levelUpScreenReward", reward);
            MarketplaceController.instance.skuRecords = new[] { M6_Tests.Sku(77, package: new ItemPackageRecord { credit = 100, crystal = 3 }) };
            var achievements = Ui<AchievementView>(v => Set(Get<object>(v, "_prefabs"), "achievementElement", AchievementPrefab()));
            var profile = Ui<PersonalProfileView>(v => { v.achievementView = achievements; v.profileView = Ui<ProfileView>(active: false); v.leaderboardManager = Ui<LeaderboardManager>(); }, active: false);
            EngineHost.Build(() => new GameObject("socket").AddComponent<u.SocketManager>());
            Assert.True(Wait(() => srv.IsConnected(me.Ugid)));
            profile.InitializeOnStartup();
            var elements = Get<List<AchievementElement>>(Get<object>(achievements, "_components"), "achievementElements");
            Assert.True(Wait(() => elements.Count == 3 && elements.All(e => Get<object>(e, "_data") is object d && Get<object>(d, "activeAchievement") != null)));
            Assert.Equal("Bowl 2 strikes", Part<TextMeshProUGUI>(elements[0], "progressDescriptionLabel").text);
            Assert.Equal("0/2", Part<TextMeshProUGUI>(elements[0], "progressLabel").text);

            ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.DaysLoggedIn, 1);
            ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.BowlingStrikesPerformed, 3);   // 3 strikes: tier 1 done, the server tells
            Assert.True(Wait(() => elements[0].isComplete && elements[2].progress == 1));
            Assert.Equal(new[] { elements[2], elements[0], elements[1] }, elements.OrderBy(e => e.transform.GetSiblingIndex()));   // per kind: play (ongoing, claimable), then build
            Assert.Equal("33%", Part<TextMeshProUGUI>(achievements, "playProgressLabel").text);   // 1 of 3 play definitions
            Assert.True(Part<GameObject>(elements[0], "claimContainer").activeSelf);

            lock (srv.State) me.ClaimedAchievements.Add("1:1");   // a claim the server refuses gives the button back and lets refreshes in
            elements[0].UE_Claim();
            Assert.True(Wait(() => Part<GameObject>(elements[0], "claimButton").activeSelf && !elements[0].isClaimed));
            lock (srv.State) me.ClaimedAchievements.Remove("1:1");
            long credits; lock (srv.State) credits = me.Credits;
            elements[0].UE_Claim();
            Assert.True(Wait(() => Part<TextMeshProUGUI>(elements[0], "rewardCountLabel").text == "50"));
            lock (srv.State) Assert.Equal(credits + 50, me.Credits);
            Assert.True(Wait(() => Part<GetPlayerAchievementRecordResponse.Achievement[]>(elements[0], "achievements", "_data")[0].isClaimed));   // fresh records held during the reveal
            elements[0].UE_OnDisplayRewardComplete(); elements[0].UE_OnFadeClaimContainerComplete();
            Assert.Equal("3/5", Part<TextMeshProUGUI>(elements[0], "progressLabel").text);   // tier 2 is next
            Assert.False(elements[0].isComplete || Part<GameObject>(elements[0], "claimContainer").activeSelf);
            ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.BowlingStrikesPerformed, 2);   // 5 strikes: tier 2 done, claimed on the same element
            Assert.True(Wait(() => elements[0].isComplete));
            elements[0].UE_Claim();
            Assert.True(Wait(() => Part<TextMeshProUGUI>(elements[0], "rewardCountLabel").text == "5"));   // its own reward, the 5 crystals

            // quests: the day's two are listed, the story quest waits to be started
            quests.Push();                                                           // opening asks again
            var list = Get<List<QuestViewQuest>>(Get<object>(quests, "_components"), "quests");
            Assert.True(Wait(() => list.Count == 2 && list.Any(q => q.isComplete)));
            QuestViewQuest bowl = list.Single(q => q.simpleQuest.id == 10), build = list.Single(q => q.simpleQuest.id == 11);
            Assert.True(bowl.transform.GetSiblingIndex() < build.transform.GetSiblingIndex());   // claimable first
            Assert.True(Part<GameObject>(bowl, "claimButton").activeSelf && !Part<GameObject>(build, "claimButton").activeSelf);
            Assert.True(Part<GameObject>(quests, "inactiveMasterQuestContainer").activeSelf);
            QualityManager.memory = QualityManager.Memory.high; LoginManager.wwwsInFlight = 0; SingleMonoBehaviour<AdManager>.instance = null; Add<AdManager>(); // ads are allowed here
            lock (srv.State) credits = me.Crystals;
            bowl.UE_BonusClaim();                                                    // claimed with the ad bonus: 120 xp (level 2, whose reward waits for the window to close) and 5 crystals
            Assert.True(Wait(() => { lock (srv.State) return me.Crystals == credits + 5; }));
            EngineHost.Step(30);
            int[] Shown() => Part<int[]>(Part<QuestClaimView>(quests, "questClaimView"), "counts", "_data");
            Assert.True(Shown() == null && !Part<GameObject>(bowl, "bonusClaimButton").activeSelf); // no ad ready: the ceremony waits
            IronSource.Agent.TestMakeRewardedVideoReady();
            Assert.True(Wait(() => Shown()?.SequenceEqual(new[] { 5 }) == true)); // the ad played: the bonus is presented
            Assert.True(Wait(() => ProgressionDataManager.PlayerLevel == 2 && Get<bool>(Get<object>(levelUp, "_data"), "queued")));
            build.UE_Dismiss();
            quests.StartMasterQuest();
            Assert.True(Wait(() => list.Count == 1 && Part<QuestViewQuest>(quests, "masterQuest").gameObject.activeSelf));
            Assert.True(list[0].isClaimed && Part<QuestViewQuest>(quests, "masterQuest").simpleQuest.id == 12);
            Assert.True(Wait(() => { lock (srv.State) return (me.Xp, me.QuestDismissals, me.Metrics.GetValueOrDefault("113")) == (120L, 1, 1L); }));
            quests.Pop();
            Assert.True(Wait(() => levelUp.IsOpen));
            Assert.Equal("LEVEL 2!", Part<TextMeshProUGUI>(levelUp, "levelLabel").text);
            Assert.Equal(new[] { "100", "3" }, Part<List<LevelUpScreenReward>>(levelUp, "levelUpScreenRewards").Select(r => Part<TextMeshProUGUI>(r, "countLabel").text));
        }

        [Fact]
        public void M5_BonusWheelDailyCalendarAndFtueSteps()
        {
            lock (srv.State) { srv.RewardDefs.Add(J("{id:1,kind:'credits',count:50}")); srv.IntervalRewards["bonus"] = (new[] { 1, 1 }, 24); }
            var me = SignIn(srv, "Ada"); Windows();
            SingleWindow<LoginCalendarWheel>.instance = null;
            var wheel = Ui<LoginCalendarWheel>(w =>
            {
                var c = Get<object>(w, "_components"); Set(c, "images", Enumerable.Range(0, 3).Select(_ => Ui<UnityEngine.UI.Image>()).ToList()); Set(c, "labels", Enumerable.Range(0, 3).Select(_ => Ui<TextMeshProUGUI>()).ToList());
                var rt = typeof(LoginCalendarWheel).GetNestedType("Data", BindingFlags.NonPublic).GetNestedType("RandomRewardData", BindingFlags.NonPublic); var r = Activator.CreateInstance(rt, true);
                Set(r, "kind", "crystals"); Set(r, "quantities", new[] { 5, 10 }); Set(Get<object>(w, "_data"), "randomRewardData", Arr(rt, r));
            }, active: false);
            wheel.SyncWithServer();                                                  // the store's catalog arrived
            Assert.True(Wait(() => wheel.available));
            Assert.Equal(("0hr 0min", "100"), (Part<TextMeshProUGUI>(wheel, "countdownToNextReward").text, Part<TextMeshProUGUI>(wheel, "rewardLabel").text));   // both parts combined
            Assert.All(Part<List<TextMeshProUGUI>>(wheel, "labels").Skip(1), l => Assert.Contains(l.text, new[] { "5", "10" }));   // decoys on the other slots
            long credits; lock (srv.State) credits = me.Credits;
            // the HUD's daily-reward button: shown in the commons while the wheel is available; it opens the wheel, opening claims it
            NetworkManager.startMode = StartMode.preLobby; PersistantSingletonMonobehaviour<NUXManager>.instance = null; SingleWindow<AvatarCustomizationController>.instance = null; SingleMonoBehaviour<NetworkConnectivityView>.instance = null; SingleWindow<global::UI.Systems.Social.Chat.ChatManager>.instance = null;
            Ui<NUXManager>(active: false); Ui<AvatarCustomizationController>(active: false); Ui<NetworkConnectivityView>(active: false); Ui<global::UI.Systems.Social.Chat.ChatManager>(active: false);
            HUDBehaviour<HUDPassiveRewardables>.instance = null; var daily = Ui<HUDPassiveRewardables>(); var button = Part<GameObject>(daily, "container");
            UIManager.Refresh(); Assert.True(button.activeSelf);
            daily.UE_ShowCalendar();
            UIManager.Refresh(); Assert.False(button.activeSelf);                  // a window is open
            Assert.True(Wait(() => Part<TextMeshProUGUI>(wheel, "countdownToNextReward").text == "23hr 59min"));
            Assert.False(wheel.available);
            wheel.Pop(); UIManager.Refresh(); Assert.False(button.activeSelf);     // claimed: no button until the next reward
            lock (srv.State) Assert.Equal(credits + 100, me.Credits);
            wheel.UE_Claim(); wheel.Push();                                          // a second claim the same day is refused
            Tests.Network.N1_Tests.Wait(() => false, 400);
            lock (srv.State) Assert.Equal(credits + 100, me.Credits);

            // the 7-day calendar: day 3 of the streak offers one sku, shown once a day has passed
            var skus = Enumerable.Range(81, 7).ToArray();
            lock (srv.State)
            {
                foreach (var k in skus) srv.Skus[k] = J($"{{id:{k},prices:[],package:{{credit:{k - 50}}}}}");
                srv.CalendarTracks["1"] = skus.Select(k => J($"{{skus:[{k}]}}")).ToList(); me.DailyClaims = 2;
            }
            MarketplaceController.instance.skuRecords = skus.Select(k => M6_Tests.Sku(k, package: new ItemPackageRecord { credit = k - 50 })).ToArray();
            LoginCalendar.instance = null; SingleWindow<OutpostMiniGameEndOfWeek>.instance = null; Ui<OutpostMiniGameEndOfWeek>(active: false);
            var rewardItem = Ui<LoginCalendarItemReward>(); Prefab(rewardItem); var plus = EngineHost.MakePrefab(new GameObject("plus"));
            var days = Enumerable.Range(0, 7).Select(_ => Ui<LoginCalendarItem>(i => { Set(Get<object>(i, "_prefabs"), "rewardItem", rewardItem); Set(Get<object>(i, "_prefabs"), "plus", plus); })).ToArray();
            var calendar = Ui<LoginCalendar>(c => Set(Get<object>(c, "_components"), "loginCalendarItems", days), active: false);
            Assert.False(calendar.TryShow());                                        // nothing arrived yet
            var list = new int[7, 1]; for (int i = 0; i < 7; i++) list[i, 0] = skus[i];
            calendar.Populate(new LoginCalendarResponse { id = 1, position = 3, days_since = 1, rewards = new LoginCalendarResponse.Rewards { list = list }, ad_reward = new ItemPackageRecord() });   // from the sign-in data
            Assert.Equal(new[] { true, true, false, false, false, false, false }, days.Select(d => Part<GameObject>(d, "rewardContainer").activeSelf));   // past days shown, today and later hidden
            Assert.True(Part<GameObject>(days[2], "selection").activeSelf && !Part<GameObject>(calendar, "bonusButton").activeSelf);   // no ad bonus offered
            Assert.Equal("33", Part<TextMeshProUGUI>(Part<List<LoginCalendarItemReward>>(days[2], "baseRewards")[0], "labelText").text);
            Assert.True(calendar.TryShow() && calendar.IsOpen);
            calendar.UE_Claim();
            Assert.True(Wait(() => { lock (srv.State) return me.DailyClaims == 3; }));
            lock (srv.State) Assert.Equal(credits + 133, me.Credits);
            calendar.Pop(); calendar.UE_Claim();                                    // claimed: not shown again, no second claim
            Assert.False(calendar.TryShow());

            // first-time guidance: quick match, then the vending machine once a bronze token is held, then done
            LoginManager.user.meta = new UserRecord.Meta(); TokenRecord.all = new TokenRecord[0];
            Assert.Equal(FTUE.Quickmatch, FirstTimeUserExperience.CurrentFTUEIndicator());
            LoginManager.user.meta.AddQuickmatchNUE();
            Assert.Equal(FTUE.Quickmatch, FirstTimeUserExperience.CurrentFTUEIndicator());
            TokenRecord.all = new[] { new TokenRecord((int)TokenRecord.Type.bronze, 1, 0) };
            Assert.Equal(FTUE.VendingMachine, FirstTimeUserExperience.CurrentFTUEIndicator());
            LoginManager.user.meta.AddVendingMachineNUE();
            Assert.Equal(FTUE.Finished, FirstTimeUserExperience.CurrentFTUEIndicator());
        }

        [Fact]
        public void M5_EndOfMatchRewardsFromTheHost()
        {
            var me = SignIn(srv, "Ada"); Windows();
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; Ui<NUXManager>(active: false);
            NetworkManager.instance = null; EngineHost.Build(() => new GameObject("net").AddComponent<NetworkManager>().enabled = false);
            SingleWindow<EndOfMatchRewardsManager>.instance = null; MatchEndController.instance = null;
            var screen = Ui<EndOfMatchRewardsManager>(w => { var c = Get<object>(w, "_components"); foreach (var f in new[] { "creditReward", "equipmentReward", "equipmentSubstitubeReward", "rentalReward", "dummyReward", "xpReward" }) Set(c, f, Ui<EndOfMatchReward>());
                var row = new GameObject("row"); row.transform.SetParent(w.transform); Get<Component>(c, "dummyReward").transform.SetParent(row.transform); }, active: false);   // the tutorial tile sits in its own row
            // a gadget's pieces (1 of 3 held, 1 won): each reached one shows when the one before ends its animation; not complete yet
            UnityEngine.Events.UnityEvent Ev(Component o, string e) => Get<UnityEngine.Events.UnityEvent>(Get<object>(o, "_events"), e);
            var piece = Ui<EndOfMatchRewardProgressElement>(p => { Set(Get<object>(p, "_components"), "rarityColoredGraphic", p.gameObject.AddComponent<UnityEngine.UI.Image>()); Ev(p, "onShow").AddPersistentListener(p, "UE_ShowComplete"); }); Prefab(piece);
            bool done = false, unlocked = false;
            var gear = Ui<EndOfMatchReward>(r => { Set(Get<object>(r, "_prefabs"), "unlockProgressElement", piece); Set(Get<object>(r, "_components"), "borderGraphic", r.gameObject.AddComponent<UnityEngine.UI.Image>());
                Ev(r, "onStartIntro").AddPersistentListener(r, "UE_IntroComplete"); Ev(r, "onProgressComplete").AddListener(() => done = true); Ev(r, "onRewardAvailable").AddListener(() => unlocked = true); });
            Set(Get<object>(screen, "_components"), "equipmentReward", gear);
            InventoryManager.GadgetRecordCache = new[] { new GadgetRecord { gadget = "g01001", cards = 1, cards_required = 3 } };
            T Coll<T>(object items) where T : ScriptableObject { var c = ScriptableObject.CreateInstance<T>(); Set(c, "collection", items); return c; }
            SingleMonoBehaviour<DataCollectionManager>.instance = null; var dcm = Add<DataCollectionManager>();
            Set(dcm, "inventorySlotColorDataCollection", Coll<InventorySlotColorDataCollection>(new[] { ScriptableObject.CreateInstance<InventorySlotColorData>() })); Set(dcm, "gadgetItemDataCollection", Coll<GadgetItemDataCollection>(new GadgetItemData[0]));
            PackageYield Y(string kind, int n, string key = null) => new PackageYield { kind = kind, pkey = key ?? kind, quantity = n };
            MatchRewardsRecord For(int ugid, int credits) => new MatchRewardsRecord { player = ugid, rewards = new[] { Y("currency.credits", credits), Y("xp", 25), Y("gadgets.pip", 1, "g01001") }, bonus = new[] { Y("currency.credits", 10) }, ad_reward = new ItemPackageRecord { credit = 20 }, ad_reward_preview = new ItemPackageRecord() };
            NetworkManager.instance.RpcSendMatchEndRewards(BinaryUtils.Serialize(new[] { For(me.Ugid + 1, 99), For(me.Ugid, 40) }));   // the host's results for everyone
            Ui<MatchEndController>().UE_Display();
            Assert.True(screen.IsOpen);
            var c = Get<object>(screen, "_components");
            Assert.Equal((50, 20, 25), (Part<int>(Get<object>(c, "creditReward"), "count", "_data"), Part<int>(Get<object>(c, "creditReward"), "adReward", "_data"), Part<int>(Get<object>(c, "xpReward"), "count", "_data")));   // mine, with the bonus
            Assert.True(screen.gameObject.activeSelf && screen.rewards.Length == 3);
            Assert.Null(MatchEndController._matchRewardsRecord);                     // shown once
            Assert.Equal((3, true, false), (Get<List<EndOfMatchRewardProgressElement>>(Get<object>(gear, "_components"), "progressElements").Count, done, unlocked));
        }

        // A scene object with its prefab wiring; edit sets more fields before Awake; an inactive one has run Awake (singletons registered).
        internal static T Ui<T>(Action<T> edit = null, bool active = true) where T : Component
        {
            T c = null;
            EngineHost.Build(() => { c = Wire(new GameObject(typeof(T).Name).AddComponent<T>()); edit?.Invoke(c); });
            if (!active) c.gameObject.SetActive(false);
            return c;
        }

        // A signed-in player: the server's record, the game's session, gateway, wallet (with its vending machine) and profile widget as the scene has them.
        internal static GameServer.PlayerRec SignIn(GameServer.Server srv, string name, Action<GameServer.PlayerRec> edit = null)
        {
            GameServer.PlayerRec me; var a = "[1,2,3,4,5,6,7,8,9,10,11]";
            lock (srv.State)
            {
                me = srv.State.CreatePlayer(name); edit?.Invoke(me); LoginManager.SetToken(srv.State.NewToken(me), true);
                me.Appearance = $"{{\"bodyType\":1,\"itemIDs\":{a},\"altIDs\":{a},\"primaryDyeIDs\":{a},\"teamDyeIDs\":{a}}}";
            }
            StatisticsManager.tokenIsClosed = false; LoginManager.isAdmin = false;
            LoginManager.user = new UserRecord { ugid = me.Ugid }; LoginManager.player = null;
            M6_Tests.ResetCatalog();
            EngineHost.Build(() => { new GameObject("server").AddComponent<u.Server>(); new GameObject("market").AddComponent<MarketplaceController>(); Wire(new GameObject("profile").AddComponent<PersonalProfileWidget>()); });
            MarketplaceController.instance.marketplaceItemData = Wire(ScriptableObject.CreateInstance<MarketplaceItemData>());
            SingleWindow<VendingMachineMenu>.instance = null; Ui<VendingMachineMenu>(active: false);   // the wallet refresh after a claim asks it for tokens
            bool done = false; u.Server.GetPlayerRecord(me.Ugid, http => { u.Server.RefreshPlayer(http); done = true; });
            Assert.True(Tests.Network.N1_Tests.Wait(() => done));
            return me;
        }

        // The scene's window plumbing: game state, modal window, level-up screen (every pop asks it for unlocks).
        internal static void Windows()
        {
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear();
            SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null;
            Ui<GameStateManager>(); Ui<ModalWindow>(active: false); Ui<LevelUpScreen>(active: false);
        }
    }
}
