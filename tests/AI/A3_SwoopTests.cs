/*
 * Spawns a fighter-pilot agent over a ground box, with the local player 20 units ahead as its
 * prey. It runs until the swoop both starts and finishes, checking wind immunity, flight gains and
 * damage immunity during the dive, and checking that they are restored afterwards.
 */
using AI;
using AI.Actions;
using AI.BehaviorTrees;
using AI.Components;
using AI.Core;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A3_SwoopTests : EngineTest
    {
        [Fact]
        public void A3_FighterPilotSwoopsOnItsTarget()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear(); PlayerCharacter.allPlayers.Clear();
            // Seeding Unity's random generator makes the pilot's flight repeatable between runs.
            Random.InitState(3);
            var ground = new GameObject("ground", typeof(BoxCollider)).transform; ground.localScale = new Vector3(100, 1, 100); ground.position = new Vector3(0, -1, 0);
            var prefab = A3_AgentTests.AgentPrefab("Pilot", AIType.Flyer, new FighterPilotBehaviorTree().Create(), typeof(AgentFlightController));
            prefab.GetComponent<AgentFlightController>().targetAltitude = 1; // cruises low
            var stats = prefab.GetComponent<AgentController>().baseStats;
            // A scan range of 40 covers the prey 20 away; speed is pinned at 6.
            stats.minSpeed = stats.maxSpeed = 6; stats.scanRange = 40; stats.maxProjectileAttackRange = 12;
            var me = PlayerCharacter.localInstance; // the pilot's prey
            me.tr = me.transform; me.hp = 100; me.livesLeft = 1; me.tr.position = new Vector3(0, 0, 20);
            PlayerCharacter.allPlayers.Add(me);
            Assert.True(AIManager.SpawnNoLimit("Pilot", new Vector3(0, 6, 0)));
            var a = AIManager.allAis[0];
            var fc = a.GetComponent<AgentFlightController>();
            bool dove = false;
            Assert.True(EngineHost.RunUntil(() =>
            {
                // The dove flag latches, so the in-dive checks run only on the first frame the
                // swoop key reads true.
                if (!dove && a.Context.GetOrDefault(SwoopAttack.SwoopKey, false))
                {
                    dove = true; // rose above the target, hovered, now dives: immune to wind and to hits
                    // Defaulting isInvulnerable to true means this passes only when the key is
                    // present and false.
                    Assert.True(a.immuneToWind && fc.accelerationKd == 4 && !a.Context.GetOrDefault("isInvulnerable", true));
                    a.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
                    Assert.Equal(100, a.hp);
                }
                // The loop ends once the dive has happened and the target key has been removed,
                // within 3000 steps.
                return dove && !a.Context.ContainsKey("targetPlayer"); // the attack is complete
            }, 3000));
            Assert.True(a.tr.position.y <= 1 && Mathf.Abs(a.tr.position.z - 20) < 8, a.tr.position.ToString()); // down by the prey
            Assert.False(a.immuneToWind);
            Assert.Equal(1, fc.accelerationKd); // flight settings restored
            a.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            // With the swoop over, the same 30 damage lands: 100 - 30 = 70.
            Assert.Equal(70, a.hp);
            PlayerCharacter.allPlayers.Clear(); AIManager.allAis.Clear();
        }
    }
}
