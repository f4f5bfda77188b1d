/*
 * Two small holders wrap a ProfileData behind private constructors reached through static Create
 * methods, so either can be passed where an IProfileDataProvider is expected.
 */
using u;
using static u.BellaRenFirebase;
using UI.Systems.Social.Profile;

namespace UI.Systems.Social
{
	internal class FriendManagerRequestArgs : IProfileDataProvider
	{
		public static FriendManagerRequestArgs Create(ProfileData profileData) => new FriendManagerRequestArgs(profileData);

		private FriendManagerRequestArgs(ProfileData profileData) => this.profileData = profileData;

		public ProfileData profileData { get; private set; }
	}

	internal class FriendManagerMemberArgs : IProfileDataProvider
	{
		public static FriendManagerMemberArgs Create(ProfileData profileData) => new FriendManagerMemberArgs(profileData);

		private FriendManagerMemberArgs(ProfileData profileData)
		{
			this.profileData = profileData;
			// Each member entry starts with this fixed status value; status has a public setter so
			// it can be replaced later, while profileData cannot change after construction.
			status = new PlayerInfo.Status() { data = 65280 };	
		}

		public ProfileData profileData { get; private set; }

		public PlayerInfo.Status status { get; set; } 
	}
}
