/*
 * Maps between world positions and a lattice of 2 m voxels, and holds the grid's extents. The
 * extents live in mutable static fields. SetupGrid resets them for the current mode and level
 * metadata, converts them to meters and rebuilds the physics broadphase regions. The build,
 * collision and camera bounds are rebuilt from those fields on every access, so they follow the
 * last SetupGrid call. Voxel coordinates are biased short triples, and the snapping helpers round
 * positions onto the voxel or half-voxel lattice.
 */
using UnityEngine;
using Unity.Mathematics;

public static class Grid
{

	public const int voxelSizeInt = 2;
	public const int voxelSizeShift = 1;
	public const float voxelSize = voxelSizeInt;
	public const float halfVoxelSize = voxelSize / 2;

	public static Vector3 voxelSize3D = new Vector3(voxelSize, voxelSize, voxelSize);

	const float collisionExtraSpace = voxelSize * 16; // added to make buggy crates stop bursting through walls
	const float collisionExtraSpaceY = voxelSize * 16; // cant go much higher than this - any crates above this height will be culled
	const float collisionExtraSpaceGizmo = voxelSize * 64; // so gizmos collide with constrainbounds

	const short toVoxelCBiasXZ = 2048; // so values dont go negative
	/// <summary>
	/// This is one less than the forward bias, so a voxel maps back to its centre: world x 0 or 1
	/// gives (0 + 2048) &gt;&gt; 1 = 1024, and 1024 * 2 - 2047 = 1.
	/// </summary>
	const short fromVoxelCBiasXZ = toVoxelCBiasXZ - 1;
	const short fromVoxelCBiasY = 1; // because ground voxels are 2m

	internal const float gridSpanDefault = 50;
	internal const float gridSpanPersonalDaldatec = 22;
	internal const float gridSpanGizmo = 5; // for gizmo scenes to save memory

	internal const float gridSpanBuildOutpost = 40;

	internal const float defaultVoxelOrigin = 1; // so ground level is 1/2 a voxel above origin
	internal const float gizmoVoxelOrigin = 0; // so ground level is at origin

	internal const float defaultHeightInVoxels = 50;

	public static u.int3s ToVoxelC(u.int3s c)
	{
		// Y has no bias and >> rounds negative values down, so y = 3 gives voxel 1 and y = -1
		// gives voxel -1. FromVoxelC then returns 2k + 1, the middle of the slab [2k, 2k + 2).
		return new u.int3s((short)((c.x + toVoxelCBiasXZ) >> voxelSizeShift), (short)(c.y >> voxelSizeShift), (short)((c.z + toVoxelCBiasXZ) >> voxelSizeShift));
	}


	public static Vector3 FromVoxelC(u.int3s c)
	{
		return new(c.x * voxelSizeInt - fromVoxelCBiasXZ, c.y * voxelSizeInt + fromVoxelCBiasY, c.z * voxelSizeInt - fromVoxelCBiasXZ);
	}

	public static Vector3 RoundToMultipleOf64(Vector3 c) => new(RoundToMultipleOf64(c.x), RoundToMultipleOf64(c.y), RoundToMultipleOf64(c.z));

	/// <summary>
	/// Snaps to steps of 1/64: 0.3 gives round(19.2) = 19, and 19 / 64 = 0.296875.
	/// </summary>
	public static float RoundToMultipleOf64(float c) => math.round(c * 64) / 64.0f;


	// for build containment
	public static Bounds buildBounds => new(new Vector3(0, gridHeightInMeters * 0.5f, 0), new Vector3((gridSpanInMetersX - 0.125f), (gridHeightInMeters - 0.125f), (gridSpanInMetersZ - 0.125f)));
	/// <summary>
	/// Bounds size is the full width, so the default 100 m span with extraSpace 32 runs from -66 to
	/// 66 on X and Z. On Y the box is centred at half height, and the extra 32 adds 16 m below zero
	/// and 16 m above the top.
	/// </summary>
	public static Bounds GetCollisionBounds(float extraSpace = 0) => new(new Vector3(0, gridHeightInMeters * 0.5f, 0), new Vector3(gridSpanInMetersX + extraSpace, gridHeightInMeters + collisionExtraSpaceY, gridSpanInMetersZ + extraSpace));

	// for camera containment
	public static Bounds cameraBounds => new(new Vector3(0, gridHeightInMeters*0.75f, 0), new Vector3(gridSpanInMetersX * 2f, gridHeightInMeters*1.5f, gridSpanInMetersZ * 2f));

	public static float gridSpanInVoxelsX = gridSpanDefault, gridSpanInVoxelsZ = gridSpanDefault;
	public static float gridHeightInVoxels = defaultHeightInVoxels;
	public static float gridSpanInMetersX = gridSpanInVoxelsX * voxelSize, gridSpanInMetersZ = gridSpanInVoxelsZ * voxelSize, gridHeightInMeters = gridHeightInVoxels * voxelSize;
	public static float voxelOrigin = defaultVoxelOrigin;

	/// <summary>
	/// The mode is chosen in order: gizmo, then personal, then build outpost, then default.
	/// Positive meta sizes in meters then override it after conversion to voxels (spanX 70 gives 35
	/// voxels), while zero or negative fields keep the mode value.
	/// </summary>
	internal static void SetupGrid(u.UGWMeta meta)
	{
		bool isPQ = NetworkManager.isPersonalDaldatec;

		if (SaveLoadManager.isLevelGizmo)
		{
			gridSpanInVoxelsX = 5;
			gridSpanInVoxelsZ= 5;
			gridHeightInVoxels = 5;
			voxelOrigin = gizmoVoxelOrigin;
		}
		else if (isPQ)
		{
			gridSpanInVoxelsX = gridSpanInVoxelsZ = gridSpanPersonalDaldatec;
			gridHeightInVoxels = defaultHeightInVoxels;
			voxelOrigin = defaultVoxelOrigin;
		}
		else if (GameStateManager.IsBuildOutpost)
		{
			gridSpanInVoxelsX = gridSpanInVoxelsZ = gridSpanBuildOutpost;
			gridHeightInVoxels = defaultHeightInVoxels;
			voxelOrigin = defaultVoxelOrigin;
		}
		else
		{
			gridSpanInVoxelsX = gridSpanInVoxelsZ = gridSpanDefault;
			gridHeightInVoxels = defaultHeightInVoxels;
			voxelOrigin = defaultVoxelOrigin;
		}

		if (meta != null && !meta.IsDefault())
		{
			if (meta.spanX > 0)
			{
				gridSpanInVoxelsX = u.FloatN.Round(meta.spanX / voxelSize);
			}

			if (meta.spanZ > 0)
			{
				gridSpanInVoxelsZ = u.FloatN.Round(meta.spanZ / voxelSize);
			}

			if (meta.height > 0)
			{
				gridHeightInVoxels = u.FloatN.Round(meta.height / voxelSize);
			}
		}

		// The meter extents must be recomputed after the overrides, because every bounds property
		// reads them.
		gridSpanInMetersX = gridSpanInVoxelsX * voxelSize;
		gridSpanInMetersZ = gridSpanInVoxelsZ * voxelSize;
		gridHeightInMeters = gridHeightInVoxels * voxelSize;

		Physics.RebuildBroadphaseRegions(GetCollisionBounds(SaveLoadManager.isLevelGizmo ? collisionExtraSpaceGizmo : collisionExtraSpace), 8);

	}



	public static Vector3 ConstrainToCameraBounds(Vector3 c)
	{
		var b = cameraBounds;
		return Vector3.Min(Vector3.Max(b.min, c), b.max);
	}

	internal static Vector3 ConstrainToBuildBounds(Vector3 c)
	{
		var b = buildBounds;
		return Vector3.Min(Vector3.Max(b.min, c), b.max);
	}


	public static bool IsInBuildBounds(Vector3 point) => buildBounds.Contains(point);


	public static bool IsInBuildBounds(Bounds bounds)
	{
		var boundsBuild = buildBounds;

		var from = boundsBuild.min;
		var to = boundsBuild.max;

		var boundsFrom = bounds.min;
		var boundsTo = bounds.max;

		// Each face of the tested box may sit up to 0.125 m past the build box, which is itself
		// shrunk 0.0625 m per side from the grid edges.
		return from.x < boundsFrom.x + 0.125f && from.y < boundsFrom.y + 0.125f && from.z < boundsFrom.z + 0.125f && to.x > boundsTo.x - 0.125f && to.y > boundsTo.y - 0.125f && to.z > boundsTo.z - 0.125f;
	}



	public static bool IsInCameraBounds(Vector3 point) => cameraBounds.Contains(point);


	/// <summary>
	/// X and Z snap to voxelOrigin plus multiples of 2, while Y always snaps to 1 plus multiples of
	/// 2. With origin 1, x = 4.2 gives round(1.6) = 2, and 2 * 2 + 1 = 5.
	/// </summary>
	public static Vector3 GetWorldPosAlignedToGrid(Vector3 pos) => new()
	{
		x = Mathf.Round((pos.x - voxelOrigin) / voxelSize) * voxelSize + voxelOrigin,
		y = Mathf.Round((pos.y - 1) / voxelSize) * voxelSize + 1,
		z = Mathf.Round((pos.z - voxelOrigin) / voxelSize) * voxelSize + voxelOrigin
	};

	public static Vector3 GetWorldPosAlignedToHalfGrid(Vector3 pos) => new()
	{
		x = Mathf.Round((pos.x - voxelOrigin) / halfVoxelSize) * halfVoxelSize + voxelOrigin,
		y = Mathf.Round((pos.y - 1) / halfVoxelSize) * halfVoxelSize + 1,
		z = Mathf.Round((pos.z - voxelOrigin) / halfVoxelSize) * halfVoxelSize + voxelOrigin
	};

}
