/*
 * Picks a random destination for wandering and stores it as "targetWaypoint". With a local player,
 * a point is sampled in a 64 by 64 square around that player, clamped by the grid limits and
 * passed through GetClosestPointOnNavmesh. Without a local player, the sample is taken within 16
 * units of the agent. Up to ten samples are tried. When a OneWaySphere instance exists, a sample
 * is accepted only if it lies outside that sphere's extended radius.
 */
using AI.Core;
using Sirenix.Serialization;
using u;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AI.Actions
{
    public class GetRandomDestination : Node
    {
        /// <summary>
        /// Fixed height given to samples around the player before they are handed to
        /// GetClosestPointOnNavmesh.
        /// </summary>
        private const float originY = 4f;
        private const int retries = 10;
        
        public GetRandomDestination(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (DoGetRandomDestination(context, out var targetPosition))
            {
                context.Set("targetWaypoint", targetPosition);
                return NodeState.Success;
            }

            return NodeState.Failure;
        }
        
        private bool DoGetRandomDestination(BehaviorTreeContext context, out Vector3 targetPosition)
        {
            Vector3 retval = Vector3.zero;
            targetPosition = Vector3.zero;

            var stockade = SingleMonoBehaviour<OneWaySphere>.instance;
            PlayerCharacter localPlayer = PlayerCharacter.localInstance;
            bool foundDestination = false;
            // Retries only matter while the sphere exists; without it the first sample is always
            // accepted.
            for (int i = 0; i < retries; i++) 
            {
                if (!localPlayer)
                {
                    retval = context.Source.transform.position +
                             new Vector3(Random.Range(-16f, 16f), 0f, Random.Range(-16f, 16f));
                    retval = UGen.GetClosestPointOnNavmesh(retval, true, false);
                }
                else
                {
                    var playerPos = localPlayer.transform.position;
                    // The sampling centre moves 5 units along the player's facing when the player
                    // has a weapon or GameStateManager.isStateDestruction is true; both branches
                    // add the same offset.
                    if (localPlayer.hasWeapon)
                    {
                        playerPos += localPlayer.transform.forward * 5f;
                    }
                    else if (GameStateManager.isStateDestruction)
                    {
                        playerPos += localPlayer.transform.forward * 5f;
                    }

                    retval = new Vector3(Random.Range(-32f, 32f) + playerPos.x, originY, Random.Range(-32f, 32f) + playerPos.z);
                    // Each limit is half the grid span minus 4. A span of 100 gives 46, and the
                    // sample's x and z are passed through ClampMag with these limits.
                    float limitX = Grid.gridSpanInMetersX * 0.5f - 4f;
                    float limitZ = Grid.gridSpanInMetersZ * 0.5f - 4f;
                    
                    retval.x = uMath.ClampMag(retval.x, limitX);
                    retval.z = uMath.ClampMag(retval.z, limitZ);
                    retval = UGen.GetClosestPointOnNavmesh(retval, true, false);
                }

                if (stockade is not null)
				{
					var centerPos = stockade.centerPos;
					var sqrMagnitude = stockade.squaredExtendedMag;
					// Squared distances are compared, so no square root is needed. A sample
					// exactly on the sphere's edge is rejected because the test is strictly
					// greater.
					if ((centerPos - retval).sqrMagnitude > sqrMagnitude)
					{
						foundDestination = true;
						break;
					}
				}
				else
                {
                    foundDestination = true;
                    break;
                }
            }

            // If all ten samples fall inside the sphere, the out value stays Vector3.zero, the
            // node fails, and "targetWaypoint" is not written.
            if (foundDestination)
            {
                targetPosition = retval;
            }
            
            return foundDestination;
        }
    }
}
