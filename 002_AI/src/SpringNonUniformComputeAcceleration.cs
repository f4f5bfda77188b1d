/*
 * Spring-like acceleration toward x0 and v0, where each difference is combined with its vector
 * gain, kd or ks, by UGen.TTProd.
 */
using UnityEngine;
using static EvviNex.MathEx;

internal struct SpringNonUniformComputeAcceleration
{
	internal Vector3 ks;
	internal Vector3 kd;
	internal Vector3 v0;
	internal Vector3 x0;
	internal Vector3 ComputeAcceleration(Vector3 x, Vector3 v) {
		return UGen.TTProd(v0 - v, kd) + UGen.TTProd(x0 - x, ks);
	}
}
