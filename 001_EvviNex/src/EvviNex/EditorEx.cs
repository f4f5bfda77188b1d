/*
 * Wraps Unity's console logging behind a global IsLogging switch and builds rich-text markup for
 * messages. Log, LogWarning and LogError pass the color through ColorEx, wrap the message in bold
 * and color tags with GetRichTextColorString, and hand the result to the matching Debug call. The
 * public GetRichTextString overloads each add one kind of tag: style, color or size. The combined
 * overloads nest these tags with style innermost, then color, then size. RandomString draws from
 * one shared System.Random.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace EvviNex
{
    public static class EditorEx
    {
        public static Stopwatch Stopwatch = new Stopwatch();
        public static bool IsEditorAndNotPlaying
        {
            get
            {
                isEditorAndNotPlaying = false;
                return isEditorAndNotPlaying;
            }
        }
        /// <summary>
        /// Global switch that each logging method checks first; setting it false turns every
        /// logging call into a no-op without editing the call sites.
        /// </summary>
        public static bool IsLogging = true;
        static bool isEditorAndNotPlaying = false;
        /// <summary>
        /// One instance is shared by every RandomString call, so successive calls continue a single
        /// sequence.
        /// </summary>
        static System.Random random = new System.Random();

        /// <summary>
        /// Because of the Conditional attribute, calls to this method, including evaluation of
        /// their arguments, exist only where the UNITY_EDITOR symbol is defined. Arguments with
        /// side effects therefore do not run in other builds.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void Log(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            // default(Color32) has every channel set to zero; the color is passed by ref so that
            // ColorEx can replace it before formatting.
            ColorEx.SetDefaultColorToWhite(ref color);
            Debug.Log(GetRichTextColorString(message, color));
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogWarning(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            ColorEx.SetDefaultColorToWhite(ref color);
            Debug.LogWarning(GetRichTextColorString(message, color));
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogError(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            ColorEx.SetDefaultColorToWhite(ref color);
            Debug.LogError(GetRichTextColorString(message, color));
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogException(Exception exception, object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            ColorEx.SetDefaultColorToWhite(ref color);
            Debug.LogException(exception);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogAssertion(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            ColorEx.SetDefaultColorToWhite(ref color);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogStack(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogWarningStack(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogErrorStack(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.None);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogExceptionrStack(Exception exception, object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.None);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogAssertionStack(object message, Color32 color = default(Color32))
        {
            if (!IsLogging)
                return;
            Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.None);
        }

        /// <summary>
        /// Only RGB is written as hex and alpha is dropped; for example, color (255, 128, 0) and
        /// message "Hi" give &lt;b&gt;&lt;color=#FF8000&gt;Hi&lt;/color&gt;&lt;/b&gt;.
        /// </summary>
        private static string GetRichTextColorString(object message, Color32 color)
        {
            return string.Format("<b><color=#{0:X2}{1:X2}{2:X2}>{3}</color></b>", color.r, color.g, color.b, message);
        }


        /// <summary>
        /// Enumerable.Repeat yields the 36-character alphabet length times, and Select takes one
        /// random index from each copy, so every character is chosen independently. A length of 0
        /// gives an empty string, and a negative length makes Enumerable.Repeat throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// When ColorEx reports the color as default, the message comes back with no tag, so
        /// callers can pass default(Color32) to mean no color. Otherwise only RGB goes into the
        /// tag.
        /// </summary>
        public static string GetRichTextString(object message, Color32 color)
        {
            if (ColorEx.IsDefaultColor32(color))
                return string.Format("{0}", message);
            else
                return string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", color.r, color.g, color.b, message);
        }

        /// <summary>
        /// Normal leaves both tags empty, so the message text is returned unchanged. BoldAndItalic
        /// closes its tags in reverse order so that they nest:
        /// &lt;b&gt;&lt;i&gt;msg&lt;/i&gt;&lt;/b&gt;.
        /// </summary>
        public static string GetRichTextString(object message, UGenTextStyle style)
        {
            string PreText = "";
            string PostText = "";
            switch (style)
            {
                case UGenTextStyle.Bold:
                    PreText = "<b>";
                    PostText = "</b>";
                    break;
                case UGenTextStyle.Italic:
                    PreText = "<i>";
                    PostText = "</i>";
                    break;
                case UGenTextStyle.BoldAndItalic:
                    PreText = "<b><i>";
                    PostText = "</i></b>";
                    break;
                case UGenTextStyle.Normal:
                    break;
            }
            return string.Format("{0}{1}{2}", PreText, message, PostText);
        }
        /// <summary>
        /// The size is written exactly as given, with no range check; for example, 14 gives
        /// &lt;size=14&gt;msg&lt;/size&gt;.
        /// </summary>
        public static string GetRichTextString(object message, int fontSize)
        {
            return string.Format("<size={0}>{1}</size>", fontSize, message);
        }
        /// <summary>
        /// Tags are applied from the inside out; for example, Bold, pure red and 20 give
        /// &lt;size=20&gt;&lt;color=#FF0000&gt;&lt;b&gt;msg&lt;/b&gt;&lt;/color&gt;&lt;/size&gt;.
        /// Each inner result is a string that becomes the message of the next overload.
        /// </summary>
        public static string GetRichTextString(object message, UGenTextStyle style, Color32 color, int fontSize)
        {
            return GetRichTextString(GetRichTextString(GetRichTextString(message, style), color), fontSize);
        }
        /// <summary>
        /// Same nesting as the four-argument overload without the size tag; a default color leaves
        /// only the style tags.
        /// </summary>
        public static string GetRichTextString(object message, UGenTextStyle style, Color32 color)
        {
            return GetRichTextString(GetRichTextString(message, style), color);
        }   
    }
}
