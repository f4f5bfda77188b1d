/*
 * Easing curves, periodic waves and a Tween enumerator that turns elapsed routine time into a
 * progress value for a setter. Each MoveNext adds RoutineUnityHost.DeltaTime, so a tween advances
 * only while a fiber steps it and follows that fiber's time scale. Time is cut into legs of
 * Duration, and in yoyo modes odd legs run backward. Progress goes through a wave, an
 * AnimationCurve or a Curve, in that order of preference. The shortcuts read their start value in
 * the begin callback, when the tween first reaches time 0, not when it is built.
 */
using System;
using System.Collections;
using EvviNex.TRoutines.Internal;
using UnityEngine;

namespace EvviNex.TRoutines
{
    public enum TweenLoopMode { Once, LoopForever, LoopByAmount, YoyoOnce, YoyoForever, YoyoByAmount }

    /// <summary>Easing curves: map a 0-1 time to a 0-1 (Back may overshoot) progress.</summary>
    public enum Curve { Linear, Smooth, SmoothStep, EaseIn, InSine, InOutQuad, OutQuart, OutBack, OSCILATE_EASE }

    /// <summary>
    /// Each axis is one bit; Both is the same value as XY.
    /// </summary>
    [Flags]
    public enum Axis { X = 1, Y = 2, Z = 4, XY = X | Y, XZ = X | Z, YZ = Y | Z, XYZ = X | Y | Z, Both = XY }

    /// <summary>A periodic curve used in place of an ease: Frequency full cycles over the tween, each 0 -> 1 -> 0.</summary>
    [Serializable]
    public struct Wave
    {
        public enum Function { Sine, Triangle, Square, Sawtooth }

        public Function Type;
        public float Frequency;

        public Wave(Function type, float frequency)
        {
            Type = type;
            Frequency = frequency;
        }

        public float Evaluate(float t)
        {
            // c counts cycles and f is the fraction of the current one; at Frequency 2 and t 0.3,
            // f is 0.6, Triangle gives 0.8 and Sine about 0.90.
            float c = t * Frequency;
            float f = c - Mathf.Floor(c);
            switch (Type)
            {
                case Function.Triangle: return f < 0.5f ? f * 2f : 2f - f * 2f;
                case Function.Square: return f < 0.5f ? 1f : 0f;
                case Function.Sawtooth: return f;
                default: return 0.5f - 0.5f * Mathf.Cos(c * 2f * Mathf.PI);
            }
        }
    }

    public static class CurveEx
    {
        public static float Evaluate(this Curve curve, float t)
        {
            switch (curve)
            {
                case Curve.Smooth: return t * t * t * (t * (t * 6f - 15f) + 10f);
                case Curve.SmoothStep: return t * t * (3f - 2f * t);
                case Curve.EaseIn: return t * t;
                case Curve.InSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                // Both halves meet at 0.5 when t is 0.5.
                case Curve.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) * 0.5f;
                case Curve.OutQuart: { float u = 1f - t; return 1f - u * u * u * u; }
                // Gives 0 at t 0 and 1 at t 1, rising above 1 in between before settling.
                case Curve.OutBack: { const float c1 = 1.70158f; float u = t - 1f; return 1f + (c1 + 1f) * u * u * u + c1 * u * u; }
                // A single half-cosine rise from 0 to 1 over the whole tween.
                case Curve.OSCILATE_EASE: return 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI);
                default: return t;
            }
        }
    }

    /// <summary>
    /// Animates a value over Duration seconds of its routine's time. Run it with TRoutine.Start, or
    /// yield it or add it to a Sequence. Settings return the tween, so calls chain.
    /// </summary>
    public sealed class Tween : IEnumerator, IDisposable
    {
        readonly Action m_OnBegin;
        readonly Action<float> m_Apply;
        float m_Duration, m_Delay, m_StartsAt;
        TweenLoopMode m_Mode = TweenLoopMode.Once;
        int m_Loops = 1;
        bool m_Mirrored;
        Curve m_Curve = Curve.Linear;
        AnimationCurve m_AnimationCurve;
        /// <summary>
        /// A set wave takes precedence over both kinds of ease; Ease clears it.
        /// </summary>
        Wave? m_Wave;
        Action m_OnComplete;

        /// <summary>
        /// Seconds since the tween's time 0; negative while a delay remains.
        /// </summary>
        float m_Time;
        bool m_Started, m_Finished;

        internal Tween(Action onBegin, Action<float> apply, float duration)
        {
            m_OnBegin = onBegin;
            m_Apply = apply;
            m_Duration = duration;
        }

        /// <summary>
        /// Start and end are captured now; the tween has no begin callback.
        /// </summary>
        public static Tween Value<T>(T start, T end, Action<T> setter, Func<T, T, float, T> lerp, float duration = 1f)
            => new Tween(null, p => setter(lerp(start, end, p)), duration);

        public Tween Once() => Mode(TweenLoopMode.Once, 1, false);
        public Tween Loop() => Mode(TweenLoopMode.LoopForever, 0, false);
        public Tween Loop(int numberOfLoops) => Mode(TweenLoopMode.LoopByAmount, numberOfLoops, false);
        public Tween Yoyo(bool isMirrored = false) => Mode(TweenLoopMode.YoyoOnce, 1, isMirrored);
        public Tween YoyoLoop(bool isMirrored = false) => Mode(TweenLoopMode.YoyoForever, 0, isMirrored);
        public Tween YoyoLoop(int numberOfLoops, bool isMirrored = false) => Mode(TweenLoopMode.YoyoByAmount, numberOfLoops, isMirrored);

        Tween Mode(TweenLoopMode mode, int loops, bool mirrored)
        {
            m_Mode = mode;
            m_Loops = loops;
            m_Mirrored = mirrored;
            return this;
        }

        public Tween Ease(Curve curve) { m_Curve = curve; m_AnimationCurve = null; m_Wave = null; return this; }
        public Tween Ease(AnimationCurve curve) { m_AnimationCurve = curve; m_Wave = null; return this; }
        public Tween Wave(Wave.Function function, float frequency) => Wave(new Wave(function, frequency));
        public Tween Wave(Wave wave) { m_Wave = wave; return this; }
        public Tween Duration(float seconds) { m_Duration = seconds; return this; }
        public Tween DelayBy(float seconds) { m_Delay = seconds; return this; }
        /// <summary>Starts this many seconds into the tween.</summary>
        public Tween StartsAt(float seconds) { m_StartsAt = seconds; return this; }
        public Tween OnComplete(Action action) { m_OnComplete += action; return this; }

        public TRoutine Start(bool singular = false) => TRoutine.Start(this, singular);

        bool Yoyos => m_Mode >= TweenLoopMode.YoyoOnce;
        // A count of 0 or less loops forever.
        bool Forever => m_Mode == TweenLoopMode.LoopForever || m_Mode == TweenLoopMode.YoyoForever || m_Loops <= 0;
        /// <summary>
        /// Loop(3) gives 3 legs, YoyoLoop(3) gives 6 and Yoyo gives 2; forever modes count as one
        /// loop.
        /// </summary>
        int Legs => Mathf.Max(1, m_Loops) * (Yoyos ? 2 : 1);

        object IEnumerator.Current => null;

        public bool MoveNext()
        {
            if (m_Finished)
                return false;
            if (!m_Started)
            {
                m_Started = true;
                // DelayBy(0.5) with StartsAt(0.2) gives -0.3, so about 0.3 s of steps apply
                // nothing; the first step adds no delta.
                m_Time = m_StartsAt - m_Delay;
                if (m_Time < 0)
                    return true;
                m_OnBegin?.Invoke();
            }
            else
            {
                bool before = m_Time < 0;
                m_Time += RoutineUnityHost.DeltaTime;
                if (m_Time < 0)
                    return true;
                // The begin callback runs on the step that crosses 0, before the first value is
                // applied.
                if (before)
                    m_OnBegin?.Invoke();
            }

            // A Duration of 0 or less ends on the first non-negative step; the end applies t 1 on
            // the last leg, so a yoyo ends back at its start value.
            if (m_Duration <= 0 || (!Forever && m_Time >= m_Duration * Legs))
            {
                Apply(Legs - 1, 1f);
                m_Finished = true;
                m_OnComplete?.Invoke();
                return false;
            }
            // With Duration 2 and time 5, this is leg 2 at t 0.5.
            int leg = (int)(m_Time / m_Duration);
            Apply(leg, m_Time / m_Duration - leg);
            return true;
        }

        void Apply(int leg, float t)
        {
            // On a backward leg, mirrored eases the reversed time while plain reflects the eased
            // value; EaseIn at t 0.25 gives 0.5625 and 0.9375.
            bool back = Yoyos && (leg & 1) == 1;
            m_Apply(back ? (m_Mirrored ? Eased(1f - t) : 1f - Eased(t)) : Eased(t));
        }

        float Eased(float t)
        {
            if (m_Wave.HasValue) return m_Wave.Value.Evaluate(t);
            if (m_AnimationCurve != null) return m_AnimationCurve.Evaluate(t);
            return m_Curve.Evaluate(t);
        }

        /// <summary>Rewinds so the tween can run again.</summary>
        public void Reset()
        {
            // Delay and StartsAt apply again on the next run, and OnComplete callbacks are kept.
            m_Started = m_Finished = false;
            m_Time = 0;
        }

        /// <summary>
        /// State is left as it is, so running the tween again still needs Reset.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Tweens of common Unity properties; the start value is read when the tween starts.</summary>
    public static class TweenShortcuts
    {
        public static Tween SizeDeltaTo(this RectTransform rectTransform, Vector2 target, float time, Axis axis = Axis.XY)
        {
            Vector2 from = default;
            // The begin callback captures the start value; later steps lerp from it, unclamped, so
            // overshooting eases go past the target.
            return new Tween(() => from = rectTransform.sizeDelta,
                p => rectTransform.sizeDelta = Mask(rectTransform.sizeDelta, Vector2.LerpUnclamped(from, target, p), axis), time);
        }

        public static Tween AnchorPosTo(this RectTransform rectTransform, Vector2 target, float time, Axis axis = Axis.XY)
        {
            Vector2 from = default;
            return new Tween(() => from = rectTransform.anchoredPosition,
                p => rectTransform.anchoredPosition = Mask(rectTransform.anchoredPosition, Vector2.LerpUnclamped(from, target, p), axis), time);
        }

        public static Tween ScaleTo(this Transform transform, Vector3 target, float time, Axis axis = Axis.XYZ)
        {
            Vector3 from = default;
            return new Tween(() => from = transform.localScale,
                p => transform.localScale = Mask(transform.localScale, Vector3.LerpUnclamped(from, target, p), axis), time);
        }

        /// <summary>
        /// Only the selected components take the tweened value; the rest keep whatever they hold at
        /// each step.
        /// </summary>
        static Vector2 Mask(Vector2 current, Vector2 value, Axis axis)
            => new Vector2((axis & Axis.X) != 0 ? value.x : current.x, (axis & Axis.Y) != 0 ? value.y : current.y);

        static Vector3 Mask(Vector3 current, Vector3 value, Axis axis)
            => new Vector3((axis & Axis.X) != 0 ? value.x : current.x, (axis & Axis.Y) != 0 ? value.y : current.y, (axis & Axis.Z) != 0 ? value.z : current.z);
    }
}
