/*
 * Keeps the agent tied to a fixed point. On the first evaluation, "targetWaypoint" is copied into
 * "leashPosition". On every later evaluation, "targetPosition" is set to that stored point. Both
 * paths set targetType to Waypoint and succeed.
 */
using AI.Core;
using UnityEngine;

namespace AI.Actions
{
    public class Leash : Node
    {
        public Leash(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("leashPosition", out Vector3 leashPosition))
            {
                if (!context.TryGet("targetWaypoint", out Vector3 targetWaypoint))
                {
                    return NodeState.Failure;
                }
                
                // On this first pass "targetPosition" is left unchanged, so movement uses whatever
                // value was already there.
                context.Set("leashPosition", targetWaypoint);
            }
            else
            {
                context.Set("targetPosition", leashPosition);
            }
            
            context.Set("targetType", TargetType.Waypoint);
            return NodeState.Success;
        }
    }
}
