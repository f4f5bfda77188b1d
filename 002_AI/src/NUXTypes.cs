internal enum NUXState
{
	Passive,
	Active,
	NeverStarted,
	NotYetIdentified,
	Off
}

/// <summary>
/// A NUX target is generally tred to a specific part of the game UI
/// </summary>
internal enum NUXTarget
{
	GizmoTestDriveAssociation = 0,
	GizmoBuildAssociation,
	QuickPalleteAssociation,
	ClosePalleteAssociation,
	VoxelPlacementAssociation,
	VoxelRotationUIAssociation,
	VoxelRotationAssociation,
	BuildPreviewAssociation,
	BuildSaveAssociation,
	PlayAssociation,
	BackyardBrawlUnlockAssocation,
	BackyardBrawlAssociation,
	PlayAssociation2,
	CommonsUnlocked,
	CommonsAssociation,
	MovementAssociation,
	ExploreAssociation,
	TokenAssociation,
    WelcomeAssociation,
	ExitTestDriveAssociation,
	/// <summary>
	/// Count is the number of targets; None comes after Count and is outside the counted range.
	/// </summary>
	Count,
	None
}
