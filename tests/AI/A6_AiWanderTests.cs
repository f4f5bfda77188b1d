using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A6_AiWanderTests : EngineTest
    {
        [Fact]
        public void A6_LegacyBaddieSpawnsWithPayloadAndWanders()
        {
            A3_AgentTests.JoinRoom();
            AiWander.allAis.Clear();
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            colors.team1 = colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors);
            var prefab = EngineHost.CreatePrefab("Wander", typeof(PhotonView), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Pathfinding.Seeker), typeof(BotAI), typeof(Animator), typeof(AiWander));
            foreach (var n in new[] { "mesh", "InvulnBuffFX" }) new GameObject(n, typeof(SkinnedMeshRenderer)).transform.SetParent(prefab.transform, false);
            PhotonNetwork.DefaultPool.ResourceCache["Wander"] = prefab;
            var go = AiWander.Spawn("Wander", new Vector3(0, 1, 0), Quaternion.identity, 2, 3, hpGain: 2f);
            AiWander.Spawn("Wander", new Vector3(5, 1, 0), Quaternion.identity, 1, 4);
            var a = go.GetComponent<AiWander>();
            Assert.Equal(2, AiWander.allAis.Count);
            Assert.Equal(2, a.team);
            Assert.True(a.id <= -101);
            EngineHost.RunFor(2f);
            Assert.Equal(2 * Config.hpBase, a.hp); // hp gain from the payload
            Assert.Equal(2, AiWander.allAis.Count);
        }
    }
}
