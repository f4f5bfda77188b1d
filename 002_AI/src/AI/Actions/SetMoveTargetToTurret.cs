using AI.Components;
using AI.Core;

namespace AI.Actions
{
    /// <summary>
    /// Sets "targetPosition" from the position of the living "targetTurret", passed through
    /// GetClosestPointOnNavmesh, with targetType Turret. A dead turret makes the node fail. The
    /// "targetTurret" key is kept, so later evaluations can target it again.
    /// </summary>
    public class SetMoveTargetToTurret : Node
    {
        public SetMoveTargetToTurret(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetTurret", out TurretController targetTurret))
            {
                return NodeState.Failure;
            }

            if (targetTurret.isDead)
            {
                return NodeState.Failure;
            }

            context.Set("targetPosition", UGen.GetClosestPointOnNavmesh(targetTurret.tr.position, false, false));
            context.Set("targetType", TargetType.Turret);
            return NodeState.Success;
        }
    }
}
