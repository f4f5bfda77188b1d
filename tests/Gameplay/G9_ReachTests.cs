using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G9_ReachTests : EngineTest
    {
        // A gizmo build with the steering wheel, engine and (if wheels) wheel blocks, edited; its exit windows, assembly HUD and player.
        static (DialogBox, GizmoMissingPartsAlert, GizmoAssemblyManager, VoxelData) Gizmo(bool wheels)
        {
            BuildScene(); G9_Tests.GizmoData(); var slm = Add<SaveLoadManager>(); Add<u.Server>();
            SaveLoadManager.active = new LevelRef("Racer", 5, null, true);
            LoginManager.user = new UserRecord { ugid = 9 }; LoginManager.player = new ServerPlayer { ugid = 9, states = new[] { (int)PlayerState.SavedGizmo } };
            var level = ConstructionGameStateManager.level; level.AddComponent<Animation>(); level.AddComponent<AssemblePartsEffect>(); // as the level prefab has
            var types = new[] { VoxelType.gizmoSteeringWheelL1, VoxelType.gizmoEngineL1, VoxelType.wagonWheel };
            var cats = new[] { VoxelCategories.SteeringWheel, VoxelCategories.Engine, VoxelCategories.Wheel };
            VoxelData b = null;
            for (int i = 0; i < (wheels ? 3 : 2); i++) { MetaOf(types[i], 1).VoxelCategories.Add(cats[i]); b = new GameObject("b", typeof(VoxelData)).GetComponent<VoxelData>(); b.voxelType = types[i]; b.transform.SetParent(level.transform); b.transform.localPosition = new Vector3(2 * i, 0, 0); }
            slm.SaveLevelBackup(); // an edit
            WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleModalContent<DialogBox>.instance = null; SingleWindow<GizmoMissingPartsAlert>.instance = null; SingleMonoBehaviour<GizmoAssemblyManager>.instance = null;
            Ui<LevelUpScreen>().gameObject.SetActive(false); Ui<ModalWindow>(1).gameObject.SetActive(false);
            var box = Ui<DialogBox>(); var alert = Ui<GizmoMissingPartsAlert>(); box.gameObject.SetActive(false); alert.gameObject.SetActive(false);
            var cgsm = ConstructionGameStateManager.instance;
            cgsm.saveAssembleEffectPrefab = EngineHost.CreatePrefab("fx", typeof(ParticleSystem)); cgsm.saveEffectPrefab = EngineHost.CreatePrefab("fx2", typeof(ParticleSystem));
            var gsm = GameStateManager.instance; gsm.groundPlaneConstruction = new GameObject("grid").AddComponent<MeshRenderer>(); gsm.groundPlaneConstruction.material = new Material((Shader)null);
            foreach (var c in new[] { "TL", "TR", "BL", "BR" }) Set(gsm, "gridCorner" + c, new GameObject(c));
            var me = new GameObject("me", typeof(PhotonView), typeof(BoxCollider), typeof(Rigidbody), typeof(Animator)).AddComponent<PlayerCharacter>();
            PlayerCharacter.localInstance = me; me.animator = me.GetComponent<Animator>(); me.enabled = false; // (its own loop is not under test)
            return (box, alert, Ui<GizmoAssemblyManager>(1), b);
        }

        public override void Dispose()
        {
            GizmoAssemblyManager.assembling = false; PlayerCharacter.localInstance = null; LoginManager.user = default; LoginManager.player = null; SaveLoadManager.active = null;
            base.Dispose();
        }

        [Fact]
        public void G9_ExitingAGizmoWithoutWheelsNamesWhatIsMissing()
        {
            var (box, alert, _, _) = Gizmo(false);
            var errs = Errors();
            BuildTopBar.instance.ExitGizmoPublic(); // the exit button
            Assert.True(alert.isPushed && !box.isOpen);
            Assert.Equal("Your Gizmo is missing:\nWheels or Propeller", Get<TMPro.TextMeshProUGUI>(alert, "missingPartsText").text);
            Assert.Empty(errs);
        }

        [Fact]
        public void G9_SavingAGizmoOnExitAssemblesItsParts()
        {
            var (box, alert, gam, wheel) = Gizmo(true);
            var errs = Errors();
            BuildTopBar.instance.ExitGizmoPublic();
            Assert.False(alert.isPushed);
            Assert.Equal("Save changes to your Gizmo before exiting?", Get<TMPro.TextMeshProUGUI>(box, "messageField").text);
            box.ExecuteOnAccept(); // "Yes"
            Assert.True(GizmoAssemblyManager.assembling && wheel.transform.localPosition.y > 5f); // the last part waits above its place
            EngineHost.Step(3);
            gam.Pause(); var held = wheel.transform.localPosition; EngineHost.RunFor(0.5f); // (the selfie button's pause)
            Assert.Equal(held, wheel.transform.localPosition);
            gam.Unpause();
            var title = Get<TMPro.TextMeshProUGUI>(Get<object>(gam, "_components"), "titleText");
            Assert.True(EngineHost.RunUntil(() => title.text == "GIZMO COMPLETE!", 200));
            Assert.Equal(new Vector3(4, 0, 0), wheel.transform.localPosition); // all landed
            Assert.Empty(errs);
        }

        static T Child<T>(Transform parent, float w, float h) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(parent, false); ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
            return go.AddComponent<T>();
        }

        [Fact]
        public void G11_BuildToolArrowsLightTheirChevronsInTurn()
        {
            var bar = Child<RectTransform>(new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform, 60, 40).gameObject;
            bar.SetActive(false);
            var arrows = new ArrowGraphic[3];
            for (int i = 0; i < 3; i++) arrows[i] = Child<ArrowGraphic>(bar.transform, 20, 40);
            var bta = bar.AddComponent<BuildToolArrows>(); bta.animationSpeed = 0.5f; bta.loopDelay = 1; // as the prefab sets them
            bar.SetActive(true); // the build tool shows them
            EngineHost.Step(2);
            Assert.All(arrows, a => Assert.Equal(0.1f, a.color.a));
            Assert.True(EngineHost.RunUntil(() => arrows[2].color.a == 1f, 300)); // the lit arrow walks right, a fading trail behind
            Assert.Equal(new[] { 0.1f, 0.5f }, new[] { arrows[0].color.a, arrows[1].color.a });
            var mesh = arrows[0].GetComponent<CanvasRenderer>().mesh;
            Assert.Equal(6, mesh.vertexCount); // a chevron: two arms meeting at the tip
            Assert.Equal(12, mesh.triangles.Length);
            Assert.Contains(new Vector3(10, 0, 0), mesh.vertices);
            Assert.Contains(new Vector3(3, 0, 0), mesh.vertices); // the notch, 0.35 of the width back
        }

        [Fact]
        public void U6_RadialLayoutCutsItsRingIntoSlices()
        {
            var group = Child<RadialLayoutGroup>(new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform, 200, 200);
            group.gameObject.SetActive(false); group.inFill = 20; group.margin = 0.5f;
            var slices = new GeometricGraphic[4];
            for (int i = 0; i < 4; i++) { slices[i] = Child<GeometricGraphic>(group.transform, 10, 10); slices[i].gameObject.AddComponent<LayoutElement>(); }
            group.gameObject.SetActive(true);
            EngineHost.Step(2);
            Assert.Equal((25f, 20f), (slices[0].fillPercent, slices[0].borderWidth));
            Assert.True(Vector3.Distance(new Vector3(0, 100, 0), slices[0].transform.localPosition) < 1e-3f); // the first at the top, half the size out
            var mesh = slices[1].GetComponent<CanvasRenderer>().mesh;
            Assert.Equal(34, mesh.vertexCount); // 16 ring steps: 17 outer and 17 inner points
            Assert.Equal(96, mesh.triangles.Length);
            Assert.All(mesh.vertices, v => Assert.InRange(v.magnitude, 79.99f, 100.01f));
        }
    }
}
