/// <summary>
/// Defines overmap node types and their subtypes. Each enum starts with None at zero, and
/// OvermapHomeBaseType.HomeBase is an alias of PersonalHomeBase.
/// </summary>
public enum OvermapHomeBaseType
{
	None,
	PersonalHomeBase,
	VisitorHomeBase,
	FriendHomeBase,
	HomeBase = PersonalHomeBase
}

public enum OvermapGameModeType
{
	None,
	Battle,
	Playground,
	Race,
	QuickPlay,
}

public enum OvermapOutpostType
{
	None,
	PVP_1,
	Commons,
	Discovery,
	Movement,
	Build,
	Selfie,
	Toybox,
	PVP_0,
	PVP_2,
	Christmas_2021,
	Christmas_2022
}

public enum OvermapMiscType
{
	None,
	Background,
	Overlay
}

public enum OvermapNodeType
{
	None,
	HomeBase,
	GameMode,
	Commons
}
