/*
 * A value-type integer position with a short per axis, used as a set and dictionary key through
 * value equality and a packed hash. It converts explicitly to int3 and float3.
 */
namespace u {

using System;
using Unity.Mathematics;

/// <summary>A compact integer position (short per axis): level block coordinates and grid cells.</summary>
[Serializable]
public struct int3s : IEquatable<int3s> {
	public short x, y, z;

	public int3s (short _x, short _y, short _z) { x = _x; y = _y; z = _z; }

	public short this[int i] {
		// Any index other than 0 or 1 reads and writes z.
		get => i == 0 ? x : i == 1 ? y : z;
		set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
	}

	public static explicit operator int3 (int3s v) => new int3(v.x, v.y, v.z);

	/// <summary>Per-axis minimum / maximum with an int3.</summary>
	public int3 Min (int3 b) => math.min((int3)this, b);
	public int3 Max (int3 b) => math.max((int3)this, b);
	public static explicit operator float3 (int3s v) => new float3(v.x, v.y, v.z);

	public bool Equals (int3s b) => x == b.x && y == b.y && z == b.z;
	public override bool Equals (object o) => o is int3s b && Equals(b);
	/// <summary>
	/// Since ^ binds tighter than |, x's low 16 bits are OR-ed with y's low 10 bits at bit 16, XOR
	/// z shifted to bit 20, XOR y's upper bits. For example, (1, 2, 3) gives 0x320001.
	/// </summary>
	public override int GetHashCode () => (x & 0xffff) | ((y & 0x3ff) << 16) ^ (z << 20) ^ (y >> 10);
	public static bool operator == (int3s a, int3s b) => a.Equals(b);
	public static bool operator != (int3s a, int3s b) => !a.Equals(b);
	public override string ToString () => $"({x}, {y}, {z})";
}

}
