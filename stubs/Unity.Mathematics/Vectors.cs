// Stand-in for the Unity.Mathematics package: vector types (float2/3/4, int3, bool3) with real arithmetic.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) { x = y = v; }
        public static implicit operator float2(float v) => new float2(v);
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);
        /// <summary>
        /// Any index but 0 reads or writes y here. Unity.Mathematics throws ArgumentException for
        /// an index outside 0..1 when collection checks are on.
        /// </summary>
        public float this[int i] { get => i == 0 ? x : y; set { if (i == 0) x = value; else y = value; } }
        public bool Equals(float2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is float2 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded per process, so this hash and those of float3, float4 and
        /// int3 below differ between runs. Unity.Mathematics uses math.hash, which gives the same
        /// value every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public static readonly float3 zero = default;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = y = z = v; }
        public float3(float2 xy, float z) { x = xy.x; y = xy.y; this.z = z; }
        public float3(float3 v) { x = v.x; y = v.y; z = v.z; }
        public static implicit operator float3(float v) => new float3(v);
        public static implicit operator float3(int3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        // Mixed with Vector3 (both convert implicitly), so such sums are not ambiguous.
        public static float3 operator +(float3 a, Vector3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator +(Vector3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, Vector3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(Vector3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool3 operator <(float3 a, float3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator >(float3 a, float3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator <=(float3 a, float3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator >=(float3 a, float3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public float3 xyz => this;
        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);
        public float2 yz => new float2(y, z);
        public float3 yzx => new float3(y, z, x);
        /// <summary>
        /// Any index but 0 or 1 goes to z here. Unity.Mathematics throws for an index outside 0..2
        /// when collection checks are on.
        /// </summary>
        public float this[int i] { get => i == 0 ? x : i == 1 ? y : z; set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; } }
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float v) { x = y = z = w = v; }
        public float4(float3 xyz, float w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public static implicit operator float4(float v) => new float4(v);
        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);
        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
        public static float4 operator /(float4 a, float4 b) => new float4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
        public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);
        public float3 xyz { get => new float3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public float2 xy => new float2(x, y);
        public float4 xyzx => new float4(x, y, z, x);
        public float4 yzxy => new float4(y, z, x, y);
        public float4 zxyz => new float4(z, x, y, z);
        public float4 zxyy => new float4(z, x, y, y);
        public float4 yzxz => new float4(y, z, x, z);
        public float4 wwwx => new float4(w, w, w, x);
        public float4 wwww => new float4(w, w, w, w);
        public bool Equals(float4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
    }

    [Serializable]
    public struct int3 : IEquatable<int3>
    {
        public int x, y, z;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public int3(int v) { x = y = z = v; }
        public int3(float3 v) { x = (int)v.x; y = (int)v.y; z = (int)v.z; }
        public static implicit operator int3(int v) => new int3(v);
        public static explicit operator int3(float3 v) => new int3(v);
        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static int3 operator /(int3 a, int3 b) => new int3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static int3 operator -(int3 a) => new int3(-a.x, -a.y, -a.z);
        public static bool3 operator <(int3 a, int3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator >(int3 a, int3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator <=(int3 a, int3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator >=(int3 a, int3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator ==(int3 a, int3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(int3 a, int3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public int3 yzx => new int3(y, z, x);
        public int this[int i] { get => i == 0 ? x : i == 1 ? y : z; set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; } }
        public bool Equals(int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"int3({x}, {y}, {z})";
    }

    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
        public static bool3 operator &(bool3 a, bool3 b) => new bool3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static bool3 operator |(bool3 a, bool3 b) => new bool3(a.x | b.x, a.y | b.y, a.z | b.z);
        public static bool3 operator !(bool3 a) => new bool3(!a.x, !a.y, !a.z);
    }
}
