// Stand-in for the Unity.Mathematics package: quaternion, RigidTransform and half.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 v) { value = v; }
        public static implicit operator quaternion(float4 v) => new quaternion(v);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        static quaternion Axis(float a, int i)
        {
            math.sincos(0.5f * a, out float s, out float c);
            return new quaternion(i == 0 ? s : 0, i == 1 ? s : 0, i == 2 ? s : 0, c);
        }
        public static quaternion RotateX(float angle) => Axis(angle, 0);
        public static quaternion RotateY(float angle) => Axis(angle, 1);
        public static quaternion RotateZ(float angle) => Axis(angle, 2);

        // Rotation whose z axis is forward and y axis lies in the plane of up.
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return FromBasis(t, math.cross(forward, t), forward);
        }
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float fl = math.dot(forward, forward), ul = math.dot(up, up);
            forward = forward * math.rsqrt(fl);
            up = up * math.rsqrt(ul);
            float3 t = math.cross(up, forward);
            float tl = math.dot(t, t);
            if (!(fl > 1e-35f && fl < 1e35f && ul > 1e-35f && ul < 1e35f && tl > 1e-35f && tl < 1e35f)) return identity;
            t = t * math.rsqrt(tl);
            return FromBasis(t, math.cross(forward, t), forward);
        }

        static quaternion FromBasis(float3 c0, float3 c1, float3 c2)
        {
            float m00 = c0.x, m10 = c0.y, m20 = c0.z, m01 = c1.x, m11 = c1.y, m21 = c1.z, m02 = c2.x, m12 = c2.y, m22 = c2.z;
            float tr = m00 + m11 + m22;
            float4 q;
            if (tr > 0) { float s = MathF.Sqrt(tr + 1) * 2; q = new float4((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s); }
            else if (m00 > m11 && m00 > m22) { float s = MathF.Sqrt(1 + m00 - m11 - m22) * 2; q = new float4(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
            else if (m11 > m22) { float s = MathF.Sqrt(1 + m11 - m00 - m22) * 2; q = new float4((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s); }
            else { float s = MathF.Sqrt(1 + m22 - m00 - m11) * 2; q = new float4((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s); }
            return new quaternion(q);
        }

        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        /// <summary>
        /// Goes through float4's HashCode.Combine, which is seeded per process, so the hash changes
        /// from run to run. Unity.Mathematics hashes with its fixed math.hash.
        /// </summary>
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }

    [Serializable]
    public struct RigidTransform
    {
        public quaternion rot;
        public float3 pos;
        public static readonly RigidTransform identity = new RigidTransform(quaternion.identity, float3.zero);
        public RigidTransform(quaternion rotation, float3 translation) { rot = rotation; pos = translation; }
    }

    // IEEE 754 half-precision float; value holds the 16 bits.
    [Serializable]
    public struct half : IEquatable<half>
    {
        public ushort value;
        public half(float v) { value = BitConverter.HalfToUInt16Bits((Half)v); }
        public static explicit operator half(float v) => new half(v);
        public static implicit operator float(half h) => (float)BitConverter.UInt16BitsToHalf(h.value);
        public bool Equals(half o) => value == o.value;
        public override bool Equals(object o) => o is half h && Equals(h);
        public override int GetHashCode() => value;
        public override string ToString() => ((float)this).ToString();
    }
}
