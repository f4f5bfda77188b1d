/*
 * Translates the game's start mode into the online status shown to others, with an extension that
 * reports whether a status counts as online, and a property that reads the status for the current
 * start mode.
 */
using UnityEngine;

namespace UI.Systems.Social
{
    internal static class OnlineStatusStatic
    {
        /// <summary>
        /// Every status except Offline counts as online, so a mode that falls through to the
        /// Offline fallback in Get also reads as not online.
        /// </summary>
        internal static bool IsOnline(this OnlineStatus status)
        {
            return status != OnlineStatus.Offline;
        }

        internal static OnlineStatus Get(StartMode mode)
        {
            if (mode == StartMode.commons)
            {
                return OnlineStatus.InCommons;
            }
            if (mode == StartMode.personalDaldatec)
            {
                return OnlineStatus.InHomeBase;
            }
            if (mode == StartMode.playground)
            {
                return OnlineStatus.InPlayground;
            }
            
            if (mode == StartMode.race)
            {
                return OnlineStatus.InRace;
            }

            if (mode == StartMode.raceChallenge)
            {
                return OnlineStatus.InRaceChallenge;
            }

            // Both time trial variants report the same InQuickMatch status.
            if (mode == StartMode.timeTrial || mode == StartMode.timeTrialAi)
            {
                return OnlineStatus.InQuickMatch;
            }

            // Joining a level and going from the menu to a level both report InGallery.
            if (mode == StartMode.joinLevel || mode == StartMode.menuToLevel)
            {
                return OnlineStatus.InGallery;
            }

            if (mode == StartMode.menuToGizmo)
            {
                return OnlineStatus.InBuilder;
            }

            if (mode == StartMode.overmap)
            {
                return OnlineStatus.InOvermap;
            }

            if (mode == StartMode.avatarCustomization)
            {
                return OnlineStatus.InAvatarCustomization;
            }
            
            if (mode == StartMode.aiTest)
            {
                return OnlineStatus.InAiTest;
            }

            // Any start mode not matched above is logged as an error and mapped to Offline.
            Debug.LogError($"Unknown Mode: {mode}");
            return OnlineStatus.Offline;
        }

        /// <summary>
        /// Re-evaluated on every read from NetworkManager.startMode rather than stored.
        /// </summary>
        internal static OnlineStatus current => Get(NetworkManager.startMode);
    }
}
