using System.Collections.Generic;
using AI.Core;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace AI.Actions
{
    /// <summary>
    /// Copies "targetWaypoint" into "targetPosition" without passing it through
    /// GetClosestPointOnNavmesh, sets targetType to Waypoint, and removes "targetWaypoint". A new
    /// waypoint has to be produced before this node succeeds again.
    /// </summary>
    public class SetMoveTargetToWaypoint : Node
    {
        public SetMoveTargetToWaypoint(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetWaypoint", out Vector3 position))
            {
                return NodeState.Failure;
            }

            context.Set("targetPosition", position);
            context.Set("targetType", TargetType.Waypoint);
            context.Remove("targetWaypoint");
            return NodeState.Success;
        }
    }
}
