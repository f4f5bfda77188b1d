/*
 * Move variant that counts as arrived once the squared XZ distance is at most the squared
 * maxProjectileAttackRange. A range of 12 accepts a squared distance of up to 144.
 */
using AI.Core;
using u;
using UnityEngine;

namespace AI.Actions
{
    public class MoveToMaxProjectileAttackDistance : Move
    {
        public MoveToMaxProjectileAttackDistance(string name) : base(name)
        {
        }

        protected override bool IsAtTarget(BehaviorTreeContext context, Vector3 targetPosition)
        {
            return UGen.DistanceSquaredXZ(context.Source.tr.position, targetPosition) <=
                   FloatN.Squared(context.Source.baseStats.maxProjectileAttackRange);
        }
    }
}
