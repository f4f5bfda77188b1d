// Stand-in for the Unity engine: Application (paths from EngineHost settings, platform, quit/URL records, log events).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum StackTraceLogType { None, ScriptOnly, Full }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived, logMessageReceivedThreaded;
        public static event Action quitting, lowMemory;
        public static event Func<bool> wantsToQuit;
        // logMessageReceived runs on the main thread: logs from other threads wait for the next frame.
        static readonly System.Collections.Concurrent.ConcurrentQueue<(string, string, LogType)> offThread = new System.Collections.Concurrent.ConcurrentQueue<(string, string, LogType)>();
        internal static void RaiseLog(string c, string s, LogType t)
        {
            logMessageReceivedThreaded?.Invoke(c, s, t);
            if (Environment.CurrentManagedThreadId == EngineHost.mainThread) logMessageReceived?.Invoke(c, s, t); else offThread.Enqueue((c, s, t));
        }
        internal static bool HasLogListeners => logMessageReceived != null || logMessageReceivedThreaded != null;
        internal static void FlushLogs() { while (offThread.TryDequeue(out var e)) logMessageReceived?.Invoke(e.Item1, e.Item2, e.Item3); }
        internal static void RaiseQuitting() => quitting?.Invoke();

        static string Dir(string set, string sub) { var p = set ?? Path.Combine(EngineHost.DataRoot, sub); Directory.CreateDirectory(p); return p; }
        public static string persistentDataPath => Dir(EngineHost.PersistentDataPath, "persistent");
        public static string temporaryCachePath => Dir(EngineHost.TemporaryCachePath, "cache");
        public static string dataPath => Dir(EngineHost.DataPath, "data");
        public static string streamingAssetsPath => Dir(EngineHost.StreamingAssetsPath, Path.Combine("data", "StreamingAssets"));
        public static RuntimePlatform platform => EngineHost.Platform;
        public static bool isEditor => platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.LinuxEditor;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        /// <summary>
        /// Fixed at true in this stub, whereas Unity returns false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused { get; set; } = true;
        /// <summary>
        /// Settable here, unlike Unity's read-only version, productName, companyName, isFocused,
        /// internetReachability and systemLanguage.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.example.sandbox";
        public static string bundleIdentifier => identifier;
        public static string productName { get; set; } = "Sandbox";
        public static string companyName { get; set; } = "Example";
        /// <summary>
        /// A fixed string here, whereas Unity reports the engine version that is actually running.
        /// </summary>
        public static string unityVersion => "2019.4.40f1";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static void Quit()
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            EngineHost.Quit();
        }
        /// <summary>
        /// Only records the URL in EngineHost.OpenedURLs, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.OpenedURLs.Add(url);
        /// <summary>
        /// Does nothing here, whereas Unity changes the stack traces of later logs of that type.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        internal static void RaiseLowMemory() => lowMemory?.Invoke();
        internal static void ResetState()
        {
            logMessageReceived = logMessageReceivedThreaded = null; quitting = lowMemory = null; wantsToQuit = null; offThread.Clear();
            version = "1.0.0"; identifier = "com.example.sandbox"; productName = "Sandbox"; companyName = "Example"; isFocused = true;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; systemLanguage = SystemLanguage.English; targetFrameRate = -1; runInBackground = false;
        }
    }
}
