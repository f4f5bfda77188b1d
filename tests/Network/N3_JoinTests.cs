/*
 * Runs the joining side of a match against a local game server and a Photon room made through
 * PhotonServer. The constructor signs a player in and clears the static state other tests leave
 * behind, and Dispose tears the connection, Firebase and the server down again. The single test
 * stores a level on the server and opens a room for it whose match already runs, with a host
 * inside. It then drives the client from level selection into that room and checks which RPCs
 * reach the host and how the host's changes reach the client. Finally it checks that a dropped
 * connection ends back in the same room.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Tests.Network
{
    // The joining client's side: another player hosts the room (its master), the local player comes in later, loses the connection and rejoins.
    public class N3_JoinTests : EngineTest
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test starts its own server, and Dispose
        /// stops it.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        Player host;

        public N3_JoinTests()
        {
            GameServer.PlayerRec me;
            // Creates the local player on the server and hands its token to LoginManager; each
            // access to srv.State in this file happens under this lock.
            lock (srv.State) { me = srv.State.CreatePlayer("Ada"); LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() }; LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = "Ada", meta = new ServerPlayer.Meta(), states = new int[0], matches = 3 };
            // Resets what earlier tests may leave behind: the singletons through N3_Tests.Forget,
            // any live connection, solo play, the character and the game state, which the test
            // later expects to move from earlyMenus to destruction.
            N3_Tests.Forget(); PhotonNetwork.Disconnect(); NetworkManager.soloPlay = false; GameStateManager.gameState = GameState.earlyMenus; GameStateManager.isRestarting = false; LoginManager.character = default;
            SaveLoadManager.levelRecordCache = null; SaveLoadManager.remoteLevelData = null; SaveLoadManager.gizmoCacheDirty = false; PlayerOrAi.all.Clear(); u.VoxelLevel.voxels = new VoxelData[0];
            // Firebase is initialised after the statics are reset, and the local Photon player
            // carries the same ugid as the server's record.
            u.BellaRenFirebase.InitializeFirebase(); PhotonNetwork.LocalPlayer.SetUGID(me.Ugid);
        }

        public override void Dispose()
        {
            // Aborts any pending connect before the host leaves and the client disconnects, and
            // stops the server before base.Dispose; N3_Tests.Forget runs last so the next test
            // starts without this scene's singletons.
            NetworkManager.AbortPhotonConnect(); PhotonServer.RemovePlayer(host); PhotonNetwork.Disconnect(); u.BellaRenFirebase.Shutdown(); Team.markerVoxels = new TeamMarkerVoxel[0];
            NetworkManager.SetStartMode(StartMode.overmap); GameStateManager.gameState = GameState.earlyMenus; srv.Stop(); base.Dispose(); N3_Tests.Forget();
        }

        [Fact]
        public void N3_JoinerFollowsTheHostsRoomIntoItsMatch()
        {
            var build = new GameObject("build");                                 // the host's level on the server: two team flags
            // Two team-marker flags at x 0 and x 40; they become the level's voxels once the
            // archive is read back below.
            for (int i = 0; i < 2; i++) { var v = new GameObject("flag").AddComponent<VoxelData>(); v.voxelType = VoxelType.teamMarker; v.transform.SetParent(build.transform); v.transform.position = new Vector3(i * 40, 1, 0); }
            System.IO.Directory.CreateDirectory(FileLocations.levelPath);
            // The archive is written to disk under the level's name and the scene object is then
            // destroyed; the conversion reads the archive back by name to get the voxel bytes the
            // server stores.
            GameArchive.SaveArchive(FileLocations.LevelNameToFilePath("Arena"), new byte[0], build, new u.UGWMeta { spanX = 100, height = 60 }); Object.Destroy(build);
            GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode("Arena", out _, out var voxels, out _);
            int level;
            // Registers the level under a fresh id owned by a second server player, so the local
            // player is not its owner; the same id names the Photon room through
            // IntToNormalInstance.
            lock (srv.State) { var owner = srv.State.CreatePlayer("Host"); level = srv.State.NextId(); srv.State.Levels[level] = new GameServer.LevelRec { Id = level, Owner = owner.Ugid, Title = "Arena", Kind = "arena", Voxels = srv.State.SaveFile(voxels, "uga"), CreatedAt = GameServer.State.Now() }; }
            var room = PhotonServer.CreateRoom(NetworkManager.IntToNormalInstance(level), new RoomOptions { MaxPlayers = 8, CustomRoomProperties = new Hashtable   // as the host made and then set it: its match runs
                { ["n"] = "Arena", ["u"] = level, ["m"] = (byte)GameMode.death_match, ["s"] = (byte)GameState.destruction } });
            // The host is in the room before the local client arrives, which is why the local
            // player is asserted below not to be the master client.
            host = PhotonServer.AddPlayer("Host", room);

            Tests.Gameplay.G1_Tests.Scene();
            var intro = Tests.Gameplay.G1_Tests.Window<PregameMultiplayer>(); N3_Tests.Ui(typeof(NUXManager)); InventoryManager.GadgetRecordCache = new GadgetRecord[0]; InventoryManager.GizmoRecordCache = new GizmoRecord[0];
            Set(intro, "gameModes", Enumerable.Range(0, 6).Select(i => new GameObject("mode").AddComponent<UnityEngine.UI.Image>()).ToArray());   // its six mode badges
            Tests.Gameplay.G1_Tests.Path(PhotonNetwork.DefaultPool.ResourceCache["PlayerCharacterFemale"].transform, "InvulnBuffFX");
            Add<LoginManager>().enabled = false; PhotonNetwork.PrefabPool = PhotonNetwork.DefaultPool;
            NetworkManager.SetStartMode(StartMode.menuToLevel);                  // the player opens the level from the commons
            Assert.True(SaveLoadManager.instance.SelectLevel(new LevelRef("Arena", level), true, false));   // as the sign-in hands it on
            // Built inactive so the PhotonView's ViewID is set before NetworkManager's Awake runs;
            // view 1 is the one the host's RPCs target below.
            var go = new GameObject("NetworkManager"); go.SetActive(false); go.AddComponent<PhotonView>().ViewID = 1; var nm = go.AddComponent<NetworkManager>(); go.SetActive(true);   // the scene's, with its view
            Assert.True(N1_Tests.Wait(() => GameStateManager.isStateDestruction));
            Assert.Equal(room, PhotonNetwork.CurrentRoom);
            Assert.False(PhotonNetwork.IsMasterClient);
            Assert.True(StatisticsManager.playerJoinedInProgress);
            Assert.Equal(GameMode.death_match, ScoreManager.gameMode);           // the host's mode
            // The whole sequence is compared, so an extra, missing or reordered RPC to the host
            // fails the assertion.
            Assert.Equal(new[] { "RpcHostJoinedDestruction", "RpcCheckMatchFlowStart" }, PhotonServer.Sent.Where(s => s.to == host).Select(s => s.method));   // asked the host for the match so far, then to start my match flow
            Assert.True(intro.isActiveAndEnabled);                                // the match intro, not the lobby

            // The host pushes one team marker at (20, 1, 20) through the NetworkManager's view;
            // two engine steps later a VoxelData must stand at exactly that position.
            PhotonServer.SendRpc(host, nm.photonView, "RpcBulkUpdateVoxelStatus", new short[] { (short)VoxelType.teamMarker }, new[] { new Vector3(20, 1, 20) });
            EngineHost.Step(2);
            Assert.Contains(Object.FindObjectsOfType<VoxelData>(), v => v.transform.position == new Vector3(20, 1, 20));
            room.SetGameMode(GameMode.capture_the_flag);                                  // the host changes the room's mode
            EngineHost.Step(2);
            Assert.Equal(GameMode.capture_the_flag, ScoreManager.gameMode);

            var before = PlayerCharacter.localInstance;
            PhotonServer.DropConnection();                                       // the connection drops mid-match: back into the same room
            // Waits until the client is back in a room with a live PlayerCharacter;
            // ReferenceEquals compares object identity, so the wait only ends once a different
            // character object has replaced the old one.
            Assert.True(N1_Tests.Wait(() => PhotonNetwork.InRoom && PlayerCharacter.localInstance != null && !ReferenceEquals(PlayerCharacter.localInstance, before)));
            Assert.Equal(room, PhotonNetwork.CurrentRoom);
            // Besides being back in the same room, the recovery flag must have cleared, and the
            // local client must still not be master.
            Assert.False(NetworkManager.isRecoveringFromLostPhoton || PhotonNetwork.IsMasterClient);
            Assert.True(GameStateManager.isStateDestruction);
        }
    }
}
