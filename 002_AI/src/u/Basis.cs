namespace u {

using UnityEngine;

/// <summary>A rigid frame: origin c and rotation r. TDot expresses things in this frame's local space.</summary>
public struct Basis {
	public Vector3 c;
	public Quaternion r;

	public Basis (Vector3 _c, Quaternion _r) { c = _c; r = _r; }

	public static Basis Global (Transform t) => new Basis(t.position, t.rotation);

	/// <summary>b relative to this frame.</summary>
	public Basis TDot (Basis b) {
		var inv = Quaternion.Inverse(r);
		return new Basis(inv * (b.c - c), inv * b.r);
	}

	/// <summary>A world point in this frame's local space.</summary>
	public Vector3 TDot (Vector3 p) => Quaternion.Inverse(r) * (p - c);

	public static Vector3 operator * (Basis b, Vector3 p) => b.c + b.r * p;
}

}
