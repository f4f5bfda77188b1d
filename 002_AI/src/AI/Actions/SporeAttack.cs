using AI.Core;
using Photon.Pun;
using UnityEngine;

namespace AI.Actions
{
	/// <summary>
	/// Sends the spore RPC once, then returns Running for 5 seconds.
	/// </summary>
	public class SporeAttack : Node
	{
		public const float AttackDuration = 5f;

		public SporeAttack(string name) : base(name)
		{
		}

		protected override NodeState DoEvaluate(BehaviorTreeContext context)
		{
			var key = Hash();
			var currentTime = Time.time;

			// The per-instance end time is both the started flag and the timer.
			if (!context.TryGet(key, out float endTime))
			{
				endTime = currentTime + AttackDuration;
				context.Set(key, endTime);
				context.Source.photonView.RPC(nameof(AgentController.RpcSporeAttack), RpcTarget.All, false);
			}

			// Once the time is over, we want to stop running and let the BT continue.
			if (currentTime >= endTime)
			{
				context.Remove(key);
				return NodeState.Success;
			}

			// Otherwise, keep evaluating.
			return NodeState.Running;
		}
	}
}
