/*
 * Builds a minimal game scene from reflection-filled components and uses it to check the game
 * state machine. The tests cover a networked level loading into the lobby, starting and exiting;
 * exits to other start modes; and placing the local player at a team flag or a spawn point. Fill,
 * Place, Path and Window are shared helpers, and Scene combines them to register resources, place
 * managers and windows, and prepare the avatar and team-marker prefabs. Each test connects and
 * joins a room before calling Scene. At the end it stops the exit routine and resets static flags,
 * because those statics outlive the test.
 */
using System;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Gameplay
{
    public class G1_Tests : EngineTest
    {
        // Fills a component's empty serialized references as its prefab would: objects, (hidden) components, nested data.
        internal static T Fill<T>(T c, int depth = 1) where T : class
        {
            // The walk covers the component's type and its base types and stops at MonoBehaviour,
            // so engine fields are never touched. DeclaredOnly makes each level contribute only
            // its own fields, so none is visited twice.
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    // A field counts as nested data when its type is a non-enum, Serializable type
                    // from the assembly that holds GameStateManager. Such values are filled
                    // recursively, whether they already exist or are created below.
                    bool nested = ft.Assembly == typeof(GameStateManager).Assembly && ft.IsDefined(typeof(SerializableAttribute), false) && !ft.IsEnum;
                    // A field that already holds a value is kept. A destroyed Unity object
                    // compares equal to null through Unity's overloaded ==, so it falls through
                    // and is refilled like an empty field.
                    if (f.GetValue(c) is object v && !(v is UnityEngine.Object o && o == null)) { if (nested) f.SetValue(c, Fill(v, depth)); continue; }
                    if (ft == typeof(GameObject)) f.SetValue(c, new GameObject(f.Name, typeof(RectTransform)));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && depth > 0)
                    {
                        // The holder is deactivated before AddComponent so the new component's
                        // Awake and OnEnable do not run while its own fields are still empty.
                        var go = new GameObject(f.Name, typeof(RectTransform)); go.SetActive(false);
                        // GetComponent first reuses a component the object already has, such as
                        // the RectTransform it was created with.
                        var comp = go.GetComponent(ft) ?? go.AddComponent(ft);
                        // depth limits how many levels of component fields get created. With the
                        // default of 1, a component's component fields are made, but theirs stay
                        // null because the recursive call passes 0. This stops endless recursion
                        // between components that refer to each other. GameObject, array and list
                        // fields are still filled at depth 0.
                        f.SetValue(c, Fill(comp, depth - 1)); // left hidden, as closed panels are
                    }
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft == typeof(Graphic)) f.SetValue(c, new GameObject(f.Name, typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>());
                    else if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (nested && !ft.IsAbstract) f.SetValue(c, Fill(Activator.CreateInstance(ft, true), depth));
                }
            return c;
        }

        // A scene object: its references filled, then woken (with "before" applied first, as the scene's own settings).
        internal static T Place<T>(Action<T> before = null, Transform parent = null) where T : Component
        {
            // The object starts inactive so the component's Awake runs only at SetActive(true),
            // after Fill and after the caller's before action have set its fields. A null parent
            // leaves the object at the scene root.
            var go = new GameObject(typeof(T).Name, typeof(RectTransform)); go.SetActive(false);
            go.transform.SetParent(parent, false);
            var c = Fill(go.AddComponent<T>());
            before?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        // Builds a child path under root, the last part with the given components (renderers get a material).
        internal static GameObject Path(Transform root, string path, params Type[] comps)
        {
            // Each segment reuses an existing direct child with that name or creates one. Paths
            // that share a prefix therefore build a single tree, as the marker's Spin/TeamColor
            // parts do.
            foreach (var n in path.Split('/'))
            {
                var c = root.Find(n);
                if (c == null) { c = new GameObject(n).transform; c.SetParent(root, false); }
                root = c;
            }
            // Only the last object on the path gets the components, and each renderer among them
            // receives a new material made from a null shader.
            foreach (var t in comps) if (root.gameObject.AddComponent(t) is Renderer r) r.material = new Material((Shader)null);
            return root.gameObject;
        }

        // A window as the scene holds it: hidden, registered by the WindowLoader.
        internal static T Window<T>(int depth = 1) where T : Window
        {
            // The window is created inactive with a CanvasGroup and placed under a fresh Canvas
            // object of its own.
            var w = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup)); w.SetActive(false);
            w.transform.SetParent(new GameObject("Canvas").transform, false);
            // Init runs right after Fill while the window is still inactive, so Init itself is the
            // only setup that runs before the caller uses the window.
            var c = Fill(w.AddComponent<T>(), depth); c.Init();
            return c;
        }

        internal static void TeamColors()
        {
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            // All four teams share one color object whose primary is red.
            colors.team1 = colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors);
        }

        /// <summary>
        /// Returns the scene's GameStateManager, already awake. First the catalog is reset, and the
        /// team-marker metadata slot is cleared before a fresh indestructible entry registers
        /// itself, so entries from earlier tests are not reused.
        /// </summary>
        internal static GameStateManager Scene()
        {
            Tests.Meta.M6_Tests.ResetCatalog();
            VoxelMetadata.all[(int)VoxelType.teamMarker] = null;
            var meta = ScriptableObject.CreateInstance<VoxelMetadata>(); meta.voxelType = VoxelType.teamMarker; meta.isIndestructible = true; meta.RegisterSelf();
            TeamColors();
            var chat = ScriptableObject.CreateInstance<ChatColorData>();
            // The chat color data gets one entry per id (player, stranger, friend, group) before
            // its color map is built from them.
            Set(chat, "Colors", new[] { "player", "stranger", "friend", "group" }.Select(n => new global::UI.Systems.Social.Chat.ChatColor { id = n }).ToList());
            chat.InitializeColorMap(); EngineHost.RegisterResource("Data/Templates/ChatColors", chat);
            var voxels = ScriptableObject.CreateInstance<VoxelMetadataCollection>();
            Set(voxels, "voxelMetadataCollection", new VoxelMetadata[0]);
            Place<DataCollectionManager>(d => Set(d, "voxelMetadataCollection", voxels));
            Place<NewtonVR.NVRPlayer>(vr => { vr.LeftHand = new GameObject("l").AddComponent<NewtonVR.NVRHand>(); vr.RightHand = new GameObject("r").AddComponent<NewtonVR.NVRHand>(); });
            Place<u.Server>(); Place<Daldatec.Catalog.AvatarItemManager>(); Place<CameraManager>(); Place<DialogBox>(); Place<UndoController>(); Place<GizmoLoadoutTray>();
            Place<StatisticsManager>(); Place<SkidMarkManager>(); Place<MinimapController>(m => m.enabled = false); // the HUD's map, hidden here
            Place<ScoreManager>(); Place<DebrisHandler>(); Place<MusicManager>(); Place<SaveLoadManager>(); Place<UndoStack>();
            Place<SplashScreen>(null, new GameObject("SplashCanvas", typeof(Canvas)).transform);
            // The lobby menu gets four mode images, indexed 0 to 3.
            Set(Window<MobileLobbyMenuController>(), "gameModes", Enumerable.Range(0, 4).Select(i => new GameObject("mode").AddComponent<Image>()).ToArray());
            Window<ActiveMatchMenuController>(); Window<global::UI.Systems.Social.Chat.ChatManager>(); Window<ModalWindow>();
            var bar = EngineHost.CreatePrefab("bar");
            Path(bar.transform, "Contents/MeterElement/Background", typeof(MeshRenderer));
            Place<UIManager>(ui => Set(ui, "healthbarPrefab", Fill(bar.AddComponent<HealthbarBillboard>())));
            // Unlike the placed managers, the construction manager is added to an active object
            // alongside a PhotonView, so it wakes as soon as it is added.
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            // The before action sets the construction object, ground renderer and effect prefabs
            // before GameStateManager wakes.
            var gsm = Place<GameStateManager>(g =>
            {
                g.constructionObject = new GameObject("construction", typeof(ConstructionGameStateManager));
                g.groundPlaneConstruction = Path(g.transform, "ground", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
                g.floatingTextPrefab = EngineHost.CreatePrefab("ft", typeof(TMPro.TextMeshPro), typeof(FloatingText));
                g.hitEffectMelee = new[] { EngineHost.CreatePrefab("hit", typeof(ParticleSystem)) };
            });
            var pc = EngineHost.CreatePrefab("PlayerCharacterFemale", typeof(PhotonView), typeof(Rigidbody), typeof(SphereCollider), typeof(PlayerAvatar), typeof(AtlasAvatarTextures), typeof(PlayerCharacter));
            Path(pc.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer));
            Path(pc.transform, "Avatar_Mesh/Avatar_Animator", typeof(Animator));
            Path(pc.transform, "Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset/MeleeHammerA");
            PhotonNetwork.DefaultPool.ResourceCache["PlayerCharacterFemale"] = pc; // the avatar
            // The array is sized from the metadata table so it can be indexed by VoxelType. Only
            // the team-marker slot is filled and every other slot stays null.
            var prefabs = new GameObject[VoxelMetadata.all.Length]; // the blocks, as the PrefabLoader hands them over
            var marker = prefabs[(int)VoxelType.teamMarker] = EngineHost.CreatePrefab("teamMarker");
            Path(marker.transform, "Spin/TeamColor/Flag", typeof(MeshRenderer)); Path(marker.transform, "Spin/TeamColor/FX_Beacon", typeof(MeshRenderer));
            marker.AddComponent<TeamMarkerVoxel>().voxelType = VoxelType.teamMarker;
            SaveLoadManager.SetBlockPrefabs(prefabs);
            return gsm;
        }

        [Fact]
        public void G1_LevelLoadsToLobbyPlaysAndExits()
        {
            NetworkManager.startMode = StartMode.joinLevel;
            ScoreManager.gameMode = GameMode.death_match;
            GameStateManager.gameState = GameState.earlyMenus;
            GameStateManager.isRestarting = false;
            PlayerCharacter.localInstance = null; LoginManager.player = null; LoginManager.character = default; u.BellaRenFirebase.remoteConfigInitialized = false;
            PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear();
            u.VoxelLevel.voxels = new VoxelData[0];
            // Connecting and joining each take one engine step before the room exists.
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("p7", null, null); EngineHost.Step();
            SaveLoadManager.active = new LevelRef("Arena", 7, "p7");
            SaveLoadManager.remoteLevelData = null; SaveLoadManager.gizmoCacheDirty = false;
            var gsm = Scene();
            var nm = Add<NetworkManager>(); nm.enabled = false; // joined already: its own connect loop stays off
            Team.markerVoxels = new TeamMarkerVoxel[0];
            var build = new GameObject("build"); // the level as saved: two team flags 40 apart
            for (int i = 0; i < 2; i++) { var v = new GameObject("flag").AddComponent<VoxelData>(); v.voxelType = VoxelType.teamMarker; v.transform.SetParent(build.transform); v.transform.position = new Vector3(i * 40, 1, 0); }
            // One step lets the two flag objects wake before the level is saved.
            EngineHost.Step();
            System.IO.Directory.CreateDirectory(FileLocations.levelPath);
            Assert.True(GameArchive.SaveArchive(FileLocations.LevelNameToFilePath("Arena"), new byte[0], build, new u.UGWMeta { spanX = 100, height = 60 }));
            UnityEngine.Object.Destroy(build);
            EngineHost.Step(3);
            Assert.Equal(GameState.earlyMenus, GameStateManager.gameState); // no level data yet
            GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode("Arena", out _, out var voxels, out _);
            SaveLoadManager.remoteLevelData = voxels; // the level's blocks arrive as the server keeps them
            // Once the remote blocks are set, two steps are expected to bring the state to the
            // lobby and spawn the local player.
            EngineHost.Step(2);
            Assert.True(GameStateManager.isStateLobby);
            var me = PlayerCharacter.localInstance;
            Assert.NotNull(me);
            Assert.Equal(2, Team.GetMarkers().Length); // the level's flags
            // me.team indexes the marker array, so with two flags the player's team here is 0 or
            // 1.
            Assert.InRange(Vector3.Distance(me.tr.position, Team.GetMarkers()[me.team] + Vector3.up * 2), 1.9f, 2.1f); // near its team's flag

            gsm.SetGamestateDestructionWrapper();
            Assert.True(GameStateManager.isStateDestruction);
            // These waits bracket the match start: it has not started 2 s after the destruction
            // state begins, and it has started by 3.5 s.
            EngineHost.RunFor(2f);
            Assert.False(GameStateManager.gameStarted);
            EngineHost.RunFor(1.5f);
            Assert.True(GameStateManager.gameStarted);

            OvermapManager.IsStartup = false; // the map has been up before
            gsm.ExitToOvermap();
            EngineHost.Step(5);
            Assert.True(GameStateManager.isStateEarlyMenus);
            Assert.False(PhotonNetwork.InRoom);
            Assert.Equal(StartMode.overmap, NetworkManager.startMode);
            Assert.True(GameStateManager.isRestarting); // waiting for remote config before the restart
            Get<EvviNex.TRoutines.TRoutine>(gsm, "exitToLevelTRoutine").Stop(); // (its restart belongs to the next session, not to other tests)
            GameStateManager.isRestarting = false;
        }

        // Leaving a match for another start mode: the room is left behind the splash screen, the next mode recorded,
        // and a second exit while the first runs is ignored.
        [Theory]
        [InlineData("ExitToTimeTrial", StartMode.timeTrial)]
        [InlineData("ExitToPlayground", StartMode.playground)]
        [InlineData("ExitToRace", StartMode.race)]
        [InlineData("ExitToSettingsMenu", StartMode.avatarCustomization)]
        public void G1_MatchExitsToOtherStartModes(string exit, StartMode next)
        {
            // Remote config is marked uninitialized so each exit ends up waiting in the restarting
            // state, as asserted below.
            NetworkManager.startMode = StartMode.joinLevel; GameStateManager.isRestarting = false; u.BellaRenFirebase.remoteConfigInitialized = false;
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("m8", null, null); EngineHost.Step();
            var gsm = Scene();
            var nm = Add<NetworkManager>(); nm.enabled = false;
            // The play terminal and tutorial singletons are cleared before new ones are placed, so
            // the exits use these instances.
            SingleWindow<PlayTerminal>.instance = null; Window<PlayTerminal>(); Place<MatchQueue>(); PersistantSingletonMonobehaviour<NUXManager>.instance = null; Place<NUXManager>();
            LoginManager.user = new UserRecord { ugid = 5, meta = new UserRecord.Meta() };
            SaveLoadManager.active = new LevelRef("Arena", 8, "m8"); gsm.SetGameState(GameState.destruction); // in a match
            // The exit is looked up by name from InlineData, so each case calls a different
            // public, parameterless GameStateManager method.
            typeof(GameStateManager).GetMethod(exit).Invoke(gsm, null);
            gsm.ExitToOvermap(); // already on the way out: ignored
            // Right after the exit and before any engine step, the splash screen's canvas is
            // already active.
            Assert.True(SingleMonoBehaviour<SplashScreen>.instance.transform.parent.gameObject.activeSelf);
            EngineHost.Step(5);
            // Five steps are expected to record the next start mode, return to the early menus and
            // leave the room.
            Assert.Equal((next, GameState.earlyMenus, false), (NetworkManager.startMode, GameStateManager.gameState, PhotonNetwork.InRoom));
            Assert.True(GameStateManager.isRestarting); // waiting for remote config before the restart
            Assert.Equal(next != StartMode.avatarCustomization, LoginManager.user.meta.QuickmatchNewUserExperienceCompleted()); // a quick match counts as the first-time step
            Get<EvviNex.TRoutines.TRoutine>(gsm, "exitToLevelTRoutine").Stop();
            GameStateManager.isRestarting = false; NetworkManager.startMode = StartMode.overmap;
        }

        [Fact]
        public void G1_PlayersArePlacedAtTheirTeamFlagOrASpawnPoint()
        {
            NetworkManager.startMode = StartMode.joinLevel;
            PlayerCharacter.localInstance = null;
            GameStateManager.PlacePlayerNearFlag(); // no local player yet: nothing to place
            // The player object stays inactive so its Awake does not run; tr and rb are assigned
            // by hand instead.
            var go = new GameObject("me"); go.SetActive(false);
            var me = PlayerCharacter.localInstance = go.AddComponent<PlayerCharacter>();
            me.tr = go.transform; me.rb = go.AddComponent<Rigidbody>();
            // The flags sit at x 0 and x 40, each turned about y by its own x in degrees, so flag
            // 1 faces 40°. A player's team indexes this array.
            Team.markerVoxels = new[] { 0, 40 }.Select(x =>
            {
                var m = new GameObject("flag"); m.SetActive(false);
                m.transform.SetPositionAndRotation(new Vector3(x, 0, 0), Quaternion.Euler(0, x, 0));
                return m.AddComponent<TeamMarkerVoxel>();
            }).ToArray();
            // The dirty flag is set after the marker array is replaced, so the next placement
            // reads the new markers.
            Team.teamMarkersDirty = true;
            me.team = 1;
            GameStateManager.PlacePlayerNearFlag();
            var at = me.tr.position;
            Assert.Equal(2f, at.y);
            // Flag 1 is at (40, 0, 0). Only the horizontal distance is checked, so the player may
            // stand in any direction from it.
            Assert.InRange(new Vector2(at.x - 40, at.z).magnitude, 1.99f, 2.01f); // two units from its flag
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 40, 0), me.tr.rotation) < 0.1f); // facing as the flag does
            Assert.Equal(at, me.rb.position);

            var spawn = new GameObject("spawn") { tag = "SpawnPoint" }; // a third team has no flag: a built-in spawn point
            spawn.transform.position = new Vector3(100, 0, 100);
            me.team = 2;
            GameStateManager.PlacePlayerNearFlag();
            at = me.tr.position;
            // Team 2 has no entry in the two-flag array, so the player goes to the tagged spawn at
            // (100, 0, 100), at height 2 and within 8 units of it on x and on z.
            Assert.True(at.y == 2f && Mathf.Abs(at.x - 100) <= 8 && Mathf.Abs(at.z - 100) <= 8);
            PlayerCharacter.localInstance = null;
        }
    }
}
