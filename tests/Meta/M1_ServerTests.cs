using System.Collections.Generic;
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
    }
}
