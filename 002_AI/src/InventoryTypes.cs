/// <summary>
/// Defines inventory slot, type and currency enums, several with aliases.
/// InventorySlotColorType.None equals Basic (1), InventoryType.UpdateAll equals None (0),
/// InventoryGadgetsType.All equals Count (1), and InventoryCurrencyType.All equals Count.
/// </summary>
public enum InventorySlotShapeType
{
	NoSkew,
	SkewRight,
	SkewUp,
	SkewDown,
	SkewLeft
}

public enum InventorySlotColorType
{
	Basic = 1,
	Common,
	Uncommon,
	Rare,
	Epic,
	None = Basic,
}

public enum InventoryType
{
	None,
	Gadgets,
	Gizmos,
	GizmoBlocks,
	Currency,
	GizmoStatsBlocks,

	UpdateAll = None
}
public enum InventoryGadgetsType
{
	None,
	Count,
	All = Count
}

public enum InventoryCurrencyType
{
	None,
	Common,
	Uncommon,
	Rare,
	Basic,
	Golden,
	ForceFactorCommon,
	ForceFactorUncommon,
	FindersFallsCommon,
	FindersFallsUncommon,
	FindersFallsRare,
	GoldenShards,
	Crystals,
	Credits,
	
	Count,
	All = Count,
	Credit = Credits, Crystal = Crystals
}
