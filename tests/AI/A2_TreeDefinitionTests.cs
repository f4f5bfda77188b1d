/*
 * Checks by reflection that the behavior-tree definitions marked with BehaviorTreeAttribute are
 * exactly the eleven expected ones. Each one must be creatable without arguments and must build a
 * fresh, non-null tree that dumps to more than three lines, with a tier of at most 3.
 */
using System;
using System.Linq;
using System.Reflection;
using AI.Core;
using AI.Core.Attributes;
using Xunit;

namespace Tests.AI
{
    public class A2_TreeDefinitionTests : EngineTest
    {
        [Fact]
        public void A2_EachTreeDefinitionBuildsWithCreate()
        {
            var defs = typeof(IBehaviorTreeDefinition).Assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<BehaviorTreeAttribute>() != null).ToList();
            // The names are compared after stripping "BehaviorTree" and sorting ordinally, so
            // "PatrolBehaviorTree" becomes "Patrol". Adding or renaming a definition fails here
            // until this list is updated.
            Assert.Equal(new[] { "Boss", "FighterPilot", "Guard", "HellFireBoss", "Hider", "NPC", "PassivePatrol", "Patrol", "PoisonGardener", "PoisonTurret", "Whirler" },
                defs.Select(t => t.Name.Replace("BehaviorTree", "")).OrderBy(n => n, StringComparer.Ordinal));
            foreach (var t in defs)
            {
                var def = (IBehaviorTreeDefinition)Activator.CreateInstance(t);
                var root = def.Create();
                Assert.NotNull(root);
                Assert.NotSame(root, def.Create()); // a fresh tree each time
                // The wrapper is built only to call Dump, whose text must begin with the root's
                // own ToString.
                var dump = new BehaviorTree(t.Name, null) { Root = root }.Dump();
                Assert.StartsWith(root.ToString(), dump);
                Assert.True(dump.Split('\n').Length > 3, t.Name);
                Assert.True(t.GetCustomAttribute<BehaviorTreeAttribute>().Tier <= 3);
            }
        }
    }
}
