/*
 * Builds a Scurgon patrol tree that never looks for players. Every 0.25 seconds the service
 * re-runs a lookout sequence whose only check clears the hitOneWaySphere flag and raises an
 * interrupt. The main selector just moves to random destinations with a 5 to 10 second pause.
 * Unlike Patrol, it has no chase, attack, alert or buff branches.
 */
using System.Collections.Generic;
using AI.Actions;
using AI.Core;
using AI.Core.Attributes;
using AI.Components;

namespace AI.BehaviorTrees
{
    [BehaviorTree("PassivePatrol", Factions.Scurgon)]
    public class PassivePatrolBehaviorTree : IBehaviorTreeDefinition
    {
        public Node Create()
        {
            // The flag check is wrapped in an inverter, so its result is flipped before the
            // lookout sequence sees it.
            return new ServiceNode("Patrol", 0.25f,
                new SequenceNode("LookoutService", new List<Node>
                {
                    new InverterNode("HitOneWaySphere?Inverter", new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsSet, new SequenceNode("HitSphereInterruptSequence", new List<Node>
                    {
                        new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                        new SetInterrupt("HitSphereInterrupt"),
                    }))),
                }),
                
                new SelectorNode("PatrolLogic", new List<Node>
                {
                    new SequenceNode("FindNewPatrolPoint", new List<Node>
                    {
                        new GetRandomDestination("GetPatrolPosition"),
                        new SetMoveTargetToWaypoint("SetMoveTargetToPatrolPosition"),
                        new Move("MoveToPatrolPosition"),
                        new RandomDelay("RandomDelayBeforePatrolCheck", 5f, 10f),
                    })
                }));
        }
    }
}
