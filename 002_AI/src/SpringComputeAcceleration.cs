/*
 * Gives a damped spring's acceleration toward x0, with ks scaling the offset and kd opposing
 * velocity, matching RungeKutta4's ComputeAcceleration signature.
 */
using UnityEngine;
using static EvviNex.MathEx;

internal struct SpringComputeAcceleration
{
	internal float ks;
	internal float kd;
	internal Vector3 x0;
	internal Vector3 ComputeAcceleration(Vector3 x, Vector3 v) {
		return (x0 - x) * ks - v * kd;
	}
}
