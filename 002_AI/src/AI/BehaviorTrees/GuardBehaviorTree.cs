/*
 * Builds the guard's behavior tree as one nested node graph: a ServiceNode with an interval of
 * 0.25f pairs a lookout selector with a main guard selector. The two branches share blackboard
 * keys. The lookout reads hitOneWaySphere and isChasing and writes alert. The main branch writes
 * isChasing and startedGuarding and clears alert, leash and targetPlayer. Under the usual selector
 * and sequence rules, the main branch is a priority list: alert, first posting, leash return,
 * chase and attack, then return to post or mill about.
 */
using AI.Actions;
using AI.Core.Attributes;
using UnityEngine;
using AI.Core;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// The attribute carries the key "Guard" and the number 0. The class keeps no fields, so one
    /// instance can serve any number of Create calls.
    /// </summary>
    [BehaviorTree("Guard", 0)]
    public class GuardBehaviorTree : IBehaviorTreeDefinition
    {
        
        /// <summary>
        /// Each call builds every node with new, so trees from separate calls share no node objects
        /// or runtime state. Labels such as "Leash" or "SetMoveTargetToPlayer" repeat across
        /// branches, so they do not identify a node uniquely.
        /// </summary>
        public Node Create()
        {
            // A selector tries its children until one succeeds, and a sequence runs them until one
            // fails. CheckLeash(40f) sits before the player search, so when it succeeds no search
            // runs that pass. StartGuardSequence sets startedGuarding before Move, so a failed
            // move still counts as posted. When the target is in an aircraft, a SucceederNode
            // wraps ProjectileAttack so targetPlayer and isChasing are cleared even after a failed
            // shot. Otherwise the ranged chase is tried first, and melee runs only if it fails.
            // InvertUnset clears isChasing but reports failure, so DoOtherStuff runs. There, a
            // successful return to post is also inverted, so MillAbout follows: a move within 10f,
            // then a 5f to 10f delay.
            return new ServiceNode("Guard",
                0.25f,
                    new SelectorNode("LeashOrLookoutService",
                        new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsSet,
                            new SequenceNode("HitSphereInterruptSequence",
                                new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                                new SetInterrupt("HitSphereInterrupt")
                            )
                        ),
                        new CheckLeash("CheckLeash", 40f),
                        new SequenceNode("LookForPlayerAndInterrupt",
                            new GetPlayersInRange("GetPlayersInRange"),
                            new FilterClosestPlayer("LookForPlayer"),
                            new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsNotSet,
                                new SequenceNode("InterruptSequence",
                                    new SetBlackboardProperty<bool>("SetAlert","alert", true),
                                    new SetInterrupt("LookoutInterrupt")
                                )
                            )
                        )
                    ),
                    new SelectorNode("GuardLogic",
                        new BlackboardConditionNode<bool>("NeedsAlert?", "alert", Operator.IsSet,
                            new SequenceNode("AlertSequence",
                                new Alert("Alert!"),
                                new UnsetBlackboardProperty("UnsetAlert", "alert")
                            ) 
                        ),
                        new BlackboardConditionNode<bool>("ShouldStartGuarding", "startedGuarding", Operator.IsNotSet, 
                            new SequenceNode("StartGuardSequence",
                                new GetRandomDestinationInRange("GetRandomDestination", 5f),
                                new Leash("Leash"),
                                new SetBlackboardProperty<bool>("ReachedGuardPosition", "startedGuarding", true),
                                new Move("PostAtGuardPosition")
                            )
                        ),
                        new BlackboardConditionNode<bool>("ShouldLeash", "leash", Operator.IsEqual, true,
                            new SequenceNode("LeashSequence",
                                new Leash("Leash"),
                                new Move("ReturnToGuardPosition"),
                                new UnsetBlackboardProperty("ReachedLeashPosition", "leash")
                            )
                        ),
                        new BlackboardConditionNode<PlayerCharacter>("ShouldChaseAndAttack", "targetPlayer", Operator.IsSet,
                            new SelectorNode("ChaseState",
                                new IsTargetInAircraftCondition("IsTargetInAircraft?",
                                    new SequenceNode("Anti-aircraft Sequence",
                                        new SucceederNode("AttackSucceder",
                                            new ProjectileAttack("AttackTarget")
                                        ),
                                        new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                                        new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                                    )
                                ),
                                new SequenceNode("ChaseAndRangedAttackSequence",
                                    new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                                    new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                    new ServiceNode("RepathService", 
                                        0.25f, 
                                        new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                        new MoveToMaxProjectileAttackDistance("ChaseTarget")),
                                    new ProjectileAttack("AttackTarget"),
                                    new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                                    new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                                ),
                                new SequenceNode("ChaseAndAttackSequence",
                                    new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                                    new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                    new ServiceNode("RepathService", 
                                        0.25f, 
                                        new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                        new MoveToMaxAttackDistance("ChaseTarget")),
                                    new MeleeAttack("AttackTarget"),
                                    new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                                    new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                                )
                            )
                        ),
                        new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),
                        new SelectorNode("DoOtherStuff",
                            new InverterNode("LeashAnywayInverter",
                                new SequenceNode("LeashAnywaySequence",
                                    new Leash("Leash"),
                                    new Move("ReturnToGuardPosition")
                                )
                            ),
                            new SequenceNode("MillAbout",
                                new GetRandomDestinationInRange("GetMillAboutPosition", 10f),
                                new SetMoveTargetToWaypoint("SetMoveTargetToMillAboutPosition"),
                                new Move("MoveToMillAboutPosition"),
                                new RandomDelay("RandomDelayBeforeReturnToPost", 5f, 10f)
                            )
                        )
                    )
                );
        }
    }
}
