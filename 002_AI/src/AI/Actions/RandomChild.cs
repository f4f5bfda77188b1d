using System.Collections.Generic;
using AI.Core;
using Sirenix.Serialization;
using UnityEngine;

namespace AI.Actions
{
    /// <summary>
    /// Picks a child uniformly and sticks with it while it reports Running. An empty list throws.
    /// </summary>
    public class RandomChild : CompositorNode
    {
        public RandomChild(string name, List<Node> nodes) : base(name, nodes)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            // We want this node instance, rather than this specific node type.
            var key = Hash();
            
            // If we don't already have an instance variable to tell us which child to run, roll a random int.
            if (!context.TryGet(key, out int index))
            {
                index = Random.Range(0, Nodes.Count);
            }
            
            // Evaluate.
            var result = Nodes[index].Evaluate(context);
            if (result == NodeState.Running)
            {
                // If we must keep evaluating the same child, store the index as an instance variable.
                context.Set(key, index);
                return result;
            }

            context.Remove(key);
            return result;
        }
    }
}
