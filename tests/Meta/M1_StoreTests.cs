using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using W = Tests.Network.N1_Tests;

namespace Tests.Meta
{
    public class M1_StoreTests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly GameServer.PlayerRec me;

        public M1_StoreTests()
        {
            StatisticsManager.tokenIsClosed = false; MarketplaceController.cachedDLCItem = -1; PurchaseConfirmModal.active = false;
            lock (srv.State) { me = srv.State.CreatePlayer("Shopper"); me.Crystals = 10; LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user.ugid = me.Ugid;
            Add<u.Server>();
        }

        public override void Dispose() { srv.Stop(); M6_Tests.Clean(); base.Dispose(); }

        // A prefab asset: its parts wired as the prefab file holds them, then edited.
        static T Asset<T>(Action<T> edit = null) where T : Component
        {
            T c = null;
            EngineHost.Build(() => { c = M5_Tests.Wire(M2_Tests.Fill(new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>(), 1)); edit?.Invoke(c); EngineHost.MakePrefab(c.gameObject); });
            return c;
        }

        // The store scene: window plumbing, HUD, wallet and the marketplace with its modal prefabs; edit sets more before it wakes.
        internal static MarketplaceController Store(Action<MarketplaceController> edit = null)
        {
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null; SingleWindow<LevelUpScreen>.instance = null;
            HUDBehaviour<HUDFindersFalls>.instance = null; SingleWindow<LoginCalendarWheel>.instance = null; SingleWindow<VendingMachineMenu>.instance = null; MarketplaceController.instance = null;
            SingleMonoBehaviour<StatisticsManager>.instance = null; Add<StatisticsManager>(); Add<GameStateManager>(); Add<LevelUpScreen>().gameObject.SetActive(false); Add<SaveLoadManager>();
            M2_Tests.Scene<ModalWindow>(m => Set(m, "bottomBar", M2_Tests.Scene<ModalBottomBar>())).gameObject.SetActive(false);
            M2_Tests.Scene<HUDFindersFalls>(); M2_Tests.Scene<LoginCalendarWheel>(); M5_Tests.Ui<VendingMachineMenu>(active: false);
            var tile = Asset<RewardableDisplay>(r => Set(r, "_quantitySuffix", " Credits"));
            var item = Asset<PurchasableDisplay>();
            QuickPalette.instance = null; M2_Tests.Scene<QuickPalette>(); // closing a store modal updates the build palette
            MarketplaceController market = null;
            EngineHost.Build(() =>
            {
                market = new GameObject("market", typeof(RectTransform)).AddComponent<MarketplaceController>();
                Set(market, "m_currencyPurchaseModalPrefab", Asset<CurrencyPurchaseModal>(c => { Set(Get<object>(c, "_prefabs"), "rewardableDisplay", tile); Set(Get<object>(c, "_prefabs"), "marketplaceNameChange", Asset<MarketplaceNameChange>()); }));
                Set(market, "m_purchaseConfirmModalItemPrefab", item); Set(market, "m_currencyPurchaseModalItemPrefab", item);
                Set(market, "m_purchaseConfirmModalPrefab", Asset<PurchaseConfirmModal>());
                Set(market, "roleplaySetCompletionModalPrefab", Asset<RoleplaySetCompletionModal>()); Set(market, "multiPurchaseSuccessModalPrefab", Asset<MultiPurchaseSuccessModal>());
                edit?.Invoke(market);
                M2_Tests.Fill(market, 0);
            });
            return market;
        }

        [Fact]
        public void M1_CurrencyModalRewardTileConfirmModalAndDlcOffer()
        {
            M6_Tests.ResetCatalog(); MarketplaceController.Credits.label = "Credits";
            lock (srv.State)
            {
                srv.Skus[5] = JObject.Parse("{id:5,prices:[{id:50,crystal:{base_price:3}}],package:{credit:100},content:{en:{title:'Sack of credits',desc:'100 credits'}}}");     // credits sold for crystals
                srv.Skus[6] = JObject.Parse("{id:6,prices:[{id:60,credit:{base_price:500}}],package:{gadgets:['g01001']},content:{en:{title:'Blaster'}}}");
                srv.Skus[7] = JObject.Parse("{id:7,prices:[{id:70}],package:{crystal:100},content:{en:{title:'Crystals'}}}"); srv.Dlcs.Add(JObject.Parse("{id:3,sku:7,key:'tier_1_crystal'}"));
                srv.Skus[8] = JObject.Parse("{id:8,prices:[],package:{credit:50}}"); srv.Rewards.Add(JObject.Parse("{id:4,sku:8,frequency:{duration:3600}}"));
                srv.Skus[9] = JObject.Parse("{id:9,prices:[{id:90,crystal:{base_price:20}}],package:{}}"); srv.Specials.Add(JObject.Parse("{id:1,kind:'rename',sku:9}"));
            }
            var window = M2_Tests.Scene<DlcPurchaseWindow>(); window.gameObject.SetActive(false);
            var offer = M2_Tests.Scene<MarketplaceDLCPurchasable>(o => { Set(o, "_dlcKey", "tier_1_crystal"); Set(o, "_window", window); });
            var market = Store(m => { Set(m, "_showDailyReward", true); Set(m, "dlcPurchasables", new[] { offer }); });
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            Assert.True(W.Wait(() => market.IsInitialized && LoginManager.player != null));
            Assert.True(market.dailyRewardRecord.available && offer.gameObject.activeSelf); // the free reward is ready, the DLC is not owned
            var iap = Add<InAppPurchaseManager>(); EngineHost.Step(3);

            // the credits modal: the reward tile on top, one credit pack for crystals, the DLC offer moved in
            market.OpenCurrencyPurchase();
            var modal = market.currencyPurchaseModal; var parts = Get<object>(modal, "_components");
            Assert.True(market.IsCurrencyModalOpen);
            Assert.Equal("Buy Credits", Get<TMPro.TextMeshProUGUI>(parts, "titleText").text);
            var reward = Get<RewardableDisplay>(parts, "rewardableDisplay");
            Assert.Equal("50 Credits", Get<TMPro.TextMeshProUGUI>(reward, "_descriptionText").text);
            Assert.False(Get<RectTransform>(reward, "_timerContainer").gameObject.activeSelf);
            Assert.Single(Get<System.Collections.Generic.List<PurchasableDisplay>>(parts, "currencyDisplays"));
            Assert.Same(Get<RectTransform>(parts, "content"), offer.transform.parent);

            // claim the free credits: the timer runs for the reward's frequency; the server then reports it not ready
            reward.UE_Claim();
            Assert.True(W.Wait(() => LoginManager.player.credits == 50 && Get<RectTransform>(reward, "_timerContainer").gameObject.activeSelf));
            bool loaded = false; market.GetMarketplaceRecords(() => loaded = true);
            Assert.True(W.Wait(() => loaded));
            Assert.False(market.dailyRewardRecord.available);
            Assert.InRange(market.dailyRewardRecord.available_delay, 3500, 3600);

            // the pack's buy button opens the confirm modal; confirming pays 3 crystals and closes the store
            Get<System.Collections.Generic.List<PurchasableDisplay>>(parts, "currencyDisplays")[0].OpenPurchaseConfirmModal();
            Assert.True(market.IsPurchaseConfirmModalOpen && PurchaseConfirmModal.active);
            Get<PurchasableDisplay>(SingleWindow<ModalWindow>.instance.ActiveModalContent, "display").ConfirmPurchase();
            Assert.True(W.Wait(() => LoginManager.player.credits == 150 && LoginManager.player.crystals == 7));
            Assert.True(W.Wait(() => !SingleWindow<ModalWindow>.instance.IsOpen));
            // too few credits for an item: the currency modal opens instead of the confirm modal
            market.ExpressPurchaseIntent(SkuData.GetSkuById(6));
            Assert.True(market.IsCurrencyModalOpen && !market.IsPurchaseConfirmModalOpen);

            // the DLC offer: the window's buy goes to the store, which never pays; the window stays, nothing is given
            offer.UE_Click();
            Assert.True(market.IsAnyDlcPurchaseWindowOpen);
            window.UE_Buy();
            EngineHost.Step(5);
            Assert.True(window.isActiveAndEnabled && offer.gameObject.activeSelf);
            iap.OnPurchaseFailed(Get<IStoreController>(iap, "controller").products.WithID(InAppPurchaseManager.tier1CrystalKey), PurchaseFailureReason.UserCancelled);
            Assert.Equal(-1, MarketplaceController.cachedDLCItem);
            lock (srv.State) Assert.Equal(7, me.Crystals);
            // owned on the server (bought on another device): once the player record and the store's records reload, the offer hides
            lock (srv.State) me.Dlcs.Add(3);
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            Assert.True(W.Wait(() => market.dlc_owned?.Length == 1));
            market.GetMarketplaceRecords(null);
            Assert.True(W.Wait(() => !offer.gameObject.activeSelf));
        }

        // The reward tile's countdown: at its end the time-up event and action run once, and the text stops at zero.
        [Fact]
        public void M1_RewardCountdownEndsOnce()
        {
            var go = new GameObject("timer", typeof(RectTransform)); go.SetActive(false);
            var text = go.AddComponent<TMPro.TextMeshProUGUI>(); text.text = "Next in [TIMER]";
            var countdown = go.AddComponent<global::UI.Generic.Countdowns.Countdown>();
            Set(countdown, "_text", text); Set(countdown, "_onTimeUp", new UnityEngine.Events.UnityEvent()); Set(countdown, "_onTick", new UnityEngine.Events.UnityEvent());
            int ups = 0, done = 0; countdown.onTimeUp.AddListener(() => ups++);
            countdown.SetDuration((int)Time.time + 2, () => done++);
            go.SetActive(true);
            EngineHost.RunFor(4);
            Assert.Equal((1, 1), (ups, done));
            Assert.Equal("Next in 00:00:00", text.text);
        }
    }
}
