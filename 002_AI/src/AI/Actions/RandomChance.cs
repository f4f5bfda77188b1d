using AI.Core;
using Sirenix.Serialization;
using UnityEngine;

namespace AI.Actions
{
    /// <summary>
    /// Runs its child with probability "chance", rolled once per run; a running child keeps going
    /// without rerolling.
    /// </summary>
    public class RandomChance : DecoratorNode
    {
        [OdinSerialize] protected float chance;
        
        public RandomChance(string name, float chance, Node node) : base(name, node)
        {
            this.chance = chance;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            var key = Hash();
            
            // If we don't yet have an instance variable, roll for the chance.
            if (!context.TryGet(key, out bool _))
            {
                // First do a 1 in 1000 check that are immediately cut it off. This ensures that some percentage of the
                // time, the AI immediately gives up.
                var chanceRoll = Random.Range(0f, 1f);
                // This is already below invChance unless chance is above 0.999, so it only caps
                // chance 1 at a 99.9% pass.
                if (chanceRoll < 0.001f)
                {
                    return NodeState.Failure;
                }

                var invChance = 1 - chance;
                if (chanceRoll < invChance)
                {
                    return NodeState.Failure;
                }
            }

            // If we are starting the node or continuing it, return that result.
            var result = Node.Evaluate(context);
            if (result == NodeState.Running)
            {
                // Marks the run as in progress so the next tick skips the roll.
                context.Set(key, true);
                return result;
            }

            // Otherwise, clean and return the result.
            context.Remove(key);
            return result;
        }
    }
}
