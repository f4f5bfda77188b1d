/*
 * Extension helpers that read voxel facts from a VoxelType or a GameObject: a description, whether
 * a type is a moving platform, and the attached VoxelData or type, with null fallbacks.
 */
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class VoxelExtentions
{
	/// <summary>The block's metadata description, or its name when it has no metadata.</summary>
	public static string GetDescription(this VoxelType type) => VoxelMetadata.GetMeta(type)?.description ?? type.ToString();

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsMovingPlatform(this VoxelType nvt)
	{
		// Three platform types count: moving, rotating and sticky moving.
		switch (nvt)
		{
			case VoxelType.movingPlatform:
			case VoxelType.rotatingPlatform:
			case VoxelType.stickyMovingPlatform:
				return true;
			default:
				return false;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static VoxelType GetVoxelType(this GameObject go)
	{
		// Yields VoxelType.invalid when the object is null or has no VoxelData.
		var vox = go.GetVoxelData();
		if (!UGen.IsNull(vox))
		{
			return vox.voxelType;
		}
		else
		{
			return VoxelType.invalid;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static VoxelData GetVoxelData(this GameObject go)
	{
		if (go == null)
		{
			return null;
		}
		var voxelData = go.GetComponent<VoxelData>();
		if (voxelData == null)
		{
			return null;
		}

		return voxelData;
	}
}
