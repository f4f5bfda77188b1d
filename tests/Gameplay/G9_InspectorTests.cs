using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G9_InspectorTests : EngineTest
    {
        public override void Dispose() { Meta.M6_Tests.Clean(); base.Dispose(); }

        [Fact]
        public void G9_SubmittedGizmosShowInTheTrayAndInspectorWhichDeploysAndRecycles()
        {
            var srv = GameServer.Server.Start();
            try
            {
                var red = MetaOf(VoxelType.blockRed, 5); red.gizmoDurability = 40; red.quantity = 5;
                Set(red, "friendlyId", "r"); Set(red, "m_label", "Red");
                Prefabs(VoxelType.blockRed);
                G9_Tests.GizmoData();
                Meta.M6_Tests.ResetCatalog(red);
                Set(DataCollectionManager.instance, "voxelMetadataCollection", VoxelMetadataCollection.instance);
                GameServer.PlayerRec me;
                lock (srv.State) { me = srv.State.CreatePlayer("Driver"); me.Blocks["r"] = 5; LoginManager.SetToken(srv.State.NewToken(me), true); }
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() };
                LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = "Driver", meta = new ServerPlayer.Meta(), states = new int[0] };
                var qp = BuildScene();
                Add<u.Server>(); Add<SaveLoadManager>(); CameraManager.uiCamera = Add<Camera>(); // the scene's UI camera
                InventoryManager.GizmoRecordCache = new[] { new GizmoRecord() }; // the starter gizmo only
                Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", new GizmoRecord[3]);
                var mcc = MobileConstructionController.instance;
                qp.SetQuickItems(new[] { red });
                qp.SelectQuickItemByIndex(0);
                WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null;
                Ui<LevelUpScreen>().gameObject.SetActive(false); Add<ModalWindow>().gameObject.SetActive(false);
                SingleWindow<InventoryMenuController>.instance = null; Ui<InventoryMenuController>(3).gameObject.SetActive(false); HUDBehaviour<NavigationPanel>.instance = null; Ui<NavigationPanel>(3);
                var inspector = Ui<GizmoInspector>(3);
                var tray = Ui<GizmoLoadoutTray>(1);
                var slots = Array.ConvertAll(new int[3], _ => Ui<GizmoLoadoutTrayItem>());
                var errs = Errors();
                foreach (var n in new[] { 2, 1 }) // two gizmos built and saved in turn: two blocks, then one
                {
                    SaveLoadManager.active = new LevelRef("gizmo", 0, null, true);
                    ConstructionManager.ResetUnsavedVoxelCount(); // as loading a gizmo does
                    for (int i = 0; i < n; i++) mcc.UE_PaintButtonAction();
                    int before = InventoryManager.GizmoRecordCache.Count(g => g.id != 0);
                    SaveLoadManager.instance.SubmitGizmo(0);
                    Assert.True(Network.N1_Tests.Wait(() => InventoryManager.GizmoRecordCache.Count(g => g.id != 0) > before));
                    foreach (var b in ConstructionGameStateManager.level.GetComponentsInChildren<VoxelData>()) UnityEngine.Object.DestroyImmediate(b.gameObject);
                }
                lock (srv.State)
                {
                    Assert.Equal(new[] { 2, 1 }, srv.State.Gizmos.Values.Select(g => g.BlockCounts["r"]));
                    Assert.Equal(2, me.Blocks["r"]);
                }
                Assert.Equal(2, red.quantity); // taken from the player's stock here too
                var cache = InventoryManager.GizmoRecordCache;
                Assert.Equal(2, cache.Length);
                Assert.Equal(cache.Select(g => g.id), InventoryManager.CurrentGizmoLoadout.Select(g => g.id)); // new gizmos fill the loadout's open slots

                // the HUD's loadout tray: three slots, the third offers to build a new gizmo
                Set(Get<object>(tray, "_components"), "gizmoLoadoutTrayItems", slots);
                tray.Populate();
                Assert.Equal(new[] { false, false, true }, slots.Select(i => Get<GameObject>(Get<object>(i, "_components"), "addGizmo").activeSelf));
                var ic = Get<object>(inspector, "_components");
                bool On(string b) => Get<GameObject>(ic, b).activeSelf;
                slots[1].UE_Click(); // the second gizmo opens in the inspector
                Assert.True(inspector.isPushed);
                Assert.Equal(1, InventoryManager.CurrentGizmoIndex);
                Assert.True(On("deployButton") && On("recycleButton") && On("editButton") && !On("purchaseButton") && !On("putAwayButton"));
                inspector.UE_Left(); // slides to the first
                Assert.Equal(0, InventoryManager.CurrentGizmoIndex);

                var pc = G9_Tests.Driver();
                PlayerCharacter.localInstance = pc; pc.rb = pc.gameObject.AddComponent<Rigidbody>(); // as its Awake would
                CameraManager.instance.gameObject.AddComponent<NewtonVR.NVRHand>();
                GameStateManager.gameState = GameState.destruction; SaveLoadManager.active = null; NetworkManager.startMode = StartMode.preLobby; // back in the hub
                inspector.UE_DeployGizmo(0); // downloads its archive and builds it
                Assert.False(inspector.isPushed);
                Assert.True(Network.N1_Tests.Wait(() => u.Gizmo.all.Length == 1 && u.Gizmo.all[0].voxels != null));
                Assert.Equal(2, u.Gizmo.all[0].voxels.Length);
                Assert.Same(cache[0], u.Gizmo.all[0].GizmoRecord);
                Assert.True(Get<UnityEngine.UI.Image>(Get<object>(tray, "_components"), "currentGizmoThumbnail").gameObject.activeSelf); // the tray shows it

                tray.Select(cache[1]);
                inspector.UE_DeleteCurrentSelectedGizmo(); // recycled: its block goes back to the stock
                Assert.True(Network.N1_Tests.Wait(() => InventoryManager.GizmoRecordCache.Length == 1));
                Assert.Equal(3, red.quantity);
                lock (srv.State) Assert.Equal(3, me.Blocks["r"]);
                Assert.Equal(new[] { cache[0].id }, InventoryManager.CurrentGizmoLoadout.Select(g => g.id));
                Assert.True(Get<GameObject>(Get<object>(slots[1], "_components"), "addGizmo").activeSelf);
                Assert.Empty(errs);
            }
            finally { srv.Stop(); LoginManager.user = default; LoginManager.player = null; InventoryManager.GizmoRecordCache = null; SaveLoadManager.active = null; }
        }
    }
}
