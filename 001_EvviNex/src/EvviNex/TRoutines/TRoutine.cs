using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvviNex.TRoutines.Internal;
using UnityEngine;

namespace EvviNex.TRoutines
{
    /// <summary>
    /// The part of the frame a routine steps in. Default takes TRoutine.Settings.DefaultPhase;
    /// ThinkUpdate steps once every Settings.ThinkUpdateInterval seconds.
    /// </summary>
    public enum RoutinePhase { Default, Update, LateUpdate, FixedUpdate, ThinkUpdate }

    /// <summary>
    /// Handle to a coroutine stepped by the hidden RoutineUnityHost. Copies refer to the same
    /// routine; a handle goes stale (Exists() false) once its routine ends. Routines may yield null
    /// (next step), a number (seconds), a nested IEnumerator, Tween or Sequence, a TRoutine (waits
    /// for it), or a Unity yield instruction.
    /// </summary>
    public struct TRoutine : IEquatable<TRoutine>, IDisposable
    {
        readonly uint m_Id;
        internal TRoutine(uint inId) { m_Id = inId; }

        public static readonly TRoutine Null = default;

        Fiber F => Fiber.Find(m_Id);
        internal uint Id => m_Id;

        #region Start
        public static TRoutine Start(IEnumerator routine, bool singular = false) => Fiber.Start(null, routine, singular);

        /// <summary>
        /// The routine stops when inHost is destroyed. singular runs its first step at once, in the
        /// caller's frame, instead of at the next step of its phase.
        /// </summary>
        public static TRoutine Start(MonoBehaviour inHost, IEnumerator routine, bool singular = false) => Fiber.Start(inHost, routine, singular);

        public static TRoutine WaitThenExecute(Func<bool> condition, Action action) => Start(WaitThenRun(WaitCondition(condition), action));
        public static TRoutine WaitSecondsThenExecute(float seconds, Action action) => Start(WaitThenRun(WaitSeconds(seconds), action));

        static IEnumerator WaitThenRun(IEnumerator wait, Action action)
        {
            yield return wait;
            action?.Invoke();
        }
        #endregion

        #region Handle
        public bool Exists() => F != null;
        public bool IsPlaying => F is Fiber f && !f.Paused;
        public bool IsNotPlaying => !IsPlaying;
        public bool GetPaused() => F?.Paused ?? false;

        public TRoutine Pause() { if (F is Fiber f) f.Paused = true; return this; }
        public TRoutine Resume() { if (F is Fiber f) f.Paused = false; return this; }
        public TRoutine Stop() { F?.Stop(); return this; }
        public void Dispose() => Stop();

        /// <summary>Waits this many (scaled) seconds before the next step.</summary>
        public TRoutine DelayBy(float seconds) { if (F is Fiber f) f.Delay += seconds; return this; }
        public TRoutine SetPhase(RoutinePhase phase) { if (F is Fiber f) f.Phase = phase; return this; }
        public int GetPriority() => F?.Priority ?? 0;
        /// <summary>Within a phase, higher priorities step first.</summary>
        public TRoutine SetPriority(int priority) { if (F is Fiber f) { f.Priority = priority; Fiber.SortDirty = true; } return this; }
        public float GetTimeScale() => F?.TimeScale ?? 1f;
        public TRoutine SetTimeScale(float timeScale) { if (F is Fiber f) f.TimeScale = timeScale; return this; }
        /// <summary>The routine waits while its host is disabled or inactive.</summary>
        public TRoutine ExecuteWhileEnabled() { if (F is Fiber f) f.WhileEnabled = true; return this; }
        /// <summary>The routine keeps stepping while its host is disabled (the default).</summary>
        public TRoutine ExecuteWhileDisabled() { if (F is Fiber f) f.WhileEnabled = false; return this; }

        /// <summary>Called when the routine runs to its end.</summary>
        public TRoutine OnComplete(Action action) { if (F is Fiber f) f.Completed += action; return this; }
        /// <summary>Called when the routine is stopped before its end (Stop, or its host destroyed).</summary>
        public TRoutine OnStop(Action action) { if (F is Fiber f) f.Stopped += action; return this; }
        public TRoutine OnException(Action<Exception> action) { if (F is Fiber f) f.Failed += action; return this; }

        /// <summary>An enumerator that ends when this routine ends.</summary>
        public IEnumerator Wait() { yield return this; }

        /// <summary>Runs routine in this routine's place, keeping host and settings; a stale handle starts it anew.</summary>
        public TRoutine Replace(IEnumerator routine)
        {
            if (F is Fiber f)
                f.Replace(routine);
            else
                this = Start(routine);
            return this;
        }

        /// <summary>Stops this routine; the handle then refers to the given one.</summary>
        public TRoutine Replace(TRoutine routine)
        {
            if (routine != this)
                Stop();
            this = routine;
            return this;
        }

        public bool Equals(TRoutine other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is TRoutine r && r.m_Id == m_Id;
        public override int GetHashCode() => (int)m_Id;
        public override string ToString() => "TRoutine#" + m_Id;
        public static bool operator ==(TRoutine a, TRoutine b) => a.m_Id == b.m_Id;
        public static bool operator !=(TRoutine a, TRoutine b) => a.m_Id != b.m_Id;
        public static implicit operator bool(TRoutine r) => r.Exists();
        #endregion

        #region Settings
        public static class Settings
        {
            public static bool HandleExceptions = true;
            public static bool DebugMode;
            public static bool ProfilingEnabled;
            /// <summary>Stops every routine from stepping while true.</summary>
            public static bool Paused;
            public static RoutinePhase DefaultPhase = RoutinePhase.Update;
            public static float ThinkUpdateInterval = 0.1f;
            public static void SetCapacity(int capacity) => Fiber.SetCapacity(capacity);
        }

        public static void InitalizeDefaultGlobalSettings(int capacity)
        {
            Settings.HandleExceptions = true;
            Settings.Paused = false;
            Settings.DefaultPhase = RoutinePhase.Update;
            Settings.SetCapacity(capacity);
        }

        /// <summary>Creates the hidden host ahead of the first routine.</summary>
        public static void Initialize() => RoutineUnityHost.Ensure();
        #endregion

        #region Waits
        // Frame times do not add up exactly, so waits end within this many seconds of their length.
        const float WaitEpsilon = 0.0001f;

        public static IEnumerator WaitSeconds(float seconds)
        {
            do
            {
                yield return null;
                seconds -= RoutineUnityHost.DeltaTime;
            } while (seconds > WaitEpsilon);
        }

        /// <summary>Seconds of unscaled time.</summary>
        public static IEnumerator WaitRealSeconds(float seconds)
        {
            while (seconds > WaitEpsilon)
            {
                yield return null;
                seconds -= RoutineUnityHost.RealDeltaTime;
            }
        }

        public static IEnumerator WaitFrames(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
        }

        /// <summary>Ends once condition is true, checking it every step or every interval seconds.</summary>
        public static IEnumerator WaitCondition(Func<bool> condition, float interval = 0f)
        {
            while (!condition())
                yield return interval > 0 ? WaitSeconds(interval) : null;
        }

        public static IEnumerator WaitForUpdate() { yield return PhaseYield.Update; }
        public static IEnumerator WaitForLateUpdate() { yield return PhaseYield.LateUpdate; }
        public static IEnumerator WaitForFixedUpdate() { yield return PhaseYield.FixedUpdate; }
        public static IEnumerator WaitForEndOfFrame() { yield return PhaseYield.EndOfFrame; }

        /// <summary>Calls action timesPerSecond times a second until stopped.</summary>
        public static IEnumerator PerSecond(Action action, float timesPerSecond)
        {
            float interval = timesPerSecond > 0 ? 1f / timesPerSecond : 0f;
            while (true)
            {
                action();
                yield return WaitSeconds(interval);
            }
        }
        #endregion

        #region Combine
        /// <summary>Runs all routines side by side; ends when every one has ended.</summary>
        public static IEnumerator Combine(params IEnumerator[] routines) => Parallel(routines, false);
        public static IEnumerator Combine(IEnumerable<IEnumerator> routines) => Parallel(routines.ToArray(), false);

        /// <summary>Runs all routines side by side; ends when the first one ends and stops the rest.</summary>
        public static IEnumerator Race(params IEnumerator[] routines) => Parallel(routines, true);

        public static IEnumerator ForEachParallel<T>(IEnumerable<T> items, Func<T, IEnumerator> routine) => Parallel(items.Select(routine).ToArray(), false);

        static IEnumerator Parallel(IEnumerator[] routines, bool race)
        {
            var running = new TRoutine[routines.Length];
            try
            {
                for (int i = 0; i < routines.Length; i++)
                    running[i] = Start(routines[i], true);
                while (race ? running.Length > 0 && running.All(r => r.Exists()) : running.Any(r => r.Exists()))
                    yield return null;
            }
            finally
            {
                foreach (var r in running)
                    r.Stop();
            }
        }
        #endregion

        #region Alpha fades
        const float DefaultFadeTime = 0.25f;

        public static Tween CreateAlphaFadeTween(ref CanvasGroup canvasGroup, float startAlpha, float endAlpha, Action onComplete = null, float fadeTime = DefaultFadeTime)
        {
            var group = canvasGroup;
            return Tween.Value(startAlpha, endAlpha, a => { if (group != null) group.SetAlpha(a); }, Mathf.Lerp, fadeTime).OnComplete(onComplete);
        }

        /// <summary>Fades from the alpha the group has when the tween starts up to 1.</summary>
        public static Tween CreateAlphaFadeInTween(ref CanvasGroup canvasGroup, Action onComplete = null, float fadeTime = DefaultFadeTime) => FadeFromCurrent(canvasGroup, 1f, fadeTime, onComplete);

        /// <summary>Fades from the alpha the group has when the tween starts down to 0.</summary>
        public static Tween CreateAlphaFadeOutTween(ref CanvasGroup canvasGroup, Action onComplete = null, float fadeTime = DefaultFadeTime) => FadeFromCurrent(canvasGroup, 0f, fadeTime, onComplete);

        public static TRoutine StartAlphaFadeInTween(ref CanvasGroup canvasGroup, float fadeTime, Action onComplete = null) => Start(CreateAlphaFadeInTween(ref canvasGroup, onComplete, fadeTime));
        public static TRoutine StartAlphaFadeOutTween(ref CanvasGroup canvasGroup, float fadeTime, Action onComplete = null) => Start(CreateAlphaFadeOutTween(ref canvasGroup, onComplete, fadeTime));

        /// <summary>Fade in, hold for waitBeforeFadeOut seconds, fade out, then onComplete.</summary>
        public static Sequence CreateAlphaFadeInOutTweenSequence(ref CanvasGroup canvasGroup, Action onComplete, float fadeInTime, float fadeOutTime, float waitBeforeFadeOut)
        {
            return Sequence.Create(FadeFromCurrent(canvasGroup, 1f, fadeInTime, null))
                .Wait(waitBeforeFadeOut)
                .Then(FadeFromCurrent(canvasGroup, 0f, fadeOutTime, onComplete));
        }

        static Tween FadeFromCurrent(CanvasGroup group, float endAlpha, float fadeTime, Action onComplete)
        {
            float start = 0f;
            return new Tween(() => start = group != null ? group.alpha : endAlpha,
                p => { if (group != null) group.SetAlpha(Mathf.Lerp(start, endAlpha, p)); }, fadeTime).OnComplete(onComplete);
        }
        #endregion
    }
}

namespace EvviNex.TRoutines
{
    public static class RoutineEx
    {
        /// <summary>Starts the enumerator as a TRoutine (see TRoutine.Start).</summary>
        public static TRoutine Start(this System.Collections.IEnumerator routine, bool singular = false) => TRoutine.Start(routine, singular);
    }
}
