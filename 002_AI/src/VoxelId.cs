/*
 * Packs and reads 64-bit voxel ids: the upper 32 bits are a header naming the source, the lower 32
 * the id within it. uint.MaxValue marks a Photon view, uint.MaxValue - 1 a demo gizmo, 0 a level
 * voxel, any other header a gizmo voxel.
 */
using Photon.Pun;
using UnityEngine;

public static class VoxelId
{
	// view.viewId  and levelVoxelData.compIdInLevel
	// Photon uses -1 for the node that is serializing on photonnetwork.masterclient
	// Voxelmanager uses -1 for the node that doesn't have it set yet

	internal const uint photonViewIdHeader = uint.MaxValue;
	internal const uint demoGizmoIdHeader = uint.MaxValue - 1;
	internal const uint levelIdHeader = 0;

	internal static uint GetHeader(long id)
	{
		// Casting to ulong makes the shift logical, so negative ids still yield headers up to
		// uint.MaxValue.
		return (uint)((ulong)id >> 32);
	}
	internal static int GetId(long id)
	{
		return (int)(uint)id;
	}

	internal static bool IsPhotonView(long id)
	{
		return GetHeader(id) == photonViewIdHeader;
	}
	internal static bool IsLevelVoxel(long id)
	{
		return GetHeader(id) == levelIdHeader;
	}

	internal static bool IsDemoGizmo(long id)
	{
		return GetHeader(id) == demoGizmoIdHeader;
	}

	internal static bool IsGizmoVoxel(long id)
	{
		return !IsPhotonView(id) && !IsLevelVoxel(id);
	}

	internal static long SetHeaderAndId(uint header, uint id)
	{
		// Header 0 with id 7 gives 7; the Photon header with view 1001 gives -4294966295, whose
		// upper bits read back as uint.MaxValue.
		return ((long)header << 32) + id;
	}

	internal static long Get(PhotonView view)
	{
		return SetHeaderAndId(photonViewIdHeader, (uint)view.ViewID);
	}

	internal static GameObject Get(long id)
	{
		// Zero returns null before any lookup.
		if(id == 0)
		{
			return null;
		}
		if (IsPhotonView(id))
		{
			var photonView = PhotonView.Find(GetId(id));
			if (photonView)
			{
				return photonView.gameObject;
			}
			return null;
		}
		else
		{
			var voxel = DestructionGameStateManager.GetVoxelData(id);
			return voxel ? voxel.gameObject : null;
		}
	}
}
