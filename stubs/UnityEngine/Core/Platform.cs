// Stand-in for the Unity engine: ColorUtility, UnityException, immediate-mode GUI (no drawing).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, string> named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = "FF0000", ["cyan"] = "00FFFF", ["aqua"] = "00FFFF", ["blue"] = "0000FF", ["darkblue"] = "0000A0", ["lightblue"] = "ADD8E6", ["purple"] = "800080",
            ["yellow"] = "FFFF00", ["lime"] = "00FF00", ["fuchsia"] = "FF00FF", ["magenta"] = "FF00FF", ["white"] = "FFFFFF", ["silver"] = "C0C0C0", ["grey"] = "808080",
            ["gray"] = "808080", ["black"] = "000000", ["orange"] = "FFA500", ["brown"] = "A52A2A", ["maroon"] = "800000", ["green"] = "008000", ["olive"] = "808000",
            ["navy"] = "000080", ["teal"] = "008080",
        };
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.black;
            if (string.IsNullOrEmpty(htmlString)) return false;
            string h;
            if (htmlString[0] == '#') h = htmlString.Substring(1);
            else if (!named.TryGetValue(htmlString, out h)) return false;
            if (h.Length == 3 || h.Length == 4) { var e = ""; foreach (var c in h) e += new string(c, 2); h = e; }
            if (h.Length != 6 && h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (h.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
        public static string ToHtmlStringRGB(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}"; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
    }
    public sealed class GUILayoutOption { internal GUILayoutOption() { } }
    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static void Label(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// In this stub the button always returns false, so code guarded by a button never runs;
        /// Unity returns true on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
    }
}
