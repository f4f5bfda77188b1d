using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests.Meta
{
    public class M1_Tests : EngineTest
    {
        public override void Dispose() { M6_Tests.Clean(); base.Dispose(); }

        [Fact]
        public void M1_RealMoneyPurchaseStaysUnpaid()
        {
            M6_Tests.ResetCatalog();
            M6_Tests.SetStatic<MarketplaceController>("m_dollars", null); M6_Tests.Currency("Dollars", "dollars");
            var tier1 = SkuData.Create(new SkuRecord { id = 1, package = new ItemPackageRecord { crystal = 100 } });
            tier1.SetDlc(new DlcRecord { id = 9, sku = 1, key = InAppPurchaseManager.tier1CrystalKey });
            Assert.Equal("<sprite name=\"dollars\" tint=1> 0", tier1.PriceText); // no store product yet
            // marketplace records loaded (server part, not run here)
            var host = new GameObject("market"); host.SetActive(false);
            MarketplaceController.instance = host.AddComponent<MarketplaceController>();
            MarketplaceController.instance.IsInitialized = true;
            var iap = Add<InAppPurchaseManager>();
            EngineHost.Step(3);
            Assert.True(tier1.HasProduct); // store product joined to its SKU by key
            UnityPurchasing.TestSetMetadata(InAppPurchaseManager.tier1CrystalKey, new ProductMetadata("$0.99", "", "", "USD", 0.99m));
            Assert.Equal("$0.99", tier1.PriceText);
            var calls = new List<string>();
            iap.BuyProductById(InAppPurchaseManager.tier1CrystalKey, () => calls.Add("complete"), () => calls.Add("success"), () => calls.Add("fail"), () => calls.Add("cancel"));
            CatalogItemDisplay.SetPurchaseState(true);
            EngineHost.Step(3);
            Assert.Empty(calls); // billing answers unpaid: nothing granted
            Assert.False(CatalogItemDisplay.PurchaseInProgress);
            iap.BuyProductById("no_such_pack", () => calls.Add("complete"));
            // the store reports the player cancelled: only the cancel callback runs
            iap.OnPurchaseFailed(Get<IStoreController>(iap, "controller").products.WithID(InAppPurchaseManager.tier1CrystalKey), PurchaseFailureReason.UserCancelled);
            EngineHost.Step(3);
            Assert.Equal(new[] { "cancel" }, calls);
        }

        [Fact]
        public void M1_ReceiptsAndPackages()
        {
            var g = new IAPGoogleReceipt("{\"Store\":\"GooglePlay\",\"TransactionID\":\"t1\",\"Payload\":\"{\\\"json\\\":\\\"{\\\\\\\"orderId\\\\\\\":\\\\\\\"o1\\\\\\\",\\\\\\\"productId\\\\\\\":\\\\\\\"tier_1_crystal\\\\\\\",\\\\\\\"purchaseTime\\\\\\\":5}\\\",\\\"signature\\\":\\\"sig\\\"}\"}");
            Assert.Equal(new[] { "GooglePlay", "t1", "sig", "o1", "tier_1_crystal" }, new[] { g.Store, g.TransactionID, g.PayloadData.signature, g.PayloadData.data.orderId, g.PayloadData.data.productId });
            Assert.Equal(5ul, g.PayloadData.data.purchaseTime);
            var a = new IAPAppleReceipt("{\"Store\":\"AppleAppStore\",\"TransactionID\":\"t2\",\"Payload\":\"MIIB\"}", "tier_2_crystal");
            Assert.Equal(new[] { "MIIB", "tier_2_crystal" }, new[] { a.PayloadData.json, a.PayloadData.data.productId });
            var bundle = new ItemPackageRecord { credit = 50, gadgets = new[] { "g01001", "g01002" }, blocks = new Dictionary<string, int?> { ["ramp"] = 3, ["door"] = 2 } };
            Assert.True(bundle.IsBundle);
            Assert.False(bundle.isCurrency);
            Assert.Equal(5, bundle.Count);
            Assert.Equal(5, bundle.BlockCount);
            Assert.Equal(57, bundle.Quantity);
            bundle.blocks["door"] = null; // unlimited
            Assert.Equal(-1, bundle.BlockCount);
            Assert.True(new ItemPackageRecord { traits = new[] { "12v1" } }.IsItem);
            Assert.Equal(0, new ItemPackageRecord().Count);
        }
    }
}
