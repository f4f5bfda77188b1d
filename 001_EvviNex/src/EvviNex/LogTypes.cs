using System;

namespace EvviNex
{
    /// <summary>Rich-text style of a log message (see EditorEx.GetRichTextString).</summary>
    public enum UGenTextStyle { Normal, Bold, Italic, BoldAndItalic }

    /// <summary>Named log channels; ULog writes the name in front of the message.</summary>
    public enum UGenChannel { General, UI, Audio, Network, Gameplay }

    /// <summary>Marks a logging method whose own frame is left out of reported stack traces.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class StackTraceIgnoreAttribute : Attribute { }

    /// <summary>Marks a logging method that writes to the Unity log only, never to log files.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LogUnityOnlyAttribute : Attribute { }
}
