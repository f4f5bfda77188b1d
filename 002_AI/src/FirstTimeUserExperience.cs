/*
 * Tracks a new user's progress through onboarding steps stored on the logged-in user's meta
 * record, and marks the kiosk for the current step. CurrentFTUEIndicator derives the current step
 * from the meta completion flags and the bronze token count. NextFTUE uses that step to place a
 * notification in the pre-lobby, and also applies a one-time camera sensitivity reset. The
 * Complete methods set a flag on the meta through CompleteNUE and then call UpdateUserMeta on the
 * LoginManager instance.
 */
using UnityEngine;

public static class FirstTimeUserExperience
{
    /// <summary>
    /// The step is Finished once the vending-machine flag is set, VendingMachine once quickmatch is
    /// done and at least one bronze token is held, and Quickmatch otherwise; for example,
    /// quickmatch done with 0 bronze tokens still yields Quickmatch.
    /// </summary>
    public static FTUE CurrentFTUEIndicator()
    {
        UserRecord user = LoginManager.user;
        int bronzeTokens = TokenRecord.CountFromType(TokenRecord.Type.bronze);
        if (user.meta.VendingMachineNewUserExperienceCompleted())
        {
            return FTUE.Finished;
        }
        if (user.meta.QuickmatchNewUserExperienceCompleted() && bronzeTokens > 0)
        {
            return FTUE.VendingMachine;
        }
        return FTUE.Quickmatch;
    }

    public static void NextFTUE()
    {
        // Existing notifications are cleaned up before any new FTUE notification is added, and
        // even outside the pre-lobby, where none is added.
        SingleMonoBehaviour<NotificationManager>.instance?.Cleanup();
        if (NetworkManager.isPreLobby)
        {
            // Each case marks a different kiosk voxel type with its own vertical offset; Finished
            // adds nothing.
            switch (CurrentFTUEIndicator())
            {
                case FTUE.Quickmatch:
                    SingleMonoBehaviour<NotificationManager>.instance?.AddNotification(NotificationType.FTUE, VoxelType.quickMatchKiosk, new Vector3(0f, 5f, 0f));
                    break;
                case FTUE.Tinkering:
                    SingleMonoBehaviour<NotificationManager>.instance?.AddNotification(NotificationType.FTUE, VoxelType.tinkeringKiosk, new Vector3(0f, 1f, 0f));
                    break;
                case FTUE.VendingMachine:
                    SingleMonoBehaviour<NotificationManager>.instance?.AddNotification(NotificationType.FTUE, VoxelType.tokenKiosk, new Vector3(0f, 2f, 0f));
                    break;
            }
        }
        // resetSensitivity works as a one-time flag: the first call sets both camera axes to 3 and
        // raises it, so later calls leave the player's sensitivity alone.
        if (!SettingsManager.resetSensitivity)
        {
            SettingsManager.resetSensitivity = true;
            HUDBehaviour<HUDBase>.instance?.SetCameraSensitivityX(3);
            HUDBehaviour<HUDBase>.instance?.SetCameraSensitivityY(3);
        }
    }

    public static bool IsQuickmatchCompleted()
    {
        return LoginManager.user.meta.QuickmatchNewUserExperienceCompleted();
    }

    public static bool IsTinkeringCompleted()
    {
        return LoginManager.user.meta.TinkeringNewUserExperienceCompleted();
    }

    public static bool IsVendingMachineCompleted()
    {
        return LoginManager.user.meta.VendingMachineNewUserExperienceCompleted();
    }

    /// <summary>
    /// The meta flag is set before UpdateUserMeta is called, so that call sees the completed step;
    /// the other two Complete methods follow the same order.
    /// </summary>
    public static void CompleteQuickmatch()
    {
        CompleteNUE(FTUE.Quickmatch);
        SingleMonoBehaviourAuto<LoginManager>.instance.UpdateUserMeta();
    }

    public static void CompleteTinkering()
    {
        CompleteNUE(FTUE.Tinkering);
        SingleMonoBehaviourAuto<LoginManager>.instance.UpdateUserMeta();
    }

    public static void CompleteVendingMachine()
    {
        CompleteNUE(FTUE.VendingMachine);
        SingleMonoBehaviourAuto<LoginManager>.instance.UpdateUserMeta();
    }

    /// <summary>
    /// Maps a step to the meta method that records it; any other value, such as Finished, changes
    /// nothing.
    /// </summary>
    private static void CompleteNUE(FTUE nue)
    {
        UserRecord user = LoginManager.user;
        switch (nue)
        {
            case FTUE.VendingMachine:
                user.meta.AddVendingMachineNUE();
                return;
            case FTUE.Tinkering:
                user.meta.AddTinkeringNUE();
                return;
            case FTUE.Quickmatch:
                user.meta.AddQuickmatchNUE();
                return;
            default:
                return;
        }
    }
}
