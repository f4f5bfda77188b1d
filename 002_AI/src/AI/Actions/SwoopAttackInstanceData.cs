/*
 * Mutable state that SwoopAttack keeps in the context between the ticks of one swoop.
 */
using UnityEngine;

namespace AI.Actions
{
    public class SwoopAttackInstanceData
    {
        public SwoopAttack.AttackState State;
        public Vector3 TargetPositon;
        public float HoverEndTime;
        public float PreviousAccelerationKd;
    }
}
