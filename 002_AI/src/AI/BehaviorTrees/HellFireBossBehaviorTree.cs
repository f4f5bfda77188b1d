/*
 * Builds a boss behavior tree from a ServiceNode with a 0.25f interval, which joins a lookout
 * selector to a main selector. The lookout picks its target with FilterMostDangerousPlayer, not by
 * distance, and switches on isChasing. When isChasing is not set, it searches, raises alert and
 * sets an interrupt. When it is set, it interrupts only if CheckTargetInRange succeeds. The main
 * branch handles alert, then attack or chase while targetPlayer is set, then random patrol.
 */
using AI.Actions;
using AI.Core.Attributes;
using AI.Core;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// The attribute carries the key "HellFireBoss" and the number 3. The class holds no state, and
    /// Create builds a new graph on every call.
    /// </summary>
    [BehaviorTree("HellFireBoss", 3)]
    public class HellFireBossBehaviorTree : IBehaviorTreeDefinition
    {
        public Node Create()
        {
            // ChaseState tries HellFireAttack first, and Chase runs only if that sequence fails.
            // Chase sets isChasing and moves toward the player with MoveToMaxAttackDistance, but
            // it leaves targetPlayer set, so the next pass tries the attack again. If Chase also
            // fails, the last child clears isChasing. InvertUnset then clears isChasing and turns
            // the successful unset into failure, so FindNewPatrolPoint runs. It picks a
            // destination with no range argument and waits 5f to 10f after the move.
            return new ServiceNode("HellFireBoss",
                0.25f,
                    new SelectorNode("LookoutService",
                        new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsSet,
                            new SequenceNode("HitSphereInterruptSequence",
                                new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                                new SetInterrupt("HitSphereInterrupt")
                            )
                        ),
                        new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsNotSet,
                            new SequenceNode("LookForPlayerSequence",
                                new GetPlayersInRange("GetPlayersInRange"),
                                new FilterMostDangerousPlayer("LookForDangerousPlayer"),
                                new SetBlackboardProperty<bool>("SetAlert","alert", true),
                                new SetInterrupt("LookoutInterrupt")
                            )
                        ),
                        new BlackboardConditionNode<bool>("AttackRangeCheck", "isChasing", Operator.IsSet,
                            new SequenceNode("CheckRangeAndInterrupt",
                                new CheckTargetInRange("TargetInRange?"),
                                new SetInterrupt("TargetInRangeInterrupt")
                            )
                        )
                    ),
                    new SelectorNode("BossStuff",
                        new BlackboardConditionNode<bool>("NeedsAlert?", "alert", Operator.IsSet,
                            new SequenceNode("AlertSequence",
                                new Alert("Alert!"),
                                new UnsetBlackboardProperty("UnsetAlert", "alert")
                            ) 
                        ),
                        new BlackboardConditionNode<PlayerCharacter>("ShouldChaseAndAttack", "targetPlayer", Operator.IsSet,
                            new SelectorNode("ChaseState",
                                new SequenceNode("TryAttack",
                                    new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                                    new HellFireAttack("HellFireAttack"),
                                    new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                                    new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                                ),
                                new SequenceNode("Chase",
                                    new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                                    new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                    new ServiceNode("RepathService", 
                                        0.25f, 
                                        new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                        new MoveToMaxAttackDistance("ChaseTarget"))
                                ),
                                new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                            )
                        ),
                        new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),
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
