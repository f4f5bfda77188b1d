/*
 * Checks three avatar paths. A packed outfit is round-tripped, including a shorter older form and
 * rejected lengths. A player is damaged through shield, lives and respawn. An avatar is dressed
 * from packed bytes against a catalog built from registered resources. Each test sets static state
 * it needs, and the damage test restores the game mode, started flag and respawn points it
 * changed.
 */
using System.Linq;
using Daldatec.Catalog;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G6_Tests : EngineTest
    {
        [Fact]
        public void G6_OutfitPacksAndUnpacks()
        {
            // R(k) gives one value per doll part, 0, k, 2k … 10k; R(30) ends at 300.
            int[] R(int k) => Enumerable.Range(0, 11).Select(i => i * k).ToArray();
            // Item 10 is set to 300; the two bytes after index 20 are then checked exactly.
            var items = R(30); items[10] = 300;
            // Non-zero alts 2 and 1 make the later loss of detail in the short form visible.
            var alts = new int[11]; alts[10] = 2; alts[3] = 1;
            // Body type 1, skin colour 7 and hair dye 9, as read back by the last assertion of the
            // round trip.
            var outfit = new AvatarOutfitData(1, items, alts, R(2), R(3), 7, 9);
            var packed = AvatarOutfitData.PackData(outfit);
            Assert.Equal(AvatarOutfitData.byteCount, packed.Length);
            Assert.Equal(0x2C, packed[21]); Assert.Equal(0x81, packed[22]); // item 300 with its alt bit
            Assert.Equal(1, AvatarOutfitData.GetBodyType(packed));

            // Unpacking goes through the constructor that takes the byte array.
            var back = new AvatarOutfitData(null, packed);
            Assert.Equal(items, back.itemIDs);
            Assert.Equal(alts, back.altIDs);
            Assert.Equal(R(2), back.primaryDyeIDs);
            Assert.Equal(R(3), back.teamDyeIDs);
            Assert.Equal((1, 7, 9), (back.bodyType, back.skinColorId, back.hairDyeId));

            // the older 47-byte form carries only the alt flag
            var old = new AvatarOutfitData(null, packed.Take(AvatarOutfitData.altItemOffset).ToArray());
            // Cut at altItemOffset, both alt 2 and alt 1 come back as 1, while item 300 survives
            // whole.
            Assert.Equal(1, old.altIDs[10]); Assert.Equal(1, old.altIDs[3]); Assert.Equal(300, old.itemIDs[10]);

            // lengths between the two forms, and null, are refused
            Assert.Null(new AvatarOutfitData(null, new byte[50]).itemIDs);
            // A null buffer leaves itemIDs null, the same as the 50-byte length.
            Assert.Null(new AvatarOutfitData(null, null).itemIDs);
            // A 10-byte buffer, shorter than either form, gives white for the torso team colour.
            Assert.Equal(Color.white, AvatarOutfitData.GetTorsoTeamColor(new byte[10]));
        }
            [Fact]
        public void G6_PlayerTakesHitsLosesShieldAndLives()
        {
            Tests.AI.A3_AgentTests.JoinRoom();
            // The old game mode is kept to put back at the end; death match with the game started
            // is what damage and respawn run under here.
            var mode = ScoreManager.gameMode; ScoreManager.gameMode = GameMode.death_match; GameStateManager.gameStarted = true;
            Add<LightManager>(); Add<CameraManager>();
            // The existing respawn points are saved and swapped for one point at (5, 1, 5).
            var points = ScoreManager.playerRespawnPoints; var spawn = new GameObject("respawn"); spawn.transform.position = new Vector3(5, 1, 5);
            ScoreManager.playerRespawnPoints = new[] { spawn }; // the level's respawn point
            // The object stays inactive while components and children are wired, so Awake runs
            // only at SetActive(true) with everything in place.
            var go = new GameObject("pc"); go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>(); pc.photonView = go.AddComponent<Photon.Pun.PhotonView>();
            pc.photonView.OwnerActorNr = Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber;
            pc.rb = go.AddComponent<Rigidbody>(); go.AddComponent<SphereCollider>();
            var bar = new GameObject("bar"); bar.SetActive(false); pc.healthbar = bar.AddComponent<HealthbarBillboard>(); // the bar UIManager would make
            foreach (var n in new[] { "Avatar_Mesh/Avatar_Animator", "InvulnBuffFX" }) Tests.Gameplay.G1_Tests.Path(go.transform, n);
            go.transform.Find("Avatar_Mesh/Avatar_Animator").gameObject.AddComponent<Animator>();
            Set(pc, "atlasedMesh", Tests.Gameplay.G1_Tests.Path(go.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>()); // as its avatar atlasing leaves it
            go.SetActive(true);
            // 100 hp, two lives and a shield.
            pc.hp = pc.maxHp = 100; pc.livesLeft = 2; pc.hasShield = true;
            // The 30 damage is absorbed whole: hp stays 100 and the shield is spent.
            pc.TakeDamage(30, -1, WeaponFamily.none, false);
            Assert.True(pc.hp == 100 && !pc.hasShield); // the shield takes the first hit
            EngineHost.RunFor(1f);
            // With no shield, 100 − 30 leaves 70.
            pc.TakeDamage(30, -1, WeaponFamily.none, false);
            Assert.Equal(70, pc.hp);
            // 80 against 70 hp kills the player, so lives drop from 2 to 1.
            pc.TakeDamage(80, -1, WeaponFamily.none, false);
            Assert.Equal(1, pc.livesLeft); // died: a life gone
            EngineHost.RunFor(5f);
            Assert.Equal(100, pc.hp); // respawned whole, at the level's point
            // Only x and z are compared, since y changes as the body falls.
            Assert.Equal((5f, 5f), (pc.tr.position.x, pc.tr.position.z)); // (no floor here: it falls from there)
            pc.TakeDamage(30, -1, WeaponFamily.none, false);
            // The same 30 damage right after respawning leaves hp at 100.
            Assert.Equal(100, pc.hp); // invulnerable for a while after respawning
            // Puts back each static changed at the start.
            ScoreManager.gameMode = mode; GameStateManager.gameStarted = false; ScoreManager.playerRespawnPoints = points; Tests.AI.A3_AgentTests.ClearPopups();
        }

        [Fact]
        public void G6_AvatarDressesFromItsPackedAppearance()
        {
            // Clears the static dye database by reflection so none from an earlier test remains
            // when the dyes below are registered.
            typeof(DyeItemManager).GetField("m_dyeItemDB", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            // Dyes 1, 2 and 3 are red, green and blue; all are skin-tagged.
            foreach (var (id, c) in new[] { (1, Color.red), (2, Color.green), (3, Color.blue) })
            {
                var d = ScriptableObject.CreateInstance<DyeItemData>(); d.friendlyId = id; d.color = c; d.tags = new[] { DyeTag.skin }; d.sortOrder = new[] { 0f, 0f };
                EngineHost.RegisterResource("Data/DyeItems/dye" + id, d);
            }
            var defaults = ScriptableObject.CreateInstance<AvatarDataDefaults>(); // every part's default item is 100
            // Every int field is set, so whichever field a part reads, its default is 100.
            foreach (var f in typeof(AvatarDataDefaults).GetFields().Where(f => f.FieldType == typeof(int))) f.SetValue(defaults, 100);
            EngineHost.RegisterResource("Data/AvatarDataDefaults", defaults);
            Mesh M(string n) => new Mesh { name = n };
            // Each item has "f" and "m" meshes named by id, so male item 100 gives "m100". It is
            // looked up by id + "v1".
            AvatarItemData Item(int id, params AlternateMesh[] alts)
            {
                var d = ScriptableObject.CreateInstance<AvatarItemData>();
                MeshMaterialPair P(string n) => new MeshMaterialPair { mesh = M(n + id), material = new Material((Shader)null) };
                d.MeshData = new AvatarItemMeshData { MeshMaterialPair = new[] { P("f"), P("m") }, AlternateMeshes = alts };
                d.LookupData = new AvatarItemLookupData("item" + id, "", DollParts.Hat) { FriendlyId = id, FriendlyIdLookup = id + "v1" };
                return d;
            }
            // Item 101 has two alternates: a null mesh, and a male mesh named "short101".
            var items = new[] { Item(100), Item(101, new AlternateMesh { isNullMesh = true }, new AlternateMesh { altMaleMesh = M("short101") }) };
            SingleMonoBehaviour<AssetBundleDownloadManager>.instance = null; Tests.Meta.M2_Tests.Scene<AssetBundleDownloadManager>(a => Set(a, "assetBundleMode", AssetBundleMode.NoBundles));
            // The lookup table is keyed by FriendlyIdLookup, "100v1" and "101v1".
            Tests.Meta.M2_Tests.Scene<AvatarItemManager>(a => { Set(a, "avatarItemData", items); a.avatarItemDataLookups = items.ToDictionary(i => i.LookupData.FriendlyIdLookup, i => i.LookupData); });

            // Feet get 999, which is not in the catalog, so the default 100 is expected there.
            var ids = Enumerable.Repeat(100, 11).ToArray(); ids[(int)DollParts.Hat] = ids[(int)DollParts.Hair] = 101; ids[(int)DollParts.Feet] = 999; // an item not in the catalog
            var alts = new int[11]; alts[(int)DollParts.Hat] = 2; alts[(int)DollParts.Hair] = 1; // the hat hidden, the hair under a cap
            // Primary dye 2 is green and team dye 3 is blue; skin colour 1 in the outfit is red.
            var primary = Enumerable.Repeat(2, 11).ToArray(); var team = Enumerable.Repeat(3, 11).ToArray();
            var avatar = Add<PlayerAvatar>();
            avatar.meshes = Enumerable.Range(0, 11).Select(i => new GameObject("part" + i).AddComponent<SkinnedMeshRenderer>()).ToList();
            // The hat starts with a mesh, so the null check below shows it was cleared rather than
            // never set.
            avatar.meshes[(int)DollParts.Hat].sharedMesh = M("old");
            avatar.UpdateAvatar(7, AvatarOutfitData.PackData(new AvatarOutfitData(1, ids, alts, primary, team, 1, 3)), "portrait-url");
            // Two frames let the avatar apply the outfit.
            EngineHost.Step(2);
            Assert.Equal("portrait-url", avatar.CharacterPortraitURL);
            Assert.Equal("m100", avatar.meshes[(int)DollParts.Torso].sharedMesh.name); // the male body's mesh
            Assert.Equal("m100", avatar.meshes[(int)DollParts.Feet].sharedMesh.name); // the part's default instead
            Assert.Null(avatar.meshes[(int)DollParts.Hat].sharedMesh); // concealed by its null alternate
            Assert.Equal("short101", avatar.meshes[(int)DollParts.Hair].sharedMesh.name);
            var mat = avatar.meshes[(int)DollParts.Torso].material;
            Assert.Equal((Color.green, Color.blue, Color.red), (mat.GetColor(MaterialProp.PrimaryDye), mat.GetColor(MaterialProp.TeamColor), mat.GetColor(MaterialProp.SkinColor)));
        }
    }
}
