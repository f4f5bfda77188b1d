using AI.Core;
using AI.Util;
using UnityEngine;

namespace AI.Actions
{
    /// <summary>
    /// Behaviour tree action: succeeds only when it fires a top at a living target in range,
    /// otherwise fails so the tree can try another branch.
    /// </summary>
    public class WhirlProjectileAttack : Node
    {
        private const string CooldownKey = "whirlProjectileAttackCooldownEndTime";
        private const float MinCooldown = 2.0f;
        private const float MaxCooldown = 4.0f;

        public WhirlProjectileAttack(string name) : base(name) {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            // First check to see if player is in context
            if (!context.TryGet("targetPlayer", out PlayerOrAi playerCharacter)) {
                return NodeState.Failure;
            }
            
            if (playerCharacter.isGhostOrDead) {
                return NodeState.Failure;
            }

            // Check cooldown from whirl completion
            if (context.TryGet(CooldownKey, out float cooldownEnd))
            {
                // No stored cooldown means the first attack can fire at once; the key is written
                // only after a successful shot.
                if (Time.time < cooldownEnd)
                {
                    return NodeState.Failure;
                }
            }
            
            // Now that we know we have a player, let's check to see if he's within range
            if (!context.Source.IsPlayerInProjectileAttackRange(playerCharacter)) {
                return NodeState.Failure;
            }
            
            // Shoot top at the player
            context.Source.ShootTopAt(playerCharacter);
            
            // Set next cooldown and succeed
            cooldownEnd = Time.time + Random.Range(MinCooldown, MaxCooldown);
            context.Set(CooldownKey, cooldownEnd);
            
            return NodeState.Success;
        }
    }
}
