/*
 * Contract for moving toward a Vector3 target, either along a path or straight, at a speed that
 * can be changed.
 */
using UnityEngine;
namespace AI.Core
{
	public interface IMotionController
	{
		void SetTarget(Vector3 target);
		void SetTargetNoPath(Vector3 target);
		void TouchedGround();
		void ClearPath();
		void InjectWaypoint(Vector3 waypoint);

		Vector3 Target { get; }
		float Speed { get; set; }
	}
}
