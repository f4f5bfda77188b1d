/*
 * Checks two platform glue pieces under the engine host. For GameCenterAuth, the test resets the
 * shared AuthenticationData and reads it after Authenticate has had two frames. For
 * KochavaManager, Startup chooses the tracker's app GUID from the store region that
 * Application.identifier implies and from the platform, and the test then runs its delayed
 * cleanup. It also checks the app info built from AppStoreSettings.
 */
using System.Collections.Generic;
using AppStoresSupport;
using UnityEngine;
using Xunit;
using State = GameCenterSignatureData.GameCenterAuthState;

namespace Tests.EvviNexLib
{
    public class E7_Tests : EngineTest
    {
        [Fact]
        public void E7_GameCenterSignedOutGivesUserCanceled()
        {
            // AuthenticationData is reached through the class, so it is reset to default before
            // the checks.
            GameCenterAuth.AuthenticationData = default;
            Assert.False(GameCenterAuth.AuthenticateIfLoggedInAlreadyOnStartup());
            Assert.Equal(State.None, GameCenterAuth.AuthenticationData.AuthState);
            Assert.False(GameCenterAuth.AuthenticationData.IsInitialized);
            // Authenticate reports its outcome a couple of frames later; with nobody signed in it
            // fails with the cancel reason and no player id, and still marks the data initialized.
            GameCenterAuth.Authenticate();
            EngineHost.Step(2);
            var d = GameCenterAuth.AuthenticationData;
            Assert.Equal((State.Failed, "User canceled", ""), (d.AuthState, d.failureReason, d.playerID));
            Assert.True(d.IsInitialized);
        }

        [Fact]
        public void E7_KochavaStartsByStoreRegionAndXiaomiAppInfo()
        {
            var k = Add<KochavaManager>();
            k.appGUID_UnityEditor = "editor";
            k.kochavaPartnerName = "partner";
            k.appGuids = new List<KochavaAppGUID> {
                new KochavaAppGUID { Region = AppStoreRegion.PH, appGUID_Android = "ph-guid" },
                new KochavaAppGUID { Region = AppStoreRegion.NA, appGUID_Android = "" } };
            k.requestAttributionCallback = true;
            string attribution = null;
            k.attributionChangeEvent = new KochavaManager.AttributionChangeEvent();
            k.attributionChangeEvent.AddListener(a => attribution = a);
            // An identifier without the NA suffix selects the PH entry here.
            Application.identifier = "com.bellaren.playquirk";
            k.Startup();
            Assert.Equal("ph-guid", Kochava.Tracker.Config.AppGuid);
            Assert.Equal("partner", Kochava.Tracker.Config.PartnerName);
            Assert.True(Kochava.Tracker.IsInitialized);
            // The attribution JSON reaches the listener unchanged.
            Kochava.Tracker.AttributionHandler("{\"network\":\"x\"}");
            Assert.Equal("{\"network\":\"x\"}", attribution);
            Application.identifier = "com.bellaren.playquirkNA";
            k.Startup(); // NA entry has no Android GUID: the editor GUID stays
            Assert.Equal("editor", Kochava.Tracker.Config.AppGuid);
            EngineHost.Platform = RuntimePlatform.IPhonePlayer; k.appGuids[1].appGUID_iOS = "na-ios";
            k.Startup(); // an iOS build tracks under the iOS GUID
            Assert.Equal("na-ios", Kochava.Tracker.Config.AppGuid);

            // Cleanup is delayed: the tracker is still up after 9 s and gone by 10.5 s, by which
            // time the manager object has also been destroyed.
            k.UE_Cleanup();
            EngineHost.RunFor(9f);
            Assert.True(Kochava.Tracker.IsInitialized);
            EngineHost.RunFor(1.5f);
            Assert.False(Kochava.Tracker.IsInitialized);
            Assert.True(k == null);

            var settings = ScriptableObject.CreateInstance<AppStoreSettings>();
            settings.UnityClientID = "cid"; settings.XiaomiAppStoreSetting.AppID = "xm1"; settings.XiaomiAppStoreSetting.IsTestMode = true;
            // The app key, which is not set on the settings, comes back empty, and debug follows
            // IsTestMode.
            var info = settings.getAppInfo();
            Assert.Equal(("cid", "xm1", "", true), (info.clientId, info.appId, info.appKey, info.debug));
        }
    }
}
