/*
 * Converts a unit quaternion into a 3×3 rotation matrix. The matrix is written column by column
 * into a caller-owned buffer of at least nine floats, and the same pointer is returned.
 */
using UnityEngine;

public static class OverlapBox2
{
	private const int maxColliders = 128;

	/// <summary>
	/// Example: the identity quaternion (0,0,0,1) yields 1,0,0, 0,1,0, 0,0,1; a non-unit quaternion
	/// gives a matrix that is not a pure rotation.
	/// </summary>
	private static unsafe float* QuaternionToFloatArray(Quaternion aQuat, float* aFlatMatrix3x3)
	{
		*aFlatMatrix3x3 = 1f - 2f * aQuat.y * aQuat.y - 2f * aQuat.z * aQuat.z;
		aFlatMatrix3x3[1] = 2f * aQuat.x * aQuat.y + 2f * aQuat.w * aQuat.z;
		aFlatMatrix3x3[2] = 2f * aQuat.x * aQuat.z - 2f * aQuat.w * aQuat.y;
		aFlatMatrix3x3[3] = 2f * aQuat.x * aQuat.y - 2f * aQuat.w * aQuat.z;
		aFlatMatrix3x3[4] = 1f - 2f * aQuat.x * aQuat.x - 2f * aQuat.z * aQuat.z;
		aFlatMatrix3x3[5] = 2f * aQuat.y * aQuat.z + 2f * aQuat.w * aQuat.x;
		aFlatMatrix3x3[6] = 2f * aQuat.x * aQuat.z + 2f * aQuat.w * aQuat.y;
		aFlatMatrix3x3[7] = 2f * aQuat.y * aQuat.z - 2f * aQuat.w * aQuat.x;
		aFlatMatrix3x3[8] = 1f - 2f * aQuat.x * aQuat.x - 2f * aQuat.y * aQuat.y;
		return aFlatMatrix3x3;
	}
}
