using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Meta
{
    public class M4_VisitorProxyTests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly (StartMode, int, ServerPlayer) where = (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player);
        public override void Dispose()
        {
            u.BellaRenChat.RemoveAllProxies(); u.BellaRenChat.MightChangeCommons(); u.BellaRenChat.maleProxyPrefab = u.BellaRenChat.femaleProxyPrefab = null;
            (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player) = where; u.BellaRenFirebase.Shutdown(); Photon.Pun.PhotonNetwork.Disconnect(); // as the chat tests leave the room
            u.SocialServer.isInitialized = false; u.SocketManager.Shutdown(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); srv.Stop(); base.Dispose();
        }

        [Fact]
        public void M4_AvatarProxiesShowCommonsVisitors()
        {
            SyncContext.Install(); // as the boot scene's loader does on the main thread
            GameServer.PlayerRec me, bob; lock (srv.State) { me = srv.State.CreatePlayer("Ada"); bob = srv.State.CreatePlayer("Bob"); }
            Tests.Social.S1_Tests.BuildChat(srv, me, 1); // instance 1: the Commons outpost
            SingleWindow<ModalWindow>.instance = null; M2_Tests.Scene<ModalWindow>(m => Set(m, "bottomBar", M2_Tests.Scene<ModalBottomBar>())).gameObject.SetActive(false);
            SingleModalContent<DialogBox>.instance = null; var dialog = M2_Tests.Scene<DialogBox>();
            GameObject proxyPrefab = null; // the pool's proxy prefab: an avatar with its texture atlas
            EngineHost.Build(() => { proxyPrefab = new GameObject("proxy"); proxyPrefab.AddComponent<PlayerAvatar>().meshes = new List<SkinnedMeshRenderer>(); proxyPrefab.AddComponent<AtlasAvatarTextures>(); proxyPrefab.AddComponent<AvatarProxy>(); EngineHost.MakePrefab(proxyPrefab); });
            u.BellaRenChat.maleProxyPrefab = u.BellaRenChat.femaleProxyPrefab = proxyPrefab;
            Tests.Social.S1_Tests.EnterCommons(me);
            NetworkManager.startMode = StartMode.none; // in the commons outpost
            var db = u.BellaRenFirebase.database;
            void Here(GameServer.PlayerRec p, StartMode mode) => db.GetReference($"players/{p.Ugid}/info").SetValueAsync(new Dictionary<string, object> { { "n", p.Name }, { "m", (int)mode }, { "x", 3f } });
            Here(bob, StartMode.personalDaldatec); Here(me, StartMode.none);
            EngineHost.RunFor(4.5f); // the chat registers for the commons' presence list
            db.GetReference($"o/1/{me.Ugid}").SetValueAsync(1); // one's own entry makes no proxy
            db.GetReference($"o/1/{bob.Ugid}").SetValueAsync(1);
            Assert.True(EngineHost.RunUntil(() => u.BellaRenChat.proxies.Count == 1, 300));
            var proxy = u.BellaRenChat.GetProxy(bob.Ugid);
            Assert.Equal(("Bob", 3f), (proxy.info.name, proxy.transform.position.x));
            // tapping him offers to join him in his home base
            proxy.Triggered();
            Assert.True(dialog.isOpen);
            Assert.Equal("Would you like to join Bob in their Home Base?", Get<TMPro.TextMeshProUGUI>(dialog, "messageField").text);
            // he leaves the commons: his entry goes and so does his proxy
            db.GetReference($"o/1/{bob.Ugid}").RemoveValueAsync();
            Assert.True(EngineHost.RunUntil(() => u.BellaRenChat.proxies.Count == 0 && !proxy, 60));
        }
    }
}
