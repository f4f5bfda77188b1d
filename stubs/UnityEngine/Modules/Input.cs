// Stand-in for the Unity engine: Input state (keys, mouse, axes, touches) that a host or test sets, KeyCode, Touch, Gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    // What the player does is set from outside: SetKey, SetMouseButton, SetAxis, SetTouches, mousePosition, mouseScrollDelta.
    // A press or release set before a frame is seen (GetKeyDown/Up) during that frame and cleared when the next one starts.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = Array.Empty<Touch>();
        static Input()
        {
            EngineHost.EarlyUpdate += () => { (down, nextDown) = (nextDown, down); (up, nextUp) = (nextUp, up); nextDown.Clear(); nextUp.Clear(); };
            EngineHost.Resetting += ResetAll;
        }
        public static void ResetAll()
        {
            held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear(); axes.Clear(); touchList = Array.Empty<Touch>();
            mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero;
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed == held.Contains(key)) return;
            if (pressed) { held.Add(key); nextDown.Add(key); } else { held.Remove(key); nextUp.Add(key); }
        }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetTouches(params Touch[] touches) => touchList = touches ?? Array.Empty<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key) || nextDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key) || nextUp.Contains(key);
        /// <summary>
        /// Only KeyCode member names work here, ignoring case, so names such as "space" or "a" work
        /// while "left shift" or "up" give false, unlike Unity.
        /// </summary>
        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKey(k);
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y : 0f;

        public static Touch[] touches => (Touch[])touchList.Clone();
        public static int touchCount => touchList.Length;
        public static Touch GetTouch(int index) => touchList[index];
    }

    // Editor drawing: nothing is drawn.
    // No on-screen keyboard here.
    public static class TouchScreenKeyboard
    {
        public static bool visible => false;
        public static bool isSupported => false;
    }

    public static class GUIUtility
    {
        // The clipboard, kept in memory.
        public static string systemCopyBuffer { get; set; } = "";
    }

    // No Java VM here: creating one throws, as on every platform but Android.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) => throw new PlatformNotSupportedException("AndroidJavaObject is only available on Android");
        public void Call(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public T Call<T>(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public void CallStatic(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public T CallStatic<T>(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public T Get<T>(string fieldName) => throw new PlatformNotSupportedException();
        public T GetStatic<T>(string fieldName) => throw new PlatformNotSupportedException();
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
