/*
 * Checks the inspector's edit button. A gizmo is saved on a local game server and loaded into the
 * inventory cache. Pressing edit points NetworkManager at that gizmo. Once remote config is marked
 * ready and login is in place, the level is left and the session restarts in construction of that
 * gizmo. Dispose puts back the statics the restart and sign-in change, so later tests do not start
 * in gizmo mode.
 */
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;
using W = Tests.Network.N1_Tests;

namespace Tests.Gameplay
{
    public class G9_EditTests : EngineTest
    {
        public override void Dispose()
        {
            Meta.M6_Tests.Clean(); Tests.Network.N3_Tests.Forget(); Photon.Pun.PhotonNetwork.Disconnect(); u.BellaRenFirebase.remoteConfigInitialized = false; GameStateManager.isRestarting = false; GameStateManager.gameState = GameState.earlyMenus;
            LoginManager.user = default; LoginManager.player = null; InventoryManager.GizmoRecordCache = null; SaveLoadManager.active = null; NetworkManager.SetStartMode(StartMode.overmap); ScoreManager.gameMode = GameMode.destruction;
            base.Dispose();
        }

        [Fact]
        public void G9_EditButtonTakesTheSavedGizmoToItsBuild()
        {
            var srv = GameServer.Server.Start();
            try
            {
                G8_TravelTests.Exits(); MetaOf(VoxelType.blockRed, 5); Prefabs(VoxelType.blockRed); G9_Tests.GizmoData();
                GameServer.PlayerRec me;
                // A one-block red object is archived as gizmo 77's data and then destroyed. Only
                // the archive is left on the server.
                var racer = new GameObject("racer", typeof(VoxelData)); racer.GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
                lock (srv.State)
                {
                    me = srv.State.CreatePlayer("Maker"); LoginManager.SetToken(srv.State.NewToken(me), true);
                    srv.State.Gizmos[77] = new GameServer.GizmoRec { Id = 77, Owner = me.Ugid, Title = "Racer", Data = srv.State.SaveFile(GameArchive.SaveArchive(racer, null), "uga") };
                }
                Object.DestroyImmediate(racer);
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() };
                LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = "Maker", meta = new ServerPlayer.Meta(), states = new[] { (int)PlayerState.SavedGizmo } };
                
                // The cache is nulled before loading, so the Wait below only passes once the
                // server's records have arrived.
                InventoryManager.GizmoRecordCache = null; SaveLoadManager.instance.LoadGizmosFromServerCoroutine(null);
                Assert.True(W.Wait(() => InventoryManager.GizmoRecordCache != null));
                // The HUD and the windows that its badges and terminals query are created before
                // the button is pressed.
                var inspector = G9_InspectorTests.Hud(); PersistantSingletonMonobehaviour<NUXManager>.instance = null; Network.N3_Tests.Ui(typeof(PlayTerminal), typeof(NUXManager), typeof(MatchQueue)); SingleWindow<QuestView>.instance = null; Meta.M5_Tests.Ui<QuestView>(active: false); // (the HUD's quest badge asks it)
                NetworkManager.SetStartMode(StartMode.preLobby); GameStateManager.gameState = GameState.destruction; InventoryManager.CurrentGizmoIndex = -1;
                inspector.UE_BuildCurrentSelectedGizmo(); // the edit button
                // The button records gizmo 77 as the build target before any restart happens.
                Assert.Equal(77, NetworkManager.MenuToGizmoRef.id);
                // Errors are collected before the restart is allowed to go ahead, so those logged
                // while it runs are checked below.
                var errs = Errors();
                u.BellaRenFirebase.remoteConfigInitialized = true; Add<LoginManager>().enabled = false; Photon.Pun.PhotonNetwork.PrefabPool = Photon.Pun.PhotonNetwork.DefaultPool; // signed in: its start-up is over
                // The restart waits for these flags. Once they are set, the test polls until
                // construction is entered.
                Assert.True(W.Wait(() => GameStateManager.isStateConstruction)); // the level is left and the session restarts in the gizmo's build
                Assert.Equal((StartMode.menuToGizmo, false, true), (NetworkManager.startMode, GameStateManager.isRestarting, SaveLoadManager.isLevelGizmo));
                Assert.Equal((GameMode.gizmo, 77), (ScoreManager.gameMode, SaveLoadManager.active.id));
                Assert.NotNull(SaveLoadManager.remoteLevelData); // its saved blocks, downloaded for the build (whose HUD and palettes belong to the build scene, not set up here)
                // Without a multiline option, ^ anchors at the start of the message, so only
                // messages whose first line names one of these classes count. Errors from
                // SetGameState are excused.
                Assert.DoesNotContain(errs, e => System.Text.RegularExpressions.Regex.IsMatch(e, @"^[^\n]*?\bat (GameStateManager|NetworkManager|LoginManager|SaveLoadManager|GizmoInspector)\.") && !e.Contains("GameStateManager.SetGameState")); // (the build scene's palette, which entering construction opens, and the hub's unwired windows aside)
            }
            finally { srv.Stop(); }
        }
    }
}
