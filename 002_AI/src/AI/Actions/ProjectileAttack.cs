/*
 * Fires one shot at "targetPlayer" when the target is alive, in projectile range and the cooldown
 * has passed. It then stores a new cooldown end time 2 to 3 seconds ahead. Any unmet condition
 * fails without shooting and leaves the cooldown unchanged.
 */
using AI.Core;
using AI.Util;
using UnityEngine;

namespace AI.Actions
{
    public class ProjectileAttack : Node
    {
        private const string CooldownKey = "projectileAttackCooldownEndTime";
        private const float MinCooldown = 2f;
        private const float MaxCooldown = 3f;
        
        public ProjectileAttack(string name) : base(name)
        {
        }
        
        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetPlayer", out PlayerOrAi targetPlayer))
            {
                return NodeState.Failure;
            }

            if (targetPlayer.isGhostOrDead)
            {
                return NodeState.Failure;
            }

            // A missing cooldown key means no shot has been fired yet, so the first shot is
            // allowed.
            if (context.TryGet(CooldownKey, out float timeUntilCooldown))
            {
                if (Time.time < timeUntilCooldown)
                {
                    return NodeState.Failure;
                }
            }

            if (!context.Source.IsPlayerInProjectileAttackRange(targetPlayer))
            {
                return NodeState.Failure;
            }

            // Boss agents pass true, true, false to ShootAt, and every other AI type passes false,
            // false, true.
            var doLob = context.Source.AIType == AIType.Boss;
            context.Source.ShootAt(targetPlayer, doLob, doLob, !doLob);
            // With Time.time at 10, the next shot becomes possible at a random time between 12 and
            // 13.
            timeUntilCooldown = Time.time + Random.Range(MinCooldown, MaxCooldown);
            context.Set(CooldownKey, timeUntilCooldown);

            return NodeState.Success;
        }
    }
}
