/*
 * Narrows the "playersInRange" list in the context to the players whose gizmo reports isFlying. If
 * at least one is left, the narrowed list replaces the stored one and the node succeeds. Otherwise
 * the node fails and leaves the stored list as it was.
 */
using u;

namespace AI.Actions
{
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
			System.Collections.Generic.List<PlayerOrAi> flyers = u.Pool<System.Collections.Generic.List<PlayerOrAi>>.Alloc();
			// The loop runs from the end, so flyers are collected in reverse of their input order;
			// players with no gizmo are skipped.
			for (int i = playersInRange.Count - 1; i >= 0; i--)
			{
				PlayerOrAi playerOrAi = playersInRange[i];
				Gizmo gizmo = playerOrAi.GetGizmo();
				if (gizmo != null && gizmo.isFlying)
				{
					flyers.Add(playerOrAi);
				}
			}
			if (flyers.Count > 0)
			{
				// GetRange builds a new list with the same elements, and that new list, not the
				// pooled one, is what gets stored.
				playersInRange = flyers.GetRange(0, flyers.Count);
				context.Set("playersInRange", playersInRange);
				return AI.Core.NodeState.Success;
			}
			// When the node fails, the empty pooled list is handed to Free and the context is not
			// touched.
			flyers.Free();
			return AI.Core.NodeState.Failure;
		}
	}
}
