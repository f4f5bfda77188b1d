/*
 * A voxel block type that adds nothing to the VoxelData base behavior.
 */
using UnityEngine;

public class RubberVoxelData : VoxelData
{
}
