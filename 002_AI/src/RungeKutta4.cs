using UnityEngine;
using static EvviNex.MathEx;

// How to use:
// 1. Compute the acceleration for a given position and velocity.
// 2. Compute the next position by integrating twice.
// 3. Compute the next velocity by integrating once.
static class RungeKutta4
{
	/// <summary>Computes the acceleration for a given position and velocity.</summary>
	internal delegate Vector3 ComputeAcceleration(Vector3 x, Vector3 v);

	/// <summary>Calculate one step over a time interval of 'step'</summary>
	internal static void Step(ref Vector3 _x, ref Vector3 _v, float step, ComputeAcceleration f) {
		Vector3 x0 = _x;
		Vector3 v0 = _v;

		var halfStep = step * 0.5f;
		var k1 = f(x0, v0);
		var k2 = f(x0 + k1 * 0.5f * halfStep * halfStep + v0 * halfStep, v0 + k1 * halfStep);
		var k3 = f(x0 + k2 * 0.5f * halfStep * halfStep + v0 * halfStep, v0 + k2 * halfStep);
		// The k4 stage samples at the full step, while k2 and k3 sample at the half step.
		var k4 = f(x0 + k3 * 0.5f * step * step + v0 * step, v0 + k3 * step);

		// Weights the four stages 1:2:2:1 to get one averaged acceleration. Position and velocity
		// are then both advanced using it.
		var acceleration = (k1 + 2f * k2 + 2f * k3 + k4) * (1f / 6f);
		_x = x0 + v0 * step + 0.5f * step * step * acceleration;
		_v = v0 + acceleration * step;
	}

	/// <summary>
	/// Calculate several steps over a time interval of 'step'
	/// </summary>
	internal static void SubStep(ref Vector3 _x, ref Vector3 _v, float _step, int divisons, ComputeAcceleration f) {
		// Splits the interval evenly. For example, a step of 0.1 with 4 divisions gives sections
		// of 0.025. A value of 0 for divisons leaves x and v unchanged.
		float sectionStep = _step * (1f / divisons);
		var x0 = _x;
		var v0 = _v;
		float halfStep = sectionStep * 0.5f;
		for(int i = 0; i < divisons; i++) {
			var k1 = f(x0, v0);
			var k2 = f(x0 + k1 * 0.5f * halfStep * halfStep + v0 * halfStep, v0 + k1 * halfStep);
			var k3 = f(x0 + k2 * 0.5f * halfStep * halfStep + v0 * halfStep, v0 + k2 * halfStep);
			var k4 = f(x0 + k3 * 0.5f * sectionStep * sectionStep + v0 * sectionStep, v0 + k3 * sectionStep);

			var acceleration = (k1 + 2f * k2 + 2f * k3 + k4) * (1f / 6f);
			x0 = x0 + v0 * sectionStep + 0.5f * sectionStep * sectionStep * acceleration;
			v0 = v0 + acceleration * sectionStep;
		}

		_x = x0;
		_v = v0;
	}
}
