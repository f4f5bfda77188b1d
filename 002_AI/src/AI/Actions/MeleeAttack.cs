/*
 * Runs a timed melee attack across several ticks. On the first tick with a target in attack range,
 * the node marks the attack as in progress, records an end time 2.5 seconds ahead and sends
 * RpcBaddieMelee to all clients. Later ticks return Running until that time passes, then clear
 * both keys and succeed.
 */
using AI.Core;
using AI.Util;
using Photon.Pun;
using u;
using UnityEngine;

namespace AI.Actions
{
    public class MeleeAttack : Node
    {
        private const string AttackInProgress = "meleeAttackInProgress";
        private const string AttackEndTime = "attackEndTime";
        private const float AttackDuration = 2.5f;
        private const int MinPlayerLevelForMeleeAttack = 5;

        public MeleeAttack(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            // A missing flag reads as false, so a fresh context starts a new attack instead of
            // waiting.
            if (!context.GetOrSet(AttackInProgress, false))
            {
                if (!context.TryGet("targetPlayer", out PlayerOrAi targetPlayer))
                {
                    // Clearing both keys on failure means the next evaluation starts over from the
                    // target checks.
                    Cleanup(context);
                    return NodeState.Failure;
                }

                if (!context.Source.IsPlayerInAttackRange(targetPlayer))
                {
                    Cleanup(context);
                    return NodeState.Failure;
                }

                context.Set(AttackInProgress, true);
                // With Time.time at 10, the end time is 12.5, and the first tick with Time.time
                // above 12.5 succeeds.
                context.Set(AttackEndTime, Time.time + AttackDuration);

                context.Source.photonView.RPC(nameof(AgentController.RpcBaddieMelee), RpcTarget.All, false);
            }
            else
            {
                // If the end time is missing, the 0 default makes the attack finish on this tick.
                var attackEndTime = context.GetOrSet(AttackEndTime, 0f);
                if (Time.time > attackEndTime)
                {
                    Cleanup(context);
                    return NodeState.Success;
                }
            }

            return NodeState.Running;
        }

        private void Cleanup(BehaviorTreeContext context)
        {
            context.Remove(AttackInProgress);
            context.Remove(AttackEndTime);
        }
    }
}
