// Stand-in for the Unity.Mathematics package: the math functions the game calls.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = 3.14159265f;

        static float2 M(float2 a, Func<float, float> f) => new float2(f(a.x), f(a.y));
        static float3 M(float3 a, Func<float, float> f) => new float3(f(a.x), f(a.y), f(a.z));
        static float4 M(float4 a, Func<float, float> f) => new float4(f(a.x), f(a.y), f(a.z), f(a.w));
        static float2 M(float2 a, float2 b, Func<float, float, float> f) => new float2(f(a.x, b.x), f(a.y, b.y));
        static float3 M(float3 a, float3 b, Func<float, float, float> f) => new float3(f(a.x, b.x), f(a.y, b.y), f(a.z, b.z));
        static float4 M(float4 a, float4 b, Func<float, float, float> f) => new float4(f(a.x, b.x), f(a.y, b.y), f(a.z, b.z), f(a.w, b.w));

        // constructors
        public static float2 float2(float x, float y) => new float2(x, y);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static float3 float3(float v) => new float3(v);
        public static float3 float3(float3 v) => v;
        public static float4 float4(float x, float y, float z, float w) => new float4(x, y, z, w);
        public static float4 float4(float3 xyz, float w) => new float4(xyz, w);
        public static int3 int3(int x, int y, int z) => new int3(x, y, z);
        public static int3 int3(float3 v) => new int3(v);
        public static quaternion quaternion(float x, float y, float z, float w) => new quaternion(x, y, z, w);
        public static quaternion quaternion(float4 v) => new quaternion(v);
        public static RigidTransform RigidTransform(quaternion rot, float3 pos) => new RigidTransform(rot, pos);
        public static float3 up() => new float3(0, 1, 0);

        // scalar
        public static int min(int a, int b) => Math.Min(a, b);
        public static uint min(uint a, uint b) => Math.Min(a, b);
        public static long min(long a, long b) => Math.Min(a, b);
        /// <summary>
        /// MathF.Min gives NaN when either side is NaN, unlike Unity.Mathematics, whose float min
        /// returns x when only y is NaN: min(1f, NaN) is NaN here and 1 there. The same holds for
        /// the double overload, for max, and for clamp, saturate and the vector min and max built
        /// on them.
        /// </summary>
        public static float min(float a, float b) => MathF.Min(a, b);
        public static double min(double a, double b) => Math.Min(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        public static uint max(uint a, uint b) => Math.Max(a, b);
        public static long max(long a, long b) => Math.Max(a, b);
        public static ulong max(ulong a, ulong b) => Math.Max(a, b);
        public static float max(float a, float b) => MathF.Max(a, b);
        public static double max(double a, double b) => Math.Max(a, b);
        public static int abs(int a) => Math.Abs(a);
        public static float abs(float a) => MathF.Abs(a);
        public static double abs(double a) => Math.Abs(a);
        public static int clamp(int x, int a, int b) => Math.Max(a, Math.Min(b, x));
        public static float clamp(float x, float a, float b) => MathF.Max(a, MathF.Min(b, x));
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float sign(float x) => x > 0 ? 1f : x < 0 ? -1f : 0f;
        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float rsqrt(float x) => 1f / MathF.Sqrt(x);
        public static float rcp(float x) => 1f / x;
        public static float round(float x) => MathF.Round(x, MidpointRounding.ToEven);
        public static float floor(float x) => MathF.Floor(x);
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float tan(float x) => MathF.Tan(x);
        public static float asin(float x) => MathF.Asin(x);
        public static float acos(float x) => MathF.Acos(x);
        public static float atan(float x) => MathF.Atan(x);
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float log(float x) => MathF.Log(x);
        public static float radians(float x) => x * (PI / 180f);
        public static float degrees(float x) => x * (180f / PI);
        public static void sincos(float x, out float s, out float c) { s = MathF.Sin(x); c = MathF.Cos(x); }
        public static double sin(double x) => Math.Sin(x);
        public static double cos(double x) => Math.Cos(x);
        public static double tan(double x) => Math.Tan(x);
        public static double asin(double x) => Math.Asin(x);
        public static double acos(double x) => Math.Acos(x);
        public static double atan(double x) => Math.Atan(x);
        public static double atan2(double y, double x) => Math.Atan2(y, x);
        public static double sqrt(double x) => Math.Sqrt(x);
        public static double pow(double x, double y) => Math.Pow(x, y);
        public static double log(double x) => Math.Log(x);
        public static double round(double x) => Math.Round(x, MidpointRounding.ToEven);
        public static double lerp(double a, double b, double t) => a + t * (b - a);
        public static double clamp(double x, double a, double b) => Math.Max(a, Math.Min(b, x));
        /// <summary>
        /// Math.Sign throws ArithmeticException for NaN. Unity.Mathematics returns 0 for a NaN
        /// double, as the float sign above does.
        /// </summary>
        public static double sign(double x) => Math.Sign(x);

        // vectors, per component
        public static float2 min(float2 a, float2 b) => M(a, b, MathF.Min);
        public static float3 min(float3 a, float3 b) => M(a, b, MathF.Min);
        public static float4 min(float4 a, float4 b) => M(a, b, MathF.Min);
        public static int3 min(int3 a, int3 b) => new int3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static float2 max(float2 a, float2 b) => M(a, b, MathF.Max);
        public static float3 max(float3 a, float3 b) => M(a, b, MathF.Max);
        public static float4 max(float4 a, float4 b) => M(a, b, MathF.Max);
        public static int3 max(int3 a, int3 b) => new int3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static float2 abs(float2 a) => M(a, MathF.Abs);
        public static float3 abs(float3 a) => M(a, MathF.Abs);
        public static float4 abs(float4 a) => M(a, MathF.Abs);
        public static int3 abs(int3 a) => new int3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
        public static float2 sign(float2 a) => M(a, sign);
        public static float3 sign(float3 a) => M(a, sign);
        public static float2 round(float2 a) => M(a, round);
        public static float3 round(float3 a) => M(a, round);
        public static float3 floor(float3 a) => M(a, MathF.Floor);
        public static float3 saturate(float3 a) => M(a, saturate);
        public static float3 sqrt(float3 a) => M(a, MathF.Sqrt);
        public static float3 rcp(float3 a) => M(a, rcp);
        public static float2 sin(float2 a) => M(a, MathF.Sin);
        public static float3 sin(float3 a) => M(a, MathF.Sin);
        public static float2 cos(float2 a) => M(a, MathF.Cos);
        public static float3 cos(float3 a) => M(a, MathF.Cos);
        /// <summary>
        /// Bounds are applied in the opposite order to the scalar clamp and to Unity.Mathematics,
        /// which computes max(a, min(b, x)). With a above b the results differ: x = 0, a = 2, b = 1
        /// gives 1 here and 2 there.
        /// </summary>
        public static float2 clamp(float2 x, float2 a, float2 b) => min(max(x, a), b);
        public static float3 clamp(float3 x, float3 a, float3 b) => min(max(x, a), b);
        public static float2 lerp(float2 a, float2 b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
        public static float4 lerp(float4 a, float4 b, float t) => a + t * (b - a);
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float3 cross(float3 a, float3 b) => (a * b.yzx - a.yzx * b).yzx;
        public static float length(float2 a) => MathF.Sqrt(dot(a, a));
        public static float length(float3 a) => MathF.Sqrt(dot(a, a));
        public static float lengthsq(float3 a) => dot(a, a);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float distancesq(float2 a, float2 b) => dot(b - a, b - a);
        public static float distancesq(float3 a, float3 b) => dot(b - a, b - a);
        public static float2 normalize(float2 a) => a * rsqrt(dot(a, a));
        public static float3 normalize(float3 a) => a * rsqrt(dot(a, a));
        public static float4 normalize(float4 a) => a * rsqrt(dot(a, a));
        public static float2 normalizesafe(float2 a, float2 d = default) { float l = dot(a, a); return l > 1.17549435e-38f ? a * rsqrt(l) : d; }
        public static float3 normalizesafe(float3 a, float3 d = default) { float l = dot(a, a); return l > 1.17549435e-38f ? a * rsqrt(l) : d; }
        public static bool all(bool3 b) => b.x && b.y && b.z;
        public static bool any(bool3 b) => b.x || b.y || b.z;

        // rotations and transforms
        public static float mul(float a, float b) => a * b;
        public static float mul(float3 a, float3 b) => dot(a, b);
        public static quaternion mul(quaternion a, quaternion b) => new quaternion(
            a.value.wwww * b.value + (a.value.xyzx * b.value.wwwx + a.value.yzxy * b.value.zxyy) * new float4(1, 1, 1, -1) - a.value.zxyz * b.value.yzxz);
        public static float3 mul(quaternion q, float3 v)
        {
            float3 t = 2 * cross(q.value.xyz, v);
            return v + q.value.w * t + cross(q.value.xyz, t);
        }
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
        public static quaternion conjugate(quaternion q) => new quaternion(q.value * new float4(-1, -1, -1, 1));
        public static quaternion inverse(quaternion q) { float l = dot(q.value, q.value); return new quaternion(conjugate(q).value / l); }
        public static quaternion normalize(quaternion q) => new quaternion(normalize(q.value));
        public static float dot(quaternion a, quaternion b) => dot(a.value, b.value);
        public static RigidTransform mul(RigidTransform a, RigidTransform b) => new RigidTransform(mul(a.rot, b.rot), mul(a.rot, b.pos) + a.pos);
        public static float3 transform(RigidTransform a, float3 p) => mul(a.rot, p) + a.pos;
        public static float3 rotate(RigidTransform a, float3 d) => mul(a.rot, d);
        public static RigidTransform inverse(RigidTransform t) { var r = inverse(t.rot); return new RigidTransform(r, -mul(r, t.pos)); }
        public static float3 forward(quaternion q) => mul(q, new float3(0, 0, 1));
    }
}
