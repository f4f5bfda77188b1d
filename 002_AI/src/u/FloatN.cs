namespace u {

using System.Runtime.CompilerServices;
using Unity.Mathematics;

/// <summary>
/// Scalar helpers for floats (and float3 where callers blend vectors). Lerp-style methods take the
/// parameter t first.
/// </summary>
public static class FloatN {

	public static readonly float3 _000 = new float3(0f, 0f, 0f);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Squared (float v) => v * v;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int RoundToInt (float v) => (int)math.round(v);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int FloorToInt (float v) => (int)math.floor(v);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Round (float v) => math.round(v);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Lerp (float t, float a, float b) => a + (b - a) * t;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float3 Lerp (float t, float3 a, float3 b) => a + (b - a) * t;

	/// <summary>Lerp with t clamped to 0..1.</summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float LerpSat (float t, float a, float b) => Lerp(math.saturate(t), a, b);

	/// <summary>Where v lies between a and b (0 at a, 1 at b), unclamped; 0 when a == b.</summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float InverseLerp (float v, float a, float b) => a == b ? 0f : (v - a) / (b - a);

	/// <summary>Maps v from inMin..inMax to outMin..outMax, clamped to the output range.</summary>
	public static float RemapClamp (float v, float inMin, float inMax, float outMin, float outMax) =>
		Lerp(math.saturate(InverseLerp(v, inMin, inMax)), outMin, outMax);

	public static float RemapSaturate (float v, float inMin, float inMax, float outMin, float outMax) =>
		RemapClamp(v, inMin, inMax, outMin, outMax);

	/// <summary>Moves current toward target by at most maxDelta.</summary>
	public static float Towards (float current, float target, float maxDelta) =>
		math.abs(target - current) <= maxDelta ? target : current + math.sign(target - current) * maxDelta;

	/// <summary>Moves current toward target, rising by at most maxUp and falling by at most maxDown.</summary>
	public static float Towards (float current, float target, float maxUp, float maxDown) =>
		target > current ? math.min(current + maxUp, target) : math.max(current - maxDown, target);

	/// <summary>Cubic Bezier through control values p0..p3 at t.</summary>
	public static float Bezier (float t, float p0, float p1, float p2, float p3) {
		float s = 1f - t;
		return s * s * s * p0 + 3f * s * s * t * p1 + 3f * s * t * t * p2 + t * t * t * p3;
	}
}

}
