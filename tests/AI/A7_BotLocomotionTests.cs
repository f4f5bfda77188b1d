using AI;
using AI.Core;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A7_BotLocomotionTests : EngineTest
    {
        [Fact]
        public void A7_BotFollowsSeekerPathOnFoot()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear();
            var goal = new Vector3(0, 0, 15);
            new GameObject("ground", typeof(BoxCollider)).transform.localScale = new Vector3(100, 1, 100);
            A3_AgentTests.AgentPrefab("Walker", AIType.small, new ConditionNode("NoTarget?", c => !c.ContainsKey("go"),
                new ActionNode("Go", c => { c.Set("go", true); c.Agent.SetTarget(goal); })));
            Assert.True(AIManager.SpawnNoLimit("Walker", new Vector3(0, 1, 0)));
            var bot = AIManager.allAis[0].GetComponent<BotAI>();
            EngineHost.RunFor(3f);
            Assert.Equal(goal, bot.Target);
            Assert.True(bot.transform.position.z > 3f, bot.transform.position.ToString());
            AIManager.allAis.Clear();
        }
    }
}
