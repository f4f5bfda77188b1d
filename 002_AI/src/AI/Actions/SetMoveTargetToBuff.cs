/*
 * Turns "targetBuff" into a move target by setting "targetPosition" to the result of
 * GetClosestPointOnNavmesh on its position and targetType to Buff. It then removes "targetBuff",
 * so the object must be stored again before this node can succeed again.
 */
using System.Collections.Generic;
using AI.Core;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace AI.Actions
{
    public class SetMoveTargetToBuff : Node
    {
        public SetMoveTargetToBuff(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetBuff", out GameObject buff))
            {
                return NodeState.Failure;
            }

            context.Set("targetPosition", UGen.GetClosestPointOnNavmesh(buff.transform.position, false, false));
            context.Set("targetType", TargetType.Buff);
            context.Remove("targetBuff");
            return NodeState.Success;
        }
    }
}
