/*
 * Checks two ways a wandering baddie is put back or taken out of play, both on the scene from
 * A6_AiWanderTests.Scene. A baddie that cannot move is moved to a BaddieSpawner-tagged object,
 * while one given an expiry time is removed without splitting. An avatar-based baddie killed in a
 * time trial comes back shortly after. Each test pins or floats its bodies so that the final
 * positions and flags show only what the AI did.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A6_RespawnTests : EngineTest
    {
        [Fact]
        public void A6_StuckBaddieRespawnsAndTimedBaddieExpires()
        {
            A6_AiWanderTests.Scene();
            // The spawner sits at (30, 1, 30); the exact position is asserted after the respawn.
            new GameObject("spawner") { tag = "BaddieSpawner" }.transform.position = new Vector3(30, 1, 30);
            var stuck = AiWander.Spawn("Wander", new Vector3(0, 1, 0), Quaternion.identity, 2, 3).GetComponent<AiWander>();
            // Its expiry falls 3 s after spawn, well inside the 5 s run that follows.
            var timed = AiWander.Spawn("Wander", new Vector3(5, 1, 0), Quaternion.identity, 2, 4, _expiresAt: Time.time + 3).GetComponent<AiWander>();
            // Kinematic bodies cannot be pushed by physics, so neither baddie ever makes progress.
            stuck.rb.isKinematic = timed.rb.isKinematic = true; // wedged where they stand
            EngineHost.RunFor(5f);
            Assert.True(timed == null); // its time was up: gone, not split
            Assert.Equal(new Vector3(0, 1, 0), stuck.rb.position);
            // Together with the first run, 5 + 12 = 17 s pass without progress, past the 14 s
            // limit.
            EngineHost.RunFor(12f); // no progress for 14 s: put back at a baddie spawner
            Assert.Equal(new Vector3(30, 1, 30), stuck.rb.position);
            // Only the stuck baddie remains, which shows that the expired one left no creeps
            // behind.
            Assert.Single(AiWander.allAis);
            AiWander.allAis.Clear();
        }

        [Fact]
        public void A6_AvatarBaddieRespawnsInATimeTrial()
        {
            A6_AiWanderTests.Scene();
            var prefab = EngineHost.CreatePrefab("Npc", typeof(PhotonView), typeof(Rigidbody), typeof(SphereCollider), typeof(Pathfinding.Seeker), typeof(BotAI), typeof(PlayerAvatar), typeof(AtlasAvatarTextures), typeof(AiWander));
            Tests.Gameplay.G1_Tests.Path(prefab.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer));
            Tests.Gameplay.G1_Tests.Path(prefab.transform, "Avatar_Mesh/Avatar_Animator", typeof(Animator));
            Tests.Gameplay.G1_Tests.Path(prefab.transform, "InvulnBuffFX");
            PhotonNetwork.DefaultPool.ResourceCache["Npc"] = prefab;
            // Empty weapon and gadget tables leave only the gun registered on the next line for
            // the avatar to hold.
            SaveLoadManager.weaponPrefabs = new GameObject[(int)WeaponFamily.none]; InventoryManager.GadgetRecordCache = new GadgetRecord[0]; // its gun: the fallback prefab
            Tests.Gameplay.G6_InputTests.Gun<HandHeldWeapon>((WeaponFamily)6, null);
            var mode = ScoreManager.gameMode; ScoreManager.gameMode = GameMode.time_trial;
            var a = AiWander.Spawn("Npc", new Vector3(0, 1, 0), Quaternion.identity, 2, 3).GetComponent<AiWander>();
            // No ground is built here, so gravity is turned off to keep the body in place.
            a.rb.useGravity = false;
            Assert.True(a.usesAvatar);
            EngineHost.Step(2);
            a.GetComponent<PhotonView>().RPC("RPCAIWanderClearInvulnerable", RpcTarget.All);
            a.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 500f, 7, 0, 0f, 0f);
            EngineHost.Step(2);
            // A dead baddie also has its navigation agent turned off.
            Assert.True(a.isDead && !a.agent.enabled); // down...
            EngineHost.RunFor(3.2f);
            Assert.True(a != null && !a.isDead && a.agent.enabled); // ...and back, few players on its team
            Assert.Single(AiWander.allAis);
            // Static tables are reset to null so later tests do not see this gun.
            AiWander.allAis.Clear(); ScoreManager.gameMode = mode; SaveLoadManager.weaponPrefabs = null; InventoryManager.GadgetRecordCache = null;
        }
    }
}
