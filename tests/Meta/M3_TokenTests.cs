/*
 * Checks token bookkeeping against a saved snapshot of the previous session. It builds three
 * currency records and stores them in the currency cache. It saves one token list, then sets a new
 * one. It then checks which currencies raise a new-item alert, the per-type and total counts, the
 * treasure fragment count and the spent tally after one token is spent. The save has to come
 * before the new list, because the alerts are worked out against the saved counts.
 */
using UnityEngine;
using Xunit;
using T = TokenRecord.Type;

namespace Tests.Meta
{
    public class M3_Tests : EngineTest
    {
        /// <summary>
        /// Builds a currency record whose CurrencyData is a fresh data asset of the same type,
        /// writing both members through the Set helper.
        /// </summary>
        static CurrencyRecord Currency(InventoryCurrencyType type)
        {
            var data = ScriptableObject.CreateInstance<InventoryCurrencyData>();
            Set(data, "type", type);
            var rec = new CurrencyRecord(type);
            Set(rec, "CurrencyData", data);
            return rec;
        }

        /// <summary>
        /// Resets the statics this test touches before the base teardown runs.
        /// </summary>
        public override void Dispose() { M6_Tests.Clean(); base.Dispose(); }

        [Fact]
        public void M3_TokenCountsAndNewFlags()
        {
            LoginManager.player = new ServerPlayer { ugid = 7 };
            // The host is deactivated before the component is added, so the controller's Awake
            // does not run, and the instance is assigned by hand.
            var host = new GameObject("market"); host.SetActive(false);
            MarketplaceController.instance = host.AddComponent<MarketplaceController>();
            CurrencyRecord treasure = Currency(InventoryCurrencyType.Golden), ff = Currency(InventoryCurrencyType.ForceFactorCommon), basic = Currency(InventoryCurrencyType.Basic);
            InventoryManager.CurrencyRecordCache = new[] { treasure, ff, basic };
            // Clears the spent tally so the check at the end starts from zero.
            M6_Tests.SetStatic<TokenRecord>("tokensSpentDictionary", null);
            // last session ended with 1 treasure token and 2 force-factor tokens
            TokenRecord.all = new[] { new TokenRecord((int)T.treasure, 1, 2), new TokenRecord((int)T.forceFactorCommon, 2, 0) };
            TokenRecord.SavePrefs();
            // Drops any cached previous count, so Set compares against what SavePrefs stored.
            M6_Tests.SetStatic<TokenRecord>("previousTokenCount", null);
            // The third argument is the fragment count (6 for treasure, checked below). The gains
            // over the snapshot are force-factor 2→3 and treasure 1→1.
            TokenRecord.Set(new[] { new TokenRecord((int)T.treasure, 1, 6), new TokenRecord((int)T.forceFactorCommon, 3, 0), new TokenRecord((int)T.basic, 0, 0), new TokenRecord((int)T.findersFallsRare, 1, 0) });
            Assert.True(ff.IsNewAlert); // gained one
            Assert.False(treasure.IsNewAlert); // same count
            Assert.False(basic.IsNewAlert); // zero never alerts
            // counts
            Assert.Equal(3, TokenRecord.CountFromType(T.forceFactorCommon));
            Assert.Equal(0, TokenRecord.CountGold()); // absent kind
            // 1 treasure + 3 force-factor + 1 findersFallsRare = 5.
            Assert.Equal(5, TokenRecord.TotalCount); // stable coins (basic...) left out
            Assert.Equal(6, TokenRecord.GetTreasureTokenFragmentsCount());
            Assert.True(TokenRecord.CanClaimTreasureToken());
            Assert.Null(TokenRecord.GetTokenIfQuantityIsGreaterThanZero(T.basic));
            Assert.Equal(5, TokenRecord.TokenCounts.AllCount);
            Assert.Equal(1, TokenRecord.TokenCounts.TreasureCount);
            // spending one lowers the count and adds to the spent tally
            TokenRecord.IncrementTokenTypeSpent(T.forceFactorCommon);
            // Spending moves one force-factor token from the count to the tally: 3→2 and 0→1.
            Assert.Equal(new[] { 2, 1 }, new[] { TokenRecord.CountFromType(T.forceFactorCommon), TokenRecord.GetTokenTypeSpent(T.forceFactorCommon) });
            Assert.Equal(0, TokenRecord.GetTokenTypeSpent(T.none));
        }
    }
}
