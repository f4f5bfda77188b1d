/*
 * Builds the Scurgon faction's full patrol tree. Every 0.25 seconds a lookout sequence clears a
 * hitOneWaySphere flag with an interrupt, gathers players in range and picks the closest. If the
 * AI is not already chasing, it sets alert and raises an interrupt. The main selector then tries,
 * in order, alerting, chasing and attacking targetPlayer, clearing isChasing, collecting the
 * nearest buff, checking target range and finally moving to a random patrol point. The blackboard
 * keys alert, targetPlayer and isChasing carry state between the lookout and the logic branches.
 */
using System.Collections.Generic;
using AI.Actions;
using AI.Core;
using AI.Core.Attributes;
using AI.Components;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// Registers this definition under the name Patrol for the Scurgon faction.
    /// </summary>
    [BehaviorTree("Patrol", Factions.Scurgon)]
    public class PatrolBehaviorTree : IBehaviorTreeDefinition
    {
        /// <summary>
        /// Returns a newly built tree on each call, so no node objects are shared between trees.
        /// </summary>
        public Node Create()
        {
            // Each attack branch ends by unsetting targetPlayer and isChasing, so the next lookout
            // pass can choose a fresh target. An aircraft target gets a ranged attack wrapped in a
            // succeeder, so the cleanup still runs if the attack fails. The ranged chase is tried
            // before the melee one. Both chases set the move target once, then re-run
            // SetMoveTargetToPlayer every 0.25 seconds in a nested service while moving, so the
            // path follows a moving player. The inverted UnsetIsChasing entry has its result
            // flipped before the selector sees it.
            return new ServiceNode("Patrol", 0.25f,
                new SequenceNode("LookoutService", new List<Node>
                {
                    new InverterNode("HitOneWaySphere?Inverter", new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsSet, new SequenceNode("HitSphereInterruptSequence", new List<Node>
                    {
                        new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                        new SetInterrupt("HitSphereInterrupt"),
                    }))),
                    new GetPlayersInRange("GetPlayersInRange"),
                    new FilterClosestPlayer("LookForPlayer"),
                    new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsNotSet, new SequenceNode("InterruptSequence", new List<Node>
                    {
                        new SetBlackboardProperty<bool>("SetAlert", "alert", true),
                        new SetInterrupt("LookoutInterrupt"),
                    })),
                }),
                
                new SelectorNode("PatrolLogic", new List<Node>
                {
                    new BlackboardConditionNode<bool>("NeedsAlert?", "alert", Operator.IsSet, new SequenceNode("AlertSequence", new List<Node>
                    {
                        new Alert("Alert!"),
                        new UnsetBlackboardProperty("UnsetAlert", "alert"),
                    })),
                
                    new BlackboardConditionNode<PlayerCharacter>("ShouldChaseAndAttack", "targetPlayer", Operator.IsSet, new SelectorNode("ChaseState", new List<Node>
                    {
                        new IsTargetInAircraftCondition("IsTargetInAircraft?", new SequenceNode("Anti-aircraft Sequence", new List<Node>
                        {
                            new SucceederNode("AttackSucceder", new ProjectileAttack("AttackTarget")),
                            new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                            new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
                        })),

                        new SequenceNode("ChaseAndRangedAttackSequence", new List<Node>
                        {
                            new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                            new  SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                            new ServiceNode("RepathService", 0.25f, new SetMoveTargetToPlayer("SetMoveTargetToPlayer"), new MoveToMaxProjectileAttackDistance("ChaseTarget")),
                            new ProjectileAttack("AttackTarget"),
                            new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                            new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
                        }),
                        
                        new SequenceNode("ChaseAndAttackSequence", new List<Node>
                        {
                            new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                            new  SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                            new ServiceNode("RepathService", 0.25f, new SetMoveTargetToPlayer("SetMoveTargetToPlayer"), new MoveToMaxAttackDistance("ChaseTarget")),
                            new MeleeAttack("AttackTarget"),
                            new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                            new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
                        }),
                    })),
                
                    new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),

                    new SequenceNode("TryFindBuff", new List<Node>
                    {
                        new GetClosestBuff("GetClosestBuff"),
                        new SetMoveTargetToBuff("SetMoveTargetToBuff"),
                        new Move("CollectBuff")
                    }),

                    new CheckTargetInRange("CheckTargetInRange"),
                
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
