/*
 * Builds the fighter pilot tree, in which a service node runs a lookout sequence beside a
 * PatrolLogic selector. The two are linked by the blackboard keys alert, targetPlayer, isChasing
 * and hitOneWaySphere. The lookout narrows players in range to flyers and then to the closest one,
 * and sets alert and raises an interrupt only when isChasing is false. The chase branch sets
 * isChasing, moves toward a projectile attack distance, tries SwoopAttack ahead of
 * ProjectileAttack, and then clears targetPlayer and isChasing.
 */
using AI.Core;
using AI.Core.Attributes;
using AI.Actions;
using System.Collections.Generic;

namespace AI.BehaviorTrees
{
	[BehaviorTree("FighterPilot", (byte)3)]
	public class FighterPilotBehaviorTree : IBehaviorTreeDefinition
	{
		public Node Create()
		{
			// In the boss tree this check is one option of a selector. Here it is the first step
			// of a sequence, so it is wrapped in an InverterNode.
			var hitOneWaySphere = new InverterNode(
				"HitOneWaySphere?Inverter",
				new BlackboardConditionNode<bool>(
					"HitOneWaySphere?"
					, "hitOneWaySphere", Operator.IsTrue,
					new SequenceNode(
						"HitSphereInterruptSequence",
						new List<Node>
						{
							new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
							new SetInterrupt("HitSphereInterrupt"),
						})));

			// Step order carries the data: GetPlayersInRange feeds FilterFlyers, which is wrapped
			// in a SucceederNode, and FilterClosestPlayer runs after that. The interrupt guard
			// comes last and reads isChasing.
			var lookout = new SequenceNode(
				"LookoutService",
				new List<Node>
				{
					hitOneWaySphere,
					new GetPlayersInRange("GetPlayersInRange"),
					new SucceederNode("LookForFlyersSucceeder", new FilterFlyers("LookForFlyers")),
					new FilterClosestPlayer("LookForPlayer"),
					new BlackboardConditionNode<bool>("NeedsInterrupt?", "isChasing", Operator.IsFalse,
						new SequenceNode(
						"InterruptSequence",
						new List<Node>
						{
							new SetBlackboardProperty<bool>("SetAlert", "alert", true),
							new SetInterrupt("LookoutInterrupt"),
						}))
				});

			// ChaseState holds a single sequence. The patrol sequence has no RandomDelay, unlike
			// the boss tree's patrol.
			var lookoutService = new ServiceNode("FighterPilot", 0.25f, lookout,
				new SelectorNode("PatrolLogic",
					new List<Node>
					{
						new BlackboardConditionNode<bool>(
							"NeedsAlert?",
							"alert",
							Operator.IsTrue,
							new SequenceNode(
								"AlertSequence",
								new List<Node>()
								{
									new Alert("Alert!"),
									new UnsetBlackboardProperty("UnsetAlert", "alert"),
								}
							)
						),
						new BlackboardConditionNode<PlayerCharacter>(
							"ShouldChaseAndAttack",
							"targetPlayer",
							Operator.IsTrue,
							new SelectorNode(
								"ChaseState",
								new List<Node>
								{
									new SequenceNode("ChaseAndRangedAttackSequence", new List<Node>
									{
										new SetBlackboardProperty<bool>("SetIsChasing", "isChasing", true),
										new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
										new ServiceNode("RepathService", 0.25f,
											new SetMoveTargetToPlayer("SetMoveTargetToPlayer"),
											new MoveToMaxProjectileAttackDistance("ChaseTarget")),
										new SelectorNode("AttackSelector", new List<Node>()
										{
											new SwoopAttack("SwoopAttack"),
											new ProjectileAttack("AttackTarget"),
									}),
										new UnsetBlackboardProperty("AttackComplete", "targetPlayer"),
										new UnsetBlackboardProperty("UnsetIsChasing", "isChasing"),
									})
								})),
						new InverterNode("InvertUnset", new UnsetBlackboardProperty("UnsetIsChasing", "isChasing")),
						new CheckTargetInRange("CheckTargetInRange"),

						new SequenceNode("FindNewPatrolPoint", new List<Node>
						{
							new GetRandomDestination("GetPatrolPosition"),
							new SetMoveTargetToWaypoint("SetMoveTargetToPatrolPosition"),
							new Move("MoveToPatrolPosition"),
						}),
					}
			));

			return lookoutService;
		}
	}
}
