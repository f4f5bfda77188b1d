/*
 * Builds the Krios Whirler boss tree. Unlike the patrol trees, its lookout is a selector, so each
 * 0.25 second pass stops at the first child that succeeds. In order, it checks for a
 * hitOneWaySphere flag, a healthCritical flag (which picks the most dangerous player in range),
 * not yet chasing (which also sets alert), or, while chasing, the target being in range; each
 * check raises an interrupt. The boss selector then tries alerting, an emergency whirl when health
 * is critical, chasing and attacking targetPlayer, clearing isChasing and finally random patrol.
 */
using System.Collections.Generic;
using AI.Actions;
using AI.Core;
using AI.Core.Attributes;
using AI.Components;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// Registers this definition as Whirler for the Krios faction.
    /// </summary>
    [BehaviorTree("Whirler", Factions.Krios)]
    public class WhirlerBehaviorTree : IBehaviorTreeDefinition
    {
        /// <summary>
        /// Builds a new tree on every call, so node objects are not shared between trees.
        /// </summary>
        public Node Create()
        {
            // Within ChaseState, the aircraft branch and the two chase branches are tried in
            // order. The final CleanUp sequence unsets targetPlayer and isChasing when none of
            // them succeeds, so a failed chase does not leave a stale target. The ranged chase
            // moves to projectile attack range and uses the whirl projectile attack, while the
            // melee chase moves to max attack distance. Both re-set the move target to the player
            // every 0.25 seconds while moving. The emergency whirl also clears targetPlayer and
            // isChasing, so a new target is chosen afterwards.
            return new ServiceNode("WhirlerBoss", 0.25f,
                new SelectorNode("LookoutService", new List<Node>
                {
                    new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsSet, new SequenceNode("HitSphereInterruptSequence", new List<Node>
                    {
                        new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                        new SetInterrupt("HitSphereInterrupt"),
                    })),
                    
                    new BlackboardConditionNode<bool>("HealthCritical?", "healthCritical", Operator.IsSet, new SequenceNode("HealthCriticalInterruptSequence", new List<Node>
                    {
                        new GetPlayersInRange("GetPlayersInRange"),
                        new FilterMostDangerousPlayer("LookForDangerousPlayer"),
                        new SetInterrupt("HealthCriticalInterrupt"),
                    })),
                    new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsNotSet, new SequenceNode("LookForPlayerSequence", new List<Node>
                    {
                        new GetPlayersInRange("GetPlayersInRange"),
                        new FilterMostDangerousPlayer("LookForDangerousPlayer"),
                        
                        new SetBlackboardProperty<bool>("SetAlert", "alert", true),
                        new SetInterrupt("LookoutInterrupt"),
                    })),
                    
                    new BlackboardConditionNode<bool>("AttackRangeCheck", "isChasing", Operator.IsSet, new SequenceNode("CheckRangeAndInterrupt", new List<Node>
                    {
                        new CheckTargetInRange("TargetInRange?"),
                        new SetInterrupt("TargetInRangeInterrupt"),
                    }))
                }), //Gets serviced every 0.25f seconds to set any of the blackboard variables we want to go in the logic state
                
                new SelectorNode("BossStuff", new List<Node>
                {
                    new BlackboardConditionNode<bool>("NeedsAlert?", "alert", Operator.IsSet, new SequenceNode("AlertSequence", new List<Node>
                    {
                        new Alert("Alert!"),
                        new UnsetBlackboardProperty("UnsetAlert", "alert"),
                    })),
                    
                    new BlackboardConditionNode<bool>("HealthCritical?", "healthCritical", Operator.IsSet, new SequenceNode("EmergencyWhirl", new List<Node>
                    {
                        new WhirlAttack("AttackTarget"),
                        new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                        new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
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
                            new ServiceNode("RepathService", 0.25f, new SetMoveTargetToPlayer("SetMoveTargetToPlayer"), new MoveToProjectileAttackRange("ChaseTarget")),
                            new WhirlProjectileAttack("AttackTarget"),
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
                            new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                            new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
                        }),
                        
                        new SequenceNode("CleanUp", new List<Node>
                        {
                            new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                            new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
                        }),
                    })),
                
                    new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),
                    
                    new SequenceNode("FindNewPatrolPoint", new List<Node>
                    {
                        new GetRandomDestination("GetPatrolPosition"),
                        new SetMoveTargetToWaypoint("SetMoveTaretToPatrolPosition"),
                        new Move("MoveToPatrolPosition"),
                        new RandomDelay("RandomDelayBeforePatrolCheck", 5f, 10f),
                    })
                    
                }));
        }
    }
}
