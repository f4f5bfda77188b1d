/// <summary>
/// Types of avatar role play sets.
/// </summary>
public enum RoleplaySetType
{
	None,
	Pirate,
	Scientist,
	PunkRocker,
	Ninja,
	Bee,
	BeeKeeper
}
