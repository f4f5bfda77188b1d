// Stand-in for the Unity engine: Debug logging (console + Application.logMessageReceived) and the logger.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler { void LogFormat(LogType logType, Object context, string format, params object[] args); void LogException(Exception exception, Object context); }
    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(object message);
        void Log(string tag, object message);
        void Log(LogType logType, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
    }
    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public bool IsLogTypeAllowed(LogType t) => logEnabled && (t == LogType.Exception || filterLogType == LogType.Exception || t <= filterLogType);
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag + ": " + message);
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Debug.Str(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", Debug.Str(message)); }
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + message);
        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + message);
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception, Object context = null) { if (logEnabled) logHandler.LogException(exception, context); }
    }
    sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args) =>
            Debug.Emit(logType, args == null || args.Length == 0 ? format : string.Format(format, args), new StackTrace(2, true).ToString());
        public void LogException(Exception e, Object context) => Debug.Emit(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger(new ConsoleLogHandler());
        public static ILogger logger => unityLogger;
        public static bool isDebugBuild { get; set; } = true;
        public static bool developerConsoleVisible { get; set; }
        internal static string Str(object o) => o == null ? "Null" : o is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : o.ToString();
        internal static void Emit(LogType type, string msg, string stack)
        {
            if (EngineHost.LogToConsole)
            {
                var w = type == LogType.Log ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? msg : $"[{type}] {msg}");
            }
            Application.RaiseLog(msg, stack, type);
        }
        static Logger L => (Logger)unityLogger;
        public static void Log(object message) => L.Log(LogType.Log, message);
        public static void Log(object message, Object context) => L.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => L.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => L.LogFormat(LogType.Log, context, format, args);
        public static void LogWarning(object message) => L.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => L.Log(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => L.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => L.LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => L.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => L.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => L.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => L.LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => L.LogException(exception);
        public static void LogException(Exception exception, Object context) => L.LogException(exception, context);
        public static void LogAssertion(object message) => L.Log(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => L.Log(LogType.Assert, message, context);
        public static void LogAssertionFormat(string format, params object[] args) => L.LogFormat(LogType.Assert, format, args);
        public static void Assert(bool condition) { if (!condition) L.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) L.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) L.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) L.Log(LogType.Assert, message, context); }
        public static void Assert(bool condition, Object context) { if (!condition) L.Log(LogType.Assert, "Assertion failed", context); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) L.LogFormat(LogType.Assert, format, args); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }
}
