using System.Collections.Generic;
using System.Linq;
using Daldatec;
using u;
using Xunit;

namespace Tests.Network
{
    public class N2_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();

        public override void Dispose() { SocketManager.Shutdown(); srv.Stop(); ContextServer.globalMessageHandlers.Clear(); ContextServer.inFlight.Clear(); base.Dispose(); }

        [Fact]
        public void N2_ContextSocketLoginRequestsAndPushes()
        {
            GameServer.PlayerRec me, friend;
            lock (srv.State) { me = srv.State.CreatePlayer(); friend = srv.State.CreatePlayer(); LoginManager.SetToken(srv.State.NewToken(me), true); }
            ContextServer.globalMessageHandlers.Clear(); ContextServer.inFlight.Clear();
            var pushed = new List<Response>(); int acks = 0;
            ContextServer.RegisterGlobalMessageHandler(r => pushed.Add(r.BodyType));
            Add<SocketManager>();                                     // its Start opens the socket
            Assert.True(N1_Tests.Wait(() => pushed.Contains(Response.PlayerLogin)));   // the token went first, the server greeted

            ContextServer.SendRequestMessageTest("hello", (uint)friend.Ugid, r => { Assert.Equal(Response.Basic, r.BodyType); acks++; });
            Assert.True(N1_Tests.Wait(() => acks == 2));               // two tags, one handler each, each used once
            Assert.Empty(ContextServer.inFlight);
            srv.PushAdReward(me.Ugid, default);
            Assert.True(N1_Tests.Wait(() => pushed.Contains(Response.PlayerAdReward)));
            List<string> Log() { lock (srv.State) return srv.State.ContextLog.Where(l => l.ugid == me.Ugid).Select(l => l.kind).ToList(); }
            Assert.Contains("message", Log()); Assert.Contains("metric", Log());
            Assert.DoesNotContain(Response.Basic, pushed);             // tagged replies never reach the global handlers
        }
    }
}
