using AI.Core;

namespace AI.Actions
{
    /// <summary>
    /// Sets "targetPosition" from the position of the living "targetPlayer", passed through
    /// GetClosestPointOnNavmesh, with targetType Player. Unlike the ammo and buff nodes it keeps
    /// "targetPlayer", which Move reads again for Player targets.
    /// </summary>
    public class SetMoveTargetToPlayer : Node
    {
        public SetMoveTargetToPlayer(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetPlayer", out PlayerOrAi targetPlayer))
            {
                return NodeState.Failure;
            }

            if (targetPlayer == null || targetPlayer.isDead)
            {
                return NodeState.Failure;
            }

            context.Set("targetPosition", UGen.GetClosestPointOnNavmesh(targetPlayer.tr.position, false, false));
            context.Set("targetType", TargetType.Player);
            return NodeState.Success;
        }
    }
}
