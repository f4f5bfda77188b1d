/*
 * Builds a humanoid NPC's tree: a ServiceNode with a 0.25f interval pairs a lookout sequence with
 * a patrol selector. The lookout finds players in range, keeps the closest and sets an interrupt
 * only while isChasing is not set. Unlike GuardBehaviorTree, it raises no alert. The main
 * selector's order sets the priorities: restock ammo, chase and attack with GadgetAttack, collect
 * a buff, then patrol.
 */
using AI.Actions;
using AI.Core.Attributes;
using UnityEngine;
using AI.Core;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// The attribute carries the key "NPC" and the number 0. The class keeps no state.
    /// </summary>
    [BehaviorTree("NPC", 0)]
    public class NPCBehaviorTree : IBehaviorTreeDefinition
    {
        public Node Create()
        {
            // Whenever the NeedsAmmo branch succeeds, the chase below it is not reached that pass,
            // even with targetPlayer set. If ChaseAndAttackSequence fails, the trailing unset
            // clears isChasing so the lookout can interrupt again. InvertUnset turns a successful
            // unset into failure, so the selector falls through to TryFindBuff. If that fails too,
            // FindNewPatrolPoint runs, with its 5f to 10f delay.
            return new ServiceNode("HumanoidPatrol",
                    0.25f,
                    new SequenceNode("LookoutService",
                        new GetPlayersInRange("GetPlayersInRange"),
                        new FilterClosestPlayer("LookForPlayer"),
                        new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsNotSet,
                            new SetInterrupt("LookoutInterrupt")
                        )
                    ),
                    new SelectorNode("PatrolLogic",
                        new NeedsAmmo("NeedAmmo?",
                            new SequenceNode("TryFindAmmo",
                                new GetClosestAmmo("GetClosestAmmo"),
                                new SetMoveTargetToAmmo("SetMoveTargetToAmmo"),
                                new Move("CollectAmmo")
                            )
                        ),
                        new BlackboardConditionNode<PlayerCharacter>("ShouldChaseAndAttack", "targetPlayer", Operator.IsSet,
                            new SelectorNode("ChaseState",
                                new SequenceNode("ChaseAndAttackSequence",
                                    new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                                    new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                    new ServiceNode("RepathService", 
                                        0.25f, 
                                        new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                        new MoveToMaxAttackDistance("ChaseTarget")),
                                    new GadgetAttack("AttackTarget"),
                                    new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                                    new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                                ),
                                new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                            )
                        ),
                        new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),
                        new SequenceNode("TryFindBuff",
                            new GetClosestBuff("GetClosestBuff"),
                            new SetMoveTargetToBuff("SetMoveTargetToBuff"),
                            new Move("CollectBuff")
                        ),
                        new SequenceNode("FindNewPatrolPoint",
                            new GetRandomDestination("GetPatrolPosition"),
                            new SetMoveTargetToWaypoint("SetMoveTargetToPatrolPosition"),
                            new Move("MoveToPatrolPosition"),
                            new RandomDelay("RandomDelayBeforePatrolCheck", 5f, 10f)
                        )
                    )
                );
        }
    }
}
