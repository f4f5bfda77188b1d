using UnityEngine;

namespace UI.Systems.Social
{
    internal static class OnlineStatusStatic
    {
        internal static bool IsOnline(this OnlineStatus status)
        {
            return status != OnlineStatus.Offline;
        }

        /// <summary>
        /// Maps each start mode to the status shown to friends. Several modes share one status, for
        /// example both time-trial modes map to InQuickMatch.
        /// </summary>
        internal static OnlineStatus Get(u.StartMode mode)
        {
            if (mode == u.StartMode.commons)
            {
                return OnlineStatus.InCommons;
            }
            if (mode == u.StartMode.personalDaldatec)
            {
                return OnlineStatus.InHomeBase;
            }
            if (mode == u.StartMode.playground)
            {
                return OnlineStatus.InPlayground;
            }
            
            if (mode == u.StartMode.race)
            {
                return OnlineStatus.InRace;
            }

            if (mode == u.StartMode.raceChallenge)
            {
                return OnlineStatus.InRaceChallenge;
            }

            if (mode == u.StartMode.timeTrial || mode == u.StartMode.timeTrialAi)
            {
                return OnlineStatus.InQuickMatch;
            }

            if (mode == u.StartMode.joinLevel || mode == u.StartMode.menuToLevel)
            {
                return OnlineStatus.InGallery;
            }

            if (mode == u.StartMode.menuToGizmo)
            {
                return OnlineStatus.InBuilder;
            }

            if (mode == u.StartMode.overmap)
            {
                return OnlineStatus.InOvermap;
            }

            if (mode == u.StartMode.avatarCustomization)
            {
                return OnlineStatus.InAvatarCustomization;
            }
            
            if (mode == u.StartMode.aiTest)
            {
                return OnlineStatus.InAiTest;
            }

            // Unmapped modes are logged and shown as Offline, so a newly added mode makes the
            // player look offline until it is mapped here.
            Debug.LogError($"Unknown Mode: {mode}");
            return OnlineStatus.Offline;
        }

        internal static OnlineStatus current => Get(NetworkManager.startMode);
    }
}
