/*
 * Shared helpers for the G11 tests, plus end-to-end tests of construction gameplay. MetaOf and
 * Prefabs register voxel metadata and block prefabs in static tables, and BuildScene uses them.
 * BuildScene builds a construction scene from scratch: managers, a floor collider, a camera above
 * it, and UI controllers whose serialized references Fill wires by reflection. Errors, Tap and
 * TapMode capture logged exceptions and simulate input. The tests place, delete, rotate, undo and
 * redo blocks, build palette groups, copy and delete selections, time save reminders, and submit
 * levels to a local game server before reading the build index. Static state such as
 * LoginManager.user and the undo stack is shared between tests, so the helpers and finally blocks
 * reset it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Gameplay
{
    public class G11_Tests : EngineTest
    {
        // a build index row prefab, with its title, as the scene holds it
        internal static GameObject IndexRow()
        {
            // The title is a child of the row and is assigned through a private field.
            // subStatusElements is an empty array, so code that walks it finds nothing.
            var row = EngineHost.CreatePrefab("row", typeof(RectTransform));
            var title = new GameObject("title", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
            title.transform.SetParent(row.transform);
            var el = row.AddComponent<BuildIndexElement>();
            Set(el, "title", title); Set(el, "subStatusElements", new GameObject[0]);
            return row;
        }

        // Wires a prefab's empty serialized references with plain objects and components; arrays are empty, never null.
        internal static T Fill<T>(T target, int depth = 1)
        {
            // Walks from the concrete type up to, but not including, MonoBehaviour. DeclaredOnly
            // visits each field once, on the class that declares it. For a plain serializable
            // class the walk ends when BaseType is null.
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Skips fields that are already set, fields marked NonSerialized, and private
                    // fields without SerializeField; Unity's own serializer uses the same rule.
                    if (f.GetValue(target) != null || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(GameObject)) f.SetValue(target, new GameObject(f.Name, typeof(RectTransform)));
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && depth >= 0)
                    {
                        // This branch runs only while depth >= 0. With the default depth 1, the
                        // target's component fields are created and their own fields are filled at
                        // depth 0. At depth 0 their fields get objects and arrays but are not
                        // recursed into, and at -1 component fields are left null.
                        var go = new GameObject(f.Name, typeof(RectTransform));
                        // Transform-typed fields take the new object's own RectTransform instead
                        // of adding a component.
                        f.SetValue(target, ft == typeof(RectTransform) || ft == typeof(Transform) ? go.transform : go.AddComponent(ft));
                        if (depth > 0) Fill(f.GetValue(target), depth - 1);
                    }
                    else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute)) && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(target, Fill(Activator.CreateInstance(ft), depth));
                }
            return target;
        }

        /// <summary>
        /// The object is inactive while it is filled, so Unity delays the component's Awake until
        /// its references exist.
        /// </summary>
        internal static T Ui<T>(int depth = 0) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.SetActive(false);
            var c = Fill(go.AddComponent<T>(), depth);
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// The type's slot in the shared VoxelMetadata.all table is emptied before RegisterSelf
        /// runs.
        /// </summary>
        internal static VoxelMetadata MetaOf(VoxelType t, int cost)
        {
            var m = ScriptableObject.CreateInstance<VoxelMetadata>();
            m.voxelType = t; m.cost = cost; m.VoxelCategories = new List<VoxelCategories>();
            VoxelMetadata.all[(int)t] = null;
            m.RegisterSelf();
            return m;
        }

        // Block prefabs as the PrefabLoader hands them over: a 2-unit box on the voxel layer.
        internal static void Prefabs(params VoxelType[] types)
        {
            // The array is indexed by the enum value and sized to the whole metadata table. Types
            // not listed stay null, so Prefabs() with no arguments hands over an all-null table.
            var prefabs = new GameObject[VoxelMetadata.all.Length];
            foreach (var t in types)
            {
                var p = prefabs[(int)t] = EngineHost.CreatePrefab(t.ToString(), t == VoxelType.gizmoGunMount ? typeof(GizmoGunMountVoxel) : typeof(VoxelData), typeof(BoxCollider));
                p.GetComponent<VoxelData>().voxelType = t;
                p.GetComponent<BoxCollider>().size = Vector3.one * 2;
                p.layer = 24;
            }
            SaveLoadManager.SetBlockPrefabs(prefabs);
        }

        // The construction scene in a room: managers, a camera looking down at a floor, the build UI and quick bar.
        internal static QuickPalette BuildScene()
        {
            Grid.voxelOrigin = 1;
            SaveLoadManager.active = null; // a level, not a gizmo, outside outposts and matches
            NetworkManager.startMode = StartMode.overmap; NetworkManager.commonsInstance = -1;
            ScoreManager.gameMode = GameMode.destruction; ScoreManager.hasGameEnded = false; u.Gizmo.infiniteHealth = false;
            ((System.Collections.IList)typeof(FloatingText).GetField("_pool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear(); // texts of an earlier world
            // Undo entries and the selection left by an earlier test would otherwise carry into
            // this scene.
            UndoStack.instance?.Clear();
            ConstructionManager.DeselectAll();
            QuickPalette qp = null;
            G3_Tests.JoinRoomWith(0);
            EngineHost.Build(() =>
            {
                var gsm = new GameObject("gsm").AddComponent<GameStateManager>();
                // Disabled, so its Update does not run; the game state is set directly after the
                // build.
                gsm.enabled = false;
                gsm.floatingTextPrefab = EngineHost.CreatePrefab("ft", typeof(TMPro.TextMeshPro), typeof(FloatingText));
                new GameObject("cm").AddComponent<PhotonView>().gameObject.AddComponent<ConstructionManager>();
                // The singleton is cleared so Add registers a new NUXManager, which is then given
                // an empty sequence.
                PersistantSingletonMonobehaviour<NUXManager>.instance = null;
                Set(Add<NUXManager>(), "nUXSequence", new List<NUXTarget>());
                var floor = new GameObject("floor").AddComponent<BoxCollider>();
                // The floor is 2 high and centred at y = -1, so its top is at y = 0. A 2-unit
                // block resting on it is centred at y = 1, and the next block stacked on that is
                // centred at y = 3.
                floor.size = new Vector3(100, 2, 100); floor.transform.position = new Vector3(0, -1, 0); floor.gameObject.layer = 24;
                var cam = new GameObject("cam", typeof(Camera)).AddComponent<CameraManager>();
                // From (1, 11, 1) looking straight down, the screen centre hits the floor at x =
                // 1, z = 1, where the first painted block lands at (1, 1, 1).
                cam.transform.SetPositionAndRotation(new Vector3(1, 11, 1), Quaternion.LookRotation(Vector3.down, Vector3.forward));
                Add<UndoStack>(); Add<CameraWeatherManager>(); Add<SelectionStateManager>(); Add<LongPressDeleteMeter>(); Add<ConstructionGameStateManager>();
                Ui<SelectionOverlapMenu>(); Ui<BuildTopBar>(2); Ui<BuildSelectionConfirm>(); Ui<BuildSelectionController>(); Ui<BuildPaletteController>(2);
                // The controller's buildActions object gets a ToggleGroupObjects holding seven
                // plain toggle objects.
                var tools = Get<GameObject>(Ui<MobileConstructionController>(), "buildActions").AddComponent<ToggleGroupObjects>();
                Set(tools, "toggleObjects", Array.ConvertAll(new int[7], i => new GameObject("tool")));
                qp = Ui<QuickPalette>();
                var items = new QuickPaletteItem[3];
                for (int i = 0; i < items.Length; i++)
                {
                    // Each quick item is filled while inactive, and its toggle change is routed to
                    // UE_OnValueChanged before activation.
                    var go = new GameObject("quick" + i, typeof(RectTransform), typeof(Toggle), typeof(BuildPaletteItem));
                    go.SetActive(false);
                    Fill(go.GetComponent<BuildPaletteItem>(), 0);
                    items[i] = Fill(go.AddComponent<QuickPaletteItem>(), 0);
                    go.GetComponent<Toggle>().onValueChanged.AddListener(items[i].UE_OnValueChanged);
                    go.SetActive(true);
                }
                Set(qp, "quickItems", items);
                BuildPaletteGroup.CurrentGroup = Ui<BuildPaletteGroup>(); // the palette's open group (built in G11_Palette...)
            });
            GameStateManager.gameState = GameState.construction;
            ConstructionGameStateManager.level = new GameObject("level");
            EngineHost.Step(2);
            return qp;
        }

        // Exceptions the engine caught and logged (in Update, RPCs, coroutines).
        internal static List<string> Errors()
        {
            var errs = new List<string>();
            // Only LogType.Exception entries are kept, as message plus stack trace. The handler
            // stays attached, so the returned list keeps growing for the rest of the test.
            Application.logMessageReceived += (c, st, t) => { if (t == LogType.Exception) errs.Add(c + st); };
            return errs;
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so only active blocks count.
        /// </summary>
        internal static VoxelData[] Blocks() => ConstructionGameStateManager.level.GetComponentsInChildren<VoxelData>();

        // A finger tap (or a hold of some seconds) at the screen centre.
        internal static void Tap(float hold = 0f)
        {
            // Presses for one frame, optionally keeps holding for the given seconds, releases,
            // clears the touches, and lets two frames pass so the result settles.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            Input.SetTouches(new Touch()); Input.SetMouseButton(0, true);
            EngineHost.Step();
            if (hold > 0) EngineHost.RunFor(hold);
            Input.SetMouseButton(0, false);
            EngineHost.Step();
            Input.SetTouches();
            EngineHost.Step(2);
        }

        // Free build camera with taps on the world (the first frame after the palette closed is swallowed).
        internal static void TapMode()
        {
            CameraManager.instance.SetFreeCamera(true);
            Add<UnityEngine.EventSystems.EventSystem>();
            EngineHost.Step(2);
        }

        [Fact]
        public void G11_PlaceDeleteRotateUndoAndRedoRealVoxels()
        {
            var red = MetaOf(VoxelType.blockRed, 5); var blue = MetaOf(VoxelType.blockBlue, 3);
            Prefabs(VoxelType.blockRed, VoxelType.blockBlue);
            var qp = BuildScene();
            var mcc = MobileConstructionController.instance;
            var errs = Errors();
            qp.SetQuickItems(new[] { red, blue });
            qp.SelectQuickItemByIndex(0); // the player taps the red block on the quick bar
            mcc.UE_PaintButtonAction(); // places at the build cursor, on the floor
            mcc.UE_PaintButtonAction(); // the cursor now points at the block's top
            EngineHost.Step(2);
            // Traced through the floor and camera setup: the first block sits at (1, 1, 1) and the
            // second on its top at (1, 3, 1).
            Assert.Equal(new[] { new Vector3(1, 1, 1), new Vector3(1, 3, 1) }, Array.ConvertAll(Blocks(), b => b.transform.position));
            // Two red blocks at cost 5 each give 10.
            Assert.Equal(10, ConstructionManager.GetCostedBlockCount());
            mcc.Undo();
            EngineHost.Step(2);
            Assert.Single(Blocks());
            mcc.Redo();
            EngineHost.Step(2);
            // Redo restores the second block, so index 1 is red again.
            Assert.Equal(VoxelType.blockRed, Blocks()[1].voxelType);

            red.maxQty = 2; // the red block's cap is reached: the next paint is refused
            mcc.UE_PaintButtonAction();
            Assert.Equal(2, Blocks().Length);
            // The cap is set back after the refused paint.
            red.maxQty = -1;

            qp.SelectQuickItemByIndex(1);
            Assert.Equal(VoxelType.blockBlue, ConstructionManager.selectedConstructionType);
            mcc.UE_CopyButtonAction(); // the eyedropper picks the red block under the cursor
            Assert.Equal(VoxelType.blockRed, ConstructionManager.selectedConstructionType);

            mcc.SetRotateState();
            TapMode();
            var top = Blocks()[1].transform;
            var before = top.rotation;
            Tap(); // a tap turns the top block a quarter
            // The angle is compared to one decimal place.
            Assert.Equal(90f, Quaternion.Angle(before, top.rotation), 1);
            mcc.Undo();
            // The undo is checked with no engine step in between.
            Assert.Equal(0f, Quaternion.Angle(before, top.rotation), 1);

            mcc.SetPaintState();
            // The press is held for 0.6 seconds.
            Tap(0.6f); // a long press deletes it
            Assert.Single(Blocks());
            mcc.Undo();
            EngineHost.Step(2);
            Assert.Equal(2, Blocks().Length);
            mcc.UE_DeleteButtonAction();
            // Each delete removes one block, so two empty the level.
            mcc.UE_DeleteButtonAction();
            EngineHost.Step(2);
            Assert.Empty(Blocks());
            Assert.Equal(0, ConstructionManager.GetCostedBlockCount());
            Assert.Empty(errs);
        }

        // The build palette as the scene wires it: one palette of one group, and the quick bar's defaults.
        internal static BlockGroup Palette(List<BuildToolItemMetadata> blocks, params BuildToolItemMetadata[] quick)
        {
            // Builds the chain group, palette and collection, takes the quick bar defaults from
            // quick, and sets the collection and prefabs on BuildPaletteController through its
            // private fields.
            var group = ScriptableObject.CreateInstance<BlockGroup>();
            group.label = "Bricks"; group.metadataList = blocks;
            var palette = ScriptableObject.CreateInstance<BlockPalette>();
            palette.title = palette.category = "Basics"; palette.blockGroupList = new List<BlockGroup> { group };
            var collection = ScriptableObject.CreateInstance<BlockPaletteCollection>();
            collection.buildPalettes = new[] { palette };
            collection.defaultQuickPalette = ScriptableObject.CreateInstance<BlockDefaultPalette>();
            collection.defaultQuickPalette.metadataList = quick.ToList();
            var bpc = BuildPaletteController.instance;
            Get<Component>(bpc, "blockExtraTextLabel").transform.SetParent(bpc.transform); // its row in the prefab
            Set(bpc, "paletteCollection", collection);
            Set(bpc, "categoryTabPrefab", PalettePrefab<BuildCategoryTab>());
            // The group prefab carries a ToggleGroup and a BuildPaletteItem, and its
            // groupItemPrefab is a sub-group prefab.
            var groupPrefab = PalettePrefab<BuildPaletteGroup>(typeof(ToggleGroup), typeof(BuildPaletteItem));
            Set(groupPrefab, "groupItemPrefab", PalettePrefab<BuildPaletteSubGroup>(typeof(BuildPaletteItem)));
            Set(bpc, "paletteGroupPrefab", groupPrefab);
            return group;
        }

        // A palette prefab: a toggle and the given components, their toggle references on it.
        static T PalettePrefab<T>(params Type[] types) where T : Component
        {
            // Every palette prefab gets a Toggle and a NewAlertElement, and each listed component,
            // plus T, is filled at depth 0. The loop below then points each private Toggle field
            // at the prefab's own Toggle, replacing any toggle that Fill made on a separate
            // object.
            var p = EngineHost.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(Toggle), typeof(NewAlertElement));
            Fill(p.GetComponent<NewAlertElement>(), 0);
            foreach (var t in types.Append(typeof(T))) Fill(p.AddComponent(t), 0);
            foreach (var c in p.GetComponents<MonoBehaviour>())
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                    if (f.FieldType == typeof(Toggle)) f.SetValue(c, p.GetComponent<Toggle>());
            return p.GetComponent<T>();
        }

        [Fact]
        public void G11_PaletteBuildsItsGroupsAndPicksTheBlockToPaint()
        {
            var red = MetaOf(VoxelType.blockRed, 5); var blue = MetaOf(VoxelType.blockBlue, 3);
            red.owned = blue.owned = true; red.unlockLevel = blue.unlockLevel = 1;
            Set(red, "friendlyId", "r"); Set(blue, "friendlyId", "b");
            Prefabs(VoxelType.blockRed, VoxelType.blockBlue);
            G9_Tests.GizmoData();
            var qp = BuildScene();
            // Cleared so the group asserted below is the one InitPalettes sets.
            BuildPaletteGroup.CurrentGroup = null;
            // The quick defaults are blue, red, blue, red; the fourth is red.
            var group = Palette(new List<BuildToolItemMetadata> { red, blue }, blue, red, blue, red);
            var bpc = BuildPaletteController.instance;
            var errs = Errors();
            bpc.InitPalettes();
            EngineHost.Step(2);
            // "r" is the friendlyId given to red.
            Assert.Equal(new[] { "r" }, qp.GetAllQuickItemData()); // in the tutorial the quick bar offers the fourth default only
            Assert.Equal(VoxelType.blockRed, ConstructionManager.selectedConstructionType);
            Assert.Equal(group, BuildPaletteGroup.CurrentGroup.GroupInfo);

            bpc.UE_TogglePalette(); // opened, the player taps the blue variant
            var variants = BuildPaletteGroup.CurrentGroup.PaletteItems;
            Assert.Equal(2, variants.Count);
            // Turning the toggle on fires its handlers, and they change the selected block type.
            variants.First(v => v.PaletteItem.VoxelMetaData == blue).Toggle.isOn = true;
            Assert.Equal(VoxelType.blockBlue, ConstructionManager.selectedConstructionType);
            MobileConstructionController.instance.UE_PaintButtonAction();
            Assert.Equal(VoxelType.blockBlue, Blocks().Single().voxelType);
            Assert.Empty(errs);
        }

        [Fact]
        public void G11_SelectionCopiesAndDeletesWithOneUndoEach()
        {
            var red = MetaOf(VoxelType.blockRed, 5);
            Prefabs(VoxelType.blockRed);
            var qp = BuildScene();
            var mcc = MobileConstructionController.instance;
            qp.SetQuickItems(new[] { red });
            qp.SelectQuickItemByIndex(0);
            mcc.UE_PaintButtonAction(); mcc.UE_PaintButtonAction();
            mcc.SetSelectState();
            TapMode();
            Tap(); // selects the top block
            var top = Assert.Single(ConstructionManager.SelectedBlockList);
            Assert.Equal(new Vector3(1, 3, 1), top.transform.position);
            // One red block is selected, at cost 5.
            Assert.Equal("5", Get<TMPro.TextMeshProUGUI>(BuildSelectionController.instance, "blockCostLabel").text);

            ConstructionManager.CopyBlockSelection(); // the copy follows the build cursor
            // Moving the camera 4 units along x moves the screen-centre hit to x = 5, so the paste
            // lands at (5, 1, 1).
            CameraManager.instance.transform.position = new Vector3(5, 11, 1);
            EngineHost.Step(2);
            SelectionStateManager.instance.Paste();
            EngineHost.Step(2);
            Assert.Contains(Blocks(), b => b.transform.position == new Vector3(5, 1, 1));
            mcc.Undo();
            EngineHost.Step(2);
            // Undoing the paste leaves the original two blocks.
            Assert.Equal(2, Blocks().Length);

            ConstructionManager.DeleteBlockSelection();
            EngineHost.Step(2);
            Assert.Single(Blocks());
            Assert.Empty(ConstructionManager.SelectedBlockList);
            mcc.Undo(); // the deleted selection comes back
            EngineHost.Step(2);
            Assert.Equal(2, Blocks().Length);
        }

        [Fact]
        public void G11_SaveRemindersComeEveryFiveMinutes()
        {
            // An all-null prefab table; this test places no blocks.
            Prefabs();
            BuildScene();
            LoginManager.user = new UserRecord { ugid = 5, meta = new UserRecord.Meta { FirstTimeUserExperience = new[] { "TUT2" } } };
            var reminder = Get<CanvasGroup>(MobileConstructionController.instance, "saveReminder");
            reminder.alpha = 0;
            // At 0.1 s per frame, 300 s runs in 3000 steps.
            EngineHost.FrameDeltaTime = 0.1f; // long waits: coarse frames
            // This state change starts the reminder timing.
            ConstructionGameStateManager.instance.GameStateChanged(GameState.earlyMenus, GameState.construction);
            EngineHost.RunFor(295f);
            Assert.Equal(0f, reminder.alpha);
            EngineHost.RunFor(10f);
            // Trace: hidden at 295 s and shown at 305 s at alpha 0.85; 8 s later, at 313 s, it is
            // hidden again.
            Assert.Equal(0.85f, reminder.alpha, 2);
            EngineHost.RunFor(8f); // shown ten seconds, then slides out
            Assert.Equal(0f, reminder.alpha);
            Add<SaveLoadManager>().recentlySaved = true; // saved meanwhile: the next one waits five minutes more
            // 292 s later, 605 s in total, it is still hidden because of the save.
            EngineHost.RunFor(292f);
            Assert.Equal(0f, reminder.alpha);
            // One check after each 300 s run: shown, shown, then hidden.
            foreach (var shown in new[] { 0.85f, 0.85f, 0f }) // two more, then no fourth
            {
                EngineHost.RunFor(300f);
                Assert.Equal(shown, reminder.alpha, 2);
            }
            // The user is reset so later tests do not inherit it.
            LoginManager.user = default;
        }

        [Fact]
        public void G11_SubmissionPostsSavedLevelsAndTheIndexListsThem()
        {
            // A local game server runs for this test and is stopped in the finally block.
            var srv = GameServer.Server.Start();
            try
            {
                GameServer.PlayerRec me, other;
                // The server state is locked while two players and a token for the builder are
                // created.
                lock (srv.State) { me = srv.State.CreatePlayer("Builder"); other = srv.State.CreatePlayer("Rival"); LoginManager.SetToken(srv.State.NewToken(me), true); }
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta { FirstTimeUserExperience = new[] { "NUE6" } } };
                Add<u.Server>(); Add<SaveLoadManager>(); Add<StatisticsManager>().enabled = false;
                var level = new GameObject("level");
                // A level with one block, saved below under two names.
                new GameObject("b", typeof(VoxelData)).transform.SetParent(level.transform);
                System.IO.Directory.CreateDirectory(FileLocations.levelPath);
                foreach (var n in new[] { "Tower", "Castle" })
                    Assert.True(GameArchive.SaveArchive(FileLocations.LevelNameToFilePath(n), new byte[] { 1 }, level, new u.UGWMeta()));
                // A server record titled Castle, owned by the other player.
                lock (srv.State) srv.State.Levels[99] = new GameServer.LevelRec { Id = 99, Owner = other.Ugid, Title = "Castle", CreatedAt = "2020-01-01T00:00:00Z" };

                var sub = Ui<MobileSubmissionController>();
                sub.successDialog.SetActive(false); sub.errorDialog.SetActive(false); // hidden in the prefab
                sub.daldatecName = "Tower";
                sub.Submit();
                // Wait polls until either dialog appears; the success dialog is then required.
                Assert.True(Network.N1_Tests.Wait(() => sub.successDialog.activeSelf || sub.errorDialog.activeSelf));
                Assert.True(sub.successDialog.activeSelf);
                lock (srv.State)
                {
                    // Exactly one server level is titled Tower.
                    var rec = Assert.Single(srv.State.Levels.Values, l => l.Title == "Tower");
                    Assert.Equal(me.Ugid, rec.Owner);
                    Assert.NotNull(rec.Voxels);
                    Assert.Contains("mobile", rec.Tags);
                }
                sub.successDialog.SetActive(false);
                sub.daldatecName = "Castle"; // another player's title is refused
                sub.Submit();
                Assert.True(Network.N1_Tests.Wait(() => sub.errorDialog.activeSelf));
                sub.errorDialog.SetActive(false);
                sub.daldatecName = "Nowhere"; // no saved file: refused at once
                sub.Submit();
                Assert.True(sub.errorDialog.activeSelf);

                // the build index lists the player's saved levels
                SaveLoadManager.personalQuirks.Clear(); // none on the server yet
                // The row prefab is set on the grid view before activation, so the index builds
                // its rows from it.
                var row = IndexRow();
                var go = new GameObject("index", typeof(RectTransform));
                go.SetActive(false);
                // Filled while inactive, so the controller starts only after its grid view exists.
                var index = Fill(go.AddComponent<BuildIndexController>(), 0);
                Set(index.gridView, "elementPrefab", row);
                go.SetActive(true);
                var shown = index.gridView.MenuItems.Where(r => r.activeSelf).Select(r => Get<TMPro.TextMeshProUGUI>(r.GetComponent<BuildIndexElement>(), "title").text);
                // Titles are sorted before comparing, so only the set of shown rows is checked,
                // not their order.
                Assert.Equal(new[] { "Castle", "Tower" }, shown.OrderBy(t => t));
            }
            finally { srv.Stop(); LoginManager.user = default; }
        }
    }
}
