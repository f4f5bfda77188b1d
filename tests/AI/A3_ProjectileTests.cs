/*
 * Checks a shooter agent against a player 8 units ahead. The agent's behaviour tree aims at the
 * player and fires a projectile attack. The test then waits for the first hit, checks its damage,
 * checks that no second hit comes during the cooldown, and waits for the next hit.
 */
using AI;
using AI.Actions;
using AI.Core;
using Tests.Gameplay;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A3_ProjectileTests : EngineTest
    {
        [Fact]
        public void A3_ShooterLobsABallThatHitsThePlayer()
        {
            A3_AgentTests.JoinRoom();
            // Static registries carry over from earlier tests. Emptying them makes the spawned
            // shooter index 0 in allAis.
            AIManager.allAis.Clear(); PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear();
            // A fixed seed makes the random draws, such as the cooldown length, repeat on every
            // run.
            Random.InitState(2); GameStateManager.gameStarted = true; // in a match
            SingleMonoBehaviour<CameraManager>.instance = null; Add<CameraManager>(); Add<LightManager>(); // shakes and dims as the ball hits
            // The ball goes into the Photon pool's resource cache under its name, so a network
            // spawn of "BowlingBallAI" finds it.
            var ball = Photon.Pun.PhotonNetwork.DefaultPool.ResourceCache["BowlingBallAI"] = G6_InputTests.Projectile<Bullet>("BowlingBallAI", 5); // the baddie's ball
            // The 10 damage per shot is what takes the player from 100 to the 90 asserted below.
            ball.GetComponent<Rigidbody>().useGravity = true; ball.layer = Layer.bullet; ball.GetComponent<Bullet>().damagePerShot = 10;
            var pc = G8_SpecialBlockTests.Player(new Vector3(0, 1, 8)); pc.team = 1; pc.GetComponent<SphereCollider>().radius = 1; // a body two high
            A3_AgentTests.AgentPrefab("Shooter", AIType.small, new SequenceNode("Attack", new ActionNode("Target", c => c.Set<PlayerOrAi>("targetPlayer", pc)), new ProjectileAttack("Shoot")));
            Assert.True(AIManager.SpawnNoLimit("Shooter", new Vector3(0, 1, 0)));
            AIManager.allAis[0].rb.useGravity = false; // no floor here
            Assert.True(EngineHost.RunUntil(() => pc.hp < 100, 100)); // the first shot flies the 8 units and hits
            var hp = pc.hp;
            Assert.Equal(90, hp);
            // 1.5 s leaves the check inside the shortest 2 s cooldown.
            EngineHost.RunFor(1.5f);
            Assert.Equal(hp, pc.hp); // no second shot during its 2-3 s cooldown
            Assert.True(EngineHost.RunUntil(() => pc.hp < hp, 200));
            // Resets the shared static state because tests run in a fixed order in one static
            // world.
            AIManager.allAis.Clear(); PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear(); A3_AgentTests.ClearPopups(); GameStateManager.gameStarted = false;
        }
    }
}
