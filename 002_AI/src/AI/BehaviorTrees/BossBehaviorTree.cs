/*
 * Builds the boss behavior tree from nested composite and blackboard-condition nodes and returns
 * its root from Create, the member that IBehaviorTreeDefinition requires. A lookout selector is
 * passed to an outer ServiceNode with 0.25f, beside the main BossStuff selector. The lookout reads
 * and clears blackboard keys such as hitOneWaySphere and isChasing and raises interrupts, while
 * the main selector's branches set and unset alert, targetPlayer and isChasing. The two halves are
 * tied together by these shared string keys, so renaming a key in one place means renaming it
 * everywhere. CreateBossMultiBT builds a variant of the same tree with a weighted choice between
 * two attacks.
 */
using AI.Core;
using AI.Core.Attributes;
using AI.Actions;
using System.Collections.Generic;

namespace AI.BehaviorTrees
{
	/// <summary>
	/// The attribute tags this definition with the name "Charger" and the byte 1, kept separate
	/// from the class name.
	/// </summary>
	[BehaviorTree("Charger", (byte)1)]
	public class BossBehaviorTree : IBehaviorTreeDefinition
	{

        /// <summary>
        /// Each call constructs new node instances and caches nothing, so trees from two calls
        /// never share a node object.
        /// </summary>
        public Node Create()
        {
            // The sequence clears hitOneWaySphere before SetInterrupt runs, so the flag no longer
            // reads true on later lookout passes unless something sets it again.
            BlackboardConditionNode<bool> hitOneWaySphere = new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsTrue, new SequenceNode("HitSphereInterruptSequence", new List<Node>
            {
                new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                new SetInterrupt("HitSphereInterrupt")
            }));

            // Guarded by isChasing being false, so scanning for players happens only outside a
            // chase. It keeps the most dangerous player in range and sets alert to true, which the
            // NeedsAlert? branch of BossStuff later reads and clears. Then it raises an interrupt.
            BlackboardConditionNode<bool> lookout = new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsFalse, new SequenceNode("LookForPlayerSequence", new List<Node>
            {
                new GetPlayersInRange("GetPlayersInRange"),
                new FilterMostDangerousPlayer("LookForDangerousPlayer"),
                new SetBlackboardProperty<bool>("SetAlert", "alert", true),
                new SetInterrupt("LookoutInterrupt")
            }));

            // This is the counterpart of lookout, guarded by isChasing being true. During a chase
            // the service checks the current target's range instead of scanning for new players.
            BlackboardConditionNode<bool> attackRangeCheck = new BlackboardConditionNode<bool>("AttackRangeCheck", "isChasing", Operator.IsTrue, new SequenceNode("CheckRangeAndInterrupt", new List<Node>
            {
                new CheckTargetInRange("TargetInRange?"),
                new SetInterrupt("TargetInRangeInterrupt")
            }));

            // Child order puts a sphere hit ahead of the lookout and range checks. Because lookout
            // and attackRangeCheck test opposite values of isChasing, at most one of those two
            // guards matches on any pass.
            var lookoutService = new SelectorNode("LookoutService", new List<Node>
            {
                hitOneWaySphere,
                lookout,
                attackRangeCheck
            });

            // BossStuff lists alert handling first, then the chase-and-attack state while
            // targetPlayer is set, and patrol last. TryAttack and Chase both set isChasing to true
            // before acting, which switches the service from lookout to attackRangeCheck.
            // TryAttack clears targetPlayer and then isChasing after ChargeAttack, handing control
            // back to lookout. RepathService repeats SetMoveTargetToPlayer with 0.25f while
            // MoveToMaxAttackDistance runs, so the move target follows the player.
            var mainTree = new ServiceNode("Boss", 0.25f, lookoutService,
                new SelectorNode("BossStuff", new List<Node>
                {
                    new BlackboardConditionNode<bool>("NeedsAlert?", "alert", Operator.IsTrue, new SequenceNode("AlertSequence", new List<Node>
                    {
                        new Alert("Alert!"),
                        new UnsetBlackboardProperty("UnsetAlert", "alert")
                    })),
                    new BlackboardConditionNode<PlayerCharacter>("ShouldChaseAndAttack", "targetPlayer", Operator.IsTrue, new SelectorNode("ChaseState", new List<Node>
                    {
                        new SequenceNode("TryAttack", new List<Node>
                        {
                            new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                            new ChargeAttack("ChargeAttack"),
                            new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                            new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
                        }),
                        new SequenceNode("Chase", new List<Node>
                        {
                            new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                            new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                            new ServiceNode("RepathService", 0.25f,
                                new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                new MoveToMaxAttackDistance("ChaseTarget")),
                        }),
                        new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                    })),
                    new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),
                    new CheckTargetInRange("CheckTargetInRange"),

                    new SequenceNode("FindNewPatrolPoint", new List<Node>
                    {
                        new GetRandomDestination("GetPatrolPosition"),
                        new SetMoveTargetToWaypoint("SetMoveTaretToPatrolPosition"),
                        new Move("MoveToPatrolPosition"),
                        new RandomDelay("RandomDelayBeforePatrolCheck", 5f,10f)
                    }),
                }));

            // The root is the outer ServiceNode, so both the lookout selector and BossStuff are
            // reached through it.
            return mainTree;
        }
        /// <summary>
        /// The tree differs from the one built in Create in three places. TryAttack chooses through
        /// a WeightedRandomChild between ChargeAttack and MeleeAttack. Chase moves with Move
        /// instead of MoveToMaxAttackDistance. BossStuff has no CheckTargetInRange child.
        /// </summary>
        private static void CreateBossMultiBT()
        {
            // These are the same three lookout conditions as in Create, built as separate
            // instances.
            BlackboardConditionNode<bool> hitOneWaySphere = new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsTrue, new SequenceNode("HitSphereInterruptSequence", new List<Node>
            {
                new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                new SetInterrupt("HitSphereInterrupt")
            }));

            BlackboardConditionNode<bool> lookout = new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsFalse, new SequenceNode("LookForPlayerSequence", new List<Node>
            {
                new GetPlayersInRange("GetPlayersInRange"),
                new FilterMostDangerousPlayer("LookForDangerousPlayer"),
                new SetBlackboardProperty<bool>("SetAlert", "alert", true),
                new SetInterrupt("LookoutInterrupt")
            }));

            BlackboardConditionNode<bool> attackRangeCheck = new BlackboardConditionNode<bool>("AttackRangeCheck", "isChasing", Operator.IsTrue, new SequenceNode("CheckRangeAndInterrupt", new List<Node>
            {
                new CheckTargetInRange("TargetInRange?"),
                new SetInterrupt("TargetInRangeInterrupt")
            }));

            var lookoutService = new SelectorNode("LookoutService", new List<Node>
            {
                hitOneWaySphere,
                lookout,
                attackRangeCheck
            });

            // The weight list pairs by position with the attack list: 1f goes with ChargeAttack
            // and 4f with MeleeAttack, out of a total of 5f. Reordering either list without the
            // other changes which attack gets which weight.
            var mainTree = new ServiceNode("Boss", 0.25f, lookoutService,
                new SelectorNode("BossStuff", new List<Node>
                {
                    new BlackboardConditionNode<bool>("NeedsAlert?", "alert", Operator.IsTrue, new SequenceNode("AlertSequence", new List<Node>
                    {
                        new Alert("Alert!"),
                        new UnsetBlackboardProperty("UnsetAlert", "alert")
                    })),
                    new BlackboardConditionNode<PlayerCharacter>("ShouldChaseAndAttack", "targetPlayer", Operator.IsTrue, new SelectorNode("ChaseState", new List<Node>
                    {
                        new SequenceNode("TryAttack", new List<Node>
                        {
                            new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                            new WeightedRandomChild("RandomAttack",
                            new List<Node>()
                            {
                                new ChargeAttack("ChargeAttack"),
                                new MeleeAttack("MeleeAttack")
                            },
                            new List<float>(){ 1f,4f }),
                            new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
                            new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
                        }),
                        new SequenceNode("Chase", new List<Node>
                        {
                            new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
                            new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                            new ServiceNode("RepathService", 0.25f,
                                new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
                                new Move("ChaseTarget")), 
                        }),
                        new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")
                    })),
                    new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),

                    new SequenceNode("FindNewPatrolPoint", new List<Node>
                    {
                        new GetRandomDestination("GetPatrolPosition"),
                        new SetMoveTargetToWaypoint("SetMoveTaretToPatrolPosition"),
                        new Move("MoveToPatrolPosition"),
                        new RandomDelay("RandomDelayBeforePatrolCheck", 5f,10f)
                    }),
                }));

        }
    }
}
