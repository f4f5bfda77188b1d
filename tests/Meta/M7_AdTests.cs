/*
 * Checks the ad manager's rewarded-ad flow and its ten-minute gadget rentals, driving the engine
 * host frame by frame and reading the IronSource agent's record of shown placements. The first
 * test covers a reward that waits for an ad to become ready, an ad closed early, and a rental that
 * borrows loadout slot 0 and then returns it. The second test starts a second rental while one is
 * running and accepts the dialog that follows. Static inventory fields are reset through
 * reflection before each rental.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Meta
{
    public class M7_Tests : EngineTest
    {
        /// <summary>
        /// Static field lookup via reflection, public or not; null is the target because the field
        /// is static. GetField returns null for an unknown name, so a misspelt name throws here.
        /// </summary>
        static void SetStatic<T>(string field, object value) => typeof(T).GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

        /// <summary>
        /// The rental steps set 0.25 s frames, so the default 1/60 s is restored for later tests.
        /// </summary>
        public override void Dispose() { EngineHost.FrameDeltaTime = 1f / 60f; base.Dispose(); }

        [Fact]
        public void M7_RewardedAdsAndTenMinuteRentals()
        {
            QualityManager.memory = QualityManager.Memory.high; // low-memory devices get no ads
            LoginManager.wwwsInFlight = 0;
            var ads = Add<AdManager>();
            int done = 0;
            ads.SubscribeOnAdComplete(() => done++);
            // This is requested before any video is ready, so the completion callback is held back
            // until one is.
            ads.ShowRewardedAd(AdManager.AdKind.quest);
            // Thirty frames give the manager time to initialize; the callback must still be at
            // zero.
            EngineHost.Step(30);
            Assert.True(ads.IsInitialized);
            Assert.Equal(0, done); // no ad ready: the reward waits
            // Once a video is ready, the pending show goes through within a few frames and fires
            // the single subscribed callback.
            IronSource.Agent.TestMakeRewardedVideoReady();
            EngineHost.Step(5);
            Assert.Equal(1, done);
            // A quest ad is shown under the default placement.
            Assert.Equal(new[] { "DefaultRewardedVideo" }, IronSource.Agent.ShownPlacements);
            Assert.Null(IronSource.Agent.RewardedVideoServerParams); // cleared when closed
            // closed before the end: no reward, subscriptions cleared
            ads.SubscribeOnAdComplete(() => done++);
            IronSource.Agent.TestMakeRewardedVideoReady(false);
            // A match-kind static ad uses its own placement, which becomes the second entry in the
            // shown list.
            ads.ShowStaticRewardedAd(AdManager.AdKind.match);
            EngineHost.Step(5);
            // Still one: the early close gave no reward.
            Assert.Equal(1, done);
            Assert.Equal("static_ad_spot", IronSource.Agent.ShownPlacements[1]);

            // 10-minute gadget rental takes slot 0 of a full loadout, then gives it back
            SetStatic<InventoryManager>("isRenting", false);
            GadgetRecord a = new GadgetRecord { gadget = "g01001" }, b = new GadgetRecord { gadget = "g01002" }, c = new GadgetRecord { gadget = "g01003" };
            var rent = new GadgetRecord { gadget = "g02001" };
            SetStatic<InventoryManager>("currentGadgetLoadout", new[] { a, b, c });
            // The rental gadget replaces slot 0 of the three-slot loadout.
            ads.TryStartRentalTimer(AdManager.AdRewardType.GadgetRental, new EndOfMatchReward.Data { rentalGadget = rent });
            string tick = null;
            // The subscription receives the remaining time as a mm:ss string.
            ads.SubscribeAdTimerUpdate(s => tick = s);
            Assert.True(ads.RentalActive);
            Assert.Same(rent, InventoryManager.CurrentGadgetLoadout[0]);
            EngineHost.FrameDeltaTime = 0.25f;
            EngineHost.RunFor(30);
            // At 0.25 s per frame, 30 s of a 600 s rental leaves about 9:30, so the text starts
            // with "09:3".
            Assert.StartsWith("09:3", tick);
            // 30 + 571 = 601 s, just past the 600 s rental, so it has ended.
            EngineHost.RunFor(571);
            Assert.False(ads.RentalActive);
            Assert.Equal(AdManager.AdRewardType.None, ads.CurrentRentalType);
            Assert.Equal(new[] { a, b, c }, InventoryManager.CurrentGadgetLoadout);
        }

        [Fact]
        public void M7_ConfirmedRentalReplacesTheRunningOne()
        {
            var ads = Add<AdManager>();
            // Window stack and singletons are cleared so the dialog found below belongs to this
            // test's scene.
            WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleModalContent<DialogBox>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null;
            Add<GameStateManager>(); Add<LevelUpScreen>().gameObject.SetActive(false); // the scene's dialog and what closing it touches
            M2_Tests.Scene<ModalWindow>(m => Set(m, "bottomBar", M2_Tests.Scene<ModalBottomBar>())).gameObject.SetActive(false);
            var dialog = M2_Tests.Scene<DialogBox>();
            SetStatic<InventoryManager>("isRenting", false);
            GadgetRecord a = new GadgetRecord { gadget = "g01001" }, b = new GadgetRecord { gadget = "g01002" }, c = new GadgetRecord { gadget = "g01003" };
            GadgetRecord first = new GadgetRecord { gadget = "g02001" }, second = new GadgetRecord { gadget = "g02002" };
            SetStatic<InventoryManager>("currentGadgetLoadout", new[] { a, b, c });
            ads.TryStartRentalTimer(AdManager.AdRewardType.GadgetRental, new EndOfMatchReward.Data { rentalGadget = first });
            // Two frames let the first rental get going before the second is requested.
            EngineHost.Step(2);
            // A rental requested while one is running opens a confirmation dialog instead of
            // replacing it at once.
            ads.TryStartRentalTimer(AdManager.AdRewardType.GadgetRental, new EndOfMatchReward.Data { rentalGadget = second });
            Assert.True(dialog.isOpen);
            dialog.ExecuteOnAccept(); // the player cancels the running rental for the new one
            Assert.Same(second, InventoryManager.CurrentGadgetLoadout[0]);
            Assert.Equal(AdManager.AdRewardType.GadgetRental, ads.CurrentRentalType);
            EngineHost.FrameDeltaTime = 0.25f;
            // 601 s of 0.25 s frames covers the whole 600 s of the replacing rental.
            EngineHost.RunFor(601);
            Assert.False(ads.RentalActive);
            Assert.Equal(new[] { a, b, c }, InventoryManager.CurrentGadgetLoadout); // the own gadget is back
        }
    }
}
