// Stand-in for the Unity engine: Mathf and the seedable Random.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI, Infinity = float.PositiveInfinity, NegativeInfinity = float.NegativeInfinity, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
        public static readonly float Epsilon = float.Epsilon;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Acos(float f) => (float)Math.Acos(f);
        public static float Atan(float f) => (float)Math.Atan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int v) => Math.Abs(v);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Min(params float[] v) { if (v.Length == 0) return 0; var m = v[0]; foreach (var x in v) if (x < m) m = x; return m; }
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Min(params int[] v) { if (v.Length == 0) return 0; var m = v[0]; foreach (var x in v) if (x < m) m = x; return m; }
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Max(params float[] v) { if (v.Length == 0) return 0; var m = v[0]; foreach (var x in v) if (x > m) m = x; return m; }
        public static int Max(int a, int b) => a > b ? a : b;
        public static int Max(params int[] v) { if (v.Length == 0) return 0; var m = v[0]; foreach (var x in v) if (x > m) m = x; return m; }
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Exp(float p) => (float)Math.Exp(p);
        public static float Log(float f, float p) => (float)Math.Log(f, p);
        public static float Log(float f) => (float)Math.Log(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
        public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = -2f * t * t * t + 3f * t * t; return to * t + from * (1f - t); }
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
        public static float PingPong(float t, float length) { t = Repeat(t, length * 2f); return length - Math.Abs(t - length); }
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
        public static float DeltaAngle(float current, float target) { var d = Repeat(target - current, 360f); if (d > 180f) d -= 360f; return d; }
    }

    public static class Random
    {
        [Serializable] public struct State { internal uint s0, s1, s2, s3; }
        static State st = Seeded(Environment.TickCount);
        static State Seeded(int seed)
        {
            var s = new State { s0 = (uint)seed };
            s.s1 = s.s0 * 1812433253u + 1; s.s2 = s.s1 * 1812433253u + 1; s.s3 = s.s2 * 1812433253u + 1;
            return s;
        }
        public static void InitState(int seed) => st = Seeded(seed);
        public static State state { get => st; set => st = value; }
        static uint Next()
        {
            uint t = st.s0 ^ (st.s0 << 11);
            st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
            st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
            return st.s3;
        }
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => min >= max ? min : min + (int)(Next() % (uint)(max - min));
        public static Vector2 insideUnitCircle { get { var a = Range(0f, 2f * Mathf.PI); var r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
        public static Vector3 onUnitSphere { get { var z = Range(-1f, 1f); var a = Range(0f, 2f * Mathf.PI); var r = Mathf.Sqrt(1 - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Quaternion rotation => new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized;
        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = value, u2 = value * 2 * Mathf.PI, u3 = value * 2 * Mathf.PI, a = Mathf.Sqrt(1 - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
