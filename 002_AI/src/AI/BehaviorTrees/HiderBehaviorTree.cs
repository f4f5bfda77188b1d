/*
 * Builds a burrowing creature's tree from a ServiceNode with a 0.25f interval. Its lookout handles
 * only hitOneWaySphere and never searches for players. The main selector patrols to a random point
 * and calls Burrow while isBurrowed is not set. On the BehaviorTreeEvent.Burrowed event it runs
 * SporeAttack and then Unburrow instead.
 */
using AI.Actions;
using AI.Core;
using AI.Core.Attributes;
using UnityEngine;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// The attribute carries the key "Hider" and the number 3, and Create keeps no state between
    /// calls.
    /// </summary>
    [BehaviorTree("Hider", 3)]
    public class HiderBehaviorTree : IBehaviorTreeDefinition
    {
        public Node Create()
        {
            // The lookout is a one-child sequence whose inverter flips the hit-sphere result, so a
            // successful interrupt path counts as failure. The main selector has nothing after the
            // event check, so a burrowed creature without that event fails the pass.
            return new ServiceNode("Hider",
                0.25f,
                    new SequenceNode("LookoutService",
                        new InverterNode("HitOneWaySphere?Inverter",
                            new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsSet,
                                new SequenceNode("HitSphereInterruptSequence",
                                    new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                                    new SetInterrupt("HitSphereInterrupt")
                                )
                            )
                        )
                    ),
                    new SelectorNode("HiderStuff",
                        new BlackboardConditionNode<bool>("IsNotBurrowed?", "isBurrowed", Operator.IsNotSet,
                            new SequenceNode("FindNewPatrolPoint",
                                new GetRandomDestination("GetPatrolPosition"),
                                new SetMoveTargetToWaypoint("SetMoveTargetToPatrolPosition"),
                                new Move("MoveToPatrolPosition"),
                                new Burrow("Burrow")
                            )
                        ),
                        new EventConditionNode("WasAttacked?", BehaviorTreeEvent.Burrowed,
                            new SequenceNode("UnburrowSequence",
                                new SporeAttack("SporeAttack"),
                                new Unburrow("Unburrow")
                            )
                        )
                    )
                );
        }
    }
}
