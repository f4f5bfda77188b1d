using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Error reporting: messages with optional custom fields go to the log at their level and are kept
/// (newest last, up to 100) for the log uploader and support reports.
/// </summary>
public static class RollbarNotifier
{
    public const int maxKept = 100;
    public static readonly List<string> recent = new List<string>();

    public static void ErrorMsg(string message, Dictionary<string, string> custom = null) => Report(LogType.Error, message, custom);
    public static void InfoMsg(string message, Dictionary<string, string> custom = null) => Report(LogType.Log, message, custom);
    public static void DebugMsg(string message, Dictionary<string, string> custom = null) => Report(LogType.Log, message, custom);

    static void Report(LogType level, string message, Dictionary<string, string> custom)
    {
        var text = "[Rollbar] " + message;
        if (custom != null)
            foreach (var kv in custom) text += $"\n  {kv.Key}: {kv.Value}";
        recent.Add(text);
        if (recent.Count > maxKept) recent.RemoveAt(0);
        if (level == LogType.Error) Debug.LogError(text);
        else Debug.Log(text);
    }
}
