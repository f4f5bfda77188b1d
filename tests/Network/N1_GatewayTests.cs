/*
 * Runs integration tests of the HTTP gateway against a local game server started for each test:
 * typed JSON requests, player-record fetch and refresh, error callbacks, and retries when an
 * endpoint is missing or nothing answers. The constructor creates a player with credits, crystals
 * and an appearance, logs in with that player's token and adds the u.Server component. Dispose
 * stops the server. Wait steps engine frames and sleeps until a condition holds or time runs out,
 * since replies come in real time while frames do not.
 */
using System.Collections.Generic;
using Daldatec;
using UnityEngine;
using Xunit;

namespace Tests.Network
{
    public class N1_Tests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly GameServer.PlayerRec me;

        public N1_Tests()
        {
            StatisticsManager.tokenIsClosed = false;
            // Server state is locked while the player is set up. The appearance gives the same
            // eleven ids to each of its four id arrays.
            lock (srv.State) { me = srv.State.CreatePlayer("Ada"); me.Credits = 70; me.Crystals = 5; var a = "[1,2,3,4,5,6,7,8,9,10,11]";
                me.Appearance = $"{{\"bodyType\":1,\"itemIDs\":{a},\"altIDs\":{a},\"primaryDyeIDs\":{a},\"teamDyeIDs\":{a}}}"; LoginManager.SetToken(srv.State.NewToken(me), true); }
            Add<u.Server>();
        }

        // Frames run instantly; the server answers in real time.
        internal static bool Wait(System.Func<bool> c, int ms = 8000) { var end = System.DateTime.UtcNow.AddMilliseconds(ms); while (!c() && System.DateTime.UtcNow < end) { EngineHost.Step(1); System.Threading.Thread.Sleep(5); } return c(); }

        public override void Dispose() { srv.Stop(); base.Dispose(); }

        [Fact]
        public void N1_GatewayRequestsAndRefreshPlayer()
        {
            // Registers the currency assets before the wallet component is added.
            Tests.Meta.M6_Tests.ResetCatalog();
            Add<MarketplaceController>();                               // the scene's wallet
            // Kept inactive so the private _components object can be built through reflection and
            // given a portrait image before the widget starts.
            var go = new GameObject("Profile"); go.SetActive(false);   // the scene's profile widget with its portrait image
            var w = go.AddComponent<PersonalProfileWidget>();
            var parts = System.Activator.CreateInstance(typeof(PersonalProfileWidget).GetField("_components", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true);
            Set(parts, "image", new GameObject("Portrait").AddComponent<UnityEngine.UI.Image>()); Set(w, "_components", parts); go.SetActive(true);
            string name = null; ErrorMap err = null; int fbCode = 0; bool refreshed = false;
            u.Server.Send<RandomUsernameResponse>("random/name", r => name = r.name);
            u.Server.Send<RandomUsernameResponse>("no/such/endpoint", _ => { }, e => err = e);
            // The refresh runs only after a successful fetch, and the flag is set after it.
            u.Server.GetPlayerRecord(me.Ugid, http => { u.Server.RefreshPlayer(http); refreshed = true; });
            // An unknown ugid reaches the failure callback with code 400.
            u.Server.GetPlayerRecord(999999, _ => { }, (c, _) => fbCode = c);
            Assert.True(Wait(() => name != null && err != null && refreshed && fbCode != 0));
            Assert.False(string.IsNullOrEmpty(name));
            Assert.Equal(400, fbCode);
            // After the refresh the logged-in player matches the created one, with 70 credits.
            Assert.Equal(me.Ugid, LoginManager.player.ugid);
            Assert.Equal(70, LoginManager.player.credits);
            Assert.True(err.ContainsKey("endpoint"));
        }

        // Not found with no handler to tell (JSON and FlatBuffers requests): tried four times 2 s apart, then the player is told.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void N1_NotFoundIsRetriedThenReportedToThePlayer(bool fb)
        {
            // Time.time is read before the request so the retry wait can be measured.
            var dialog = N4_Tests.Dialog(); float start = Time.time; bool ok = false;
            if (fb) u.Server.Get("no/such/endpoint", _ => ok = true, null, u.ServerFlags.player);
            else u.Server.Send<RandomUsernameResponse>("no/such/endpoint", _ => ok = true);
            Assert.True(Wait(() => N4_Tests.Text(dialog) != null, 20000));
            Assert.InRange(Time.time - start, 6f, 7.5f);                // three waits before the fourth and last try
            Assert.StartsWith("Lost connection", N4_Tests.Text(dialog));
            Assert.False(ok);
        }

        [Fact]
        public void N1_NoReplyRetriesWithoutHandlerButReportsWithOne()
        {
            var live = UnityEngine.Networking.UnityWebRequest.HostRedirect;
            // Port 1 on loopback refuses connections, so no reply comes back.
            UnityEngine.Networking.UnityWebRequest.HostRedirect = "http://127.0.0.1:1";   // nothing listens: no bytes back
            // Reset so the wait below sees the in-flight count fall to zero once both requests
            // settle.
            LoginManager.wwwsInFlight = 0;
            string name = null; ErrorMap err = null;
            // The first request has no error handler and is retried; the second has one and gets
            // an empty map.
            u.Server.Send<RandomUsernameResponse>("random/name", r => name = r.name);
            u.Server.Send<RandomUsernameResponse>("random/name", _ => { }, e => err = e);
            Assert.True(Wait(() => err != null && LoginManager.wwwsInFlight == 0));
            Assert.Empty(err);                                     // handed over at once, empty map
            UnityEngine.Networking.UnityWebRequest.HostRedirect = live;   // the server is back before the next try
            Assert.True(Wait(() => name != null));
        }
    }
}
