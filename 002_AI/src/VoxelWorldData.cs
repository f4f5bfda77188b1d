/*
 * Pairs a voxel type with a world position and rotation as a plain value struct.
 */
#undef MAX_ENTITIES_1k
#undef MAX_ENTITIES_2k
#undef MAX_ENTITIES_16k

using UnityEngine;

public struct VoxelWorldData
{
	public VoxelType voxelType;
	public Vector3 position;
	public Quaternion rotation;

};
