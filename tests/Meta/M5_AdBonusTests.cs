/*
 * Checks that ad bonuses for the daily login calendar and for end-of-match rewards take effect
 * only after a rewarded video has played. The test signs in against a local game server and
 * registers seven skus and a calendar track that carries an ad reward. It enables ads and
 * populates the calendar at streak position 3, then claims with the bonus. The server pays at
 * once, but the day is marked claimed only once the test agent has a video ready. The same pattern
 * is then traced through a match-end reward record sent by RPC, where the displayed credit count
 * rises only after the ad.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Meta.M5_Tests;

namespace Tests.Meta
{
    public class M5_AdBonusTests : EngineTest
    {
        /// <summary>
        /// Each test instance starts its own server; Dispose stops it after shutting the socket and
        /// clearing the pending message handlers.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose() { NetworkManager.instance = null; u.SocketManager.Shutdown(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); srv.Stop(); M6_Tests.Clean(); base.Dispose(); }
        static bool Wait(System.Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
        /// <summary>
        /// Reads a field held inside another object, e.g. Part&lt;GameObject&gt;(calendar,
        /// "bonusButton") reads calendar._components.bonusButton.
        /// </summary>
        static T Part<T>(object owner, string name, string holder = "_components") => Get<T>(Get<object>(owner, holder), name);

        [Fact]
        public void M5_AdBonusesWaitForAWatchedAd()
        {
            // Skus 81 to 87, one per calendar day.
            var skus = Enumerable.Range(81, 7).ToArray();
            // Two daily claims already made put today at streak position 3.
            var me = SignIn(srv, "Ada", p => p.DailyClaims = 2); Windows();
            lock (srv.State)
            {
                // Each sku pays k - 50 credits, so day 3's sku 83 pays 33.
                foreach (var k in skus) srv.Skus[k] = JObject.Parse($"{{id:{k},prices:[],package:{{credit:{k - 50}}}}}");
                srv.CalendarTracks["1"] = skus.Select(k => JObject.Parse($"{{skus:[{k}],ad_reward:{{credit:20}}}}")).ToList();
            }
            QualityManager.memory = QualityManager.Memory.high; LoginManager.wwwsInFlight = 0; // ads are allowed on this device
            // Clearing the singleton first lets the new AdManager register as the instance.
            SingleMonoBehaviour<AdManager>.instance = null; var ads = Add<AdManager>();
            MarketplaceController.instance.skuRecords = skus.Select(k => M6_Tests.Sku(k, package: new ItemPackageRecord { credit = k - 50 })).ToArray();

            // the calendar offers today's 33 credits, +20 (61%) for watching an ad
            LoginCalendar.instance = null; SingleWindow<OutpostMiniGameEndOfWeek>.instance = null; Ui<OutpostMiniGameEndOfWeek>(active: false);
            // Both are turned into prefabs so each day item can instantiate reward rows and plus
            // signs from them.
            var rewardItem = Ui<LoginCalendarItemReward>(); EngineHost.MakePrefab(rewardItem.gameObject); var plus = EngineHost.MakePrefab(new GameObject("plus"));
            var days = Enumerable.Range(0, 7).Select(_ => Ui<LoginCalendarItem>(i => { Set(Get<object>(i, "_prefabs"), "rewardItem", rewardItem); Set(Get<object>(i, "_prefabs"), "plus", plus); })).ToArray();
            var calendar = Ui<LoginCalendar>(c => Set(Get<object>(c, "_components"), "loginCalendarItems", days), active: false);
            // Seven days with one sku each, in track order.
            var list = new int[7, 1]; for (int i = 0; i < 7; i++) list[i, 0] = skus[i];
            calendar.Populate(new LoginCalendarResponse { id = 1, position = 3, days_since = 1, rewards = new LoginCalendarResponse.Rewards { list = list }, ad_reward = new ItemPackageRecord { credit = 20 } });
            Assert.True(Part<GameObject>(calendar, "bonusButton").activeSelf);
            // 20 / 33 ≈ 0.606, shown rounded as 61%.
            Assert.Equal("CLAIM +61%", Part<TextMeshProUGUI>(calendar, "bonusClaimText").text);
            Assert.True(calendar.TryShow());
            // Server state is shared with the server thread, so it is read under its lock.
            long credits; lock (srv.State) credits = me.Credits;
            calendar.UE_BonusClaim(); // the claim with the bonus is sent at once; the day is marked only once the ad has played
            // 33 base + 20 ad bonus = 53 arrives before any ad is shown.
            Assert.True(Wait(() => { lock (srv.State) return me.Credits == credits + 53; }));
            EngineHost.Step(30);
            Assert.True(ads.IsInitialized && !Get<bool>(calendar, "_claimed")); // no ad ready
            IronSource.Agent.TestMakeRewardedVideoReady();
            Assert.True(Wait(() => Get<bool>(calendar, "_claimed"))); // shown once no request is in flight
            Assert.All(Part<List<GameObject>>(days[2], "bonusRewards"), b => Assert.True(b.activeSelf));

            // the end of a match: 50 credits, doubled by 20 more once an ad is watched
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; Ui<NUXManager>(active: false);
            // The manager is built disabled; only its RPC entry point is used.
            NetworkManager.instance = null; EngineHost.Build(() => new GameObject("net").AddComponent<NetworkManager>().enabled = false);
            SingleWindow<EndOfMatchRewardsManager>.instance = null; MatchEndController.instance = null;
            // Each of the six tiles is its own reward component; the tutorial tile is moved into a
            // child row of the window.
            var screen = Ui<EndOfMatchRewardsManager>(w => { var c = Get<object>(w, "_components"); foreach (var f in new[] { "creditReward", "equipmentReward", "equipmentSubstitubeReward", "rentalReward", "dummyReward", "xpReward" }) Set(c, f, Ui<EndOfMatchReward>());
                var row = new GameObject("row"); row.transform.SetParent(w.transform); Get<Component>(c, "dummyReward").transform.SetParent(row.transform); }, active: false);
            PackageYield Y(string kind, int n) => new PackageYield { kind = kind, pkey = kind, quantity = n };
            // 40 credits plus a 10 bonus give 50 shown; the 20-credit ad reward is held back.
            NetworkManager.instance.RpcSendMatchEndRewards(BinaryUtils.Serialize(new[] { new MatchRewardsRecord { player = me.Ugid, rewards = new[] { Y("currency.credits", 40) }, bonus = new[] { Y("currency.credits", 10) }, ad_reward = new ItemPackageRecord { credit = 20 }, ad_reward_preview = new ItemPackageRecord() } }));
            Ui<MatchEndController>().UE_Display();
            var credit = Part<EndOfMatchReward>(screen, "creditReward");
            Assert.True(Part<GameObject>(credit, "adButton").activeSelf);
            screen.UE_BonusClaim();
            EngineHost.Step(30);
            // Thirty frames without a ready video leave the count at 50.
            Assert.Equal(50, Part<int>(credit, "count", "_data"));
            IronSource.Agent.TestMakeRewardedVideoReady();
            // After the ad, 50 + 20 = 70, and the ad button is hidden.
            Assert.True(Wait(() => Part<int>(credit, "count", "_data") == 70));
            Assert.False(Part<GameObject>(credit, "adButton").activeSelf);
        }
    }
}
