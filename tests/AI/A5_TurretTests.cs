using AI.Components;
using AI.Core;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A5_TurretTests : EngineTest
    {
        [Fact]
        public void A5_PoisonTurretGrowsAimsAndDies()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear();
            TurretController.allTurrets.Clear();
            int shots = 0;
            var prefab = EngineHost.CreatePrefab("Turret", typeof(PhotonView), typeof(Rigidbody), typeof(SuperArtillery), typeof(TurretController));
            var barrel = new GameObject("barrel", typeof(MeshRenderer)).transform;
            barrel.SetParent(prefab.transform, false);
            Set(prefab.GetComponent<SuperArtillery>(), "pitchTransform", barrel);
            prefab.GetComponent<Rigidbody>().isKinematic = true;
            var tc = prefab.GetComponent<TurretController>();
            tc.baseStats = ScriptableObject.CreateInstance<AIStatsData>();
            tc.growthTime = 1f;
            tc.behaviorTree = new BehaviorTree("t", null) { Root = new ActionNode("Shoot", _ => shots++) };
            PhotonNetwork.DefaultPool.ResourceCache["Turret"] = prefab;
            PhotonNetwork.DefaultPool.ResourceCache["Rock"] = EngineHost.CreatePrefab("Rock", typeof(PhotonView));

            Assert.False(AIManager.SpawnTurret("Rock", Vector3.zero, Quaternion.identity)); // not a turret
            Assert.True(AIManager.SpawnTurret("Turret", Vector3.zero, Quaternion.identity));
            Assert.True(AIManager.SpawnTurret("Turret", new Vector3(10, 0, 0), Quaternion.identity));
            Assert.True(TurretController.CanSpawnTurret());
            Assert.True(AIManager.SpawnTurret("Turret", new Vector3(0, 0, -10), Quaternion.identity));
            Assert.False(TurretController.CanSpawnTurret()); // at most 3
            var (t0, t1) = (TurretController.allTurrets[0], TurretController.allTurrets[1]);
            Assert.True(t0.id <= -101);
            t0.Context.Set("targetPlayer", (PlayerOrAi)t1);
            EngineHost.RunFor(0.5f);
            Assert.Equal(0, shots); // still growing
            EngineHost.RunFor(2f);
            Assert.True(shots > 0);
            Assert.True(Vector3.Dot(t0.transform.forward, Vector3.right) > 0.9f); // aimed at its target
            t1.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 1000f, 7, 0, 0f, 0f);
            EngineHost.Step(2);
            Assert.Equal(2, TurretController.allTurrets.Count);
            Assert.True(TurretController.CanSpawnTurret());
        }
    }
}
