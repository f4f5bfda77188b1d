/// <summary>
/// Voxel Category used to determine voxel abilities
/// </summary>
public enum VoxelCategories
{
	None,
	FuelTank,
	Engine,
	Wheel,
	Propeller,
	SteeringWheel,
	Wing,
	Balloon,
	Level1,
	Level2,
	Level3,
	Level4,
	Level5,
	Vanity,
	/// <summary>
	/// Invalid aliases Count.
	/// </summary>
	Count,
	Invalid = Count
}
