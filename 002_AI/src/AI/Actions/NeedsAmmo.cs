/*
 * Condition node whose predicate is true only when the agent has a weapon with fewer than 3 shots
 * left. An unarmed agent never counts as needing ammo.
 */
using AI.Core;

namespace AI.Actions
{
    public class NeedsAmmo : ConditionNode
    {
        private const int LowAmmoThreshold = 3;
        
        public NeedsAmmo(string name, Node node) : base(name, context =>
        {
            var agentController = context.Source;
            if (!agentController.hasWeapon)
            {
                return false;
            }
            
            return agentController.CurrentWeapon.shotsLeft < LowAmmoThreshold;
        }, node)
        {
        }
    }
}
