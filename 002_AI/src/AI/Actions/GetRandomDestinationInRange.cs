/*
 * Picks a random point within `range` of the agent's current position, passes it through
 * GetClosestPointOnNavmesh and stores it as "targetWaypoint". Up to ten samples are tried. While a
 * OneWaySphere exists, a sample counts only if it lies outside that sphere's extended radius, the
 * same test used by the player-based wandering node.
 */
using System;
using AI.Core;
using Sirenix.Serialization;
using u;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AI.Actions
{
    public class GetRandomDestinationInRange : Node
    {
        private const int retries = 10;
        
        /// <summary>
        /// Radius of the disc that samples are drawn from. It is serialized with Odin, so it can
        /// come from data as well as from the constructor.
        /// </summary>
        [OdinSerialize] protected float range;
        public GetRandomDestinationInRange(string name, float range) : base(name)
        {
            this.range = range;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (DoGetRandomDestinationInRange(context, out var targetPosition))
            {
                context.Set("targetWaypoint", targetPosition);
                return NodeState.Success;
            }

            return NodeState.Failure;
        }
        
        protected bool DoGetRandomDestinationInRange(BehaviorTreeContext context, out Vector3 targetPosition)
        {
            targetPosition = Vector3.zero;
            // Both boundaries are half the grid span minus 4, for example 46 for a span of 100.
            float xBoundaries = Grid.gridSpanInMetersX * 0.5f - 4f;
            float zBoundaries = Grid.gridSpanInMetersZ * 0.5f - 4f;
            var stockade = SingleMonoBehaviour<OneWaySphere>.instance;

            var origin = context.Source.transform.position;
            bool didFindDestination = false;
            var destination = Vector3.zero;
            for (var i = 0; i < retries; i++)
            {
                // insideUnitCircle times range gives a point up to range units from the centre,
                // and its 2D y becomes the world z offset.
                var random = Random.insideUnitCircle * range;
                // ClampMag is applied to the random offset, not to the final position. With range
                // 10 and boundaries of 46 it has no effect.
                destination = origin + new Vector3(uMath.ClampMag(random.x, xBoundaries), 0, uMath.ClampMag(random.y, zBoundaries));
                
                destination = UGen.GetClosestPointOnNavmesh(destination, true, false);

                if (stockade is not null)
                {
                    var centerPos = stockade.centerPos;
                    var sqrMagnitude = stockade.squaredExtendedMag;
                    if ((centerPos - destination).sqrMagnitude > sqrMagnitude)
                    {
                        didFindDestination = true;
                        break;
                    }
                }
                else
                {
                    didFindDestination = true;
                    break;
                }
            }

            // On failure the out value remains Vector3.zero and the caller does not write
            // "targetWaypoint".
            if (!didFindDestination)
                return didFindDestination;
            
            targetPosition = destination;
            return didFindDestination;
        }
    }
}
