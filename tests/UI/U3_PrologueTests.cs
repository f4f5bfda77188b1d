/*
 * Drives one hosted match from level load through the pregame window and the match prologue,
 * checking the window, the timer label, the countdown text, its sound cue and the mode's intro
 * card at fixed points in time. The test first resets the static game, login, inventory and level
 * state and joins a room. It then builds the scene through G1's private Scene method and wires a
 * MatchPrologue with hand-made element prefabs before activating it. A level holding two team
 * flags is saved as an archive and read back as the host's level data. At the end it puts back the
 * statics it changed.
 */
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;
using G1 = Tests.Gameplay.G1_Tests;

namespace Tests.UI
{
    public class U3_PrologueTests : EngineTest
    {
        /// <summary>
        /// Builds a prologue element prefab carrying the components MatchPrologueElement uses.
        /// gameMode is set by reflection and is what the prologue's prefab list is matched against;
        /// text is what the card shows.
        /// </summary>
        static MatchPrologueElement Card(GameMode mode, string text)
        {
            var go = EngineHost.CreatePrefab("Prologue" + mode, typeof(RectTransform), typeof(CanvasGroup), typeof(TMPro.TextMeshProUGUI));
            var e = go.AddComponent<MatchPrologueElement>(); Set(e, "gameMode", mode); e.Text.SetText(text);
            return e;
        }

        // A quick match's level loads on the host: the pregame window counts down, the match starts,
        // the prologue counts "Get Ready!" 3-2-1, says GO and shows the mode's intro card, which fades and goes.
        [Fact]
        public void U3_PregameCountdownLeadsIntoThePrologue()
        {
            // With capture_the_flag as the mode, "Capture!" rather than "Eliminate!" is the card
            // expected at the end.
            NetworkManager.startMode = StartMode.timeTrial; ScoreManager.gameMode = GameMode.capture_the_flag;
            GameStateManager.gameState = GameState.earlyMenus; GameStateManager.isRestarting = false; GameStateManager.gameStarted = false;
            // The match count of 3 is what the exit-button check below depends on. The other login
            // fields are reset so no earlier test's player leaks in.
            PlayerCharacter.localInstance = null; LoginManager.player = new ServerPlayer { matches = 3, states = new int[0] }; LoginManager.character = default; u.BellaRenFirebase.remoteConfigInitialized = false;
            PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear(); u.VoxelLevel.voxels = new VoxelData[0]; Team.markerVoxels = new TeamMarkerVoxel[0];
            InventoryManager.GadgetRecordCache = new GadgetRecord[0]; InventoryManager.GizmoRecordCache = new[] { new GizmoRecord() }; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", null); // the starter gizmo
            // Each Photon call is followed by a Step so the connect and the join have been
            // processed before the next line relies on them.
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("q71", null, null); EngineHost.Step();
            SaveLoadManager.active = new LevelRef("Arena", 1, "q71"); SaveLoadManager.remoteLevelData = null; SaveLoadManager.gizmoCacheDirty = false;
            // G1's Scene is private and static, so it is reached through reflection and invoked
            // with no target and no arguments.
            typeof(G1).GetMethod("Scene", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            SaveLoadManager.prefabs[(int)VoxelType.teamMarker].AddComponent<BoxCollider>(); VoxelMetadata.all[(int)VoxelType.teamMarker].canMergePhysics = false; // flags keep their own collider
            // The NetworkManager component exists but is disabled, so Unity does not run its
            // update methods during the steps.
            Add<NetworkManager>().enabled = false; SingleMonoBehaviour<CameraManager>.instance.gameObject.AddComponent<NewtonVR.NVRHand>();
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; SettingsManager.nUXState = NUXState.Passive;
            Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>());
            SingleWindow<PregameMultiplayer>.instance = null; var pregame = G1.Window<PregameMultiplayer>();
            // Index 1 of these mode images is the capture-the-flag one, which is asserted active
            // once the window opens.
            Set(pregame, "gameModes", new[] { new GameObject("dm").AddComponent<UnityEngine.UI.Image>(), new GameObject("ctf").AddComponent<UnityEngine.UI.Image>() });
            SingleMonoBehaviour<MatchPrologue>.instance = null;
            // The prologue object stays inactive while its serialized fields are set. Unity defers
            // Awake and OnEnable until SetActive(true), so they run with the parent and prefabs
            // already in place.
            var pg = new GameObject("Prologue", typeof(RectTransform)); pg.SetActive(false); var prologue = pg.AddComponent<MatchPrologue>();
            var parent = new GameObject("Elements", typeof(RectTransform)).GetComponent<RectTransform>(); Set(prologue, "matchPrologueElementParentRectTransform", parent);
            // The countdown element uses GameMode.count and starts with empty text; the prologue
            // fills in "Get Ready!" and the digits.
            Set(prologue, "matchPrologueCountdownElementPrefab", Card(GameMode.count, ""));
            Set(prologue, "matchPrologueElementPrefabs", new[] { Card(GameMode.death_match, "Eliminate!"), Card(GameMode.capture_the_flag, "Capture!") });
            pg.SetActive(true);
            var build = new GameObject("build"); // the level as saved: two team flags
            for (int i = 0; i < 2; i++) { var v = new GameObject("flag").AddComponent<VoxelData>(); v.voxelType = VoxelType.teamMarker; v.transform.SetParent(build.transform); v.transform.position = new Vector3(i * 40, 1, 0); }
            System.IO.Directory.CreateDirectory(FileLocations.levelPath);
            // Written with empty image bytes and a meta of span 100 by height 60. The source
            // objects are destroyed once the archive exists.
            GameArchive.SaveArchive(FileLocations.LevelNameToFilePath("Arena"), new byte[0], build, new u.UGWMeta { spanX = 100, height = 60 }); Object.Destroy(build);
            // Reading the archive back yields the voxel data that becomes remoteLevelData, so the
            // host loads the level just saved.
            GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode("Arena", out _, out var voxels, out _);
            SaveLoadManager.remoteLevelData = voxels;
            // Reads the first child of the element parent, which holds the countdown element for
            // as long as it exists.
            TMPro.TextMeshProUGUI Label() => parent.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();

            EngineHost.Step(3); // the level is in: the host opens the pregame window
            Assert.True(GameStateManager.isStateLobby && pregame.gameObject.activeSelf);
            Assert.True(Get<UnityEngine.UI.Button>(pregame, "exitButton").gameObject.activeSelf); // three matches played: leaving is allowed
            Assert.True(Get<UnityEngine.UI.Image[]>(pregame, "gameModes")[1].gameObject.activeSelf);
            // One second into the window, the timer label shows its heading.
            EngineHost.RunFor(1);
            Assert.Equal("MATCH STARTS IN", Get<TMPro.TextMeshProUGUI>(pregame, "timerLabel").text);
            // 1 + 29.5 = 30.5 s since the window opened, just past the 30 s intro.
            EngineHost.RunFor(29.5f); // the 30 s intro runs out: the match starts
            // The state has moved to destruction, but gameStarted stays false while the prologue
            // counts down.
            Assert.True(GameStateManager.isStateDestruction && !GameStateManager.gameStarted);
            Assert.Equal("Get Ready!\n3", Label().text);
            Assert.Equal("matchCountdown", DarkTonic.MasterAudio.MasterAudio.Played[^1].GroupName);
            // 3.2 s covers the three counts. After that the match has started and the same label
            // turns into a green "GO!" at size 160.
            EngineHost.RunFor(3.2f);
            Assert.True(GameStateManager.gameStarted);
            Assert.Equal(("GO!", Color.green, 160f), (Label().text, Label().color, Label().fontSize));
            // At GO, the countdown element is still the only child.
            Assert.Equal(1, parent.childCount);
            EngineHost.RunFor(1.1f); // a second after GO the mode's card shows (only the flag one)
            Assert.Equal(2, parent.childCount);
            // The countdown element stays as child 0 but has faded to alpha 0 by the time the card
            // is added as child 1.
            Assert.Equal(0f, parent.GetChild(0).GetComponent<CanvasGroup>().alpha);
            var card = parent.GetChild(1).GetComponent<MatchPrologueElement>();
            Assert.Equal("Capture!", card.Text.text);
            EngineHost.RunFor(1);
            // One second after it appears, the card is fully opaque.
            Assert.Equal(1f, card.CanvasGroup.alpha);
            EngineHost.RunFor(4); // shown 4 s, faded out, then gone
            Assert.Equal(1, parent.childCount);
            // Disconnects and restores the menu state, the start mode and the cleared caches, so
            // later tests do not start inside this match.
            PhotonNetwork.Disconnect(); GameStateManager.gameState = GameState.earlyMenus; GameStateManager.gameStarted = false; NetworkManager.startMode = StartMode.overmap;
            PlayerCharacter.localInstance = null; InventoryManager.GadgetRecordCache = null; InventoryManager.GizmoRecordCache = null;
        }
    }
}
