/*
 * Moves the agent toward "targetPosition" and returns Running until it arrives. The "isMoving" key
 * records that SetTarget was already called, so a path is requested once per target. A
 * waypoint-style target is requested again only when it changes. Complete clears the path and both
 * keys on arrival, on failure and on interrupt. Subclasses change only the arrival test.
 */
using AI.Core;
using u;
using UnityEngine;

namespace AI.Actions
{
    public class Move : Node, IInterruptibleNode
    {
        /// <summary>
        /// This value is already squared and is compared with a squared XZ distance, so arrival
        /// means being within 1.75 units horizontally.
        /// </summary>
        private const float MinimumDistance = 1.75f * 1.75f;

        public Move(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetPosition", out Vector3 targetPosition))
            {
                Complete(context);
                return NodeState.Failure;
            }

            if (!context.TryGet("targetType", out TargetType targetType))
            {
                Complete(context);
                return NodeState.Failure;
            }

            // The agent's current target is read before this tick can change it, so a new
            // "targetPosition" can be detected.
            var agentDestination = context.Agent.Target;
            var didMove = false;
            var targetIsMoving = false;
            
            // Determine if we need to move.
            if (targetType is TargetType.Player)
            {
                if (!context.TryGet("targetPlayer", out PlayerOrAi targetPlayer))
                {
                    Complete(context);
                    return NodeState.Failure;
                }

                // Player positions often end up being the agent's Y coordinate. Remove that.
                var playerPosition = targetPlayer.tr.position;
                playerPosition.y = 0;
                
                // Are we at the exact position of the player?
                didMove = IsAtTarget(context, playerPosition);
                
                // If not, are we at our intermediate (leash) position that we're moving towards?
                if (!didMove)
                {
                    didMove = IsAtTarget(context, context.Agent.Target);
                }
            }
            else
            {
                didMove = IsAtTarget(context, targetPosition);
                // For targets other than players, a "targetPosition" that differs from the agent's
                // destination and is not yet reached forces a new SetTarget, for example after an
                // upstream node overwrote it.
                targetIsMoving = targetPosition != agentDestination && !didMove;
            }
            
            // Are we beginning or continuing to move to another position?
            if (!context.GetOrSet("isMoving", false) || targetIsMoving)
            {
                // Is the target position close enough that we have reached it?
                if (didMove)
                {
                    Complete(context);
                    return NodeState.Success;
                }

                // An unwalkable target fails at once rather than leaving the node in Running.
                if (!UGen.IsNearWalkablePointOnNavMesh(targetPosition))
                {
                    Complete(context);
                    return NodeState.Failure;
                }
                
                // SetTarget is reached only when moving has not started yet or the target changed,
                // which avoids asking for a path on every tick.
                context.Agent.SetTarget(targetPosition);
                context.Set("isMoving", true);
            }
            else if (didMove)
            {
                Complete(context);
                return NodeState.Success;
            }

            return NodeState.Running;
        }

        protected override void HandleInterrupt(BehaviorTreeContext context, string interrupt)
        {
            // An interrupt clears the path and keys, so the next evaluation starts a fresh move.
            Complete(context);
        }

        private void Complete(BehaviorTreeContext context)
        {
            // Removing "targetPosition" means a SetMoveTarget-style node has to set a target again
            // before the next Move can get past its first check.
            context.Agent.ClearPath();
            context.Remove("isMoving");
            context.Remove("targetPosition");
        }

        /// <summary>
        /// The check is virtual so subclasses can change the arrival radius; DistanceSquaredXZ
        /// leaves height out of the test.
        /// </summary>
        protected virtual bool IsAtTarget(BehaviorTreeContext context, Vector3 targetPosition)
        {
            return UGen.DistanceSquaredXZ(context.Source.tr.position, targetPosition) <= MinimumDistance;
        }
    }
}
