using AI;
using AI.Actions;
using AI.Core;
using UnityEngine;
using Xunit;
using G6 = Tests.Gameplay.G6_InputTests;

namespace Tests.AI
{
    public class A3_EffectTests : EngineTest
    {
        public override void Dispose() { G6.Forget(); AIManager.allAis.Clear(); A3_AgentTests.ClearPopups(); base.Dispose(); }

        // A baddie's melee blast hurts the players of another team in its reach, never the baddie or its team mates.
        [Fact]
        public void A3_MeleeBlastSparesItsTeam()
        {
            var me = G6.Me(); // team 1
            Add<LightManager>(); Tests.Meta.M5_Tests.Ui<HUDEdgeEffectManager>(); Tests.Meta.M5_Tests.Ui<DeluxeTonemapper>(); GameStateManager.gameStarted = true; // a match under way
            var mode = ScoreManager.gameMode; ScoreManager.gameMode = GameMode.time_trial; // teams
            A3_AgentTests.AgentPrefab("Meleer", AIType.small, new SequenceNode("Attack",
                new ActionNode("Target", c => c.Set<PlayerOrAi>("targetPlayer", me)), new MeleeAttack("Melee"))).GetComponent<AgentController>().baseStats.maxAttackRange = 4;
            Assert.True(AIManager.SpawnNoLimit("Meleer", new Vector3(0, 0, 3)));
            var meleer = AIManager.allAis[^1]; meleer.rb.isKinematic = true; meleer.team = 2;
            var (mate, far) = (G6.Enemy(new Vector3(2, 0, 3)), G6.Enemy(new Vector3(0, 0, 12))); far.team = 1; // a team mate beside it; a foe out of reach
            me.rb.isKinematic = true;
            EngineHost.RunFor(3f); // a swing at once, another after 2.5 s, past their spawn shield
            Assert.Equal((90f, 100f, 100f, 100f), (me.hp, meleer.hp, mate.hp, far.hp));
            ScoreManager.gameMode = mode;
        }

        // A whirling agent drains the players in its reach: a life-force line to each, hidden while one is away, gone with the whirl.
        [Fact]
        public void A3_WhirlSucksLifeAlongALineToThePlayer()
        {
            var me = G6.Me();
            Add<LightManager>(); Tests.Meta.M5_Tests.Ui<HUDEdgeEffectManager>(); Tests.Meta.M5_Tests.Ui<DeluxeTonemapper>(); GameStateManager.gameStarted = true; // a match under way
            var fx = EngineHost.CreatePrefab("LifeForceSucker", typeof(LineRenderer), typeof(u.PooledEffect), typeof(LifeForceSuckerEffect));
            var prefab = A3_AgentTests.AgentPrefab("Whirler", AIType.small, new SequenceNode("Attack",
                new ActionNode("Target", c => c.Set<PlayerOrAi>("targetPlayer", me)), new WhirlAttack("Whirl")));
            Set(prefab.GetComponent<AgentController>(), "lifeForceSuckerEffect", fx);
            Assert.True(AIManager.SpawnNoLimit("Whirler", new Vector3(0, 0, 6)));
            var whirler = AIManager.allAis[^1]; whirler.rb.isKinematic = true; whirler.hp = 50; // whirls on the spot
            me.rb.isKinematic = true; // (stands its ground against the pull)
            EngineHost.RunFor(2.1f);
            var line = Object.FindObjectOfType<LifeForceSuckerEffect>();
            var lr = line.GetComponent<LineRenderer>();
            Assert.Equal(whirler.tr.position + whirler.tr.up * 1.25f, lr.GetPosition(0));
            Assert.Equal(new Vector3(0, 1.25f, 0), lr.GetPosition(1));
            Assert.True(me.hp < 100 && whirler.hp > 50); // drained into the whirler

            me.transform.position = new Vector3(0, 0, 60); EngineHost.Step(3); // out of reach
            Assert.False(line.gameObject.activeSelf);
            float hp = me.hp;
            me.transform.position = Vector3.zero; EngineHost.Step(3); // back
            Assert.True(line.gameObject.activeSelf);
            Assert.Single(Object.FindObjectsOfType<LifeForceSuckerEffect>()); // the same line shown again
            me.transform.position = new Vector3(0, 0, 60); EngineHost.RunFor(9f); // (away, or the whirl would kill)
            Assert.False(Get<bool>(whirler, "whirlAttackInProgress"));
            Assert.False(line.gameObject.activeSelf); // the whirl is over
            Assert.True(me.hp < hp);
        }
    }
}
