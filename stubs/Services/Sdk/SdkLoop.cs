// Stand-in support for the SDK stand-ins: callbacks the real SDKs deliver asynchronously run at the start of the next engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ServicesSdk
{
    internal static class SdkLoop
    {
        static readonly List<(int frame, Action action)> pending = new List<(int, Action)>();
        internal static event Action Resetting;

        static SdkLoop()
        {
            EngineHost.EarlyUpdate += Run;
            EngineHost.Resetting += () => { pending.Clear(); Resetting?.Invoke(); };
        }

        internal static void Later(Action action) => pending.Add((Time.frameCount, action));

        static void Run()
        {
            int now = Time.frameCount;
            while (pending.Count > 0 && pending[0].frame < now)
            {
                var a = pending[0].action;
                pending.RemoveAt(0);
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
