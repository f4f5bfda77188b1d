/*
 * Tests a flying agent whose tree sets one goal that it then follows, and tests ThreeAxisPID's
 * per-axis proportional gains, integral build-up and reset.
 */
using AI;
using AI.Components;
using AI.Core;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A4_FlightTests : EngineTest
    {
        [Fact]
        public void A4_FlyingAgentFollowsItsPath()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear();
            var goal = new Vector3(20, 4, 0);
            Random.InitState(5);
            // The condition passes only while "go" is missing, so the target is set once and never
            // again.
            var stats = A3_AgentTests.AgentPrefab("Flyer", AIType.Flyer, new ConditionNode("NoTarget?", c => !c.ContainsKey("go"),
                new ActionNode("Go", c => { c.Set("go", true); c.Agent.SetTarget(goal); })), typeof(AgentFlightController)).GetComponent<AgentController>().baseStats;
            stats.minSpeed = stats.maxSpeed = 5f;
            Assert.True(AIManager.SpawnNoLimit("Flyer", new Vector3(0, 4, 0)));
            var a = AIManager.allAis[0];
            // Passing the flight controller as the motion type makes it the context's agent.
            Assert.Equal(a.Context.Agent, a.GetComponent<AgentFlightController>());
            EngineHost.RunFor(4f);
            var p = a.transform.position;
            Assert.True(p.x > 4f, p.ToString()); // heading along the path to x = 20
            Assert.True(Mathf.Abs(p.z) < 2f, p.ToString());
        }

        [Fact]
        public void A4_ThreeAxisPIDSteersEachAxis()
        {
            var pid = new ThreeAxisPID(new Vector3(1, 2, 0), Vector3.zero, Vector3.zero);
            // The per-axis error between the two vectors, (3,2,5), is scaled by gains (1,2,0),
            // giving (3,4,0); a zero gain cancels the z axis.
            Assert.Equal(new Vector3(3, 4, 0), pid.Update(Vector3.zero, new Vector3(3, 2, 5), 0.1f));
            // A pure integral gain of 1: the same error again gives a bigger output, and Reset
            // brings back the first value.
            var pi = new ThreeAxisPID(0f, 1f, 0f);
            var first = pi.Update(Vector3.zero, Vector3.one, 0.5f);
            Assert.True(pi.Update(Vector3.zero, Vector3.one, 0.5f).x > first.x); // the integral builds up
            pi.Reset();
            Assert.Equal(first, pi.Update(Vector3.zero, Vector3.one, 0.5f));
        }
    }
}
