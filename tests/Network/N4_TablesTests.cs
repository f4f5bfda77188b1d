/*
 * Checks that the token balances and the daily calendar position in the sign-in reply reach the
 * game. A local game server holds a player bound to a device id, with token counts and a seven-sku
 * calendar track. The test writes that device id to LoginManager's id file, builds the calendar
 * UI, and starts LoginManager and Firebase. It then waits for the token cache and for the calendar
 * to populate. When today is not yet claimed, it claims through the UI and checks the credits
 * added on the server.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Meta.M5_Tests;

namespace Tests.Network
{
    // The sign-in reply's FlatBuffers tables (PlayerTokens, DailyTracks) reaching the game through LoginManager.ApplyPlayerRecord.
    public class N4_TablesTests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();

        public N4_TablesTests() { Forget(); }
        public override void Dispose() { srv.Stop(); base.Dispose(); Forget(); Tests.Meta.M6_Tests.Clean(); }

        static void Forget()
        {
            // Beyond N3_Tests.Forget, resets the sign-in state: the Google account, token, user
            // and player records, admin flag, Firebase flags and the token and calendar
            // singletons, so each run signs in from scratch.
            N3_Tests.Forget(); NetworkManager.startMode = StartMode.overmap; Google.GoogleSignIn.DeviceAccount = null; Google.GoogleSignIn.SignedIn = false;
            LoginManager.token = null; LoginManager.user = default; LoginManager.player = null; LoginManager.isAdmin = false;
            u.BellaRenFirebase.remoteConfigInitialized = u.BellaRenFirebase.dependenciesChecked = false;
            TokenRecord.startupCache = null; LoginCalendar.instance = null; SingleWindow<OutpostMiniGameEndOfWeek>.instance = null; SingleMonoBehaviour<SaveLoadManager>.instance = null;
        }

        /// <summary>
        /// Reads the named field from the object held in the owner's _components field.
        /// </summary>
        static T Part<T>(object owner, string name) => Get<T>(Get<object>(owner, "_components"), name);

        [Theory]
        [InlineData(false)]
        [InlineData(true)]   // already claimed today: the same week and day, but the calendar is not shown again
        public void N4_SignInHandsTokensAndTheCalendarWeek(bool claimedToday)
        {
            // a returning device whose account holds tokens and is on day 10 of a 7-day calendar track (day 3 of the second week)
            var skus = Enumerable.Range(81, 7).ToArray(); GameServer.PlayerRec me;
            lock (srv.State)
            {
                // The identity key ends in the device id that is later written to
                // LoginManager.idPath, which ties this device to player Tok.
                me = srv.State.CreatePlayer("Tok"); srv.State.Identities["hash:tables-device"] = me.Ugid;
                me.Tokens[1] = 2; me.Tokens[3] = 1; me.Tokens[2] = 0; me.Fragments[2] = 4;   // silver: fragments only
                // Unclaimed: 9 claims, the last one yesterday, so today's is the tenth; claimed:
                // 10, the last one today. Either way position 10 on a 7-day track is day 10 − 7 =
                // 3.
                me.DailyClaims = claimedToday ? 10 : 9; me.LastDailyClaim = System.DateTime.UtcNow.AddDays(claimedToday ? 0 : -1).ToString("yyyy-MM-dd");
                // Sku k pays k − 50 credits, so skus 81 to 87 pay 31 to 37.
                foreach (var k in skus) srv.Skus[k] = JObject.Parse($"{{id:{k},prices:[],package:{{credit:{k - 50}}}}}");
                // Calendar track 4 lists the seven skus, one per day, in day order.
                srv.CalendarTracks["4"] = skus.Select(k => JObject.Parse($"{{skus:[{k}]}}")).ToList();
            }
            Directory.CreateDirectory(Application.persistentDataPath); File.WriteAllText(LoginManager.idPath, "tables-device");
            N4_Tests.Scene(); Add<SaveLoadManager>(); MarketplaceController.instance.marketplaceItemData = Wire(ScriptableObject.CreateInstance<MarketplaceItemData>());
            Ui<OutpostMiniGameEndOfWeek>(active: false);
            var rewardItem = Ui<LoginCalendarItemReward>(); EngineHost.MakePrefab(rewardItem.gameObject); var plus = EngineHost.MakePrefab(new GameObject("plus"));
            var days = Enumerable.Range(0, 7).Select(_ => Ui<LoginCalendarItem>(i => { Set(Get<object>(i, "_prefabs"), "rewardItem", rewardItem); Set(Get<object>(i, "_prefabs"), "plus", plus); })).ToArray();
            // The calendar starts inactive, with its seven day items wired into its _components.
            var calendar = Ui<LoginCalendar>(c => Set(Get<object>(c, "_components"), "loginCalendarItems", days), active: false);

            Add<LoginManager>(); u.BellaRenFirebase.InitializeFirebase();
            Assert.True(N1_Tests.Wait(() => LoginManager.ugid == me.Ugid && TokenRecord.startupCache != null));
            Assert.Equal(new[] { (1, 2, 0), (2, 0, 4), (3, 1, 0) }, TokenRecord.startupCache.Select(t => (t.token, t.quantity, t.fragments)));

            // the week arrives once the store's skus have loaded: day 3 is today's, days 1-2 shown, the ad bonus hidden (none for the day)
            Assert.True(N1_Tests.Wait(() => Get<bool>(calendar, "_populated")));
            // Day 3 of the track is sku 81 + 2 = 83, which pays 83 − 50 = 33: the label checked
            // below and the credit added on claim.
            Assert.Equal((4, 3, 83), (Get<int>(calendar, "_track"), Get<int>(calendar, "_serverPosition"), Get<int>(calendar, "_selection")));
            Assert.Equal(new[] { true, true, false, false, false, false, false }, days.Select(d => Part<GameObject>(d, "rewardContainer").activeSelf));
            Assert.Equal("33", Part<TextMeshProUGUI>(Part<System.Collections.Generic.List<LoginCalendarItemReward>>(days[2], "baseRewards")[0], "labelText").text);
            Assert.False(Part<GameObject>(calendar, "bonusButton").activeSelf);
            // TryShow reports whether the calendar opens, which happens only while today is
            // unclaimed; the claimed case ends here.
            Assert.Equal(!claimedToday, calendar.TryShow());
            if (claimedToday) return;
            long credits; lock (srv.State) credits = me.Credits;
            calendar.UE_Claim();                                                      // the server takes the offered sku as today's
            // Claiming raises the server's count from 9 to 10 and then adds the 33 credits of sku
            // 83.
            Assert.True(N1_Tests.Wait(() => { lock (srv.State) return me.DailyClaims == 10; }));
            lock (srv.State) Assert.Equal(credits + 33, me.Credits);
        }
    }
}
