/*
 * Covers gizmos from building to destruction. Blocks painted in the build scene add up to gizmo
 * stats from their metadata and the gizmo data asset. That build is archived and deployed, its
 * pose syncs over Photon to a remote copy, and it takes hit and fire damage and is destroyed. A
 * second test loads a gizmo saved on a local server into the stat view and deploys it from its
 * downloaded archive. GizmoData and Driver are shared set-up, and GizmoData is also used by the
 * edit-button test.
 */
using System;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G9_Tests : EngineTest
    {
        // The gizmo data asset: base 10 / max 200 for every stat, and a stat block for the red block.
        internal static void GizmoData()
        {
            var data = ScriptableObject.CreateInstance<GizmoDataCollection>();
            var stats = new[] { GizmoStatType.TopSpeed, GizmoStatType.Acceleration, GizmoStatType.Deceleration, GizmoStatType.Handling, GizmoStatType.Might, GizmoStatType.HitPoints, GizmoStatType.SupportedMass };
            Set(data, "statCollection", Array.ConvertAll(stats, t => new GizmoStatData { StatType = t, BaseStatValue = 10, MaxStatValue = 200 }));
            var block = ScriptableObject.CreateInstance<GizmoStatsBlockData>();
            // Red blocks add 20 top speed to the base 10, giving the 30 checked after building.
            Set(block, "_statsBlockRecord", new GizmoStatsBlockRecord { Id = "red", TopSpeed = 20, Might = 5, SupportedMass = 30 });
            Set(data, "statBlockCollection", new[] { block });
            Set(data, "voxelStatCollection", new[] { new GizmoDataCollection.GizmoVoxelToStatBlockData { VoxelType = VoxelType.blockRed, StatBlock = block } });
            Set(data, "enhancementCollection", new GizmoEnhancementData[0]);
            Set(data, "voxelEnhancementCollection", new GizmoDataCollection.GizmoEnhancementToVoxelData[0]);
            SingleMonoBehaviour<DataCollectionManager>.instance = null;
            Set(Add<DataCollectionManager>(), "gizmoDataCollection", data);
        }

        // The networked gizmo prefab (with its engine sound sources) and the local player who deploys it.
        internal static PlayerCharacter Driver()
        {
            // The prefab is put into Photon's default pool cache under the gizmo prefab name, so
            // deploying can instantiate it by that name.
            var prefab = EngineHost.CreatePrefab(SaveLoadManager.gizmoPrefabName, typeof(PhotonView), typeof(Rigidbody), typeof(u.Gizmo));
            Fill(prefab.GetComponent<u.Gizmo>(), 0);
            PhotonNetwork.DefaultPool.ResourceCache[SaveLoadManager.gizmoPrefabName] = prefab;
            var me = new GameObject("me");
            // The player object stays inactive, so its Awake never runs. The view and transform
            // are therefore set by hand.
            me.SetActive(false);
            var pc = me.AddComponent<PlayerCharacter>();
            pc.photonView = me.AddComponent<PhotonView>();
            pc.tr = me.transform; // as its Awake would
            return pc;
        }

        [Fact]
        public void G9_GizmoBuiltDeployedFromArchiveDamagedAndDestroyed()
        {
            // The red block gives 40 durability and 20 mass, and the mount gives 20 and 10. Mass
            // therefore sums to 30.
            var red = MetaOf(VoxelType.blockRed, 5); red.gizmoDurability = 40; red.mass = 20;
            var mount = MetaOf(VoxelType.gizmoGunMount, 2); mount.gizmoDurability = 20; mount.mass = 10;
            Prefabs(VoxelType.blockRed, VoxelType.gizmoGunMount);
            GizmoData();
            var qp = BuildScene();
            SaveLoadManager.active = new LevelRef("my gizmo", 7, null, true);
            var mcc = MobileConstructionController.instance;
            qp.SetQuickItems(new[] { red, mount });
            qp.SelectQuickItemByIndex(0);
            mcc.UE_PaintButtonAction();
            qp.SelectQuickItemByIndex(1);
            mcc.UE_PaintButtonAction();
            var stats = ConstructionGameStateManager.instance.GetGizmoStats();
            Assert.Equal(70, stats.Durability.Value); // base 10 + 40 + 20
            Assert.Equal(30, stats.Mass);
            Assert.Equal(30, stats.TopSpeed.Value);
            Assert.True(stats.HasGunMountBlock);

            var pc = Driver();
            LoginManager.user = new UserRecord { ugid = 5 }; // signed in: its ugid heads the gizmo's voxel ids
            u.Gizmo gizmo = null, copy = null;
            var errs = Errors();
            // Index 0 deploys the level being built rather than a saved gizmo.
            Assert.True(SaveLoadManager.DeployGizmo(0, true, null, pc, g => gizmo = g, false)); // the level is archived and sent along
            EngineHost.Step(2);
            Assert.Equal(2, gizmo.voxels.Length);
            Assert.Equal(70, gizmo.maxHp);
            Assert.Equal(0.5f, gizmo.voxels[0].transform.localScale.x);
            Assert.NotEmpty(gizmo.GetComponents<Collider>());

            // network sync: the owner's pose reaches the copy on another peer
            SaveLoadManager.DeployGizmo(0, true, null, pc, g => copy = g, false);
            EngineHost.Step(2);
            copy.photonView.OwnerActorNr = PhotonServer.AddPlayer("p1").ActorNumber;
            gizmo.transform.position = new Vector3(20, 3, -8);
            // The owner writes into a sending stream. Its bytes are then read by the copy as a
            // receiving stream.
            var sent = new PhotonStream(true, null);
            gizmo.OnPhotonSerializeView(sent, default);
            copy.OnPhotonSerializeView(new PhotonStream(false, sent.ToArray()), default);
            Assert.True(Vector3.Distance(new Vector3(20, 3, -8), copy.GetComponent<Rigidbody>().position) < 0.1f);
            PhotonNetwork.Destroy(copy.gameObject);

            GameStateManager.gameState = GameState.destruction; // out in the match
            // 70 minus 30 leaves 40.
            gizmo.TakeDamage(30, -1);
            Assert.Equal(40, gizmo.hp);
            gizmo.SetOnFire(-1, 10, 2.5f, WeaponFamily.none);
            EngineHost.RunFor(3.5f);
            Assert.Equal(20, gizmo.hp); // two seconds of fire
            // 25 more against the 20 left destroys it. Five seconds later Unity's == null reports
            // the object gone, and the list of gizmos is empty.
            gizmo.TakeDamage(25, -1);
            Assert.True(gizmo.isDestroyed);
            EngineHost.RunFor(5f);
            Assert.True(gizmo == null);
            Assert.Empty(u.Gizmo.all);
            Assert.Empty(errs);
            LoginManager.user = default; SaveLoadManager.active = null;
        }

        [Fact]
        public void G9_SavedGizmoLoadsFromTheServersArchive()
        {
            // Three red blocks at 40 each plus the base 10 give 130, the durability the view and
            // the deployed gizmo show.
            MetaOf(VoxelType.blockRed, 5).gizmoDurability = 40;
            Prefabs(VoxelType.blockRed);
            GizmoData();
            var srv = GameServer.Server.Start();
            try
            {
                GameServer.PlayerRec me;
                lock (srv.State) { me = srv.State.CreatePlayer("Driver"); LoginManager.SetToken(srv.State.NewToken(me), true); }
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() };
                G3_Tests.JoinRoomWith(0);
                var built = new GameObject("built"); // a gizmo saved earlier: three blocks in a row
                for (int i = 0; i < 3; i++)
                {
                    var b = new GameObject("b", typeof(VoxelData));
                    b.GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
                    b.transform.SetParent(built.transform); b.transform.localPosition = new Vector3(i * 2, 1, 0);
                }
                lock (srv.State) srv.State.Gizmos[77] = new GameServer.GizmoRec { Id = 77, Owner = me.Ugid, Title = "Racer", Data = srv.State.SaveFile(GameArchive.SaveArchive(built, null), "uga") };
                InventoryManager.GizmoRecordCache = null;
                Add<u.Server>(); Add<SaveLoadManager>(); Add<CameraWeatherManager>();
                SaveLoadManager.instance.LoadGizmosFromServerCoroutine(null);
                Assert.True(Network.N1_Tests.Wait(() => InventoryManager.GizmoRecordCache != null));

                var view = Ui<GizmoStatView>(2); // the inspector's stat panel shows the saved gizmo's model and stats
                view.Populate(InventoryManager.GizmoRecordCache[0]);
                // Bar reads a label through three levels of private _components fields in the stat
                // view.
                TMPro.TextMeshProUGUI Bar(string stat, string label) => Get<TMPro.TextMeshProUGUI>(Get<object>(Get<object>(Get<object>(view, "_components"), stat), "_components"), label);
                Assert.True(Network.N1_Tests.Wait(() => Bar("durabilityStat", "valueLabel").text == "130"));
                // Only red blocks were saved, so the might bar reports the missing gun mount.
                Assert.Equal("MISSING GUN MOUNT", Bar("mightStat", "missingVoxelAlertLabel").text);

                var pc = Driver();
                GameStateManager.gameState = GameState.destruction;
                u.Gizmo gizmo = null;
                var errs = Errors();
                // Id 78 is not among the player's loaded records, so deploying it is refused.
                Assert.False(SaveLoadManager.DeployGizmo(78, true, null, pc, g => gizmo = g, false)); // not one of mine
                Assert.True(SaveLoadManager.DeployGizmo(77, true, null, pc, g => gizmo = g, false)); // downloads its archive
                Assert.True(Network.N1_Tests.Wait(() => gizmo.voxels != null));
                Assert.Equal(3, gizmo.voxels.Length);
                Assert.Equal(130, gizmo.maxHp);
                // The blocks sit at x 0, 2 and 4 around a centre of 2. The first block's x of -2
                // halved is -1, and its y of 1 halved is 0.5.
                Assert.Equal(new Vector3(-1, 0.5f, 0), gizmo.voxels[0].transform.localPosition); // half scale, centred
                Assert.Empty(errs);
            }
            finally { srv.Stop(); LoginManager.user = default; }
        }
    }
}
