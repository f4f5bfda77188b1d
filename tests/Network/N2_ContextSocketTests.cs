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

        // Nothing listens yet: the socket waits 2 s after the first failed connect, then finds the server and pings.
        [Fact]
        public void N2_SocketBacksOffUntilTheServerIsUp()
        {
            GameServer.PlayerRec me; lock (srv.State) LoginManager.SetToken(srv.State.NewToken(me = srv.State.CreatePlayer()), true);
            ContextServer.globalMessageHandlers.Clear(); ContextServer.inFlight.Clear();
            bool greeted = false; ContextServer.RegisterGlobalMessageHandler(r => greeted |= r.BodyType == Response.PlayerLogin);
            int live = Server.contextPort; var gone = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0); gone.Start();
            Server.contextPort = ((System.Net.IPEndPoint)gone.LocalEndpoint).Port; gone.Stop();   // a port nobody listens on
            var start = System.DateTime.UtcNow;
            Add<SocketManager>(); UnityEngine.EngineHost.Step();               // its Start opens the socket
            System.Threading.Thread.Sleep(500); Server.contextPort = live;   // the server is up
            Assert.True(N1_Tests.Wait(() => greeted, 10000));
            Assert.InRange((System.DateTime.UtcNow - start).TotalSeconds, 2, 6);
            Assert.True(N1_Tests.Wait(() => { lock (srv.State) return srv.State.ContextLog.Any(l => l.ugid == me.Ugid && l.kind == "Ping"); }));   // then the first ping
        }

        // The app resumes while the socket waits to retry a failed connect: the waiting thread goes on, no second one starts.
        [Fact]
        public void N2_ResumeDuringBackOffKeepsOneSocketThread()
        {
            int live = Server.contextPort; var gone = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0); gone.Start();
            Server.contextPort = ((System.Net.IPEndPoint)gone.LocalEndpoint).Port; gone.Stop();   // a port nobody listens on
            Add<SocketManager>(); UnityEngine.EngineHost.Step();               // its Start opens the socket
            System.Threading.Thread.Sleep(500); SocketManager.UnPause();       // the first connect failed; the thread waits 2 s
            Assert.Equal(1, SocketThreads());
            Server.contextPort = live;
        }
    }
}
