// Stand-in for the Unity engine: the player loop a host steps frame by frame, lifecycle messages and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static readonly Dictionary<string, List<Object>> resources = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        static int hold;
        static readonly List<GameObject> held = new List<GameObject>();
        internal static int phase; // 0 outside a frame, 1 fixed, 2 update, 3 late, 4 end of frame
        internal static int fixedSteps, mainThread = Environment.CurrentManagedThreadId;

        // Unscaled length of each stepped frame, in seconds.
        public static float FrameDeltaTime { get; set; } = 1f / 60f;
        public static bool QuitRequested { get; internal set; }
        public static List<string> OpenedURLs { get; } = new List<string>();
        public static bool LogToConsole { get; set; } = true;
        // Paths: DataRoot (env SANDBOX_DATA, else <temp>/sandbox-data) holds persistent/, cache/, data/, data/StreamingAssets/ and
        // prefs/playerprefs.json; each can also be set on its own below (null = under DataRoot).
        public static string DataRoot { get; set; } = Environment.GetEnvironmentVariable("SANDBOX_DATA") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sandbox-data");
        public static string PersistentDataPath { get; set; }
        public static string TemporaryCachePath { get; set; }
        public static string DataPath { get; set; }
        public static string StreamingAssetsPath { get; set; }
        public static string PlayerPrefsFile { get; set; }
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;
        // Hooks for other stand-ins: Resetting (on Reset), EarlyUpdate (frame start), PhysicsStep (after each FixedUpdate), PostLateUpdate.
        public static event Action Resetting, EarlyUpdate, PhysicsStep, PostLateUpdate;

        public static void Step(int frames = 1) { for (int i = 0; i < frames && !QuitRequested; i++) Frame(); }
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++) { if (condition()) return true; Frame(); }
            return condition();
        }
        public static void RunFor(float seconds) { var end = Time.unscaledTime + seconds; while (Time.unscaledTime < end - 1e-6f && !QuitRequested) Frame(); }

        public static void RegisterResource(string path, Object obj)
        {
            if (obj is GameObject g) MakePrefab(g);
            path = path.Replace('\\', '/').Trim('/');
            if (!resources.TryGetValue(path, out var l)) resources[path] = l = new List<Object>();
            l.Add(obj);
        }
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);
        public static void SetLayerName(int layer, string name) => LayerMask.names[layer] = name;

        /// Marks a GameObject tree as a prefab asset: no lifecycle, not found by scene lookups, cloned by Instantiate.
        public static GameObject MakePrefab(GameObject go)
        {
            go.transform.SetParent(null, false);
            go.assetRoot = true;
            UpdateActivation(go);
            return go;
        }
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            Hold();
            var go = new GameObject(name);
            go.assetRoot = true;
            foreach (var t in components) go.AddComponent(t);
            Release();
            return go;
        }
        /// Creates objects as a scene file would: Awake/OnEnable run after the build, with the fields already set.
        public static void Build(Action build) { Hold(); try { build(); } finally { Release(); } }
        internal static void Hold() => hold++;
        internal static void Release()
        {
            if (--hold > 0) return;
            var l = held.ToArray(); held.Clear();
            foreach (var g in l) if (!g.destroyed) UpdateActivation(g);
        }

        public static void Quit()
        {
            // The process keeps running after this; frames stop only because Step, RunUntil and
            // RunFor check QuitRequested, unlike a Unity player, which shuts down on quit. A
            // second call returns at once.
            if (QuitRequested) return;
            QuitRequested = true;
            Application.RaiseQuitting();
            foreach (var mb in LiveBehaviours()) Call(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }
        public static void Pause(bool paused)
        {
            foreach (var mb in LiveBehaviours()) Call(mb, "OnApplicationPause", paused);
            foreach (var mb in LiveBehaviours()) Call(mb, "OnApplicationFocus", !paused);
        }
        public static void LowMemory() => Application.RaiseLowMemory();

        // Destroys every object and clears registries, scenes, time, in-memory PlayerPrefs and the game's handlers on Application/SceneManager events.
        public static void Reset()
        {
            hold = 0; phase = 0; held.Clear(); FrameDeltaTime = 1f / 60f;
            foreach (var g in objects.ToArray()) if (g.tr.parentTr == null) try { DestroyNow(g); } catch (Exception) { }
            foreach (var so in scriptables.ToArray()) try { DestroyNow(so); } catch (Exception) { }
            objects.Clear(); scriptables.Clear(); behaviours.Clear(); startQueue.Clear(); destroyQueue.Clear(); resources.Clear();
            Coroutine.all.Clear(); Invoker.all.Clear();
            Time.Reset(); fixedSteps = 0; QuitRequested = false; OpenedURLs.Clear();
            PlayerPrefs.ResetMemory(); SceneManager.ResetAll(); Application.ResetState(); LayerMask.ResetNames(); Platform = RuntimePlatform.LinuxPlayer;
            Resetting?.Invoke();
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours() => behaviours.ToArray().Where(b => !b.destroyed && b.go != null && b.go.hierActive);

        static void Frame()
        {
            mainThread = Environment.CurrentManagedThreadId;
            Time.BeginFrame(FrameDeltaTime);
            Application.FlushLogs();
            EarlyUpdate?.Invoke();
            RunStarts();
            phase = 1;
            int n = 0;
            // At most 50 fixed steps run in one frame, however far fixed time lags behind; Unity
            // instead bounds this catch-up through Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f && n++ < 50)
            {
                Time.BeginFixed();
                foreach (var mb in LiveBehaviours()) if (mb.started && mb.enableCalled) Call(mb, "FixedUpdate");
                PhysicsStep?.Invoke();
                fixedSteps++;
                Coroutine.RunPhase(1);
                Time.EndFixed();
            }
            phase = 2;
            RunStarts();
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.enableCalled) Call(mb, "Update");
            Invoker.Run();
            Coroutine.RunPhase(2);
            phase = 3;
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.enableCalled) Call(mb, "LateUpdate");
            PostLateUpdate?.Invoke();
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.enableCalled) Call(mb, "OnRenderObject"); // after the cameras render
            phase = 4;
            Coroutine.RunPhase(4);
            FlushDestroys();
            SceneManager.ProcessPending();
            FlushDestroys();
            phase = 0;
        }
        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var batch = startQueue.ToArray(); startQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started || !mb.enableCalled) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methodCache.TryGetValue(key, out var m)) return m;
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                var ms = t.GetMethods(f).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                m = ms.FirstOrDefault(x => x.GetParameters().Length == argc) ?? (argc == 0 ? null : ms.FirstOrDefault(x => x.GetParameters().Length == 0));
            }
            return methodCache[key] = m;
        }
        internal static bool Call(Component c, string name, object arg = null, bool hasArg = false)
        {
            var m = FindMethod(c.GetType(), name, hasArg ? 1 : 0);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var r = m.Invoke(c, ps.Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, c); }
            catch (ArgumentException ex) { Debug.LogException(ex, c); }
            return true;
        }
        static bool Call(Component c, string name, object arg) => Call(c, name, arg, true);
        /// Sends a message to every MonoBehaviour on the object (physics and other stand-ins use it); true when any received it.
        public static bool Message(GameObject go, string method, object arg)
        {
            bool any = false;
            foreach (var c in go.comps.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) any |= Call(mb, method, arg, arg != null);
            return any;
        }

        // ---- activation ----
        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Behaviour b) { if (hold > 0) held.Add(c.go); else if (c.go.hierActive) Activate(b); }
        }
        internal static void ScriptableCreated(ScriptableObject so)
        {
            if (!scriptables.Contains(so)) scriptables.Add(so);
            var m = FindMethod(so.GetType(), "Awake", 0); Invoke(so, m);
            Invoke(so, FindMethod(so.GetType(), "OnEnable", 0));
        }
        static void Invoke(object o, MethodInfo m)
        {
            if (m == null) return;
            try { m.Invoke(o, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }
        static void Activate(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; if (b is MonoBehaviour) Call(b, "Awake"); }
            if (b.enabledFlag && !b.enableCalled && !b.destroyed && b.go.hierActive) SetEnabledState(b, true);
        }
        internal static void SetEnabledState(Behaviour b, bool on)
        {
            if (on == b.enableCalled) return;
            if (on && !b.awoken) { Activate(b); return; }
            b.enableCalled = on;
            if (!(b is MonoBehaviour mb)) return;
            if (on && !mb.started && !mb.startQueued) { mb.startQueued = true; startQueue.Add(mb); }
            Call(b, on ? "OnEnable" : "OnDisable");
        }
        internal static void UpdateActivation(GameObject go)
        {
            if (hold > 0) { held.Add(go); return; }
            bool want = !go.destroyed && go.activeSelfFlag && !go.IsAsset && (go.tr.parentTr == null || go.tr.parentTr.gameObject.hierActive);
            bool changed = want != go.hierActive;
            go.hierActive = want;
            if (changed || want)
                foreach (var c in go.comps.ToArray())
                {
                    if (go.hierActive != want) break;
                    if (!(c is Behaviour b) || b.destroyed) continue;
                    if (want) Activate(b); else SetEnabledState(b, false);
                }
            if (changed && !want) Coroutine.StopWhere(co => co.owner != null && co.owner.go == go);
            foreach (var ch in go.tr.children.ToArray()) UpdateActivation(ch.gameObject);
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object o, float delay)
        {
            if (o.destroyQueued) return;
            if (delay <= 0) o.destroyQueued = true;
            destroyQueue.Add((o, Time.time + delay));
        }
        static void FlushDestroys()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                var due = destroyQueue.Where(d => d.at <= Time.time + 1e-6f).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(d => due.Contains(d));
                foreach (var d in due) if (!d.obj.destroyed) DestroyNow(d.obj);
            }
        }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    go.activeSelfFlag = false; UpdateActivation(go);
                    DestroyTree(go);
                    if (go.tr.parentTr != null) { go.tr.parentTr.children.Remove(go.tr); go.tr.parentTr = null; }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                case Component c:
                    if (c is Behaviour b) { if (b.enableCalled) SetEnabledState(b, false); if (b.awoken && b is MonoBehaviour) Call(b, "OnDestroy"); }
                    c.go?.comps.Remove(c);
                    Forget(c);
                    break;
                case ScriptableObject so:
                    Invoke(so, FindMethod(so.GetType(), "OnDisable", 0));
                    Invoke(so, FindMethod(so.GetType(), "OnDestroy", 0));
                    scriptables.Remove(so);
                    break;
            }
            o.destroyed = true;
        }
        static void DestroyTree(GameObject go)
        {
            foreach (var ch in go.tr.children.ToArray()) DestroyTree(ch.gameObject);
            foreach (var c in go.comps.ToArray())
            {
                if (c is Behaviour b && b.awoken && b is MonoBehaviour) Call(b, "OnDestroy");
                Forget(c); c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }
        static void Forget(Component c)
        {
            if (c is MonoBehaviour mb) { behaviours.Remove(mb); Coroutine.StopWhere(co => co.owner == mb); Invoker.Cancel(mb, null); }
        }
    }
}
