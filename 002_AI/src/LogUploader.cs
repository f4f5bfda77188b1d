using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps the last lines of the Unity log (from Init on) and uploads them on request as a bug
/// report, for support.
/// </summary>
public static class LogUploader
{
    const int maxLines = 500;
    static readonly Queue<string> lines = new Queue<string>();
    static bool initialized;

    public static void Init()
    {
        if (initialized) return;
        initialized = true;
        Application.logMessageReceived += (message, stackTrace, type) =>
        {
            lock (lines)
            {
                lines.Enqueue($"[{type}] {message}" + (type == LogType.Exception ? "\n" + stackTrace : ""));
                while (lines.Count > maxLines) lines.Dequeue();
            }
        };
    }

    public static string GetLog()
    {
        var sb = new StringBuilder();
        lock (lines) foreach (var l in lines) sb.AppendLine(l);
        return sb.ToString();
    }

    public static void Upload()
    {
        var form = new WWWForm();
        form.AddField("version", CurrentVersion.version);
        form.AddField("log", GetLog());
        u.Server.Send("report/log", form);
    }
}
