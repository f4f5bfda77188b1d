// Stand-in for the Unity engine: Application (paths from EngineHost settings, platform, quit/URL records, log events).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum ThreadPriority { Low, BelowNormal, Normal, High = 4 }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived, logMessageReceivedThreaded;
        public static event Action quitting, lowMemory;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action<string> deepLinkActivated;
        internal static void RaiseLog(string c, string s, LogType t) { logMessageReceivedThreaded?.Invoke(c, s, t); logMessageReceived?.Invoke(c, s, t); }
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseFocus(bool f) => focusChanged?.Invoke(f);
        public static void RaiseDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }

        static string Dir(string set, string sub) { var p = set ?? Path.Combine(EngineHost.DataRoot, sub); Directory.CreateDirectory(p); return p; }
        public static string persistentDataPath => Dir(EngineHost.PersistentDataPath, "persistent");
        public static string temporaryCachePath => Dir(EngineHost.TemporaryCachePath, "cache");
        public static string dataPath => Dir(EngineHost.DataPath, "data");
        public static string streamingAssetsPath => Dir(EngineHost.StreamingAssetsPath, Path.Combine("data", "StreamingAssets"));
        public static string consoleLogPath => Path.Combine(temporaryCachePath, "Player.log");
        public static RuntimePlatform platform => EngineHost.Platform;
        public static bool isEditor => platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.LinuxEditor;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isConsolePlatform => platform == RuntimePlatform.PS4 || platform == RuntimePlatform.XboxOne || platform == RuntimePlatform.Switch;
        public static bool isPlaying => true;
        public static bool isFocused { get; set; } = true;
        public static bool isBatchMode => true;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.example.sandbox";
        public static string bundleIdentifier => identifier;
        public static string productName { get; set; } = "Sandbox";
        public static string companyName { get; set; } = "Example";
        public static string unityVersion => "2019.4.40f1";
        public static string buildGUID => "";
        public static string cloudProjectId => "";
        public static string absoluteURL { get; private set; } = "";
        public static bool genuine => true;
        public static bool genuineCheckAvailable => true;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static bool isShowingSplashScreen => false;
        public static int QuitExitCode { get; private set; }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            QuitExitCode = exitCode; EngineHost.Quit();
        }
        public static void OpenURL(string url) => EngineHost.OpenedURLs.Add(url);
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.IsRegistered(levelName);
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;
        public static void RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback cb) { cb?.Invoke("", false, "not supported"); }
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        internal static void ResetState()
        {
            absoluteURL = ""; QuitExitCode = 0; version = "1.0.0"; identifier = "com.example.sandbox"; productName = "Sandbox"; companyName = "Example"; isFocused = true;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; systemLanguage = SystemLanguage.English; targetFrameRate = -1; runInBackground = false;
        }
    }
    public enum StackTraceLogType { None, ScriptOnly, Full }
}
