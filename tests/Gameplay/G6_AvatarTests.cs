using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G6_Tests : EngineTest
    {
        [Fact]
        public void G6_OutfitPacksAndUnpacks()
        {
            int[] R(int k) => Enumerable.Range(0, 11).Select(i => i * k).ToArray();
            var items = R(30); items[10] = 300;
            var alts = new int[11]; alts[10] = 2; alts[3] = 1;
            var outfit = new AvatarOutfitData(1, items, alts, R(2), R(3), 7, 9);
            var packed = AvatarOutfitData.PackData(outfit);
            Assert.Equal(AvatarOutfitData.byteCount, packed.Length);
            Assert.Equal(0x2C, packed[21]); Assert.Equal(0x81, packed[22]); // item 300 with its alt bit
            Assert.Equal(1, AvatarOutfitData.GetBodyType(packed));

            var back = new AvatarOutfitData(null, packed);
            Assert.Equal(items, back.itemIDs);
            Assert.Equal(alts, back.altIDs);
            Assert.Equal(R(2), back.primaryDyeIDs);
            Assert.Equal(R(3), back.teamDyeIDs);
            Assert.Equal((1, 7, 9), (back.bodyType, back.skinColorId, back.hairDyeId));

            // the older 47-byte form carries only the alt flag
            var old = new AvatarOutfitData(null, packed.Take(AvatarOutfitData.altItemOffset).ToArray());
            Assert.Equal(1, old.altIDs[10]); Assert.Equal(1, old.altIDs[3]); Assert.Equal(300, old.itemIDs[10]);

            // lengths between the two forms, and null, are refused
            Assert.Null(new AvatarOutfitData(null, new byte[50]).itemIDs);
            Assert.Null(new AvatarOutfitData(null, null).itemIDs);
            Assert.Equal(Color.white, AvatarOutfitData.GetTorsoTeamColor(new byte[10]));
        }
            [Fact]
        public void G6_PlayerTakesHitsLosesShieldAndLives()
        {
            Tests.AI.A3_AgentTests.JoinRoom();
            var mode = ScoreManager.gameMode; ScoreManager.gameMode = GameMode.death_match; GameStateManager.gameStarted = true;
            Add<LightManager>(); Add<CameraManager>();
            var points = ScoreManager.playerRespawnPoints; var spawn = new GameObject("respawn"); spawn.transform.position = new Vector3(5, 1, 5);
            ScoreManager.playerRespawnPoints = new[] { spawn }; // the level's respawn point
            var go = new GameObject("pc"); go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>(); pc.photonView = go.AddComponent<Photon.Pun.PhotonView>();
            pc.photonView.OwnerActorNr = Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber;
            pc.rb = go.AddComponent<Rigidbody>(); go.AddComponent<SphereCollider>();
            var bar = new GameObject("bar"); bar.SetActive(false); pc.healthbar = bar.AddComponent<HealthbarBillboard>(); // the bar UIManager would make
            foreach (var n in new[] { "Avatar_Mesh/Avatar_Animator", "InvulnBuffFX" }) Tests.Gameplay.G1_Tests.Path(go.transform, n);
            go.transform.Find("Avatar_Mesh/Avatar_Animator").gameObject.AddComponent<Animator>();
            Set(pc, "atlasedMesh", Tests.Gameplay.G1_Tests.Path(go.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>()); // as its avatar atlasing leaves it
            go.SetActive(true);
            pc.hp = pc.maxHp = 100; pc.livesLeft = 2; pc.hasShield = true;
            pc.TakeDamage(30, -1, WeaponFamily.none, false);
            Assert.True(pc.hp == 100 && !pc.hasShield); // the shield takes the first hit
            EngineHost.RunFor(1f);
            pc.TakeDamage(30, -1, WeaponFamily.none, false);
            Assert.Equal(70, pc.hp);
            pc.TakeDamage(80, -1, WeaponFamily.none, false);
            Assert.Equal(1, pc.livesLeft); // died: a life gone
            EngineHost.RunFor(5f);
            Assert.Equal(100, pc.hp); // respawned whole, at the level's point
            Assert.Equal((5f, 5f), (pc.tr.position.x, pc.tr.position.z)); // (no floor here: it falls from there)
            pc.TakeDamage(30, -1, WeaponFamily.none, false);
            Assert.Equal(100, pc.hp); // invulnerable for a while after respawning
            ScoreManager.gameMode = mode; GameStateManager.gameStarted = false; ScoreManager.playerRespawnPoints = points; Tests.AI.A3_AgentTests.ClearPopups();
        }
    }
}
