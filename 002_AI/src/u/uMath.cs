namespace u {

using System.Runtime.CompilerServices;
using Unity.Mathematics;

/// <summary>Clamping, sign and angle-wrapping helpers (radians unless the name ends in D).</summary>
public static class uMath {

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float ClampMag (float v, float mag) => math.clamp(v, -mag, mag);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Clamp (float v, float min, float max) => math.clamp(v, min, max);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Saturate (float v) => math.saturate(v);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Abs (float v) => math.abs(v);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SignOr1 (float v) => v < 0f ? -1f : 1f;

	/// <summary>Wraps radians into -pi..pi.</summary>
	public static float WrapAngle (float a) {
		a %= 2f * math.PI;
		if (a > math.PI) a -= 2f * math.PI;
		else if (a < -math.PI) a += 2f * math.PI;
		return a;
	}

	/// <summary>Wraps degrees into -180..180.</summary>
	public static float WrapAngleD (float a) {
		a %= 360f;
		if (a > 180f) a -= 360f;
		else if (a < -180f) a += 360f;
		return a;
	}

	/// <summary>Shortest signed difference from a to b in degrees.</summary>
	public static float DeltaAngle (float a, float b) => WrapAngleD(b - a);
}

}
