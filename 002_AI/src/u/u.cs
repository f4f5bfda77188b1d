/*
 * Collects small math, physics and geometry helpers over Unity.Mathematics and UnityEngine types,
 * plus a few value types and a mesh-data cache. The Geometry static class supplies extension
 * methods for lengths, dot and cross products, shortest-arc rotations and camera-facing rotations.
 * ComputeLocalExtents walks a transform hierarchy, composing each child's local transform and
 * growing one Extents box from every collider it finds. MeshCache copies a mesh's vertex and index
 * arrays once, keyed by instance ID, before releasing the CPU-side mesh data. SmallTime stores
 * moments as whole seconds from a fixed UTC epoch.
 */
namespace u {

using System;
using UnityEngine;
using static UGen;
using Unity.Mathematics;
using System.Runtime.CompilerServices;
using System.Collections.Generic;


public static class Geometry {
	
	/// <summary>
	/// Fixed-size scratch arrays of 64 entries; they are static, so every caller shares the same
	/// storage.
	/// </summary>
	internal static readonly Collider[] physicsOverlapBuffer = new Collider[64];
	internal static readonly RaycastHit[] physicsRaycastHitBuffer = new RaycastHit[64];

#region Angles

	/// <summary>
	/// Angle like .Net AngleBetween but handles 180 degree case
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float GetAngle (float3 v0, float3 v1, float3 v2)
	{
		// Both edges start at v0, so the result is the angle at vertex v0. atan2 of the cross
		// length and the dot spans 0 to pi, and antiparallel edges give atan2(0, negative) = pi
		// exactly.
		var lhs = v1 - v0;
		var rhs = v2 - v0;
		var cross = Cross(lhs,rhs);
		float dot = Dot(lhs,rhs);
		return math.atan2(cross.Length(),dot);
	}

#endregion
	
#region Length

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Length (this float3 v) => math.sqrt(math.dot(v,v));
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float LengthSquared (this float3 v) => math.dot(v,v);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Length (this float2 v) => math.sqrt(math.dot(v,v));
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float LengthSquared (this float2 v) => math.dot(v,v);
	
	/// <summary>
	/// Compares squared magnitude against 0.25 squared, so vectors longer than 0.25 count.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static bool IsShakeRelevant(this Vector2 v) => v.sqrMagnitude > 0.25f * 0.25f;
	
#endregion
	
#region Asserts

	[System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
	internal static void AssertNormalized(this float3 v) { }

	[System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
	internal static void AssertNormalized(this float2 v) { }
	
	[System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
	internal static void AssertNormalized(this quaternion q) { }

#endregion
	
#region Physics
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static float3 GetRelativeVelocity(this Rigidbody r, float3 dr) => (float3)r.velocity + ((float3)r.angularVelocity).Cross(dr);
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static float3 VLin(this Rigidbody r) => (float3)r.velocity;
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static float3 VAng(this Rigidbody r) => (float3)r.angularVelocity;
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void AddForceAtDR(this Rigidbody r, float3 f, float3 dr, ForceMode fm)
		=> r.AddForceAtPosition(f, r.worldCenterOfMass + (Vector3)dr, fm);
	
#endregion
	
#region Bounds/Extents

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static Extents ComputeLocalExtents(GameObject go) {
		// A default Extents is a zero-size box at the origin, so the result always contains the
		// root's origin even when no collider sits there.
		var e = new Extents();
		// Starting from identity makes every collider's box land in the root's local space.
		AppendExtents(go.transform,RigidTransform.identity,ref e);
		return e;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static void AppendExtents(Transform tr, RigidTransform lb, ref Extents ext)
	{
		foreach (var c in tr.GetComponents<Collider>()) {
			ext.Encapsulate(new Extents(lb,c));
		}
		foreach (Transform child in tr) {
			// lb accumulates parent-to-child transforms, so a grandchild uses
			// root*child*grandchild; Local ignores scale.
			AppendExtents(child,lb.dot(child.Local()),ref ext);
		}
	}
	
#endregion
	
#region Quaternions

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static quaternion GetRotation(this float3 from, float3 to) {
		var c = Cross(from,to);
		float d = Dot(from,to);
		// The angle from atan2 depends only on direction, but this threshold tests the raw cross
		// length, so very short inputs fall into the parallel branches sooner.
		float len = c.Length();
		// if len == 0 then to is a scalar multiple of from (same or opposite direction)
		if (len > 0.0009765625f) {
			float angle = math.atan2(len,d);
			math.sincos(0.5f * angle,out var s,out var cs);
			// Axis c/len scaled by sin(angle/2), with w = cos(angle/2). Example: from (1,0,0) to
			// (0,1,0) gives c=(0,0,1), d=0, angle pi/2, quaternion about (0,0,0.707,0.707), a
			// quarter turn about z.
			return math.quaternion(math.float4(c * (s / len), cs));
		}
		else if (d < 0) {
			// Opposite directions: half turn about any axis perpendicular to from.
			return math.quaternion(math.float4(AnyPerpendicular(from), 0));
		}
		else return quaternion.identity;
	}

	/// <summary>
	/// A unit vector perpendicular to v: v crossed with the axis of its smallest component.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static float3 AnyPerpendicular(float3 v) {
		var a = math.abs(v);
		// Crossing with the axis of v's smallest component keeps the cross product far from zero.
		// Example: v=(0,0,5) picks x and yields normalize((0,5,0)) = (0,1,0).
		var pick = (a.x <= a.y && a.x <= a.z) ? math.float3(1,0,0) : (a.y <= a.z ? math.float3(0,1,0) : math.float3(0,0,1));
		return math.normalize(Cross(v,pick));
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static float3 GetRotationAs3(this float3 from, float3 to) {
		var c = Cross(from,to);
		float d = Dot(from,to);
		float len = c.Length();
		// if len == 0 then to is a scalar multiple of from (same or opposite direction)
		if (len > 0.0009765625f) {
			float angle = math.atan2(len,d);
			// Returns a rotation vector, axis times angle in radians. Example: (1,0,0) to (0,1,0)
			// gives (0,0,pi/2).
			return c * (angle / len);
		}
		else if (d < 0) return AnyPerpendicular(from) * math.PI;
		else return float3.zero;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static Vector3 GetRotationAs3(this Vector3 from, Vector3 to) {
		var c = UGen.Cross(from,to);
		float d = UGen.Dot(from,to);
		float len = c.magnitude;
		// if len == 0 then to is a scalar multiple of from (same or opposite direction)
		if (len > 0.0009765625f) {
			float angle = math.atan2(len,d);
			return c * (angle / len);
		}
		else if (d < 0) return AnyPerpendicular(from) * math.PI;
		else return Vector3.zero;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static float3 GetRotation(this float3 from, float3 to, out float angle) {
		var c = Cross(from,to);
		float d = Dot(from,to);
		float len = c.Length();
		// if len == 0 then to is a scalar multiple of from (same or opposite direction)
		if (len > 0.0009765625f) {
			angle = math.atan2(len,d);
			// Returns a unit axis, unlike GetRotationAs3, which scales the axis by the angle.
			return c / len;
		}
		else if (d < 0) {
			angle = math.PI;
			return AnyPerpendicular(from);
		}
		else {
			angle = 0;
			// Same-direction or degenerate inputs return an arbitrary up axis with angle 0, so
			// callers always get a usable unit axis.
			return Vector3.up;
		}
	}

	public static Quaternion FaceCameraYUp (Vector3 worldPosition) => Quat.LookRotation2d(worldPosition - CameraManager.camera.transform.position);
	
#endregion
	
#region math

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsZero (this float3 v0) => dot(v0,v0) == 0;
		
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float DistanceSquared (this float3 v0, float3 v1) => FloatN.Squared(v0.x - v1.x) + FloatN.Squared(v0.y - v1.y) + FloatN.Squared(v0.z - v1.z);
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance (this float3 v0, float3 v1) => math.sqrt(FloatN.Squared(v0.x - v1.x) + FloatN.Squared(v0.y - v1.y) + FloatN.Squared(v0.z - v1.z));
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float3 dot (this RigidTransform t, float3 lc) => math.mul(t.rot,lc) + t.pos;
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static RigidTransform dot (this RigidTransform a, RigidTransform b) => math.mul(a,b);
	
	/// <summary>
	/// math.mul on two float3 values is their dot product.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float dot (this float3 a, float3 b) => math.mul(a,b);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Dot (this float3 a, float3 b) => math.mul(a,b);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float3 Cross (this float3 a, float3 b) => math.cross(a,b);
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static RigidTransform Local (this Transform t) => math.RigidTransform((quaternion)t.localRotation,(float3)t.localPosition);
	
#endregion

	#region Camera Billboarding

	/// <summary>
	/// Forward points from the camera toward worldPosition, so the result depends on where the
	/// object is.
	/// </summary>
	public static Quaternion FaceCamera (Vector3 worldPosition) => Quaternion.LookRotation(worldPosition - CameraManager.camera.transform.position);

	/// fake z axis. Facing away from world pos
	public static Quaternion FaceCameraFlat () => Quaternion.LookRotation(CameraManager.camera.transform.forward);

	public static Quaternion FaceCameraYUp () =>
		Quat.ExtractTurn(CameraManager.camera.transform.rotation);

	#endregion

}

/// <summary>
/// Plane stored as (nx, ny, nz, w) with n·p + w = 0 on the plane.
/// </summary>
struct PlaneRaw {
	public float4 v;

	public float3 n {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => v.xyz;
	} // normal

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public float GetDistanceToPoint (float3 point)
		=> (v.x * point.x) + (v.y * point.y) + (v.z * point.z) + v.w;
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public float GetDistanceToPoint (Vector3 point)
		=> (v.x * point.x) + (v.y * point.y) + (v.z * point.z) + v.w;
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void SetNormalAndPosition (float3 _normal, float3 point)
		=> v = math.float4(_normal.x,_normal.y,_normal.z,-math.dot(_normal.xyz,point));
}


struct Extents {
	public float3 center, extents;
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Extents (Transform tr, Mesh mesh)
	{
		var b = mesh.bounds;
		center = tr.TransformPoint(b.center);
		extents = Quat.RotateExtents(tr.rotation,b.extents);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Extents (float3 _c, float3 _e)
	{
		center = _c; extents = _e;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Extents (float3 v) {
		center = v;
		extents = FloatN._000;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Extents(RigidTransform lb, Collider c) {
		var s = c as SphereCollider;
		if (s != null) {
			center = math.transform(lb,s.center);
			// A sphere's box is radius on every axis whatever its rotation; collider scale is not
			// applied.
			extents = (float3)s.radius._xxx();
			return;
		}
		var b = c as BoxCollider;
		if (b != null) {
			center = math.transform(lb,b.center);
			// The box's half-sizes are rotated by lb.rot so the box still covers the rotated
			// collider.
			extents = Quat.RotateExtents(lb.rot,(float3)b.extents);
			return;
		}
		// Any other collider type is centred at the transform's origin, using the collider's own
		// bounds extents.
		center = lb.pos;
		extents = c.bounds.extents;
	}

	internal float3 min {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => center - extents;
	}

	internal float3 max {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => center + extents;
	}

	/// Similar to cs Bounds.SetMinMax(x,y) except take Extents as input
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Encapsulate (Extents b) {
		// Merges through min/max corners. Example: zero box at origin with box centre (2,0,0),
		// extents (1,1,1) gives min (0,-1,-1), max (3,1,1), centre (1.5,0,0), extents (1.5,1,1).
		var min = math.min(center - extents,b.center - b.extents);
		var max = math.max(center + extents,b.center + b.extents);
		center = (min + max) * 0.5f;
		extents = (max - min) * 0.5f;
   }
   
   /// Similar to cs Bounds.SetMinMax(x,y) except take Extents as input
   [MethodImpl(MethodImplOptions.AggressiveInlining)]
   public void Encapsulate (float3 c) {
      // Same as the box overload with a zero-size box at c.
      var min = math.min(center - extents,c);
      var max = math.max(center + extents,c);
      center = (min + max) * 0.5f;
      extents = (max - min) * 0.5f;
   }
}
	
[System.Serializable]
public class MeshCache {
	internal Mesh mesh;
	internal Mesh lodMesh;
	internal Vector3[] verts;
	internal Vector3[] lodVerts;
	internal Vector3[] normals;
	internal Vector3[] lodNormals;
	internal Vector2[] uvs;
	internal Vector2[] lodUvs;
	internal Vector4[] tangents;
	internal int[] indices;
	internal int[] lodIndices;
	
	/// <summary>
	/// Arrays are read before UploadMeshData(true), which drops the CPU copy and leaves the mesh
	/// unreadable, so these arrays are the only readable data afterwards. The LOD mesh's tangents
	/// are not kept.
	/// </summary>
	public MeshCache(Mesh m, Mesh lod) {
		mesh = m;
		lodMesh = lod;
		verts = m.vertices;
		normals = m.normals;
		uvs = m.uv;
		tangents = m.tangents;
		indices = m.triangles;
		m.UploadMeshData(true);
		
		if (lod != null) {
			lodVerts = lod.vertices;
			lodNormals = lod.normals;
			lodUvs = lod.uv;
			lodIndices = lod.triangles;
			lod.UploadMeshData(true);
		}
		mesh.UploadMeshData(true);
	}

	/// <summary>
	/// Keyed by instance ID through UnityEqualityComparer rather than Unity's overloaded equality.
	/// </summary>
	public static Dictionary<Mesh,MeshCache> cache = new Dictionary<Mesh,MeshCache>(64,UnityEqualityComparer<Mesh>.d);
	public static MeshCache Get (Mesh m, Mesh lod) {
		// Only the main mesh is the key; a later call with a different lod returns the entry built
		// for the first lod.
		if (cache.TryGetValue(m,out var c)) return c;
		var mc = new MeshCache(m,lod);
		cache.Add(m,mc);
		return mc;
	}
	/// <summary>
	/// Returns null when the mesh was never passed to Get.
	/// </summary>
	public static MeshCache TryGet (Mesh m) => cache.TryGetValue(m,out var c) ? c : null;
	
}

public class UnityEqualityComparer<T> : IEqualityComparer<T> where T:UnityEngine.Object
{
	static public UnityEqualityComparer<T> d = new UnityEqualityComparer<T>();
	/// <summary>
	/// Equality and hash both come from GetInstanceID, so two references are equal only if they
	/// name the same Unity object.
	/// </summary>
	public bool Equals(T x, T y) => x.GetInstanceID() == y.GetInstanceID();
	public int GetHashCode(T obj) => obj.GetInstanceID();
}

public struct Pair<T0,T1> : System.IEquatable<Pair<T0,T1>> where T0:System.IEquatable<T0> where T1:System.IEquatable<T1> 
{
	public T0 v0; public T1 v1;
	public Pair(T0 _v0, T1 _v1) { v0 = _v0; v1 = _v1; }
	/// <summary>
	/// Member-wise equality using each element type's own IEquatable.
	/// </summary>
	public bool Equals (Pair<T0, T1> b) => v0.Equals(b.v0) && v1.Equals(b.v1);
}
public struct PairUShort : System.IEquatable<PairUShort>
{
	public ushort v0; public ushort v1;
	public PairUShort(ushort _v0, ushort _v1) { v0 = _v0; v1 = _v1; }

	public bool Equals(PairUShort other) => v0 == other.v0 && v1 == other.v1;
}

public class SmallTime {
   /// <summary>
   /// Epoch for the seconds count; values are stored in UTC.
   /// </summary>
   internal static readonly DateTime t0 = new DateTime(2018,1,1,0,0,0,DateTimeKind.Utc);
   /// <summary>
   /// Added only by Now; the constructors and dateTime do not apply it.
   /// </summary>
   public static int serverTimeOffset = 0;
   internal int seconds;
   
   /// <summary>
   /// Converts to UTC first, then the int cast truncates fractional seconds toward zero.
   /// </summary>
   public SmallTime(DateTime source) { seconds = (int)(source.ToUniversalTime()-t0).TotalSeconds; }
   public SmallTime(int _seconds) { seconds = _seconds; }
   
   public static implicit operator int(SmallTime t) => t.seconds;
   
   /// <summary>
   /// Rebuilds a UTC DateTime from the stored seconds, so sub-second detail from the source is
   /// gone.
   /// </summary>
   internal DateTime dateTime => t0.AddSeconds(seconds);
   
   /// <summary>
   /// Current UTC seconds since t0 shifted by serverTimeOffset, so it can differ from a SmallTime
   /// built from DateTime.UtcNow.
   /// </summary>
   public static int Now() => (int)(DateTime.UtcNow-t0).TotalSeconds + serverTimeOffset;
}

}
