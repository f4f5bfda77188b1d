internal enum StartupAdminAction
{
	// admin action: pushLogOnError
    pushLogOnError,
    // admin action: gizmosInfiniteGas
    gizmosInfiniteGas,
    // admin action: gizmosInvulternable
    gizmosInvulnerable,
    // admin ation: gizmosSkipDeployCharge
    gizmosSkipDeployCharge,
    // admin action: gadgetBottomlessClip
    gadgetsBottomlessClip,
    // admin action: gadgetsUnlockAll
    gadgetsUnlockAll,
	// admin action: pinFramesPerSecondTracker
	pinFramesPerSecondTracker,
	// admin action: profileToRaw
	profileToRaw,
}
