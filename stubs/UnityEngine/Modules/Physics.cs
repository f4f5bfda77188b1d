// Stand-in for the Unity engine: physics queries against collider bounds, trigger and collision messages on overlap (no collision response).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float separation { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }

    // Reported on overlap by the contact pass below; nothing is pushed apart.
    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = Array.Empty<ContactPoint>();
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        static Collider() { EngineHost.Resetting += () => all.Clear(); }
        public Collider() { all.Add(this); }
        internal override Object CloneObject() { var c = base.CloneObject(); all.Add((Collider)c); return c; }
        internal bool Live => !destroyed && go != null && go.hierActive && enabled;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get => sharedMaterial ??= new PhysicMaterial(); set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody { get { for (var t = transform; t != null; t = t.parent) { var rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; } return null; } }

        // Local box this collider occupies, before the transform.
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.zero; }
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds()
        {
            LocalBox(out var c, out var s);
            var m = transform.localToWorldMatrix; var e = s * 0.5f;
            var b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return b;
        }
        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            LocalBox(out var c, out var s);
            var l = transform.InverseTransformPoint(position) - c; var e = s * 0.5f;
            return transform.TransformPoint(c + new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z)));
        }

        // Ray against the collider grown by radius; t along a unit direction.
        internal virtual bool Cast(Vector3 o, Vector3 d, float radius, float maxDist, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.zero;
            // A sphere cast is tested against the axis-aligned world bounds grown by the radius on
            // every side, so it can hit at box corners and around rotated shapes where Unity's
            // true swept sphere would miss.
            if (radius > 0) return Physics.RayBox(o, d, bounds.center, bounds.size + Vector3.one * (2 * radius), maxDist, out t, out n);
            LocalBox(out var c, out var s);
            var w2l = transform.worldToLocalMatrix;
            if (!Physics.RayBox(w2l.MultiplyPoint3x4(o), w2l.MultiplyVector(d), c, s, maxDist, out t, out var ln)) return false;
            n = transform.TransformDirection(ln).normalized;
            return true;
        }
        internal virtual bool OverlapsSphere(Vector3 p, float r) => (ClosestPoint(p) - p).sqrMagnitude <= r * r;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 extents { get => size * 0.5f; set => size = value * 2f; }
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (2 * radius); }
        internal override Bounds WorldBounds() => new Bounds(WorldCenter, Vector3.one * (2 * WorldRadius));
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { var l = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(l.x), Mathf.Max(Mathf.Abs(l.y), Mathf.Abs(l.z))); } }
        public override Vector3 ClosestPoint(Vector3 p)
        {
            var c = WorldCenter; var d = p - c; float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }
        internal override bool OverlapsSphere(Vector3 p, float r) => (p - WorldCenter).magnitude <= r + WorldRadius;
        internal override bool Cast(Vector3 o, Vector3 d, float radius, float maxDist, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.zero;
            var c = WorldCenter; float r = WorldRadius + radius;
            var oc = o - c; float b = Vector3.Dot(oc, d), q = oc.sqrMagnitude - r * r;
            if (q <= 0 || b > 0) return false;
            float disc = b * b - q; if (disc < 0) return false;
            t = -b - Mathf.Sqrt(disc);
            if (t > maxDist) return false;
            n = (o + d * t - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        /// <summary>
        /// A capsule is treated as a box of diameter by height (height at least the diameter) along
        /// its axis, so its rounded ends act as square corners in casts and overlaps, unlike Unity.
        /// </summary>
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center; float d = 2 * radius, h = Mathf.Max(height, d);
            s = new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        /// <summary>
        /// A mesh collider is treated as the box of its mesh's stored bounds, convex or not, where
        /// Unity tests the actual triangles or convex hull; with no mesh the box has zero size at
        /// the local origin.
        /// </summary>
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            var b = sharedMesh != null ? sharedMesh.bounds : default;
            c = b.center; s = b.size;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static Physics() { EngineHost.Resetting += () => { ignored.Clear(); touching.Clear(); gravity = new Vector3(0, -9.81f, 0); }; }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignored.Contains((collider1, collider2));
        /// <summary>
        /// Empty here; in Unity this only sets up broadphase regions for the multibox pruning type.
        /// </summary>
        public static void RebuildBroadphaseRegions(Bounds worldBounds, int subdivisions) { }

        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Collider.all.ToArray())
                if (c.Live && (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        // Slab test of a ray (any direction length) against an axis-aligned box; t in units of d.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3 s, float maxT, out float t, out Vector3 n)
        {
            float tmin = 0, tmax = float.PositiveInfinity; n = Vector3.zero; t = 0; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float lo = c[i] - s[i] * 0.5f, hi = c[i] + s[i] * 0.5f;
                if (Mathf.Abs(d[i]) < 1e-12f) { if (o[i] < lo || o[i] > hi) return false; continue; }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i]; float sg = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); sg = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin > maxT) return false; // a ray starting inside is not a hit, as in Unity
            t = tmin; n[axis] = sign;
            return true;
        }

        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            var d = direction.normalized;
            if (d == Vector3.zero) return hits;
            foreach (var c in Candidates(mask, q))
                if (c.Cast(origin, d, radius, maxDistance, out var t, out var n))
                    hits.Add(new RaycastHit { m_Collider = c, point = radius > 0 ? c.ClosestPoint(origin + d * t) : origin + d * t, normal = n, distance = t });
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var h = Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = h.Count > 0 ? h[0] : default;
            return h.Count > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Hits come back sorted by distance here; Unity gives no order for RaycastAll results.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var h = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = h.Count > 0 ? h[0] : default;
            return h.Count > 0;
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Each fixed step: pairs of live colliders, one with a rigidbody, whose world bounds overlap get
        // OnTrigger* (either is a trigger) or OnCollision* (a non-kinematic body is involved) Enter/Stay/Exit.
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();
        internal static void Contacts()
        {
            Collider.all.RemoveAll(c => c.destroyed);
            var live = Collider.all.Where(c => c.Live).ToArray();
            var rbs = live.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider a = live[i], b = live[j]; Rigidbody ra = rbs[i], rb = rbs[j];
                    if ((ra == null && rb == null) || ra == rb || ignored.Contains((a, b))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    // Overlap is decided by axis-aligned world bounds, refined only when one
                    // collider is a sphere, so rotated boxes and capsules start touching sooner
                    // than in Unity.
                    if (!a.bounds.Intersects(b.bounds)) continue;
                    if (a is SphereCollider sa && !b.OverlapsSphere(sa.WorldCenter, sa.WorldRadius)) continue;
                    if (b is SphereCollider sb && !a.OverlapsSphere(sb.WorldCenter, sb.WorldRadius)) continue;
                    now[(a, b)] = trigger;
                }
            var prev = touching; touching = now;
            foreach (var kv in now) Send(kv.Key.Item1, kv.Key.Item2, kv.Value, prev.ContainsKey(kv.Key) ? "Stay" : "Enter");
            foreach (var kv in prev) if (!now.ContainsKey(kv.Key)) Send(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit");
        }
        static void Send(Collider a, Collider b, bool trigger, string phase)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                if (self == null || self.gameObject == null) continue;
                object arg = other;
                if (!trigger)
                {
                    var p = self.ClosestPoint(other.bounds.center); var ro = other.attachedRigidbody; var rs = self.attachedRigidbody;
                    // The collision carries one contact point, the closest point on self to the
                    // other's bounds center, and impulse stays zero; Unity fills both from the
                    // solver's actual contacts.
                    arg = new Collision
                    {
                        collider = other, relativeVelocity = (ro != null ? ro.velocity : Vector3.zero) - (rs != null ? rs.velocity : Vector3.zero),
                        contacts = new[] { new ContactPoint { point = p, normal = (p - other.bounds.center).normalized, thisCollider = self, otherCollider = other } },
                    };
                }
                var name = (trigger ? "OnTrigger" : "OnCollision") + phase;
                EngineHost.Message(self.gameObject, name, arg);
                var body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject) EngineHost.Message(body.gameObject, name, arg);
            }
        }

        static Collider[] Sphere(Vector3 p, float r, int mask, QueryTriggerInteraction q) => Candidates(mask, q).Where(c => c.OverlapsSphere(p, r)).ToArray();
        static Collider[] Box(Vector3 center, Vector3 halfExtents, Quaternion orientation, int mask, QueryTriggerInteraction q)
        {
            var e = halfExtents; var qb = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++) qb.Encapsulate(center + orientation * new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z));
            // The oriented query box is widened to its axis-aligned bounds and compared with each
            // collider's world bounds, so results can include colliders that Unity's oriented box
            // test would leave out.
            return Candidates(mask, q).Where(c => c.bounds.Intersects(qb)).ToArray();
        }
        static int Fill<T>(IList<T> found, T[] results) { int n = Math.Min(found.Count, results.Length); for (int i = 0; i < n; i++) results[i] = found[i]; return n; }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sphere(position, radius, layerMask, queryTriggerInteraction);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Sphere(position, radius, layerMask, queryTriggerInteraction), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Box(center, halfExtents, Norm(orientation), layerMask, queryTriggerInteraction);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Box(center, halfExtents, Norm(orientation), mask, queryTriggerInteraction), results);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Box(center, halfExtents, Norm(orientation), layermask, queryTriggerInteraction).Length > 0;
        static Quaternion Norm(Quaternion q) => q.x == 0 && q.y == 0 && q.z == 0 && q.w == 0 ? Quaternion.identity : q;

    }
}
