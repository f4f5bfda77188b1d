/*
 * Builds a local player ready for a match, plus gun, projectile and enemy-bot helpers, and then
 * plays keys, mouse and pickups through EngineHost frames. Me sets many statics, including the
 * local instance, the player list, the login player, the weapon prefab table and the gadget cache.
 * Forget clears them; it runs from Dispose here and in the ground tests. Gun fills the weapon
 * table that Me sizes, so Me must come first. Press holds a key for one frame and releases it for
 * the next.
 */
using System.Collections.Generic;
using Daldatec.DataOld;
using Photon.Pun;
using UnityEngine;
using Xunit;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.Gameplay
{
    public class G6_InputTests : EngineTest
    {
        // The local player as its prefab holds it, joined to a room, with the camera, HUD ammo tray, fire button and nameplates.
        internal static PlayerCharacter Me()
        {
            Tests.AI.A3_AgentTests.JoinRoom(); NewtonVR.NVRPlayer.throwEndTime = 0; // no throw from an earlier scene
            // A chat colour template with the four colour ids, registered as a resource at its
            // data path.
            var chat = ScriptableObject.CreateInstance<ChatColorData>();
            Set(chat, "Colors", new List<global::UI.Systems.Social.Chat.ChatColor> { new() { id = "player" }, new() { id = "stranger" }, new() { id = "friend" }, new() { id = "group" } });
            chat.InitializeColorMap(); EngineHost.RegisterResource("Data/Templates/ChatColors", chat);
            // Kept inactive until every component and child path is in place, so Awake sees a
            // complete player.
            var go = new GameObject("pc"); go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>(); pc.photonView = go.AddComponent<PhotonView>(); pc.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            pc.rb = go.AddComponent<Rigidbody>(); go.AddComponent<SphereCollider>();
            var bar = new GameObject("bar"); bar.SetActive(false); pc.healthbar = bar.AddComponent<HealthbarBillboard>();
            // Creates each chain of named children under the player.
            foreach (var n in new[] { "Avatar_Mesh/Avatar_Animator/GR_CHEST/Jetpack_Offset", "InvulnBuffFX" }) G1_Tests.Path(go.transform, n);
            go.transform.Find("Avatar_Mesh/Avatar_Animator").gameObject.AddComponent<Animator>();
            Set(pc, "atlasedMesh", G1_Tests.Path(go.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>());
            // The melee hammer is placed under the right-hand path.
            Set(pc, "meleeWeapon", G1_Tests.Path(go.transform, "Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset/MeleeHammerA"));
            new GameObject("cm", typeof(Camera)).AddComponent<CameraManager>(); G1_Tests.TeamColors();
            // One particle prefab serves as both block explosion and zap hit. It is also the
            // potato gadget's collision effect below.
            var gsm = GameStateManager.instance; gsm.blockExplosionPrefabs = gsm.hitEffectZap = new[] { EngineHost.CreatePrefab("boom", typeof(ParticleSystem)) };
            var plate = EngineHost.CreatePrefab("plate"); G1_Tests.Path(plate.transform, "Contents/MeterElement/Background", typeof(MeshRenderer));
            // The healthbar prefab needs the Contents/MeterElement/Background renderer path
            // created just above.
            M5.Ui<UIManager>(ui => Set(ui, "healthbarPrefab", M5.Wire(plate.AddComponent<HealthbarBillboard>())));
            M5.Ui<MiniGame.GadgetLoadoutTray>(); M5.Ui<InteractButton>().enabled = false; // (only its fire event is used)
            go.SetActive(true);
            // The player list holds only this player.
            PlayerCharacter.localInstance = pc; PlayerCharacter.allPlayers.Clear(); PlayerCharacter.allPlayers.Add(pc);
            // Team 1 against the bots' team 2 in Enemy, so the bots are foes.
            pc.hp = pc.maxHp = 100; pc.livesLeft = 3; pc.team = 1; pc.rb.useGravity = false; // (no floor here)
            // One slot per weapon family below none, indexed by family; Gun writes its prefab into
            // its slot.
            SaveLoadManager.weaponPrefabs = new GameObject[(int)WeaponFamily.none];
            LoginManager.player = new ServerPlayer { meta = new ServerPlayer.Meta(), states = new int[0] };
            var potato = ScriptableObject.CreateInstance<GadgetItemData>(); // the default gadget, whose hit effect a hammer blow shows
            potato.WeaponFamilyId = WeaponFamily.potatoGun; potato.Tier = 1; potato.IndexInTier = 2; potato.CollisionEffectPrefab = gsm.hitEffectZap[0];
            var rec = new GadgetRecord { gadget = "g01002", stats = new GadgetStats() }; Set(rec, "gadgetItemData", potato); // with the stats the server sends
            InventoryManager.GadgetRecordCache = new[] { rec }; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGadgetLoadout", new GadgetRecord[3]); // an empty loadout takes the cached gadget
            return pc;
        }

        // What Me() set up for the match, put back for the tests after.
        internal static void Forget()
        {
            // PlayerOrAi.all is cleared too, so bots spawned by a test do not carry over.
            PlayerCharacter.localInstance = null; PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear(); LoginManager.player = null;
            InventoryManager.GadgetRecordCache = null; SaveLoadManager.weaponPrefabs = null; GameStateManager.gameStarted = false;
        }

        public override void Dispose() { Forget(); base.Dispose(); }

        // A gun prefab as the PrefabLoader hands it over, firing the given projectile prefab.
        internal static T Gun<T>(WeaponFamily id, GameObject bullet, int shots = 5) where T : Weapon
        {
            // The prefab is named after its weapon family.
            var gun = EngineHost.CreatePrefab(id.ToString(), typeof(T));
            new GameObject("Handle").transform.SetParent(gun.transform, false);
            // shots sets the clip size; the pickup test expects a refill to 5, this default.
            var w = gun.GetComponent<T>(); w.shotsPerClip = shots; w.fireForce = 30;
            Set(w, "bulletPrefab", bullet);
            // Registering the projectile by name in Photon's resource cache lets networked
            // instantiation find it. A null bullet skips this.
            if (bullet) PhotonNetwork.DefaultPool.ResourceCache[bullet.name] = bullet;
            SaveLoadManager.weaponPrefabs[(int)id] = gun;
            return w;
        }

        internal static GameObject Projectile<T>(string name, float life) where T : Bullet
        {
            var p = EngineHost.CreatePrefab(name, typeof(PhotonView), typeof(Rigidbody), typeof(SphereCollider), typeof(T));
            // Gravity is off, so a shot keeps a straight line until its lifetime ends.
            p.GetComponent<Rigidbody>().useGravity = false; p.GetComponent<T>().lifeTime = life;
            return p;
        }

        // An enemy bot standing still at a point, past its spawn invulnerability.
        internal static global::AI.AgentController Enemy(Vector3 at, float hp = 100)
        {
            var prefab = Tests.AI.A3_AgentTests.AgentPrefab("Enemy", global::AI.Core.AIType.small, new global::AI.Core.ActionNode("Idle", _ => { }));
            // Kinematic so the bot stays put; hp sets its maximum.
            prefab.GetComponent<Rigidbody>().isKinematic = true; prefab.GetComponent<global::AI.AgentController>().baseStats.maxHp = hp;
            Assert.True(global::AI.Core.AIManager.SpawnNoLimit("Enemy", at));
            // The newest agent is the last in allAis; team 2 and the bot layer make it a target
            // for the player.
            var ai = global::AI.Core.AIManager.allAis[^1]; ai.team = 2; ai.gameObject.layer = Layer.bot;
            return ai;
        }

        internal static void Press(KeyCode key) { Input.SetKey(key, true); EngineHost.Step(1); Input.SetKey(key, false); EngineHost.Step(1); }

        [Fact]
        public void G6_KeysSwingJumpDashAndFire()
        {
            var pc = Me();
            var rocket = Projectile<Rocket>("Rocket", 5);
            Gun<HandHeldWeapon>(WeaponFamily.bazooka, rocket);
            var enemy = Enemy(new Vector3(0, 0, 2));
            // Lets 1.1 s pass before the first blow.
            EngineHost.RunFor(1.1f);

            Press(KeyCode.E); // the hammer
            EngineHost.RunFor(1f);
            // One hammer blow takes the bot from 100 to 75.
            Assert.Equal(75f, enemy.hp);

            var floor = G6_GroundTests.Block(0); EngineHost.Step(3); // a jump needs ground under the feet
            Press(KeyCode.Space);
            // The jump gives 7 units/s upward.
            Assert.Equal(7f, pc.rb.velocity.y, 1);
            // The floor is removed so the dash below starts from zero velocity with nothing under
            // the player.
            Object.Destroy(floor);
            pc.rb.velocity = Vector3.zero;
            Press(KeyCode.LeftShift);
            Assert.Equal(20f, pc.rb.velocity.z, 1); // dashes ahead
            pc.rb.velocity = Vector3.zero;
            Press(KeyCode.LeftShift);
            // The second dash at once adds nothing: the cooldown has not passed.
            Assert.Equal(0f, pc.rb.velocity.z); // once per cooldown

            pc.rb.position = pc.transform.position = Vector3.zero;
            // The enemy is 20 ahead and 2 to the side.
            enemy.rb.position = enemy.transform.position = new Vector3(2, 0, 20);
            pc.CmdSetWeapon(WeaponFamily.bazooka); // picked up
            EngineHost.RunFor(1f);
            Assert.True(pc.hasWeapon);
            Assert.Equal(5, pc.CurrentWeapon.shotsLeft);
            Input.SetMouseButton(0, true); EngineHost.Step(1); Input.SetMouseButton(0, false); EngineHost.Step(1); // fires on release
            Assert.Equal(4, pc.CurrentWeapon.shotsLeft);
            Assert.Single(Object.FindObjectsOfType<Rocket>());
            EngineHost.RunFor(1.5f);
            // The bot had 75 hp left after the hammer, and 80 more is enough to kill it.
            Assert.True(enemy == null); // the rocket, aimed off-centre, reached it: 80 more damage
            Assert.Empty(Object.FindObjectsOfType<Rocket>());
            Assert.Equal(1, pc.stats.combos[1]); // a lone kill
        }

        [Fact]
        public void G6_OneSwingKillsThreeForACombo()
        {
            var pc = Me();
            // Three 20 hp bots stand abreast 2 ahead, and a fourth stands 3 behind, out of the
            // swing.
            var bots = new[] { Enemy(new Vector3(-1, 0, 2), 20), Enemy(new Vector3(0, 0, 2), 20), Enemy(new Vector3(1, 0, 2), 20), Enemy(new Vector3(0, 0, -3), 20) };
            var entry = EngineHost.CreatePrefab("entry", typeof(RectTransform), typeof(CanvasGroup));
            // Each kill-feed entry needs a left and right background image in its components
            // holder.
            var parts = Get<object>(M5.Wire(entry.AddComponent<KillFeedElement>()), "_components");
            foreach (var side in new[] { "leftBackground", "rightBackground" }) Set(parts, side, new GameObject(side).AddComponent<UnityEngine.UI.Image>());
            var feed = M5.Ui<KillFeed>(k => Set(k, "killEntryPrefab", entry.GetComponent<KillFeedElement>())); // the HUD's kill feed
            // The pellet is on the bullet layer and cached by name for PhotonNetwork.Instantiate.
            var pellet = Projectile<Bullet>("Pellet", 10); pellet.layer = Layer.bullet; PhotonNetwork.DefaultPool.ResourceCache["Pellet"] = pellet;
            EngineHost.RunFor(1.1f);
            // Instantiation data gives the shot the middle bot as owner and a direction toward the
            // player.
            var shot = PhotonNetwork.Instantiate("Pellet", new Vector3(0, 1, 3.5f), Quaternion.identity, 0, new object[] { bots[1].playerId, new Vector3(0, 0, -1), null }).GetComponent<Bullet>(); // a bot's slow shot
            Press(KeyCode.E);
            EngineHost.RunFor(1f);
            // The swing reverses the shot from −z to +1 z and hands its ownership to the player.
            Assert.Equal((1f, pc.playerId), (shot.rb.velocity.z, shot.ownerId)); // batted back: now the player's
            Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(bots, b => b == null)); // the one behind is spared
            Assert.Equal(3, pc.hits.Count);
            // Three kills from one swing count once as a three-kill combo.
            Assert.Equal(1, pc.stats.combos[3]);
            Assert.Equal(3, Get<List<KillFeedElement>>(feed, "feedList").Count);
        }

        [Fact]
        public void G6_PickupsGiveBuffs()
        {
            var pc = Me(); Add<LightManager>();
            Buff Pickup(BuffType t, float x)
            {
                var go = new GameObject(t + "Buff", typeof(SphereCollider)) { layer = Layer.buff }; go.transform.position = new Vector3(x, 0, 0);
                var b = go.AddComponent<Buff>(); b.type = t; return b;
            }
            // All three pickups lie within 0.2 of the player at the origin, so they are touched at
            // once.
            var got = new[] { Pickup(BuffType.shield, 0), Pickup(BuffType.bfg, 0.2f), Pickup(BuffType.extraLife, -0.2f) };
            var reload = Pickup(BuffType.reload, 0.1f);
            EngineHost.Step(2);
            Assert.True(pc.hasShield && pc.hasBfg);
            // Lives go from 3 to 4, and the BFG sets the damage multiplier to 1.5.
            Assert.Equal((4, 1.5f), (pc.livesLeft, pc.GetBfgDamageMultiplyer()));
            Assert.All(got, b => Assert.True(b == null)); // taken
            Assert.True(reload != null); // nothing to reload: left lying
            var second = Pickup(BuffType.shield, 0);
            EngineHost.Step(2);
            // A second shield pickup is not taken while one is held.
            Assert.True(second != null); // one shield at a time
            EngineHost.RunFor(21f);
            Assert.False(pc.hasBfg); // worn off
            EngineHost.RunFor(9f);
            // Roughly 30 s have now passed, and the untaken reload pickup is gone.
            Assert.True(reload == null); // an untaken pickup lasts 30 s
            Gun<HandHeldWeapon>(WeaponFamily.potatoGun, null); pc.CmdSetWeapon(WeaponFamily.potatoGun); EngineHost.RunFor(1f);
            // The player is put back at rest at the origin, down to one shot, before a new reload
            // pickup appears beside it.
            pc.rb.position = pc.transform.position = Vector3.zero; pc.rb.velocity = Vector3.zero; pc.CurrentWeapon.shotsLeft = 1; reload = Pickup(BuffType.reload, 0.1f); EngineHost.Step(2);
            // The clip goes from 1 back to 5, the default clip size set in Gun.
            Assert.Equal((true, 5), (reload == null, pc.CurrentWeapon.shotsLeft)); // holding a gun: taken, the clip refilled
        }
    }
}
