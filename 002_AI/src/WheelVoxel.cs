/*
 * Wheel voxel: front when its local z is positive, sticky when its type is stickyWheel.
 */
using UnityEngine;

public class WheelVoxel : VoxelData
{
	internal bool isFrontWheel => transform.localPosition.z > 0;
	internal bool isSticky => voxelType == VoxelType.stickyWheel;
}
