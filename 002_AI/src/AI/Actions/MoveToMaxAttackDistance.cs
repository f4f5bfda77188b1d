/*
 * Move variant that counts as arrived once the agent is within its maxAttackRange horizontally,
 * comparing squared XZ distance with the squared range. A range of 3 accepts a squared distance of
 * up to 9.
 */
using AI.Core;
using u;
using UnityEngine;

namespace AI.Actions
{
    public class MoveToMaxAttackDistance : Move
    {
        public MoveToMaxAttackDistance(string name) : base(name)
        {
        }

        protected override bool IsAtTarget(BehaviorTreeContext context, Vector3 targetPosition)
        {
            return UGen.DistanceSquaredXZ(context.Source.tr.position, targetPosition) <=
                   FloatN.Squared(context.Source.baseStats.maxAttackRange);
        }
    }
}
