/*
 * Tests that blocks placed in a level send the player elsewhere. Portal blocks restart the session
 * toward the commons, game-mode portals queue a match, the token kiosk opens the vending window,
 * and the settings kiosk leaves for avatar customization. A local game server backs the sign-in,
 * and Dispose stops it and puts back the static state that the travel paths change. Exits builds
 * the scene before each journey, and Left checks that the level was left and then halts the
 * pending restart. Each journey therefore runs between an Exits call and a Left call.
 */
using EvviNex.TRoutines;
using UnityEngine;
using Xunit;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.Gameplay
{
    public class G8_TravelTests : EngineTest
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own server, and
        /// Dispose stops it.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose()
        {
            srv.Stop();
            // These statics are changed by portals, kiosks and the match queue. They are reset so
            // that the next test starts from the menus with the commons unset and the overmap
            // start mode.
            GameStateManager.isRestarting = false; GameStateManager.gameState = GameState.earlyMenus; NetworkManager.commonsInstance = -1; NetworkManager.SetStartMode(StartMode.overmap);
            // The flag is private and static, so reflection clears it. This way the match queued
            // by the race portal is not seen as still running by a later test.
            typeof(NetworkManager).GetField("isMatchCoroutineRunning", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
            Tests.Network.N3_Tests.Forget(); Photon.Pun.PhotonNetwork.Disconnect(); WindowManager.stack.Clear(); SingleWindow<VendingMachineMenu>.instance = null; LoginManager.player = null;
            base.Dispose();
        }

        // The level's scene (G1's), with the mailbox and profile the commons refreshes on arrival.
        internal static void Exits()
        {
            Tests.Network.N3_Tests.Forget(); GameStateManager.isRestarting = false; Tests.Social.S6_Tests.BuildMailbox();
            G1_Tests.Scene();
            Add<NetworkManager>().enabled = false; // in its room already: its connect loop stays off
            // The profile view is added to an inactive object, so Unity holds back its Awake. Only
            // the fields that the commons touches on arrival are filled in.
            var off = new GameObject("profile"); off.SetActive(false);
            (SingleWindow<PersonalProfileView>.instance = off.AddComponent<PersonalProfileView>()).achievementView = M5.Ui<AchievementView>();
        }

        // The level is left for the next start mode (the restart itself waits for remote config).
        internal static void Left(StartMode next)
        {
            // Errors are collected before stepping, so anything logged during the four frames of
            // the exit shows up in the list.
            var errs = G11_Tests.Errors();
            EngineHost.Step(4);
            // The pattern only matches stack frames of the managers that drive the exit. Errors
            // thrown elsewhere are let through.
            Assert.DoesNotContain(errs, e => System.Text.RegularExpressions.Regex.IsMatch(e, "at (GameStateManager|NetworkManager|LoginManager|SaveLoadManager|UIManager)\\.")); // (unwired windows of the scene aside)
            Assert.Equal(next, NetworkManager.startMode);
            Assert.Null(SaveLoadManager.active); // the level is let go
            Assert.True(GameStateManager.isRestarting);
            // Stopping the exit routine and clearing the flag means the restart never runs. The
            // next Exits call then starts from a level that is not restarting.
            Get<TRoutine>(GameStateManager.instance, "exitToLevelTRoutine").Stop(); GameStateManager.isRestarting = false;
        }

        /// <summary>
        /// The component is added while its object is inactive. Its voxelType is therefore already
        /// set when activation runs its Awake and OnEnable.
        /// </summary>
        static T Block<T>(VoxelType t) where T : VoxelData { var go = new GameObject(t.ToString()); go.SetActive(false); var b = go.AddComponent<T>(); b.voxelType = t; go.SetActive(true); return b; }

        [Fact]
        public void G8_PortalAndKioskBlocksLeadToOtherModesAndWindows()
        {
            // A fresh player is created and given a token while the server state's lock is held.
            // The client's user record carries the same ugid.
            lock (srv.State) { var me = srv.State.CreatePlayer("Traveller"); LoginManager.SetToken(srv.State.NewToken(me), true); LoginManager.user = new UserRecord { ugid = me.Ugid }; }
            Exits();
            // All three block types get indestructible, kinematic metadata, so the blocks can be
            // placed without breaking.
            foreach (var t in new[] { VoxelType.blockRed, VoxelType.tokenKiosk, VoxelType.settingsKiosk }) G8_Tests.Meta(t, true, u.VoxelDynamics.kinematic);
            NetworkManager.SetStartMode(StartMode.preLobby); NetworkManager.commonsInstance = UGen.LobbyId(OvermapOutpostType.Movement); // in the speedway
            LoginManager.player = null; // every portal is open
            var outposts = ScriptableObject.CreateInstance<OutpostDataCollection>();
            // Each outpost asset has its private type and name set by reflection. Their order in
            // the collection is Backyard, Commons, Speedway.
            OutpostData D(OvermapOutpostType t, string n) { var d = ScriptableObject.CreateInstance<OutpostData>(); Set(d, "type", t); Set(d, "name", n); return d; }
            Set(outposts, "collection", new[] { D(OvermapOutpostType.PVP_1, "Backyard"), D(OvermapOutpostType.Commons, "Commons"), D(OvermapOutpostType.Movement, "Speedway") });
            typeof(u.BellaRenChat).GetField("commonsDataNames", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(null, null);
            SingleMonoBehaviour<DataCollectionManager>.instance = null; Set(Add<DataCollectionManager>(), "outpostDataCollection", outposts);
            var portal = Block<OutpostPortalBlock>(VoxelType.blockRed);
            var label = new GameObject("Label").AddComponent<TMPro.TextMeshPro>(); Set(portal, "outpostPortalTexts", new[] { label });
            // Calling ModeChanged with construction as the old state, while the game is in
            // destruction, is the switch that writes the portal's label.
            GameStateManager.gameState = GameState.destruction; portal.ModeChanged(GameState.construction);
            Assert.Equal("Commons", label.text); // outside the commons every portal leads there
            GameStateManager.gameState = GameState.construction;
            // While building, Grabbed returns null and starts nothing.
            Assert.Null(portal.Grabbed());
            Assert.False(GameStateManager.isRestarting); // no travel while building
            GameStateManager.gameState = GameState.destruction;
            // With a level active and the game in destruction, grabbing the portal travels, and
            // the commons instance becomes 1.
            SaveLoadManager.active = new LevelRef("lobby2", 0); portal.Grabbed();
            Assert.Equal(1, NetworkManager.commonsInstance); // back to the commons
            Left(StartMode.preLobby);

            // game-mode portals name the modes in order; the race one queues for a race and launches it
            Exits(); GameStateManager.gameState = GameState.destruction; NetworkManager.SetStartMode(StartMode.preLobby);
            // The singletons are nulled first, so the windows that Ui creates register as the new
            // instances.
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; Tests.Network.N3_Tests.Ui(typeof(PlayTerminal), typeof(NUXManager), typeof(MatchQueue));
            SingleMonoBehaviour<NPCManager>.instance = null; Tests.Network.N3_Tests.Ui(typeof(NPCManager)); LoginManager.player = new ServerPlayer { meta = new ServerPlayer.Meta(), states = new int[0] };
            // Three game-mode portals are made one after another. Each gets its own label and
            // enters destruction, so their texts come out in creation order.
            var modes = System.Array.ConvertAll(new int[3], _ => { var m = Block<GameModePortalBlock>(VoxelType.blockRed); Set(m, "gameModePortalTexts", new[] { new GameObject("t").AddComponent<TMPro.TextMeshPro>() }); m.ModeChanged(GameState.construction); return m; });
            Assert.Equal(new[] { "BattleGround", "Playground", "Race" }, System.Array.ConvertAll(modes, m => Get<TMPro.TextMeshPro[]>(m, "gameModePortalTexts")[0].text));
            // The third portal, "Race", is grabbed, and one frame lets the queue overlay open.
            modes[2].Grabbed(); EngineHost.Step(1);
            Assert.True(Get<bool>(Get<object>(SingleMonoBehaviourAuto<MatchQueue>.instance, "_data"), "active")); // the queue overlay is up
            // Matchmaking is stopped so that the queue loop ends before the kiosk part runs.
            NetworkManager.StopMatchmaking(); EngineHost.Step(2); // (its queue loop ends)

            // kiosks open their windows, or leave the level for their menu
            SingleWindow<VendingMachineMenu>.instance = null; var vending = M5.Ui<VendingMachineMenu>(active: false);
            Block<KioskBlock>(VoxelType.tokenKiosk).Grabbed();
            Assert.True(vending.IsOpen);
            // The scene is built again for the settings kiosk, because that kiosk leaves the level
            // just as the portal did.
            Exits(); GameStateManager.gameState = GameState.destruction;
            Block<KioskBlock>(VoxelType.settingsKiosk).Grabbed();
            Left(StartMode.avatarCustomization);
        }
    }
}
