/*
 * Linear searches over a voxel list for the first block whose voxel type, or exact runtime type,
 * matches any of the given values; a null list or no match returns null. List order decides which
 * block wins.
 */
using System;
using System.Collections.Generic;
using EvviNex;

namespace u
{
    internal static class GizmoUtils
    {
        internal static VoxelData GetGizmoBlockOfType(IReadOnlyList<VoxelData> voxels, params VoxelType[] voxelTypes)
        {
            if (voxels != null)
            {
                for (int i = 0; i < voxels.Count; i++)
                {
                    var voxel = voxels[i];
                    for (int j = 0; j < voxelTypes.Length; j++)
                    {
                        if (voxel.voxelType == voxelTypes[j])
                        {
                            return voxel;
                        }
                    }
                }
            }

            return null;
        }

        internal static VoxelData GetGizmoBlockOfType(IReadOnlyList<VoxelData> voxels, params Type[] voxelTypes)
        {
            if (voxels != null)
            {
                for (int i = 0; i < voxels.Count; i++)
                {
                    var voxel = voxels[i];
                    for (int j = 0; j < voxelTypes.Length; j++)
                    {
                        // Exact type equality: a SteeringWheel is not matched by
                        // typeof(GizmoSeat).
                        if (voxel.GetType() == voxelTypes[j])
                        {
                            return voxel;
                        }
                    }
                }
            }

            return null;
        }
    }
}
