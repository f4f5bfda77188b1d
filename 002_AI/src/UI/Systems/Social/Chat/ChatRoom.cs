using System.Collections.Generic;
using UI.Systems.Social.Profile;

namespace UI.Systems.Social.Chat
{
	/// <summary>The server chat room of each friend conversation, by friend ugid.</summary>
	internal static class ChatRoom
	{
		internal static readonly Dictionary<int, string> roomIdByUgid = new Dictionary<int, string>();

		internal static void Add(ProfileData profile, string roomId)
		{
			if (profile == null || string.IsNullOrEmpty(roomId)) return;
			roomIdByUgid[profile.ugid] = roomId;
		}

	}
}
