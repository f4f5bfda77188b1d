using System.Collections.Generic;
using AI.Core;
using Photon.Pun;
using u;
using UnityEngine;

namespace AI.Actions
{
	/// <summary>
	/// Picks 5 random navmesh points within 15 units and visits one every 2 seconds for 10 seconds,
	/// then enforces a 3 second cooldown.
	/// </summary>
	public class WhirlAttack : Node
	{
		private const float AttackDuration = 10;
		private const float AttackRadius = 15f;
		private const float Cooldown = 3;
		private const string CooldownKey = "whirlAttackCooldown";

		public WhirlAttack(string name) : base(name)
		{
		}

		protected override NodeState DoEvaluate(BehaviorTreeContext context)
		{
			if (!context.TryGet("targetPlayer", out PlayerOrAi target))
			{
				return NodeState.Failure;
			}

			if (target.isGhostOrDead)
			{
				return NodeState.Failure;
			}
			
			var currentTime = Time.time;
			var key = Hash();

			// Check if our whirl attack data already exists.
			if (!context.TryGet(key, out WhirlAttackInstanceData attackData))
			{
				if (context.TryGet(CooldownKey, out float cooldownEndTime))
				{
					if (currentTime < cooldownEndTime)
					{
						return NodeState.Failure;
					}

					// Expired cooldown is dropped so the check is skipped next time.
					context.Remove(CooldownKey);
				}
				
				// Initialize the whirl attack data.
				// Choose our waypoints.
				attackData = new WhirlAttackInstanceData
				{
					AttackEndTime = currentTime + AttackDuration,
					NextWaypointTime = 0, // We always choose one right away.
					WhirlWaypoints = new Stack<Vector3>()
				};

				PickWaypoints(context, attackData, context.Source.tr.position);
				context.Set(key, attackData);
				
				// Tell the AI to turn smooth pathing on.
				context.Source.UseSmoothPathModifier();
				
				// We want to play the whirl attack VFX for the *duration* of the attack, so send the duration as a param
				// on the RPC.
				context.Source.photonView.RPC(nameof(AgentController.RpcWhirlAttack), RpcTarget.All, true, AttackDuration);
			}
			// The whirl attack has ended. Reset our state and end.
			else if (currentTime >= attackData.AttackEndTime)
			{
				// Restores funnel pathing, which the start switched to smooth pathing.
				context.Source.UseFunnelPathModifier();
				context.Remove(key);
				context.Set(CooldownKey, currentTime + Cooldown);
				return NodeState.Success;
			}

			// Are we at a position where we must select a new one?
			if (currentTime >= attackData.NextWaypointTime && attackData.WhirlWaypoints.Count > 0)
			{
				var targetWaypoint = attackData.WhirlWaypoints.Pop();
				context.Agent.SetTarget(targetWaypoint);
				attackData.NextWaypointTime = currentTime + 2f;
			}

			return NodeState.Running;
		}

		private void PickWaypoints(BehaviorTreeContext context, WhirlAttackInstanceData attackData, Vector3 origin)
		{
			// Generate 5 random positions near the origin.
			for (var i = 0; i < 5; i++)
			{
				// Points are rolled around the start position, not the target.
				var random = Random.insideUnitCircle * AttackRadius;
				var destination = origin + new Vector3(random.x, 0, random.y);
				destination = UGen.GetClosestPointOnNavmesh(destination, true, false);
                
				attackData.WhirlWaypoints.Push(destination);
			}
		}
	}

	/// <summary>
	/// State for one whirl run, kept in the context under the node's hash.
	/// </summary>
	public class WhirlAttackInstanceData
	{
		public Stack<Vector3> WhirlWaypoints;
		public float AttackEndTime;
		public float NextWaypointTime;
	}
}
