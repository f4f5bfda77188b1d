/*
 * Voxel holding a serialized engine tier, exposed as the enum's integer value.
 */
using UnityEngine;

public class GizmoEngineVoxel : VoxelData
{
	public enum EngineLevel
	{
		DefaultDontUseThis, // Leave this first, zero based
		Tier1,
		Tier2,
		Tier3
	}

	public int EngineTier => (int)engineTier;

	[SerializeField]
	private EngineLevel engineTier = EngineLevel.Tier1;
}
