// Stand-in for the Unity engine: Debug logging to the console and to Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;
        static string Str(object o) => o == null ? "Null" : o is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : o.ToString();
        static void Emit(LogType type, object msg, string stack = null)
        {
            var text = Str(msg);
            if (EngineHost.LogToConsole) (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            if (Application.HasLogListeners) Application.RaiseLog(text, stack ?? new StackTrace(2, false).ToString(), type);
        }
        public static void Log(object message) => Emit(LogType.Log, message);
        /// <summary>
        /// The context argument is ignored here and in every overload below, unlike Unity, which
        /// uses it to link the message to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Emit(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Emit(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Emit(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Emit(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Emit(LogType.Warning, message);
        public static void LogError(object message) => Emit(LogType.Error, message);
        public static void LogError(object message, Object context) => Emit(LogType.Error, message);
        public static void LogException(Exception exception) => Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => Emit(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => Emit(LogType.Assert, message);
        public static void Assert(bool condition) { if (!condition) Emit(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Emit(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Emit(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Emit(LogType.Assert, message); }
        /// <summary>
        /// This stub's body is empty, so nothing is drawn, unlike Unity, which draws the line in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
    }
}
