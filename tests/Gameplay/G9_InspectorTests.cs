/*
 * Tests that drive the hub's gizmo loadout tray and gizmo inspector against a game server started
 * in-process, with each test stopping the server and resetting shared statics in its finally
 * block. The first test paints and submits two gizmos, then checks block stock on both sides, tray
 * slots, inspector buttons, deploying and recycling. The second test stores a three-block gizmo on
 * the server and sells it through a marketplace SKU. A pedestal then loads that gizmo, lets the
 * player test drive it once, and afterwards opens the inspector on the purchase offer. Hud
 * rebuilds the HUD singletons and LocalPlayer puts the player in the hub; both tests call them
 * before the inspector is used.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G9_InspectorTests : EngineTest
    {
        /// <summary>
        /// M6_Tests.Clean runs before the base teardown.
        /// </summary>
        public override void Dispose() { Meta.M6_Tests.Clean(); base.Dispose(); }

        // The hub's windows and HUD around the gizmo inspector, as the scene holds them.
        internal static GizmoInspector Hud()
        {
            // Every window and HUD singleton slot is emptied before the Ui and Add calls below, so
            // the components created here register as the instances instead of ones left over from
            // an earlier test.
            WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleWindow<InventoryMenuController>.instance = null;
            HUDBehaviour<NavigationPanel>.instance = null; SingleMonoBehaviour<HUDTutorial>.instance = null; SingleWindow<NPCDialogueView>.instance = null;
            // The level-up screen, modal window and inventory menu must exist, but they start
            // deactivated, so none of them is open when the inspector is pushed.
            Ui<LevelUpScreen>().gameObject.SetActive(false); Add<ModalWindow>().gameObject.SetActive(false); Ui<InventoryMenuController>(3).gameObject.SetActive(false);
            Ui<NavigationPanel>(3); Ui<HUDTutorial>(1); Ui<NPCDialogueView>(2).gameObject.SetActive(false);
            return Ui<GizmoInspector>(3);
        }

        // The local player in the hub, out of construction.
        static void LocalPlayer()
        {
            // Whatever construction-time setup G9_Tests.Driver leaves is overridden by the
            // destruction game state and preLobby start mode set below; both finally blocks set
            // startMode back to overmap.
            var pc = G9_Tests.Driver();
            PlayerCharacter.localInstance = pc; pc.rb = pc.gameObject.AddComponent<Rigidbody>(); // as its Awake would
            CameraManager.instance.gameObject.AddComponent<NewtonVR.NVRHand>();
            GameStateManager.gameState = GameState.destruction; SaveLoadManager.active = null; NetworkManager.startMode = StartMode.preLobby;
        }

        [Fact]
        public void G9_SubmittedGizmosShowInTheTrayAndInspectorWhichDeploysAndRecycles()
        {
            // The server is started outside the try, so the finally block's Stop only runs once a
            // server exists.
            var srv = GameServer.Server.Start();
            try
            {
                // The client-side quantity of 5 matches the 5 blocks the server gives the player
                // under the key "r", which is set as this metadata's friendlyId below; later
                // assertions compare both counts as blocks are spent and returned.
                var red = MetaOf(VoxelType.blockRed, 5); red.gizmoDurability = 40; red.quantity = 5;
                Set(red, "friendlyId", "r"); Set(red, "m_label", "Red");
                Prefabs(VoxelType.blockRed);
                G9_Tests.GizmoData();
                Meta.M6_Tests.ResetCatalog(red);
                Set(DataCollectionManager.instance, "voxelMetadataCollection", VoxelMetadataCollection.instance);
                Assert.False(new GizmoRecord { blocks = new System.Collections.Generic.Dictionary<string, int> { ["gone"] = 1 } }.CanAddToLoadout(out _)); // a part the catalog lacks: not deployable, no crash
                GameServer.PlayerRec me;
                // Server state is changed under its lock, the same lock every later server-side
                // assertion takes, while the client is logged in with a fresh token for this
                // player.
                lock (srv.State) { me = srv.State.CreatePlayer("Driver"); me.Blocks["r"] = 5; LoginManager.SetToken(srv.State.NewToken(me), true); }
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() };
                LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = "Driver", meta = new ServerPlayer.Meta(), states = new int[0] };
                var qp = BuildScene();
                Add<u.Server>(); Add<SaveLoadManager>(); CameraManager.uiCamera = Add<Camera>(); // the scene's UI camera
                // The starter record has id 0, and the submit loop counts only ids other than 0,
                // so it is left out of the before and after counts.
                InventoryManager.GizmoRecordCache = new[] { new GizmoRecord() }; // the starter gizmo only
                // Three empty loadout slots, which the two saved gizmos are later expected to fill
                // in order.
                Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", new GizmoRecord[3]);
                var mcc = MobileConstructionController.instance;
                qp.SetQuickItems(new[] { red });
                qp.SelectQuickItemByIndex(0);
                var inspector = Hud();
                var tray = Ui<GizmoLoadoutTray>(1);
                // The int array only fixes the count: three tray items are created and its zero
                // elements are ignored.
                var slots = Array.ConvertAll(new int[3], _ => Ui<GizmoLoadoutTrayItem>());
                EngineHost.Build(() => new GameObject("socket").AddComponent<u.SocketManager>()); // the context socket, for the build metrics
                // Errors are captured only after the connection is up, and the list must still be
                // empty at the end.
                Assert.True(Network.N1_Tests.Wait(() => srv.IsConnected(me.Ugid)));
                var errs = Errors();
                foreach (var n in new[] { 2, 1 }) // two gizmos built and saved in turn: two blocks, then one
                {
                    // Each pass opens gizmo slot 0 as the level being edited before it paints.
                    SaveLoadManager.active = new LevelRef("gizmo", 0, null, true);
                    ConstructionManager.ResetUnsavedVoxelCount(); // as loading a gizmo does
                    // Each paint action places one block of the selected red quick item, so the
                    // passes build two blocks and then one, spending 3 of the 5 in stock.
                    for (int i = 0; i < n; i++) mcc.UE_PaintButtonAction();
                    if (n == 1) { SaveLoadManager.CollectGizmoBuildMetrics(); SaveLoadManager.CachedBuildMetrics.wheelTypes = 4; } // the second has four kinds of wheel
                    // Counting non-zero ids before the submit lets the wait below detect the
                    // server's reply, which adds one saved record to the cache.
                    int before = InventoryManager.GizmoRecordCache.Count(g => g.id != 0);
                    SaveLoadManager.instance.SubmitGizmo(0);
                    Assert.True(Network.N1_Tests.Wait(() => InventoryManager.GizmoRecordCache.Count(g => g.id != 0) > before));
                    // Without clearing the level, the second pass would submit the first pass's
                    // two blocks plus its own, three in all, instead of one.
                    foreach (var b in ConstructionGameStateManager.level.GetComponentsInChildren<VoxelData>()) UnityEngine.Object.DestroyImmediate(b.gameObject);
                }
                lock (srv.State)
                {
                    // The counts 2 and 1 come back in the order the server holds the gizmos, and
                    // the stock is 5 − 2 − 1 = 2.
                    Assert.Equal(new[] { 2, 1 }, srv.State.Gizmos.Values.Select(g => g.BlockCounts["r"]));
                    Assert.Equal(2, me.Blocks["r"]);
                }
                Assert.Equal(2, red.quantity); // taken from the player's stock here too
                // The expected log body starts with the metric definition's id, or the enum's own
                // value when no definition is found, followed by ":1:" and then a gizmo id.
                var wheels = (ProgressionDataManager.GetMetricDefinitionByMetric(ProgressionMetric.GizmosCreated4DifferentWheels)?.id ?? (int)ProgressionMetric.GizmosCreated4DifferentWheels) + ":1:";
                // Keys.Max() takes the highest gizmo id, which here is the second, one-block gizmo
                // that had the four wheel kinds.
                Assert.True(Network.N1_Tests.Wait(() => { lock (srv.State) return srv.State.ContextLog.Any(l => l.body == wheels + srv.State.Gizmos.Keys.Max()); })); // credited to the gizmo saved, not the first
                var cache = InventoryManager.GizmoRecordCache;
                Assert.Equal(2, cache.Length);
                Assert.Equal(cache.Select(g => g.id), InventoryManager.CurrentGizmoLoadout.Select(g => g.id)); // new gizmos fill the loadout's open slots

                // the HUD's loadout tray: three slots, the third offers to build a new gizmo
                Set(Get<object>(tray, "_components"), "gizmoLoadoutTrayItems", slots);
                tray.Populate();
                // There are two gizmos for three slots, so only the third slot shows its add-gizmo
                // object.
                Assert.Equal(new[] { false, false, true }, slots.Select(i => Get<GameObject>(Get<object>(i, "_components"), "addGizmo").activeSelf));
                var ic = Get<object>(inspector, "_components");
                // Reads whether a named GameObject in the inspector's components is active.
                bool On(string b) => Get<GameObject>(ic, b).activeSelf;
                slots[1].UE_Click(); // the second gizmo opens in the inspector
                Assert.True(inspector.isPushed);
                Assert.Equal(1, InventoryManager.CurrentGizmoIndex);
                // An owned gizmo shows deploy, recycle and edit, and hides purchase and put away;
                // the demo test expects the opposite set for an unowned offer.
                Assert.True(On("deployButton") && On("recycleButton") && On("editButton") && !On("purchaseButton") && !On("putAwayButton"));
                inspector.UE_Left(); // slides to the first
                Assert.Equal(0, InventoryManager.CurrentGizmoIndex);

                LocalPlayer(); // back in the hub
                // Deploying also closes the inspector, which the next assertion checks.
                inspector.UE_DeployGizmo(0); // downloads its archive and builds it
                Assert.False(inspector.isPushed);
                Assert.True(Network.N1_Tests.Wait(() => u.Gizmo.all.Length == 1 && u.Gizmo.all[0].voxels != null));
                // Two voxels match the first gizmo, the two-block one that the left slide made
                // current.
                Assert.Equal(2, u.Gizmo.all[0].voxels.Length);
                // The deployed gizmo holds the same cached record instance, not a copy with equal
                // fields.
                Assert.Same(cache[0], u.Gizmo.all[0].GizmoRecord);
                Assert.True(Get<UnityEngine.UI.Image>(Get<object>(tray, "_components"), "currentGizmoThumbnail").gameObject.activeSelf); // the tray shows it

                // The second gizmo, the one-block one, is selected before recycling so that it is
                // the one deleted.
                tray.Select(cache[1]);
                inspector.UE_DeleteCurrentSelectedGizmo(); // recycled: its block goes back to the stock
                Assert.True(Network.N1_Tests.Wait(() => InventoryManager.GizmoRecordCache.Length == 1));
                // Recycling the one-block gizmo returns one block, taking stock from 2 to 3 on
                // both client and server.
                Assert.Equal(3, red.quantity);
                lock (srv.State) Assert.Equal(3, me.Blocks["r"]);
                Assert.Equal(new[] { cache[0].id }, InventoryManager.CurrentGizmoLoadout.Select(g => g.id));
                // The freed second slot now offers to build a new gizmo.
                Assert.True(Get<GameObject>(Get<object>(slots[1], "_components"), "addGizmo").activeSelf);
                Assert.Empty(errs);
            }
            finally { u.SocketManager.Shutdown(); srv.Stop(); LoginManager.user = default; LoginManager.player = null; InventoryManager.GizmoRecordCache = null; SaveLoadManager.active = null; NetworkManager.startMode = StartMode.overmap; CameraManager.uiCamera = null; }
        }

        /// <summary>
        /// The pedestal has to fetch its model from the server, show the SKU title and price, and
        /// switch from a test drive to the inspector after the first use.
        /// </summary>
        [Fact]
        public void G9_DemoBlockShowsItsGizmoLetsItBeTestDrivenThenOpensTheInspector()
        {
            var srv = GameServer.Server.Start();
            try
            {
                // Red blocks get a gizmo durability of 40, and the demo block type gets metadata
                // so that the pedestal can be placed.
                MetaOf(VoxelType.blockRed, 5).gizmoDurability = 40; MetaOf(VoxelType.gizmoDemo, 0);
                Prefabs(VoxelType.blockRed);
                G9_Tests.GizmoData();
                Meta.M6_Tests.ResetCatalog();
                var racer = new GameObject("racer");
                // Three child objects with red VoxelData make a three-block gizmo; the assertions
                // later expect three voxels both on the stand and in the test drive.
                for (int i = 0; i < 3; i++) new GameObject("b", typeof(VoxelData)).transform.SetParent(racer.transform);
                foreach (var v in racer.GetComponentsInChildren<VoxelData>()) v.voxelType = VoxelType.blockRed;
                // The archive is stored on the server as gizmo 77, and the local object is then
                // destroyed, so the pedestal can only get the model from the server.
                lock (srv.State) srv.State.Gizmos[77] = new GameServer.GizmoRec { Id = 77, Sort = 1, Title = "Racer", Data = srv.State.SaveFile(GameArchive.SaveArchive(racer, null), "uga") };
                UnityEngine.Object.DestroyImmediate(racer);
                LoginManager.user = new UserRecord { ugid = 5, meta = new UserRecord.Meta() };
                BuildScene();
                Add<u.Server>(); Add<SaveLoadManager>();
                // The demo cache is cleared so the load below fills it from the server, and the
                // player owns only the starter gizmo, so gizmo 77 stays unowned.
                InventoryManager.DemoGizmoRecordCache = null; InventoryManager.GizmoRecordCache = new[] { new GizmoRecord() }; // owns the starter only
                SaveLoadManager.instance.LoadDemoGizmosFromServer(null);
                // the marketplace sells it as SKU 40 for 300 credits
                var market = new GameObject("market"); market.SetActive(false);
                MarketplaceController.instance = market.AddComponent<MarketplaceController>();
                var sku = Meta.M6_Tests.Sku(40, credits: 300, package: new ItemPackageRecord { gizmos = new[] { 77 } });
                sku.content = new ContentMatrix<SkuContent> { en = new SkuContent { title = "Racer Kit" } };
                SkuData.Create(sku); MarketplaceController.instance.skuRecords = new[] { sku }; MarketplaceController.instance.IsInitialized = true;
                var inspector = Hud(); Ui<GizmoLoadoutTray>(1);
                LocalPlayer();

                // the pedestal as the level holds it: a stand for the model (with its tutorial marker) and two signs
                var go = new GameObject("pedestal"); go.SetActive(false);
                var block = Fill(go.AddComponent<GizmoDemoBlock>(), 0); block.voxelType = VoxelType.gizmoDemo;
                var stand = Get<Transform>(block, "gizmoDemoParent");
                stand.SetParent(go.transform);
                Fill(new GameObject("nux").AddComponent<NUXElement>()).transform.SetParent(stand);
                go.SetActive(true);
                var errs = Errors();
                // Entering construction makes the pedestal load its gizmo, and the wait ends when
                // the stand holds the racer's three blocks.
                block.ModeChanged(GameState.construction);
                Assert.True(Network.N1_Tests.Wait(() => stand.GetComponentsInChildren<VoxelData>().Length == 3));
                Assert.Equal("Racer Kit", Get<TMPro.TextMeshPro>(block, "demoBlockFrontSign").text);
                // The model is shown at half scale on the stand.
                Assert.Equal(0.5f, stand.localScale.x);
                Assert.All(stand.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled)); // only the pedestal's box is touched
                Assert.Equal(new Vector3(5.1f, 5.1f, 5.1f), go.GetComponent<BoxCollider>().size);

                PlayerPrefs.DeleteKey("hasUsedGizmoDemoKey"); SettingsManager.nUXState = NUXState.Passive; PlayerPrefs.SetInt("tutDialogueKeyExitTestDriveAssociation", 1); // the tutorial is behind them
                // A material animator with a null-shader material and a "_Color" property is set
                // on the tutorial manager as its test-drive highlight, with a sequence holding
                // only the movement target.
                var glow = Ui<MaterialAnimator>(); Set(Get<object>(glow, "_data"), "material", new Material((Shader)null)); Set(Get<object>(glow, "_data"), "colorProperty", "_Color");
                Set(NUXManager.instance, "_testDriveMaterialAnimator", glow); Set(NUXManager.instance, "nUXSequence", new System.Collections.Generic.List<NUXTarget> { NUXTarget.MovementAssociation });
                block.Triggered(); // first use: a test drive, in front of the pedestal
                Assert.True(Network.N1_Tests.Wait(() => u.Gizmo.all.Length == 1 && u.Gizmo.all[0].voxels != null));
                Assert.Equal(3, u.Gizmo.all[0].voxels.Length);
                // The driven gizmo is flagged as a demo, and the inspector stays closed on the
                // first use.
                Assert.True(u.Gizmo.all[0].GizmoRecord.IsDemoGizmo);
                Assert.False(inspector.isPushed);
                block.Triggered(); // later uses open the inspector on the offer
                Assert.True(inspector.isPushed);
                var ic = Get<object>(inspector, "_components");
                Assert.Equal("Racer Kit", Get<TMPro.TextMeshProUGUI>(ic, "purchasableNameLabel").text);
                // Only the ending of the text is checked: it must be the SKU's 300-credit price.
                Assert.EndsWith("300", Get<TMPro.TextMeshProUGUI>(ic, "purchaseButtonText").text);
                Assert.True(Get<GameObject>(ic, "purchaseButton").activeSelf && !Get<GameObject>(ic, "deployButton").activeSelf && !Get<GameObject>(ic, "editButton").activeSelf);
                Assert.Empty(errs);
            }
            finally { srv.Stop(); LoginManager.user = default; InventoryManager.DemoGizmoRecordCache = InventoryManager.GizmoRecordCache = null; MarketplaceController.instance = null; NetworkManager.startMode = StartMode.overmap; }
        }
    }
}
