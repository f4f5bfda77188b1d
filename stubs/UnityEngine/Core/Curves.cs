// Stand-in for the Unity engine: AnimationCurve (Hermite keys), Keyframe and Gradient.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keyframe here carries only time, value and two tangents, with no weights or weighted mode,
    /// so Evaluate below always uses plain unweighted Hermite tangents.
    /// </summary>
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum GradientMode { Blend, Fixed, PerceptualBlend }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = m_OutTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        [SerializeField] WrapMode m_PreInfinity = WrapMode.ClampForever, m_PostInfinity = WrapMode.ClampForever;
        public WrapMode preWrapMode { get => m_PreInfinity; set => m_PreInfinity = value; }
        public WrapMode postWrapMode { get => m_PostInfinity; set => m_PostInfinity = value; }
        public Keyframe[] keys { get => m_Keys.ToArray(); set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); }
        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            if (m_Keys.Any(k => k.time == key.time)) return -1;
            m_Keys.Add(key); m_Keys = m_Keys.OrderBy(k => k.time).ToList(); return m_Keys.IndexOf(key);
        }
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float t0 = m_Keys[0].time, t1 = m_Keys[n - 1].time, len = t1 - t0;
            if (len > 0 && (time < t0 || time > t1))
            {
                var mode = time < t0 ? preWrapMode : postWrapMode;
                if (mode == WrapMode.Loop) time = t0 + Mathf.Repeat(time - t0, len);
                else if (mode == WrapMode.PingPong) time = t0 + Mathf.PingPong(time - t0, len);
            }
            if (time <= t0) return m_Keys[0].value;
            if (time >= t1) return m_Keys[n - 1].value;
            int i = 1; while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            if (dt <= 0) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            var tan = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, tan), new Keyframe(timeEnd, valueEnd, tan, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
    }

    [Serializable]
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable]
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        [SerializeField] GradientMode m_Mode;
        public GradientMode mode { get => m_Mode; set => m_Mode = value; }
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = value.OrderBy(k => k.time).ToArray(); }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        public Color Evaluate(float time)
        {
            var c = Sample(m_ColorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = Sample(m_AlphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }
        Vector4 Sample((float t, Vector4 v)[] k, float time)
        {
            if (k.Length == 0) return Vector4.one;
            if (time <= k[0].t) return k[0].v;
            // PerceptualBlend takes this same component-wise Lerp as Blend here, unlike Unity,
            // which blends that mode in a perceptual color space.
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].t) return mode == GradientMode.Fixed ? k[i].v : Vector4.Lerp(k[i - 1].v, k[i].v, (time - k[i - 1].t) / Math.Max(1e-6f, k[i].t - k[i - 1].t));
            return k[k.Length - 1].v;
        }
    }
}
