// Stand-in for Unity Standard Assets CrossPlatformInputManager: named virtual axes and buttons set by on-screen controls.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();
        static readonly Dictionary<string, VirtualButton> buttons = new Dictionary<string, VirtualButton>();
        static CrossPlatformInputManager() => EngineHost.Resetting += () => { axes.Clear(); buttons.Clear(); };

        public class VirtualAxis
        {
            public string name { get; }
            float value;
            public VirtualAxis(string name) { this.name = name; }
            public void Update(float value) => this.value = value;
            public void Remove() => UnRegisterVirtualAxis(name);
            public float GetValue => value;
            public float GetValueRaw => value;
        }

        public class VirtualButton
        {
            public string name { get; }
            int lastPressedFrame = -5, releasedFrame = -5;
            bool pressed;
            public VirtualButton(string name) { this.name = name; }
            public void Pressed() { if (pressed) return; pressed = true; lastPressedFrame = Time.frameCount; }
            public void Released() { pressed = false; releasedFrame = Time.frameCount; }
            internal void Reset() { pressed = false; lastPressedFrame = releasedFrame = -5; }
            public bool GetButton => pressed;
            public bool GetButtonDown => lastPressedFrame - Time.frameCount == -1;
            public bool GetButtonUp => releasedFrame == Time.frameCount - 1;
        }

        public static bool AxisExists(string name) => axes.ContainsKey(name);
        public static void UnRegisterVirtualAxis(string name) => axes.Remove(name);
        // The fork's lookup: the named axis, registered on first use.
        public static VirtualAxis GetVirtualAxis(string name)
        {
            if (!axes.TryGetValue(name, out var a)) axes[name] = a = new VirtualAxis(name);
            return a;
        }
        static VirtualButton Button(string name)
        {
            if (!buttons.TryGetValue(name, out var b)) buttons[name] = b = new VirtualButton(name);
            return b;
        }

        /// <summary>
        /// Only the virtual axis is read here, so a name that was never set gives 0. In its
        /// standalone mode the package reads Unity's Input axis instead.
        /// </summary>
        public static float GetAxis(string name) => GetVirtualAxis(name).GetValue;
        public static void SetAxis(string name, float value) => GetVirtualAxis(name).Update(value);
        public static void SetAxisPositive(string name) => SetAxis(name, 1f);
        public static void SetAxisNegative(string name) => SetAxis(name, -1f);
        public static void SetAxisZero(string name) => SetAxis(name, 0f);

        /// <summary>
        /// Here buttons change only through SetButtonDown and SetButtonUp, never from Unity's Input
        /// buttons as in the package's standalone mode.
        /// </summary>
        public static bool GetButton(string name) => Button(name).GetButton;
        public static bool GetButtonDown(string name) => Button(name).GetButtonDown;
        public static bool GetButtonUp(string name) => Button(name).GetButtonUp;
        public static void SetButtonDown(string name) => Button(name).Pressed();
        public static void SetButtonUp(string name) => Button(name).Released();
        // Fork addition: every virtual button back to not pressed.
        public static void ResetButtons() { foreach (var b in buttons.Values) b.Reset(); }
    }
}
