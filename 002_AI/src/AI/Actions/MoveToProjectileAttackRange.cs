/*
 * Move variant whose arrival test is IsPositionInProjectileAttackRange on the target point, so the
 * agent stops as soon as that point is in projectile range.
 */
using AI.Core;
using AI.Util;
using UnityEngine;

namespace AI.Actions
{
    public class MoveToProjectileAttackRange : Move
    {
        public MoveToProjectileAttackRange(string name) : base(name)
        {
        }

        protected override bool IsAtTarget(BehaviorTreeContext context, Vector3 targetPosition)
        {
            return context.Source.IsPositionInProjectileAttackRange(targetPosition);
        }
    }
}
