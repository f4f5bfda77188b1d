/*
 * Voxel holding a serialized fuel tank tier, exposed as the enum's integer value.
 */
using UnityEngine;

public class GizmoFuelTankVoxel : VoxelData
{
	public enum FuelTankLevel
	{
		DefaultDontUseThis, // Leave this first, zero based
		Tier1,
		Tier2,
		Tier3
	}

	public int FuelTier => (int)fuelTier;

	[SerializeField]
	private FuelTankLevel fuelTier = FuelTankLevel.Tier1;
}
