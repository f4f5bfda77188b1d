/*
 * Argument objects stored in the GroupManager dictionaries; both expose profileData so the base
 * class can key them by ugid. Request args add the party id an invite refers to, and member args
 * add the party status. Outside callers get instances only through Create.
 */
using u;
using UI.Systems.Social.Profile;

namespace UI.Systems.Social
{
    internal class PartyManagerRequestArgs : IProfileDataProvider
    {
        public static PartyManagerRequestArgs Create(long pid, ProfileData profileData)
        {
            return new PartyManagerRequestArgs(pid, profileData);
        }

        PartyManagerRequestArgs(long pid, ProfileData profileData)
        {
            this.pid = pid;
            this.profileData = profileData;
        }

        public long pid { get; private set; }
        public ProfileData profileData { get; private set; }
    }

    internal class PartyManagerMemberArgs : IProfileDataProvider
    {
        public static PartyManagerMemberArgs Create(ProfileData profileData, u.BellaRenFirebase.PlayerPartyMemberStatus status)
        {
            return new PartyManagerMemberArgs(profileData, status);
        }

        PartyManagerMemberArgs(ProfileData profileData, u.BellaRenFirebase.PlayerPartyMemberStatus status)
        {
            this.profileData = profileData;
            Status = status;
        }

        /// <summary>
        /// Profile may be null, as in the entries CleanupPreviousParty builds.
        /// </summary>
        public ProfileData profileData { get; set; }
        public BellaRenFirebase.PlayerPartyMemberStatus Status { get; set; }
    }
}
