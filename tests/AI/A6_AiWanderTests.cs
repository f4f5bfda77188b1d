/*
 * Drives the wandering-baddie AI through a shared scene and three scenarios: spawning and dying,
 * hunting a player with bowling balls and a swing before splitting, and walking to bait, then a
 * score pad, then a home base. Scene clears the static AI and player lists and registers the team
 * color asset and the prefabs that the baddie and its attacks instantiate by name, so it must run
 * before any Spawn call. Each test advances simulated time with EngineHost, watches private fields
 * through Get, and restores the static game mode, lists and singletons it changed.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A6_AiWanderTests : EngineTest
    {
        /// <summary>
        /// Internal so the respawn tests can build the same scene; calling it again replaces every
        /// registered prefab, which undoes any prefab edits an earlier test made.
        /// </summary>
        internal static void Scene()
        {
            A3_AgentTests.JoinRoom();
            // These static lists outlive a test, and the exact AI counts asserted later only hold
            // if they start empty.
            AiWander.allAis.Clear(); PlayerCharacter.allPlayers.Clear();
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            // The chained assignment gives all four teams one shared TeamColor.
            colors.team1 = colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors);
            var prefab = EngineHost.CreatePrefab("Wander", typeof(PhotonView), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Pathfinding.Seeker), typeof(BotAI), typeof(Animator), typeof(AiWander));
            // SetParent with false keeps each child's local transform at the prefab's origin.
            foreach (var n in new[] { "mesh", "InvulnBuffFX" }) new GameObject(n, typeof(SkinnedMeshRenderer)).transform.SetParent(prefab.transform, false);
            // The same prefab answers to both names, so creeps spawned by a split come from it and
            // show up in AiWander.allAis.
            PhotonNetwork.DefaultPool.ResourceCache["Wander"] = PhotonNetwork.DefaultPool.ResourceCache["Creep0"] = prefab;
            // The ball prefab needs only a PhotonView, because the tests find the balls by name
            // and read only their instantiation data.
            PhotonNetwork.DefaultPool.ResourceCache["BowlingBallAI"] = EngineHost.CreatePrefab("BowlingBallAI", typeof(PhotonView));
        }

        [Fact]
        public void A6_LegacyBaddieSpawnsWithPayloadAndWanders()
        {
            Scene();
            // The first baddie gets hpGain 2, and the second spawns without it, so the count below
            // is 2.
            var go = AiWander.Spawn("Wander", new Vector3(0, 1, 0), Quaternion.identity, 2, 3, hpGain: 2f);
            AiWander.Spawn("Wander", new Vector3(5, 1, 0), Quaternion.identity, 1, 4);
            var a = go.GetComponent<AiWander>();
            Assert.Equal(2, AiWander.allAis.Count);
            Assert.Equal(2, a.team);
            Assert.True(a.id <= -101);
            EngineHost.RunFor(2f);
            // After two seconds the payload's gain shows as hp: with hpGain 2 that is 2 ×
            // Config.hpBase.
            Assert.Equal(2 * Config.hpBase, a.hp); // hp gain from the payload
            Assert.Equal(2, AiWander.allAis.Count);
            PlayerCharacter.localInstance = null; // a client whose player has not spawned: the baddie still dies
            a.GetComponent<PhotonView>().RPC("RPCAIWanderClearInvulnerable", RpcTarget.All);
            a.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 500f, 7, 0, 0f, 0f);
            // Two frames let the queued RPCs run and the destroy complete; a destroyed Unity
            // object then compares equal to null.
            EngineHost.Step(2);
            Assert.True(a == null);
        }

        [Fact]
        public void A6_BaddieChasesAimsAttacksAndSplits()
        {
            Scene();
            // There is no block layer here, so gravity is turned off on the baddie below instead.
            new GameObject("ground", typeof(BoxCollider)).transform.localScale = new Vector3(200, 1, 200);
            var me = PlayerCharacter.localInstance; // the player it hunts, of another team
            // The player stands 12 units along +z on team 1, so the team-2 baddie treats it as
            // prey.
            me.tr = me.transform; me.team = 1; me.hp = 100; me.livesLeft = 1; me.tr.position = new Vector3(0, 1, 12);
            me.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            PlayerCharacter.allPlayers.Add(me); PlayerOrAi.all.Add(me);
            // The skill is saved so it can be restored at the end; the static player object
            // persists across tests.
            float skill = PhotonNetwork.LocalPlayer.GetSkill();
            PhotonNetwork.LocalPlayer.SetSkill(8);
            var mode = ScoreManager.gameMode; ScoreManager.gameMode = GameMode.death_match; ScoreManager.hasGameEnded = false; BaitGunBullet.bait.Clear();
            var a = AiWander.Spawn("Wander", new Vector3(0, 1, 0), Quaternion.identity, 2, 3).GetComponent<AiWander>();
            a.type = AiWander.Type.medium; a.rb.useGravity = false; // no floor here
            // The private state field is read by reflection and compared as text, so the
            // assertions use the enum's names.
            string State() => Get<object>(a, "state").ToString();
            Assert.True(EngineHost.RunUntil(() => State() == "gotoPlayer", 600));
            EngineHost.Step(2);
            // With skill 8 the field reads 1; after skill drops to 0.25 the next approach sets it
            // to -1.
            Assert.Equal(1, Get<sbyte>(a, "aimAssistOn")); // a skilled player: aim assist on
            // Spawned instances carry a suffix after the prefab name, hence StartsWith.
            PhotonView[] Balls() => System.Array.FindAll(Object.FindObjectsOfType<PhotonView>(), v => v.name.StartsWith("BowlingBallAI"));
            Assert.True(EngineHost.RunUntil(() => Balls().Length > 0, 600)); // in shooting range, unarmed: it lobs bowling balls
            Assert.Equal(3, Balls().Length); // a medium baddie throws a fan of three
            // Every ball carries the thrower's id and a target with z above 5, toward the player
            // at z 12.
            Assert.All(Balls(), b => Assert.True((int)b.InstantiationData[0] == a.id && ((Vector3)b.InstantiationData[1]).z > 5));
            // This snapshot lets the check after the swing show that the baddie's own attack did
            // not hurt it.
            float hp = a.hp;
            Assert.True(EngineHost.RunUntil(() => State() == "doingAttack", 600), State() + a.transform.position);
            // At skill 8 the 4/skill pause is 0.5 s.
            Assert.True(EngineHost.RunUntil(() => State() == "paused", 120)); // swung, then pauses for 4/skill seconds
            Assert.Equal(hp, a.hp); // its own blast spared it
            PhotonNetwork.LocalPlayer.SetSkill(0.25f);
            Assert.True(EngineHost.RunUntil(() => State() == "gotoPlayer", 600));
            EngineHost.Step(2);
            Assert.Equal(-1, Get<sbyte>(a, "aimAssistOn")); // a beginner: aim assist against them

            a.GetComponent<PhotonView>().RPC("RPCAIWanderClearInvulnerable", RpcTarget.All);
            a.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 500f, 7, 0, 0f, 0f);
            EngineHost.Step(2);
            Assert.True(a == null);
            Assert.Equal(2, AiWander.allAis.Count); // a medium baddie splits in two creeps
            Assert.All(AiWander.allAis, c => Assert.Equal(2, c.team));
            // The original skill and game mode are put back, and the player is dropped from both
            // lists.
            PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Remove(me); AiWander.allAis.Clear(); PhotonNetwork.LocalPlayer.SetSkill(skill); ScoreManager.gameMode = mode;
            A3_AgentTests.ClearPopups();
        }

        [Fact]
        public void A6_BaddieWalksToBaitScorePadAndBase()
        {
            Scene();
            var ground = new GameObject("ground", typeof(BoxCollider)) { layer = 24 }; // a floor of blocks: the bot's feet find it
            ground.transform.localScale = new Vector3(200, 1, 200);
            var mode = ScoreManager.gameMode; ScoreManager.gameMode = GameMode.tower_defence; BaitGunBullet.bait.Clear();
            // This edits the cached prefab, so it applies to this test's spawn; the next Scene
            // call discards it.
            PhotonNetwork.DefaultPool.ResourceCache["Wander"].GetComponent<BotAI>().endReachedDistance = 1.5f;
            var bait = EngineHost.CreatePrefab("Bait", typeof(PhotonView), typeof(Rigidbody), typeof(BaitGunBullet));
            // A kinematic bait stays put, and a 60 s lifetime keeps it alive for the whole walk.
            bait.GetComponent<Rigidbody>().isKinematic = true; Set(bait.GetComponent<BaitGunBullet>(), "lifeTime", 60f);
            PhotonNetwork.DefaultPool.ResourceCache["Bait"] = bait;
            bait = PhotonNetwork.Instantiate("Bait", new Vector3(10, 1.5f, 0), Quaternion.identity, 0, new object[] { 7, Vector3.zero, null });
            // The home base has a Rigidbody without gravity, so any velocity it gains later can
            // only come from the baddie's hit.
            var home = new GameObject("home", typeof(SphereCollider), typeof(Rigidbody)) { tag = "DefenceHome" };
            home.transform.position = new Vector3(10, 1.5f, 16); home.GetComponent<Rigidbody>().useGravity = false;
            var a = AiWander.Spawn("Wander", new Vector3(0, 1, 0), Quaternion.identity, 2, 3).GetComponent<AiWander>();
            // The state and walk target are joined so each wait checks both at once.
            string State() => Get<object>(a, "state") + "/" + Get<object>(a, "walkTarget");
            Assert.True(EngineHost.RunUntil(() => State() == "walking/bait", 120), State()); // bait draws it first
            // The bait counts as eaten once its object is destroyed, and the bait list must be
            // empty too.
            Assert.True(EngineHost.RunUntil(() => bait == null, 900), State() + a.transform.position); // walked up to the bait and ate it
            Assert.Empty(BaitGunBullet.bait);
            // The pad sits at (-10, 1, 16); the baddie must stop within 2 units of it.
            new GameObject("pad") { tag = "KingOfTheHillMarker" }.transform.position = new Vector3(-10, 1, 16);
            var flag = new GameObject("flag"); flag.SetActive(false); // it grabs the flag: now it runs for the score pad
            var fh = SingletonPhotonMonoBehaviour<FlagHandler>.instance = flag.AddComponent<FlagHandler>(); fh.capturedMe = a;
            Assert.True(EngineHost.RunUntil(() => State() == "walking/flagGoal", 300), State());
            Assert.True(EngineHost.RunUntil(() => State() == "paused/flagGoal", 900), State() + a.transform.position);
            Assert.True(Vector3.Distance(a.transform.position, new Vector3(-10, 1, 16)) < 2);
            fh.capturedMe = null; // the flag is scored
            Assert.True(EngineHost.RunUntil(() => State() == "doingAttack/homeBase", 900), State() + a.transform.position); // then to the base
            // A squared speed above 1 means the base was knocked faster than 1 unit per second.
            Assert.True(EngineHost.RunUntil(() => home.GetComponent<Rigidbody>().velocity.sqrMagnitude > 1, 120)); // and smashes it
            AiWander.allAis.Clear(); ScoreManager.gameMode = mode; SingletonPhotonMonoBehaviour<FlagHandler>.instance = null;
            A3_AgentTests.ClearPopups();
        }
    }
}
