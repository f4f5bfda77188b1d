/*
 * Turns "targetAmmo" into a move target by setting "targetPosition" to the result of
 * GetClosestPointOnNavmesh on its position and targetType to Ammo. It then removes "targetAmmo",
 * so the same object is not picked again until an upstream node stores it again.
 */
using System.Collections.Generic;
using AI.Core;
using UnityEngine;
using Sirenix.OdinInspector;

namespace AI.Actions
{
    public class SetMoveTargetToAmmo : Node
    {
        public SetMoveTargetToAmmo(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetAmmo", out GameObject ammo))
            {
                return NodeState.Failure;
            }

            context.Set("targetPosition", UGen.GetClosestPointOnNavmesh(ammo.transform.position, false, false));
            context.Set("targetType", TargetType.Ammo);
            context.Remove("targetAmmo");
            return NodeState.Success;
        }
    }
}
