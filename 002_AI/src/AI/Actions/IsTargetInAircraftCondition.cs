/*
 * Decorator that evaluates its child only while "targetPlayer" exists, is neither ghost nor dead,
 * is in a gizmo, and that gizmo is flying. If any check fails, the node returns Failure without
 * evaluating the child. Otherwise the child's result is passed straight through.
 */
using AI.Core;
using u;

namespace AI.Actions
{
    public class IsTargetInAircraftCondition : DecoratorNode
    {
        public IsTargetInAircraftCondition(string name, Node node) : base(name, node)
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

            if (!target.isInGizmo)
            {
                return NodeState.Failure;
            }

            Gizmo gizmo = target.GetGizmo();
            if (gizmo == null)
            {
                return NodeState.Failure;
            }

            if (!gizmo.isFlying)
            {
                return NodeState.Failure;
            }

            return Node.Evaluate(context);
        }
    }
}
