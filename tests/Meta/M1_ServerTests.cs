using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Meta
{
    public class M1_ServerTests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly GameServer.PlayerRec me;

        public M1_ServerTests()
        {
            StatisticsManager.tokenIsClosed = false;
            lock (srv.State) { me = srv.State.CreatePlayer("Buyer"); me.Credits = 70; me.Crystals = 4; LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user.ugid = me.Ugid;
            Add<u.Server>();
        }

        public override void Dispose() { srv.Stop(); M6_Tests.Clean(); base.Dispose(); }

        [Fact]
        public void M1_SkuPurchasePaidInGameCurrency()
        {
            M6_Tests.ResetCatalog();
            var ramps = M6_Tests.Sku(5, credits: 30, package: new ItemPackageRecord { blocks = new Dictionary<string, int?> { ["ramp"] = 2 } });
            var hat = M6_Tests.Sku(6, crystals: 9, package: new ItemPackageRecord { gadgets = new[] { "g01001" } });
            lock (srv.State) { srv.Skus[5] = JObject.Parse("{id:5,prices:[{id:50,credit:{base_price:30}}],package:{blocks:{ramp:2}}}"); srv.Skus[6] = JObject.Parse("{id:6,prices:[{id:60,crystal:{base_price:9}}],package:{gadgets:['g01001']}}"); }
            var skuRamps = SkuData.Create(ramps); var skuHat = SkuData.Create(hat);
            SingleMonoBehaviour<StatisticsManager>.instance = null; Add<StatisticsManager>();
            var market = Add<MarketplaceController>(); // the scene's store (no modal prefabs wired)
            int done = 0;
            market.SubmitPurchaseRequest(skuRamps, 2, () => done++);
            Assert.True(Tests.Network.N1_Tests.Wait(() => LoginManager.player?.credits == 10)); // paid 2 x 30, record reloaded
            lock (srv.State) Assert.Equal(4, me.Blocks["ramp"]);
            Assert.Equal(1, done);
            var stats = SingleMonoBehaviour<StatisticsManager>.instance;
            Assert.Equal(30, stats.creditsSpentOnAvatar + stats.crystalsSpentOnAvatar); // one unit price is recorded

            // not enough crystals: the server refuses, nothing is charged or given
            market.SubmitPurchaseRequest(skuHat, 0, () => done++);
            Assert.True(Tests.Network.N1_Tests.Wait(() => done == 2));
            lock (srv.State) { Assert.Equal(4, me.Crystals); Assert.Empty(me.Gadgets); }
            lock (srv.State) me.Crystals = 20;
            market.SubmitPurchaseRequest(skuHat, 0, () => done++); // a count of 0 buys one
            Assert.True(Tests.Network.N1_Tests.Wait(() => LoginManager.player?.crystals == 11));
            lock (srv.State) Assert.Contains("g01001", me.Gadgets);
        }

        [Fact]
        public void M1_MarketplaceRecordsLoadOnceThePlayerIs()
        {
            M6_Tests.ResetCatalog();
            lock (srv.State)
            {
                srv.Skus[5] = JObject.Parse("{id:5,prices:[{id:50,credit:{base_price:30}}],package:{blocks:{ramp:2}}}");
                srv.Skus[7] = JObject.Parse("{id:7,prices:[{id:70}],package:{crystal:100}}");
                srv.Dlcs.Add(JObject.Parse("{id:3,sku:7,key:'tier_1_crystal'}"));
            }
            HUDBehaviour<HUDFindersFalls>.instance = null; SingleWindow<LoginCalendarWheel>.instance = null;
            Add<SaveLoadManager>(); M2_Tests.Scene<HUDFindersFalls>(); M2_Tests.Scene<LoginCalendarWheel>(); // the scene's HUD
            var market = Add<MarketplaceController>();
            EngineHost.Step(5);
            Assert.False(market.IsInitialized); // waits for the player record
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            Assert.True(Tests.Network.N1_Tests.Wait(() => market.IsInitialized));
            Assert.Equal(new[] { 5, 7 }, SkuData.IdToSku.Keys.OrderBy(k => k));
            Assert.Equal(3, SkuData.GetSkuById(7).DlcRecord.id); // the real-money offer joined to its sku
            Assert.Equal(7, market.GetDlcByKey("tier_1_crystal").sku);
            Assert.Null(market.GetSkuById(99));
            // asked again: known skus are updated in place
            var ramps = SkuData.GetSkuById(5);
            lock (srv.State) srv.Skus[5]["prices"][0]["credit"]["base_price"] = 25;
            bool done = false;
            market.GetMarketplaceRecords(() => done = true);
            Assert.True(Tests.Network.N1_Tests.Wait(() => done));
            Assert.Same(ramps, SkuData.GetSkuById(5));
            Assert.Equal(25, ramps.BasePrice);
        }
    }
}
