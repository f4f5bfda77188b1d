/*
 * Keeps one shared ProfileData per user id in a static list and fills in missing names and avatar
 * URLs from a chain of sources. The asynchronous Get and GetAvatarImage both try local state
 * first. After that they check players in the current Photon room, then a remote lookup, and
 * finally the server player record, calling back as soon as one source answers. Avatar URLs that
 * are found are stored on the profile, so later calls take the first branch.
 */
using System;
using System.Collections.Generic;

using Photon.Pun;
using Photon.Realtime;

using Daldatec;


using UnityEngine;

namespace UI.Systems.Social.Profile
{
	internal sealed class ProfileData : IEquatable<ProfileData>
	{
		internal int ugid;
		internal string name;
		internal string avatarImageUrl;
		internal bool recentlyPoked;

		/// <summary>
		/// A registry searched linearly by ugid; entries are added by Get, and nothing in this
		/// class removes them.
		/// </summary>
		static internal readonly List<ProfileData> profileDatas = new List<ProfileData>();

		internal int chatId => ugid;

		internal bool pendingRequest => UGen.ContainsRef(u.SocialServer.outgoingFriendRequests, this);

		internal void GetAvatarImage(Action<Sprite> setImage)
		{
			if (!UGen.IsNullOrEmpty(avatarImageUrl))
			{
				AvatarPortraitCache.Get(avatarImageUrl, setImage);
				return;
			}

			// not cached, but maybe we can find it in photon
			var id = ugid;
			if (PhotonNetwork.InRoom)
			{
				foreach (var item in NetworkManager.roomPlayers)
				{
					if (PhotonProps.GetUGID(item) == id)
					{
						SetAndCacheAvatarImageI(PhotonProps.GetPortraitUrl(item), setImage);
						return;
					}
				}
			}

			// couldnt find it in photon, try and get it from firebase
			u.BellaRenFirebase.GetPlayerAvatarUrl(
				id,
				_rv =>
				{
					if (_rv != null)
					{
						var url = (string)_rv;
						SetAndCacheAvatarImageI(url, setImage);
						return;
					}
					u.Server.GetPlayerRecord(
						id,
						response =>
						{
							// Only the record's first character is used; when it is absent the
							// callback receives a null sprite.
							var charMaybe = u.ServerFBHelpers.Get<Characters>(response).Chars(0);
							if (charMaybe.HasValue)
								SetAndCacheAvatarImageI(u.ServerFBHelpers.S(charMaybe.Value.AvatarUrl), setImage);
							else
								setImage?.Invoke(null);
						}
					);
				}
			);
		}

		private void SetAndCacheAvatarImageI(string url, Action<Sprite> setImage)
		{
			avatarImageUrl = url;
			AvatarPortraitCache.Get(url, setImage);
		}

		internal void SetAndCacheAvatarImage(string url)
		{
			// Ignores a null URL or the one already held; otherwise it stores the URL and asks the
			// cache for it with no callback.
			if (avatarImageUrl == url || url == null)
				return;
			SetAndCacheAvatarImageI(url, null);
		}

		internal bool isFriend => u.SocialServer.friends.Contains(this);

		private ProfileData(int _ugid, string _name)
		{
			ugid = _ugid;
			name = _name;
		}

		private ProfileData(int _ugid)
		{
			ugid = _ugid;
		}

		/// <summary>
		/// Returns the existing profile when the id is known and ignores the name: Get(5, "A") then
		/// Get(5, "B") gives the same object, still named "A".
		/// </summary>
		internal static ProfileData Get(int ugid, string name)
		{
			foreach (var item in profileDatas)
				if (item.ugid == ugid)
					return item;

			var profileData = new ProfileData(ugid, name);
			profileDatas.Add(profileData);
			return profileData;
		}

		internal static ProfileData Find(int ugid)
		{
			foreach (var item in profileDatas)
				if (item.ugid == ugid)
					return item;
			return null;
		}

		internal static void Get(int ugid, Action<ProfileData> action)
		{
			// is it in profile datas already
			foreach (var item in profileDatas)
			{
				if (item.ugid == ugid)
				{
					action(item);
					return;
				}
			}

			// its not in profile datas - is it in our instance
			if (PhotonNetwork.InRoom)
			{
				foreach (var player in NetworkManager.roomPlayers)
				{
					// is it in our photon room
					if (PhotonProps.GetUGID(player) == ugid)
					{
						// Goes through the synchronous Get, so the room player becomes the
						// registered profile, named by its Photon nickname.
						var result = Get(ugid, player.NickName);
						result.SetAndCacheAvatarImage(PhotonProps.GetPortraitUrl(player));
						action?.Invoke(result);
						return;
					}
				}
			}

			// or get it via firebase
			u.BellaRenFirebase.GetPlayerInfo(ugid, _rv =>
			{
				if (_rv != null)
				{
					var info = (u.BellaRenFirebase.PlayerInfo)_rv;
					var result = Get(ugid, info.name);
					result.SetAndCacheAvatarImage(info.avatarUrl);
					action?.Invoke(result);
				}
				else
				{
					u.Server.GetPlayerRecord(
					   ugid,
					   response =>
					   {
						   var profileData = Get(ugid, u.ServerFBHelpers.S(u.ServerFBHelpers.Get<Daldatec.Player>(response).Name));
						   var charMaybe = u.ServerFBHelpers.Get<Characters>(response).Chars(0);
						   if (charMaybe is Daldatec.Character c)
						   {
							   if (c.AvatarUrl is Daldatec.String s)
								   profileData.SetAndCacheAvatarImage(u.ServerFBHelpers.S(s));
						   }
						   action?.Invoke(profileData);
					   },
					   (i, s) =>
					   {
						   // A failed server record request reaches the caller as null.
						   action?.Invoke(null);
					   }
				   );
				}
			});
		}

		/// <summary>
		/// Equality is by ugid alone, so two profiles with the same id but different names count as
		/// equal.
		/// </summary>
		public bool Equals(ProfileData other)
		{
			return ugid == other.ugid;
		}
	}
}
