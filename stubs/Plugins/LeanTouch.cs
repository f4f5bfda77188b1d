// Stand-in for Lean Touch: the finger list a host or test drives, finger events, and the gesture helpers the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public int Index;
        public bool Set, LastSet, Tap, IsOverGui, StartedOverGui;
        public int TapCount;
        public float Age;
        public Vector2 StartScreenPosition, LastScreenPosition, ScreenPosition;
        public bool Down => Set && !LastSet;
        public bool Up => !Set && LastSet;
    }

    public static class LeanGesture
    {
        public static Vector2 GetScreenCenter(List<LeanFinger> fingers) => Center(fingers, false);
        public static Vector2 GetLastScreenCenter(List<LeanFinger> fingers) => Center(fingers, true);

        static Vector2 Center(List<LeanFinger> fingers, bool last)
        {
            if (fingers == null || fingers.Count == 0) return Vector2.zero;
            var sum = Vector2.zero;
            foreach (var f in fingers) sum += last ? f.LastScreenPosition : f.ScreenPosition;
            return sum / fingers.Count;
        }

        // Ratio of the last to the current mean distance from the centre: below 1 when the fingers spread apart.
        public static float GetPinchRatio(List<LeanFinger> fingers, float wheelSensitivity = 0f)
        {
            // wheelSensitivity is ignored, so fewer than two fingers always give 1. Lean Touch can
            // instead turn the mouse scroll wheel into a pinch ratio.
            if (fingers == null || fingers.Count < 2) return 1f;
            Vector2 c = GetScreenCenter(fingers), lc = GetLastScreenCenter(fingers);
            float d = 0f, ld = 0f;
            foreach (var f in fingers) { d += Vector2.Distance(f.ScreenPosition, c); ld += Vector2.Distance(f.LastScreenPosition, lc); }
            return d > 0f ? ld / d : 1f;
        }
    }

    // Put on a scene object like the real component: each frame it raises OnGesture for the fingers touching.
    public class LeanTouch : MonoBehaviour
    {
        public static List<LeanFinger> Fingers = new List<LeanFinger>();
        static readonly List<(LeanFinger finger, float at)> lifted = new List<(LeanFinger, float)>(); // recent taps: a quick re-touch counts on
        static LeanTouch() => EngineHost.Resetting += () => { Fingers.Clear(); lifted.Clear(); };
        public static float TapThreshold = 0.2f, SwipeThreshold = 50f;
        public static event Action<LeanFinger> OnFingerDown, OnFingerUp, OnFingerTap;
        public static event Action<List<LeanFinger>> OnGesture;

        public static List<LeanFinger> GetFingers(bool ignoreIfStartedOverGui, int requiredFingerCount = 0, Component requiredSelectable = null)
        {
            var list = Fingers.FindAll(f => f.Set && !(ignoreIfStartedOverGui && f.StartedOverGui));
            return requiredFingerCount > 0 && list.Count != requiredFingerCount ? new List<LeanFinger>() : list;
        }

        // Host/test input: a finger touches, moves and lifts (a short, small touch is a tap).
        public static LeanFinger FingerDown(int index, Vector2 screenPosition, bool overGui = false)
        {
            // Fingers exist only through FingerDown, FingerMove and FingerUp, and the finger
            // events fire inside them. Lean Touch instead polls Unity's touch and mouse input in
            // its own update and raises the events from there.
            var f = Fingers.Find(x => x.Index == index);
            if (f == null) Fingers.Add(f = new LeanFinger { Index = index, TapCount = lifted.Find(x => x.finger.Index == index && Time.time - x.at <= TapThreshold).finger?.TapCount ?? 0 });
            f.Set = true; f.LastSet = false; f.Age = 0f; f.Tap = false; f.IsOverGui = f.StartedOverGui = overGui;
            f.StartScreenPosition = f.LastScreenPosition = f.ScreenPosition = screenPosition;
            OnFingerDown?.Invoke(f);
            return f;
        }

        public static void FingerMove(int index, Vector2 screenPosition)
        {
            var f = Fingers.Find(x => x.Index == index);
            if (f == null) return;
            f.LastScreenPosition = f.ScreenPosition; f.ScreenPosition = screenPosition;
        }

        public static void FingerUp(int index)
        {
            var f = Fingers.Find(x => x.Index == index);
            if (f == null) return;
            f.LastSet = true; f.Set = false;
            f.Tap = f.Age <= TapThreshold && Vector2.Distance(f.StartScreenPosition, f.ScreenPosition) < SwipeThreshold;
            OnFingerUp?.Invoke(f);
            if (f.Tap) { f.TapCount++; OnFingerTap?.Invoke(f); }
            Fingers.Remove(f); lifted.RemoveAll(x => x.finger.Index == index); if (f.Tap) lifted.Add((f, Time.time));
        }

        void Update()
        {
            foreach (var f in Fingers) { f.Age += Time.deltaTime; f.LastSet = f.Set; }
            var touching = GetFingers(false);
            if (touching.Count > 0) OnGesture?.Invoke(touching);
            foreach (var f in Fingers) f.LastScreenPosition = f.ScreenPosition;
        }
    }
}
