using u;

namespace AI.Actions
{
	/// <summary>
	/// Narrows "playersInRange" to players whose gizmo is flying, overwriting the key on success.
	/// Fails and leaves the key untouched when none fly.
	/// </summary>
	public class FilterFlyers : AI.Core.Node
	{
		public FilterFlyers(string name) : base(name)
		{
		}

		protected override AI.Core.NodeState DoEvaluate(AI.Core.BehaviorTreeContext context)
		{
			if (!context.TryGet("playersInRange", out System.Collections.Generic.List<PlayerOrAi> playersInRange))
			{
				return AI.Core.NodeState.Failure;
			}
			System.Collections.Generic.List<PlayerOrAi> list = u.Pool<System.Collections.Generic.List<PlayerOrAi>>.Alloc();
			// Walks backwards, so the filtered list is in reverse order of the input.
			for (int num = playersInRange.Count - 1; num >= 0; num--)
			{
				PlayerOrAi playerOrAi = playersInRange[num];
				Gizmo gizmo = playerOrAi.GetGizmo();
				if (gizmo != null && gizmo.isFlying)
				{
					list.Add(playerOrAi);
				}
			}
			if (list.Count > 0)
			{
				// A copy is stored in the context.
				playersInRange = list.GetRange(0, list.Count);
				context.Set("playersInRange", playersInRange);
				return AI.Core.NodeState.Success;
			}
			list.Free();
			return AI.Core.NodeState.Failure;
		}
	}
}
