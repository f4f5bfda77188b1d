// Stand-in for the Unity engine: GameObject (components, activity, tags, layers, messages, lookups).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool activeSelfFlag = true, hierActive, assetRoot;
        internal int sceneHandle;
        string tagName = "Untagged";

        public GameObject() : this(null) { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name ?? "New Game Object";
            sceneHandle = SceneManager.TargetHandle;
            tr = new Transform();
            Attach(tr);
            EngineHost.objects.Add(this);
            EngineHost.UpdateActivation(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal void Attach(Component c) { c.go = this; comps.Add(c); }

        public GameObject gameObject => this;
        public Transform transform => tr;
        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, and null becomes "Untagged", unlike Unity, which throws
        /// when the tag is not defined in the tag manager.
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        public bool CompareTag(string t) => tagName == t;
        public Scene scene => new Scene(SceneHandleOfRoot);
        internal int SceneHandleOfRoot => tr.root.gameObject.sceneHandle;
        internal bool IsAsset => tr.root.gameObject.assetRoot;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            activeSelfFlag = value;
            EngineHost.UpdateActivation(this);
        }

        public Component AddComponent(Type type)
        {
            if (destroyed || type == null) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (tr.GetType() == type) return tr;
                var n = (Transform)Activator.CreateInstance(type, true);
                n.go = this; n.CopyFrom(tr);
                comps[comps.IndexOf(tr)] = n; tr.ReplaceWith(n); tr.destroyed = true; tr = n;
                return n;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            EngineHost.ComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T GetComponent<T>() { foreach (var c in comps) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => comps.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents(Type type, List<Component> results) { results.Clear(); results.AddRange(GetComponents(type)); }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in tr.children.ToArray()) foreach (var g in ch.gameObject.Tree(includeInactive)) yield return g;
        }
        internal IEnumerable<GameObject> Ancestry(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parent) if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (var g in Tree(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { foreach (var g in Tree(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; } return null; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { foreach (var g in Ancestry(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
        public Component GetComponentInParent(Type type, bool includeInactive = false) { foreach (var g in Ancestry(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; } return null; }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestry(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => Ancestry(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!EngineHost.Message(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var g in Tree(false).ToArray()) any |= EngineHost.Message(g, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        static IEnumerable<GameObject> Live => EngineHost.objects.ToArray().Where(g => !g.destroyed && !g.IsAsset && g.activeInHierarchy);
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (!name.Contains('/')) return Live.FirstOrDefault(g => g.name == name);
            var rooted = name.StartsWith("/"); var parts = name.TrimStart('/').Split('/');
            foreach (var g in Live.Where(g => g.name == parts[0] && (!rooted || g.tr.parent == null)))
            {
                var t = parts.Length == 1 ? g.tr : g.tr.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined just gives null here, and an empty array in
        /// FindGameObjectsWithTag, unlike Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Live.FirstOrDefault(g => g.tagName == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live.Where(g => g.tagName == tag).ToArray();
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Each component type is looked up by name in this assembly, and any name that is not
            // found is skipped, unlike Unity, which always adds the filter, renderer and collider
            // and gives them the built-in mesh.
            foreach (var n in new[] { "MeshFilter", "MeshRenderer", type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "CapsuleCollider" : type == PrimitiveType.Cube ? "BoxCollider" : "MeshCollider" })
            { var t = typeof(GameObject).Assembly.GetType("UnityEngine." + n); if (t != null) go.AddComponent(t); }
            return go;
        }
    }
}
