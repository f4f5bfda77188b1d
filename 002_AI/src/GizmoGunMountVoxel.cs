/// <summary>
/// Adds nothing to VoxelData, so it differs from other voxels only by type.
/// </summary>
public class GizmoGunMountVoxel : VoxelData
{
}
