using System.Collections.Generic;
using System.Linq;
using AI.Core;
using Sirenix.Serialization;
using UnityEngine;

namespace AI.Actions
{
    /// <summary>
    /// Picks a child in proportion to its weight and sticks with it while it reports Running.
    /// </summary>
    public class WeightedRandomChild : CompositorNode
    {
        [OdinSerialize] protected List<float> Weights;
        [OdinSerialize] protected float TotalWeight;
        
        public WeightedRandomChild(string name, List<Node> nodes, List<float> weights) : base(name, nodes)
        {
            Weights = weights;
            // Sum is taken once; later edits to Weights are not reflected.
            TotalWeight = weights.Sum();
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            // We want this node instance, rather than this specific node type.
            var key = Hash();

            if (!context.TryGet(key, out int index))
            {
                // Do a weighted roll.
                var roll = Random.Range(0f, TotalWeight);
                for (var i = 0; i < Weights.Count; i++)
                {
                    var weight = Weights[i];
                    if (roll >= weight)
                    {
                        roll -= weight;
                    }
                    else
                    {
                        // If no weight is selected, index stays 0.
                        index = i;
                        break;
                    }
                }
            }

            // Evaluate.
            var result = Nodes[index].Evaluate(context);
            if (result == NodeState.Running)
            {
                // If we must keep evaluating the same child, store the index as an instance variable.
                context.Set(key, index);
                return result;
            }
            
            // Otherwise, clean and return the result.
            context.Remove(key);
            return result;
        }
    }
}
