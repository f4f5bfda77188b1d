// Stand-in for the Unity engine: UnityEngine.Object (identity, null after Destroy, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int lastId;
        internal int id = ++lastId;
        internal bool destroyed, destroyQueued;
        string objName;
        public virtual string name { get => objName ?? ""; set => objName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override string ToString() => $"{name} ({GetType().FullName})";
        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (object)a == null ? !Alive(b) : (object)b == null ? !Alive(a) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        internal virtual Object CloneObject() { var c = (Object)MemberwiseClone(); c.id = ++lastId; c.destroyQueued = false; return c; }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) EngineHost.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, so an asset is destroyed like
        /// any other object; Unity refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (Alive(obj)) EngineHost.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DdolHandle;
        }

        internal static IEnumerable<Object> AllObjects(Type type, bool includeInactive)
        {
            foreach (var go in EngineHost.objects.ToArray())
            {
                if (go.destroyed || go.IsAsset || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.comps.ToArray()) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
            foreach (var so in EngineHost.scriptables.ToArray()) if (!so.destroyed && type.IsInstanceOfType(so)) yield return so;
        }
        public static Object FindObjectOfType(Type type) => AllObjects(type, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => AllObjects(type, includeInactive).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => AllObjects(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => AllObjects(type, includeInactive).ToArray();
        public static T FindObjectOfType<T>() where T : Object => AllObjects(typeof(T), false).OfType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => AllObjects(typeof(T), includeInactive).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => AllObjects(typeof(T), false).OfType<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => AllObjects(typeof(T), includeInactive).OfType<T>().ToArray();
    }
}
