// Stand-in for the Unity engine: SceneManagement over scenes the host registers (EngineHost.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int h;
        internal Scene(int handle) { h = handle; }
        internal SceneManager.Data D => SceneManager.Get(h);
        public int handle => h;
        public string name => D?.name ?? "";
        /// <summary>
        /// Every path is built from the name under Assets/Scenes; Unity gives the scene asset's
        /// real path, whatever folder it is in.
        /// </summary>
        public string path => D == null ? "" : "Assets/Scenes/" + D.name + ".unity";
        public int buildIndex => D?.buildIndex ?? -1;
        public bool isLoaded => D != null && D.loaded;
        public bool IsValid() => D != null && D.loaded;
        public GameObject[] GetRootGameObjects() { var hh = h; return EngineHost.objects.Where(g => !g.destroyed && g.tr.parentTr == null && !g.assetRoot && g.sceneHandle == hh).ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
        public override bool Equals(object o) => o is Scene s && s.h == h;
        public bool Equals(Scene o) => o.h == h;
        public override int GetHashCode() => h;
    }

    public static class SceneManager
    {
        internal class Data { public int handle, buildIndex; public string name; public bool loaded; }
        class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; public Data unload; }
        static readonly List<(string name, Action build)> registry = new List<(string, Action)>();
        static readonly List<Data> scenes = new List<Data>();
        static readonly Dictionary<int, Data> known = new Dictionary<int, Data>(); // every scene made, so unloaded ones keep their names
        static readonly List<Pending> pending = new List<Pending>();
        static int nextHandle = 1, active, building;
        internal const int DdolHandle = -1;
        static readonly Data ddol = new Data { handle = DdolHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() => ResetAll();
        internal static void ResetAll()
        {
            registry.Clear(); scenes.Clear(); known.Clear(); pending.Clear(); nextHandle = 1; building = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            var first = Add("Main", -1); active = first.handle;
        }
        internal static Data Get(int h) => h == DdolHandle ? ddol : known.TryGetValue(h, out var d) ? d : null;
        static Data Add(string name, int buildIndex) { var d = new Data { handle = nextHandle++, name = name, buildIndex = buildIndex, loaded = true }; scenes.Add(d); known[d.handle] = d; return d; }
        internal static int TargetHandle => building != 0 ? building : active;
        internal static bool IsRegistered(string name) => registry.Any(r => r.name == name);
        internal static void Register(string name, Action build)
        {
            registry.RemoveAll(r => r.name == name);
            registry.Add((name, build));
        }
        /// <summary>
        /// Build indexes are positions in registration order, and re-registering a name moves it to
        /// the end; in Unity they come from the scene list in Build Settings.
        /// </summary>
        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < registry.Count ? registry[buildIndex].name : null;

        public static int sceneCount => scenes.Count;
        public static Scene GetActiveScene() => new Scene(active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == DdolHandle) return false;
            var old = active; active = scene.handle;
            if (old != active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name)?.handle ?? 0);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(Bare(sceneName)));
        // Load and unload take a scene name or its path ("Assets/Scenes/X.unity").
        static string Bare(string n) => n != null && n.EndsWith(".unity") ? System.IO.Path.GetFileNameWithoutExtension(n) : n;
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.D;
            if (d == null || !d.loaded || scenes.Count <= 1) { Debug.LogError("Unloading the last loaded scene or an invalid scene is not supported"); return null; }
            var p = new Pending { unload = d, op = new AsyncOperation() };
            pending.Add(p); return p.op;
        }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            if (name == null) { Debug.LogError("Scene couldn't be loaded: invalid build index"); return null; }
            name = Bare(name);
            // An unregistered name still loads, as an empty scene, after a warning; Unity logs an
            // error and loads nothing for a scene missing from Build Settings.
            if (!IsRegistered(name)) Debug.LogWarning($"Scene '{name}' is not registered with EngineHost.RegisterScene; loading it empty.");
            var p = new Pending { name = name, mode = mode, op = new AsyncOperation() };
            pending.Add(p); return p.op;
        }
        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                pending.Remove(p);
                if (p.unload != null) Unload(p.unload); else Load(p.name, p.mode);
                p.op.Complete();
            }
        }
        static void Unload(Data d)
        {
            if (d == null || !d.loaded) return;
            foreach (var g in new Scene(d.handle).GetRootGameObjects()) EngineHost.DestroyNow(g);
            d.loaded = false; scenes.Remove(d);
            if (active == d.handle && scenes.Count > 0) SetActiveScene(new Scene(scenes[0].handle));
            sceneUnloaded?.Invoke(new Scene(d.handle));
        }
        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) foreach (var s in scenes.ToArray()) { foreach (var g in new Scene(s.handle).GetRootGameObjects()) EngineHost.DestroyNow(g); }
            var d = Add(name, registry.FindIndex(r => r.name == name));
            var build = registry.FirstOrDefault(r => r.name == name).build;
            var prev = building; building = d.handle;
            try { if (build != null) EngineHost.Build(build); } finally { building = prev; }
            if (mode == LoadSceneMode.Single)
            {
                var old = scenes.Where(s => s != d).ToList();
                foreach (var s in old) { scenes.Remove(s); s.loaded = false; }
                Time.levelLoadTime = Time.time;
                SetActiveScene(new Scene(d.handle));
                foreach (var s in old) sceneUnloaded?.Invoke(new Scene(s.handle));
            }
            sceneLoaded?.Invoke(new Scene(d.handle), mode);
        }
    }
}
