// Stand-in for the Unity engine: Time, advanced by the host's player loop.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static float t, dt, udt, ut, ft, sdt;
        static bool inFixed;
        static readonly Stopwatch frameClock = Stopwatch.StartNew();
        public static float time => inFixed ? ft : t;
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => ut;
        public static float unscaledDeltaTime => udt;
        public static float fixedTime => ft;
        /// <summary>
        /// fixedUnscaledTime reads the same clock as fixedTime in this stub, while Unity keeps a
        /// separate unscaled fixed clock that differs whenever timeScale is not 1.
        /// </summary>
        public static float fixedUnscaledTime => ft;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Unity's Time.maximumDeltaTime is a settable property, but this stub fixes the cap as a
        /// private constant of about one third of a second.
        /// </summary>
        const float maximumDeltaTime = 0.3333333f;
        public static float smoothDeltaTime => sdt;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => t - levelLoadTime;
        internal static float levelLoadTime;
        /// Simulated unscaled time plus the real time spent inside the current frame.
        public static float realtimeSinceStartup => lastReal = System.Math.Max(lastReal, ut + (float)frameClock.Elapsed.TotalSeconds);
        static float lastReal;

        internal static void BeginFrame(float frame)
        {
            frameClock.Restart();
            frameCount++;
            udt = frame; ut += frame;
            dt = System.Math.Min(frame, maximumDeltaTime) * timeScale; t += dt;
            sdt = frameCount == 1 ? dt : sdt + (dt - sdt) * 0.2f;
        }
        internal static void BeginFixed() { inFixed = true; ft += fixedDeltaTime; }
        internal static void EndFixed() => inFixed = false;
        internal static void Reset()
        {
            t = dt = udt = ut = ft = sdt = levelLoadTime = lastReal = 0; inFixed = false; frameCount = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f; frameClock.Restart();
        }
    }
}
