/// <summary>
/// Art shown on the loading screen
/// </summary>
internal enum LoadingScreenArtType
{
	Default,
	ChangingState,
	Homebase,
	Commons,
	Outpost,
	Overmap,
	Avatar,
	Battle,
	Playground,
	Build,
	BuildGizmo,
	Race,
	FindersFalls,
	BackyardBrawl,
	GizmoSpeedway
}
