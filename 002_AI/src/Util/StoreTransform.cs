using UnityEngine;

#if UNITY_EDITOR
using Debug = UnityEngine.Debug;
#endif

namespace Util
{
	[System.Serializable]
	public struct StoreVec3
	{
		public float  x, y, z;
		public void FromVector3(Vector3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}
		public Vector3 ToVector3() { return new Vector3(x, y, z); }
		public bool Equals(Vector3 v) { return x == v.x && y == v.y && z == v.z; }
	}

	[System.Serializable]
	public struct StoreQuaternion
	{
		public float x, y, z, w;
		public void FromQuaternion(Quaternion q)
		{
			x = q.x; y = q.y; z = q.z; w = q.w;
		}
		public Quaternion ToQuaternion() { return new Quaternion(x, y, z, w); }
		public bool Equals(Quaternion q) { return x == q.x && y == q.y && z == q.z && w == q.w; }
	}

	[System.Serializable]
	public class StoreTransform
	{
		public StoreVec3  position;
		public StoreQuaternion  rotation;
		public StoreVec3  scale;

		public StoreTransform()
		{
		}

		public StoreTransform(Vector3 p_position, Quaternion p_rotation, Vector3 p_localScale)
		{
			position.FromVector3(p_position);
			rotation.FromQuaternion(p_rotation);
			scale.FromVector3(p_localScale);
		}

		public bool EqualsLocal(Transform transform)
		{
			return position.Equals(transform.localPosition) &&
			       rotation.Equals(transform.localRotation) &&
                   scale.Equals(transform.localScale);
		}

		public bool EqualsWorld(Transform transform)
		{
			return position.Equals(transform.position) &&
			       rotation.Equals(transform.rotation) &&
			       scale.Equals(transform.localScale);
		}
	}

	public static class TransformSerializationExtension
	{
		public static StoreTransform SaveLocal(this Transform aTransform)
		{
			return new StoreTransform(aTransform.localPosition, aTransform.localRotation, aTransform.localScale);
		}

		public static StoreTransform SaveWorld(this Transform aTransform)
		{
			return new StoreTransform(aTransform.position, aTransform.rotation, aTransform.localScale);
		}

		public static void LoadLocal(this Transform aTransform, StoreTransform aData)
		{
			aTransform.localPosition = aData.position.ToVector3();
			aTransform.localRotation = aData.rotation.ToQuaternion();
			aTransform.localScale = aData.scale.ToVector3();
		}

		public static void LoadWorld(this Transform aTransform, StoreTransform aData)
		{
			aTransform.position = aData.position.ToVector3();
			aTransform.rotation = aData.rotation.ToQuaternion();
			aTransform.localScale = aData.scale.ToVector3();
		}
	}
	
	public static class TransformUtil
	{
		public static void CopyWorld(Transform source, Transform destination)
		{
			destination.position = source.position;
			destination.rotation = source.rotation;
		}
		public static void CopyLocal(Transform source, Transform destination)
		{
			destination.localPosition = source.localPosition;
			destination.localRotation = source.localRotation;
			destination.localScale    = source.localScale;
		}
	}
}
