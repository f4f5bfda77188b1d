using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

namespace u
{
	public static class Quat
	{
		const float sin45 = 0.70710677f;

		#region quaternion

		#region Dot

		/// <summary>Rotates vector c by Unity quaternion q</summary>
		/// <remarks>quaternion * vector, transform from parent space to local space</remarks>
		[MethodImpl(256)]
		public static float3 Dot(this quaternion q, float3 c)
		{
			var v = q.value.xyz;
			float3 t = 2 * cross(v, c);
			return q.value.w * t + cross(v, t) + c;
		}
		/// <inheritdoc cref="Dot(UnityEngine.Quaternion,UnityEngine.Vector3)"/>
		/// <remarks>quaternion * vector, transform from local space to parent space</remarks>
		[MethodImpl(256)]
		public static float3 TDot(this quaternion q, float3 c)
		{
			var v = q.value.xyz;
			float3 t = -2 * cross(v, c);
			return q.value.w * t - cross(v, t) + c;
		}

		/// <param name="Z">Forward direction</param>
		public static quaternion LookRotation(float3 Z) => Geometry.GetRotation(new float3(0, 0, 1), Z);
		public static quaternion LookRotationWithRandomRoll(float3 Z) => Mul(Geometry.GetRotation(new float3(0, 0, 1), Z), RandomZRotation());


		#endregion Dot

		[MethodImpl(256)]
		public static float Inner(this quaternion a, quaternion b) => dot(a.value, b.value);

		/// <summary> post-follow, the right side applies first</summary>
		[MethodImpl(256)]
		public static quaternion Mul(this quaternion a, quaternion b)
		{
			return quaternion(a.value.wwww * b.value +
			                  (a.value.xyzx * b.value.wwwx + a.value.yzxy * b.value.zxyy) * math.float4(1, 1, 1, -1) -
			                  a.value.zxyz * b.value.yzxz);
		}

		/// <summary>inverse post-follow, inverse application in the right order a^-1*b</summary>
		[MethodImpl(256)]
		public static quaternion TDot(this quaternion a, quaternion b)
		{
			return quaternion(-a.value.wwww * b.value +
			                  (a.value.xyzx * b.value.wwwx + a.value.yzxy * b.value.zxyy) * math.float4(1, 1, 1, -1) -
			                  a.value.zxyz * b.value.yzxz);
		}

		/// <summary>
		/// Same as ab.Inverse()
		/// </summary>
		[MethodImpl(256)]
		public static quaternion DotT(this quaternion a, quaternion b)
		{
			return quaternion(a.value.wwww * (b.value * math.float4(-1, -1, -1, 1)) +
			                  (a.value.xyzx * (b.value.wwwx * math.float4(1, 1, 1, -1)) -
			                   a.value.yzxy * b.value.zxyy) * math.float4(1, 1, 1, -1) + a.value.zxyz * b.value.yzxz);
		}

		// Docs: https://docs.unity3d.com/2021.1/Documentation/Manual/QuaternionAndEulerConversion.html

		/// <summary>Rotates this quat by dw. Inexact</summary>
		public static quaternion RotateApprox(this quaternion a, float3 dw)
		{
			var q = Mul(new quaternion(dw.x * .5f, dw.y * .5f, dw.z * .5f, 1), a);
			var invMagn = 1 / math.sqrt(Dot((Quaternion)q, q));
			q.value *= invMagn;
			return q;
		}

		/// <summary> rotate dw is the rotation axis with magnitude of rotation angle. post shorthand</summary>
		public static Quaternion RotateApprox(this Quaternion a, Vector3 dw)
		{
			var q = new Quaternion(dw.x * .5f, dw.y * .5f, dw.z * .5f, 1) * a;
			q.Normalize();
			return q;
		}

		/// <summary> post shorthand</summary>
		public static quaternion Rotate(this quaternion a, float3 dw) => Mul(dw.AsAxis(), a);

		#region Quaternion Angular Velocity (in-progress)

		[MethodImpl(256)]
		internal static Vector3 ToAngularVelocity(this Quaternion q)
		{
			if (abs(q.w) > .9995117f) return default;
			var angle = acos(abs(q.w));
			var scale = sign(q.w) * 2 * angle / sin(angle);
			return new Vector3(q.x * scale, q.y * scale, q.z * scale);
		}

		internal static Quaternion Slerp(this Quaternion a, Quaternion b, float t) => Quaternion.Slerp(a, b, t);

		[MethodImpl(256)]
		internal static Quaternion FromAngularVelocity(this Vector3 w)
		{
			var mag = w.magnitude;
			if (mag <= 0) return Quaternion.identity;
			var cosHalf = cos(mag * .5f);
			var scale = sin(mag * .5f) / mag;
			return new Quaternion(w.x * scale, w.y * scale, w.z * scale, cosHalf);
		}

		internal static Quaternion Average(this Quaternion reference, Quaternion[] source)
		{
			var inv = Inverse(reference);
			var w = default(Vector3);
			foreach (var q in source) w += (inv * q).ToAngularVelocity();
			return reference * FromAngularVelocity(w / source.Length);
		}
		internal static Quaternion Average(Quaternion[] source)
		{
			var w = default(Vector3);
			foreach (var q in source) w += q.ToAngularVelocity();
			return FromAngularVelocity(w / source.Length);
		}
		internal static Quaternion Average(Quaternion[] source, int iterations)
		{
			var avg = Quaternion.identity;
			for (var i = 0; i < iterations; i++) avg = Average(avg, source);
			return avg;
		}
		#endregion
		#if !UTIL_NO_EDITOR
		internal static float3 ToEulerZXYLocal(this quaternion q)
		{
			var Z = q.Z();
			var yRot = Z.y >= .707f ? atan(Z.x / Z.z) : atan2(Z.x, Z.z);
			q = Mul(YRotation(-yRot), q);
			Z = q.Z();
			var xRot = atan2(-Z.y, Z.z);
			q = Mul(XRotation(-xRot), q);
			var Y = q.Y();
			var zRot = atan2(-Y.x, Y.y);
			return new float3(xRot, yRot, zRot);
		}

		internal static float2 ToEulerXY(this float3 dir)
		{
			//Get heading of Z
			var fwdAngle = atan2(dir.x, dir.z);
			var serZ = math.asin(uMath.ClampMag(dir.y, 1));
			return new float2(-serZ, fwdAngle);
		}
		internal static float3 FromEulerXY(this float2 dir)
		{
			var (sz, cz) = UGen.SinCos(dir.x);
			var (sy, cy) = UGen.SinCos(dir.y);
			return new float3(cz * sy, -sz, cz * cy);
		}

		internal static (quaternion q, float yRot) ExtractRoll(this quaternion q)
		{
			var Z = q.Z();
			var yRot = (float)math.atan2(Z.x, Z.z);
			var serZ = (float)math.asin(-uMath.ClampMag(Z.y, 1));
			var a = Mul(YRotation(yRot), XRotation(serZ));

			q = TDot(a, q);
			var Y = q.Y();
			var zRot = math.atan2(-Y.x, Y.y);
			return (a, zRot);
		}

		internal static float3 ToEulerZXY(this quaternion q) => ((Quaternion)q).ToEulerAngles();
		#endif
		#region Geometric region

		/// <summary>
		/// Higher precision Normalize
		/// </summary>
		[MethodImpl(256)]
		public static float3 normalized(this float3 v) => normalize(v);

		/// <summary>
		/// Higher precision Normalize
		/// </summary>
		[MethodImpl(256)]
		public static float3 normalizedSafe(this float3 v) => normalizesafe(v);

		internal static bool IsCardinalDirection(this Vector3 v)
		{
			var find = 0;
			for (var i = 0; i < 3; i++)
				if (abs(v[i]) > .015625f) find++;
			return find == 1;
		}

		internal static bool IsCardinalDirection(this float3 v)
		{
			var find = 0;
			for (var i = 0; i < 3; i++)
				if (abs(v[i]) > .015625f) find++;
			return find == 1;
		}

		internal static Vector3 RotateExtents(this Quaternion q, Vector3 ext)
		{
			var nExt = q * ext;
			nExt.x = abs(nExt.x);
			nExt.y = abs(nExt.y);
			nExt.z = abs(nExt.z);
			return nExt;
		}

		internal static Vector3 RotateExtents(this Matrix4x4 q, Vector3 ext)
		{
			var nExt = q.MultiplyVector(ext);
			nExt.x = abs(nExt.x);
			nExt.y = abs(nExt.y);
			nExt.z = abs(nExt.z);
			return nExt;
		}

		internal static float3 RotateExtents(this quaternion q, float3 ext)
		{
			var nExt = q.Dot(ext);
			nExt.x = abs(nExt.x);
			nExt.y = abs(nExt.y);
			nExt.z = abs(nExt.z);
			return nExt;
		}

		/// <param name="up">Must be unit vector</param>
		internal static quaternion AlignYAxis(this quaternion q, float3 up)
		{
			var rx = Geometry.GetRotation(q.Y(), up);
			return Mul(rx, q);
		}

		internal static quaternion AlignZAxis(this quaternion q, float3 z)
		{
			var rx = Geometry.GetRotation(q.Z(), z);
			return Mul(rx, q);
		}

		internal static quaternion LookRotationYZ(this float3 Y, float3 Z)
		{
			Z -= Geometry.dot(Z, Y) * Y;
			return Unity.Mathematics.quaternion.LookRotation(Z, Y);
		}

		internal static quaternion LookRotationZY(this float3 Z, float3 Y)
		{
			Y -= Geometry.dot(Y, Z) * Z;
			return Unity.Mathematics.quaternion.LookRotation(Z, Y);
		}

		internal static quaternion LookRotationY(this float3 Y) => Geometry.GetRotation(math.up(), Y);
		#endregion Geometric region


		#region Quaternion rotation dir

		[MethodImpl(256)]
		internal static quaternion Project(this quaternion q, float3 axis)
		{
			var dotOnAxis = Dot(q, axis);
			return Mul(Geometry.GetRotation(axis, dotOnAxis), q);
		}

		[MethodImpl(256)]
		public static float3 Mul(this quaternion a, float3 b) => math.mul(a, b);

		internal static float3 ToAxis(this quaternion q)
		{
			if (abs(q.value.w) > .99975586f) return default;
			var signW = uMath.SignOr1(q.value.w);
			var mul = signW * q.value.w;
			var angle = acos(mul);
			var scale = signW * 2 * angle / sin(angle);
			return new float3(q.value.x * scale, q.value.y * scale, q.value.z * scale);
		}

		[MethodImpl(256)]
		internal static float3 GetRotationAsAxis(this quaternion a, quaternion b) => DotT(a, b).ToAxis();

		/// <summary>
		/// Post rotation
		/// </summary>
		[MethodImpl(256)]
		internal static quaternion AsAxis(this float3 w)
		{
			var mag = Geometry.Length(w);
			if (mag <= 0) return Unity.Mathematics.quaternion.identity;
			var mag_2 = mag * .5f;
			var cos = math.cos(mag_2);
			var scale = math.sin(mag_2) / mag;
			return new quaternion(w.x * scale, w.y * scale, w.z * scale, cos);
		}

		/// <summary> Easier to read than Unity negatives</summary>
		public static string Format(this float3 v, int fraction = 1, int digits = 5)
		{
			var format = $"{digits}:N{fraction}";
			return string.Format("({0," + format + "} {1," + format + "} {2," + format + "})", v.x, v.y, v.z);
		}
		#endregion
		#endregion

		/// <summary> performant -q for Equal testing</summary>
		[MethodImpl(256)]
		public static Quaternion FlipSign(this Quaternion q) => new(-q.x,-q.y,-q.z,-q.w);

		// ----- Unity ----- 

		#region Unity Quaternion

		/// <returns>Unity shorthand for Quaternion.Inverse</returns>
		[MethodImpl(256)]
		public static Quaternion Inverse(this Quaternion q) => Quaternion.Inverse(q);

		[MethodImpl(256)]
		public static quaternion Inverse(this quaternion q) => math.quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);

		[MethodImpl(256)]
		public static float Dot(this Quaternion q, Quaternion b) => b.x * q.x + b.y * q.y + b.z * q.z + b.w * q.w;

		static readonly Quaternion[] cardinalRotations = {
			new(0f              ,0,0,1),
			new(  0f,  sin45, 0f,    sin45),
			new(  0f,  1,     0f,     0f),
			new(  0f, -sin45, 0f,    sin45),
			new(  0f,  0,     sin45, sin45),
			new(  .5f, .5f,   .5f,  .5f),
			new(sin45, sin45,   0f,	 0f),
			new(-.5f,-.5f,    .5f,  .5f),
			new(  0f,  0f,  -sin45, sin45),
			new(-.5f, .5f,   -.5f,  .5f),
			new(-sin45 ,sin45,   0f, 0f),
			new( .5f, -.5f, -.5f,  .5f),
			new(sin45, 0f,    0f,  sin45),
			new(.5f,  .5f,  -.5f,  .5f),
			new(0f,    sin45 ,-sin45,   0f),
			new(.5f,  -.5f,  .5f,  .5f),
			new(1f,  0f,   0f, 0f),
			new(sin45, 0f,  -sin45, 0f),
			new(0f,  0f,  1f, 0f),
			new(sin45, 0f,  sin45, 0f),
			new(-sin45, 0f,   0f, sin45),
			new(-.5f,  .5f,   .5f, .5f),
			new(0f,  sin45,    sin45, 0f),
			new(-.5f, -.5f,  -.5f, .5f)
		};

		public static Vector3[] cardinalDirections = {
			Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back,
		};

		const int cardinalRotationCount = 24;

		public static Quaternion RandomRotation90()
			=> UnpackRotation((byte)UGen.random.NextUInt(24));

		public static Quaternion AlignToCardinal(this Quaternion q)
			=> UnpackRotation(q.PackLossy());

		public static Quaternion RandomRotationY90()
			=> UnpackRotation((byte)UGen.random.NextUInt(4));

		public static Quaternion RandomRotationZ90()
		{
			var q = UnpackRotation((byte)UGen.random.NextUInt(4));
			q.z = q.y;
			q.y = 0;
			return q;
		}

		/// <summary>
		/// Gets only Turn-component from rotation by zeroing X/Z rotations;
		/// </summary>
		public static Quaternion ExtractTurn(this Quaternion q)
		{
			var Z = q.Z();
			var r = atan2(Z.x, Z.z) * 0.5f;
			return new Quaternion(0, math.sin(r), 0, math.cos(r));
		}

		/// <returns>Radians</returns>
		public static float GetPureTurn(this Quaternion q) => math.asin(uMath.ClampMag(q.y, 1))
		                                                      * (q.w >= 0 ? 2 : -2);

		/// <returns>Radians</returns>
		public static float GetPurePitch(this Quaternion q) => math.asin(uMath.ClampMag(q.x, 1))
		                                                       * (q.w >= 0 ? 2 : -2);

		/// <summary>Gets only Turn-component from rotation by zeroing X/Z rotations; then turning into Euler angles;</summary>
		public static float ExtractTurnInDegrees(this Quaternion q)
		{
			var Z = q.Z();
			return atan2(Z.x, Z.z) * Mathf.Rad2Deg;
		}

		public static void SetLookRotation2d(this Transform t, Vector3 dir)
		{
			dir.y = 0;
			if (dir.sqrMagnitude > 0) t.rotation = Quaternion.LookRotation(dir);
		}

		public static Quaternion LookRotation2d(Vector3 dir)
		{
			dir.y = 0;
			if (dir.sqrMagnitude > 0) return Quaternion.LookRotation(dir);
			return Quaternion.identity;
		}

		public static void RotateTowards2d(this Transform t, float lerpFactor, Vector3 dir)
		{
			dir.y = 0;
			var qLook = Quaternion.LookRotation(dir);
			t.rotation = Quaternion.LerpUnclamped(t.rotation, qLook, lerpFactor);
		}

		public static void RotateTowards(this Transform t, float lerpFactor, Quaternion target)
			=> t.rotation = Quaternion.LerpUnclamped(t.rotation, target, lerpFactor);

		public static void LookTowards2d(this Transform t, float lerpFactor, Vector3 at)
		{
			var pos = t.position;
			var dir = new Vector3(at.x - pos.x, 0, at.z - pos.z);
			if (dir.sqrMagnitude > 0)
			{
				var qLook = Quaternion.LookRotation(dir);
				t.rotation = Quaternion.LerpUnclamped(t.rotation, qLook, lerpFactor);
			}
		}

		/// <summary>Shorthand for Transform.LookAt for flat-rotation along Y-axis</summary>
		public static void LookAt2d(this Transform q, Vector3 at)
		{
			var pos = q.position;
			var dir = new Vector3(at.x - pos.x, 0, at.z - pos.z);
			if (dir.sqrMagnitude > 0) q.rotation = Quaternion.LookRotation(dir);
		}

		#region Vector3 = Quat*Vector3

		[MethodImpl(256)] /// <returns> = q * Vector3.forward</returns>
		public static Vector3 Forward(this Quaternion q) => q * new Vector3(0, 0, 1);

		[MethodImpl(256)] /// <returns> = q * Vector3.right</returns>
		public static Vector3 X(this Quaternion q) => q * new Vector3(1, 0, 0);

		[MethodImpl(256)] /// <returns> = q * Vector3.right</returns>
		public static float3 X(this quaternion q) => math.mul(q, math.float3(1, 0, 0));

		[MethodImpl(256)] /// <returns> = q * Vector3.up</returns>
		public static Vector3 Y(this Quaternion q) => q * new Vector3(0, 1, 0);

		[MethodImpl(256)] /// <returns> = q * Vector3.up</returns>
		public static float3 Y(this quaternion q) => math.mul(q, math.float3(0, 1, 0));

		[MethodImpl(256)] /// <returns> = q * Vector3.forward</returns>
		public static Vector3 Z(this Quaternion q) => q * new Vector3(0, 0, 1);

		[MethodImpl(256)] /// <returns> = q * float3(0, 0, 1)</returns>
		public static float3 Z(this quaternion q) => math.mul(q, math.float3(0, 0, 1));

		[MethodImpl(256)] /// <returns> = q * Vector3.up</returns>
		public static Vector3 Up(this Quaternion q) => q * new Vector3(0, 1, 0);

		#endregion

		#region Quaternion = Rotation

		[MethodImpl(256)] /// <returns>quaternion by angle in degree for z-axis</returns>
		public static quaternion ZRotationD(float angle) => ZRotation(angle * Mathf.Deg2Rad);

		[MethodImpl(256)] /// <returns>quaternion by angle in radius for x-axis</returns>
		public static quaternion XRotation(float angle)
		{
			math.sincos(.5f * angle, out var s, out var c);
			return quaternion(s, 0, 0, c);
		}

		[MethodImpl(256)] /// <returns>random quaternion with random on y-axis</returns>
		public static quaternion RandomYRotation() => YRotation(UGen.random.NextFloat(-math.PI, math.PI));

		[MethodImpl(256)] /// <returns>random quaternion with random on z-axis</returns>
		public static quaternion RandomZRotation() => ZRotation(UGen.random.NextFloat(-math.PI, math.PI));

		[MethodImpl(256)] /// <returns>random quaternion with random on x-axis</returns>
		public static quaternion RandomXRotation() => XRotation(UGen.random.NextFloat(-math.PI, math.PI));

		[MethodImpl(256)] /// <returns>quaternion by angle in radius for y-axis</returns>
		public static quaternion YRotation(this float angle)
		{
			math.sincos(.5f * angle, out var s, out var c);
			return quaternion(0, s, 0, c);
		}

		[MethodImpl(256)] /// <returns>quaternion by angle in radius for z-axis</returns>
		public static quaternion ZRotation(this float angle)
		{
			math.sincos(.5f * angle, out var s, out var c);
			return quaternion(0, 0, s, c);
		}

		[MethodImpl(256)] /// <returns>quaternion by angle in degree for y-axis</returns>
		public static quaternion YRotationD(float angle) => YRotation(angle * Mathf.Deg2Rad);

		[MethodImpl(256)] /// <returns>quaternion by angle in degree for x-axis</returns>
		public static quaternion XRotationD(float angle) => XRotation(Mathf.Deg2Rad * angle);

		#endregion

		#region Quaternions

		[MethodImpl(256)]
		public static Quaternion Product(Quaternion a, Quaternion b)
		{
			Quaternion q;
			q.w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z;
			q.x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y;
			q.y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z;
			q.z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x;
			return q;
		}

		/// <summary>
		/// inverse post-follow, inverse application in the right order a^-1*b
		/// </summary>
		[MethodImpl(256)]
		public static Quaternion TDot(this Quaternion a, Quaternion b)
		{
			Quaternion q;
			q.w = a.w * b.w + a.x * b.x + a.y * b.y + a.z * b.z;
			q.x = a.w * b.x - a.x * b.w - a.y * b.z + a.z * b.y;
			q.y = a.w * b.y - a.y * b.w - a.z * b.x + a.x * b.z;
			q.z = a.w * b.z - a.z * b.w - a.x * b.y + a.y * b.x;
			return q;
		}

		/// <remarks> Same as a.Mul(b.Inverse_Approximately()) </remarks>
		[MethodImpl(256)]
		public static Quaternion DotT(Quaternion a, Quaternion b)
		{
			Quaternion q;
			b.x = -b.x;
			b.y = -b.y;
			b.z = -b.z;
			q.w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z;
			q.x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y;
			q.y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z;
			q.z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x;
			return q;
		}

		[MethodImpl(256)]
		public static Quaternion RotatedLY(this Quaternion a, float angle)
		{
			angle *= 0.5f;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion q;
			q.w = a.w * c - a.y * s;
			q.x = a.x * c - a.z * s;
			q.y = a.w * s + a.y * c;
			q.z = a.z * c + a.x * s;
			return q;
		}

		[MethodImpl(256)]
		public static Quaternion RotatedLY(this Quaternion a, double angle)
		{
			angle *= 0.5d;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion q;
			q.w = (float)(a.w * c - a.y * s);
			q.x = (float)(a.x * c - a.z * s);
			q.y = (float)(a.w * s + a.y * c);
			q.z = (float)(a.z * c + a.x * s);
			return q;
		}

		[MethodImpl(256)]
		public static quaternion RotatedLY(this quaternion a, double angle)
		{
			angle *= 0.5d;
			var c = math.cos(angle);
			var s = math.sin(angle);
			quaternion q = default;
			q.value.w = (float)(a.value.w * c - a.value.y * s);
			q.value.x = (float)(a.value.x * c - a.value.z * s);
			q.value.y = (float)(a.value.w * s + a.value.y * c);
			q.value.z = (float)(a.value.z * c + a.value.x * s);
			return q;
		}

		[MethodImpl(256)]
		public static Quaternion RotatedLX(this Quaternion a, float angle)
		{
			angle *= 0.5f;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion r;
			r.w = a.w * c - a.x * s;
			r.x = a.x * c + a.w * s;
			r.y = a.y * c + a.z * s;
			r.z = a.z * c - a.y * s;
			return r;
		}
		[MethodImpl(256)]
		public static quaternion RotatedLX(this quaternion _a, float angle)
		{
			var a = _a.value;
			angle *= 0.5f;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion r;
			r.w = a.w * c - a.x * s;
			r.x = a.x * c + a.w * s;
			r.y = a.y * c + a.z * s;
			r.z = a.z * c - a.y * s;
			return r;
		}

		[MethodImpl(256)]
		public static Quaternion RotatedLZ(this Quaternion a, float angle)
		{
			angle *= 0.5f;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion r;
			r.w = a.w * c - a.z * s;
			r.z = a.z * c + a.w * s;
			r.x = a.x * c + a.y * s;
			r.y = a.y * c - a.x * s;
			return r;
		}

		public static void RotateLX(ref Quaternion a, float angle)
		{
			angle *= 0.5f;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion r;
			r.w = a.w * c - a.x * s;
			r.x = a.x * c + a.w * s;
			r.y = a.y * c + a.z * s;
			r.z = a.z * c - a.y * s;
			a = r;
		}

		[MethodImpl(256)]
		public static void RotateLZ(ref Quaternion a, float angle)
		{
			angle *= 0.5f;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion r;
			r.w = a.w * c - a.z * s;
			r.z = a.z * c + a.w * s;
			r.x = a.x * c + a.y * s;
			r.y = a.y * c - a.x * s;
			a = r;
		}

		[MethodImpl(256)]
		public static void RotateLX(ref quaternion a, float angle) => a = a.Mul(Unity.Mathematics.quaternion.RotateX(angle));

		[MethodImpl(256)]
		public static void RotateLZ(ref quaternion a, float angle) => a = a.Mul(Unity.Mathematics.quaternion.RotateZ(angle));

		[MethodImpl(256)]
		public static void RotateLY(ref Quaternion a, float angle)
		{
			angle *= 0.5f;
			var c = math.cos(angle);
			var s = math.sin(angle);
			Quaternion r;
			r.w = a.w * c - a.y * s;
			r.x = a.x * c - a.z * s;
			r.y = a.w * s + a.y * c;
			r.z = a.z * c + a.x * s;
			a = r;
		}

		[MethodImpl(256)]
		public static void RotateLY(ref quaternion a, float angle) => a = a.Mul(Unity.Mathematics.quaternion.RotateY(angle));

		#endregion

		/// <summary>
		/// Faster alternative to Unity's vector3 * quaternion
		/// </summary>
		public static Vector3 Dot(this Quaternion rotation, Vector3 value)
		{
			var X = rotation.x + rotation.x;
			var Y = rotation.y + rotation.y;
			var Z = rotation.z + rotation.z;
			var wx = rotation.w * X;
			var wy = rotation.w * Y;
			var wz = rotation.w * Z;
			var xx = rotation.x * X;
			var xy = rotation.x * Y;
			var xz = rotation.x * Z;
			var yy = rotation.y * Y;
			var yz = rotation.y * Z;
			var zz = rotation.z * Z;
			return new Vector3(value.x * (1.0f - yy - zz) + value.y * (xy - wz) + value.z * (xz + wy),
				value.x * (xy + wz) + value.y * (1.0f - xx - zz) + value.z * (yz - wx),
				value.x * (xz - wy) + value.y * (yz + wx) + value.z * (1.0f - xx - yy));
		}

		/// <summary>
		/// x * -q; q * x.reversed -- careful to use this with vector on left side not right side of *
		/// </summary>
		public static Vector3 TDot(this Quaternion rotation, Vector3 value)
		{
			var X = rotation.x + rotation.x;
			var Y = rotation.y + rotation.y;
			var Z = rotation.z + rotation.z;
			var wx = -rotation.w * X;
			var wy = -rotation.w * Y;
			var wz = -rotation.w * Z;
			var xx = rotation.x * X;
			var xy = rotation.x * Y;
			var xz = rotation.x * Z;
			var yy = rotation.y * Y;
			var yz = rotation.y * Z;
			var zz = rotation.z * Z;
			return new Vector3(value.x * (1.0f - yy - zz) + value.y * (xy - wz) + value.z * (xz + wy),
				value.x * (xy + wz) + value.y * (1.0f - xx - zz) + value.z * (yz - wx),
				value.x * (xz - wy) + value.y * (yz + wx) + value.z * (1.0f - xx - yy));
		}

		[MethodImpl(256)]
		public static quaternion Cast(this Quaternion q) => quaternion(q.x, q.y, q.z, q.w);


		#region math.quaternion

		/// <param name="z">Recommended must be unit vector</param>
		/// <returns>rotation towards z-axis with ambiguous x/y plane rotations, use LookRotationWithRandomRoll for better random</returns>
		public static quaternion LookRotationYUp(this float3 z) => Unity.Mathematics.quaternion.LookRotationSafe(z, math.up());

		#endregion

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static Quaternion UnpackRotation(byte rotation) => cardinalRotations[rotation];

		internal static byte Pack(this Quaternion q)
		{
			var rotations = cardinalRotations;
			for (int i = 0; i < cardinalRotationCount; i++)
			{
				var dot = Dot(q, rotations[i]);
				if (dot >= .9375f || dot <= -.9375f) return (byte)i;
			}

			return 0;
		}

		internal static byte PackLossy(this Quaternion q)
		{
			var rotations = cardinalRotations;
			byte idx = 0;
			var max = 0f;
			for (int i = 0; i < cardinalRotationCount; i++)
			{
				var dot = math.abs(Dot(q, rotations[i]));
				if (dot > max)
				{
					max = dot;
					idx = (byte)i;
				}
			}

			return idx;
		}
		#endregion
	}
}
