/*
 * Aims ahead of "targetPlayer" and stores the predicted point as "targetPosition". The time the
 * agent needs to cover the straight-line distance at its Speed is multiplied by the player's
 * rigidbody velocity, with the vertical part cut to a quarter.
 */
using AI.Core;
using UnityEngine;

namespace AI.Actions
{
    public class PredictTargetPosition : Node
    {
        public PredictTargetPosition(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetPlayer", out PlayerOrAi playerOrAi))
            {
                return NodeState.Failure;
            }
            
            Vector3 start = context.Source.tr.position;
            Vector3 goal = playerOrAi.tr.position;
            Vector3 delta = goal - start;

            // A distance of 20 at speed 10 gives 2 seconds. A velocity of (3, 4, 0) becomes (3, 1,
            // 0) after the y scaling, so the goal is shifted by (6, 2, 0).
            float interceptTime = delta.magnitude / context.Source.Speed;

            Vector3 velocity = playerOrAi.rb.velocity;
            // reducing this since we are throwing up, and target tends to be above the player. Looks smart. 
            velocity.y *= 0.25f;
            Vector3 predictedPosition = goal + interceptTime * velocity;
    
            context.Set("targetPosition", predictedPosition);
            return NodeState.Success;
        }
    }
}
