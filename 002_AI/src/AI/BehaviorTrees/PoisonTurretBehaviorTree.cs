using System.Collections.Generic;
using AI.Actions;
using AI.Core;
using AI.Core.Attributes;
using AI.Components;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// Stationary turret: no movement nodes, it only fires at the closest player in range.
    /// </summary>
    [BehaviorTree("PoisonTurret", Factions.KriosPoison)]
    public class PoisonTurretBehaviorTree : IBehaviorTreeDefinition
    {
        public Node Create()
        {
            // With no target the condition fails and the tree does nothing that tick.
            return new ServiceNode("PoisonTurret", 0.25f,
                new SequenceNode("LookoutService", new List<Node>
                {
                    new GetPlayersInRange("GetPlayersInRange"),
                    new FilterClosestPlayer("LookForPlayer"),
                }), //Gets serviced every 0.25f seconds to set any of the blackboard variables we want to go in the logic state
                
                new BlackboardConditionNode<PlayerCharacter>("HasTarget?", "targetPlayer", Operator.IsSet, new SequenceNode("AttackSequence", new List<Node>
                {
                    new SucceederNode("AttackSucceeder", new ProjectileAttack("AttackTarget")),
                })));
        }
    }
}
