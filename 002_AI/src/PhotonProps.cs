/*
 * Reads and writes Photon room and player custom properties through one-letter string keys, as
 * extension methods on Room, RoomInfo and Player. Most setters send a one-entry Hashtable through
 * SetCustomProperties. Getters use TryGetValue and cast the boxed value back to the exact type it
 * was stored as, so a value stored with another type throws on the cast. When a key is absent,
 * each getter returns a fixed default instead. For match timing, the master client writes the
 * server clock into the room through a TRoutine coroutine, and GetTimeSinceMatchStart measures the
 * current server clock against that stamp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using TMPro;
using UnityEngine.Assertions;
using ExitGames.Client.Photon;
using Photon.Realtime;
using EvviNex.TRoutines;
using Photon.PunCustomTypes;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonProps
{

	public enum Visibility : byte
	{
		all = 0,
		none = 1,
		friends = 2,
		friendsAndBuilders = 3
	}

	#region Room Custom Property keys
	// Must remain small strings in UTF-8, prefer 1-4 bytes each.

	public const string matchIdRoomProp = "i"; // string
	public const string gameModeRoomProp = "m"; // byte: GameMode
	public const string displayNameRoomProp = "n"; // string
	public const string scoresRoomProp = "p"; // int
	public const string gameStateRoomProp = "s"; // byte: GameState, defaults to earlyMenus
	public const string matchStartTimeRoomProp = "t"; // int: server time in milliseconds
	public const string levelIdRoomProp = "u"; // int

	/// <summary>
	/// The start time is stored as a boxed int and reinterpreted here as uint. A room without the
	/// key reads as 0, so callers that need to tell "unset" from zero should check
	/// IsMatchStartTimeSet first.
	/// </summary>
	public static uint GetMatchStartTime(this Room room) {
		if(room.CustomProperties.TryGetValue(matchStartTimeRoomProp, out object time)) {
			return (uint)(int)time;
		}
		return 0U;
	}

	public static bool IsMatchStartTimeSet(this Room room) {
		return room.CustomProperties.ContainsKey(matchStartTimeRoomProp);
	}

	public static void SetMatchStartTime() {
		TRoutine.Start(SetMatchStartTimeCoroutine());
	}

	/// <summary>
	/// Polls for at most 64 frames. If the server clock is still 0 after that, the routine ends and
	/// no start time is written.
	/// </summary>
	public static IEnumerator SetMatchStartTimeCoroutine() {
		for(int i = 0; i < 64; i++) {
			// Abort if we've left the room.
			if(PhotonNetwork.CurrentRoom == null) {
				yield break;
			}

			// Check if the server time is valid.
			int time = PhotonNetwork.NetworkingClient.LoadBalancingPeer.ServerTimeInMilliSeconds;
			if(time != 0) {
				PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable {
					{matchStartTimeRoomProp, time},
				});
				break;
			}

			// Server timestamp has not yet been established, wait another frame.
			yield return null;
		}
	}

	/// <summary>
	/// Only the master client can start the stamping routine. Any other client gets 0 until the
	/// room property arrives. After starting the routine, the loop repeats only if the property is
	/// already visible; otherwise the call returns 0.
	/// </summary>
	public static float GetTimeSinceMatchStart(this Room room) {
		if(room == null)
			return 0f;
		do {
			if(room.IsMatchStartTimeSet()) {
				// The subtraction runs in int and is reinterpreted as uint before scaling ms to
				// seconds. For example, server time 5000 with a start of 2000 gives 3000, which
				// returns 3.0.
				return (uint)(PhotonNetwork.NetworkingClient.LoadBalancingPeer.ServerTimeInMilliSeconds - (int)room.GetMatchStartTime()) * 0.001f;
			}
			if(PhotonNetwork.IsMasterClient) {
				SetMatchStartTime();
			} else {
				return 0f;
			}
		} while(room.IsMatchStartTimeSet());
		return 0f;
	}

	public static void SetMatchId(this Room room, string matchId) {
		room.SetCustomProperties(new Hashtable {{matchIdRoomProp, matchId}});
	}
	public static string GetMatchId(this Room room) {
		if(room.CustomProperties.TryGetValue(matchIdRoomProp, out object id)) {
			return (string)id;
		}
		return null;
	}

	public static void SetScores(this Room room, u.Scores scores) {
		room.SetCustomProperties(new Hashtable {{scoresRoomProp, scores.data}});
	}
	public static u.Scores GetScores(this Room room) {
		u.Scores scores = default;
		if(room.CustomProperties.TryGetValue(scoresRoomProp, out object val)) {
			scores.data = (int)val;
		}
		return scores;
	}

	public static void SetLevelId(this Room room, int levelId) {
		room.SetCustomProperties(new Hashtable {
			{levelIdRoomProp, levelId},
		});
	}
	/// <summary>
	/// Reads from RoomInfo, so it works on listed rooms as well as the joined one. An absent level
	/// returns 0.
	/// </summary>
	public static int GetLevelId(this RoomInfo room) {
		if(room.CustomProperties.TryGetValue(levelIdRoomProp, out object levelId)) {
			return (int)levelId;
		}
		return 0;
	}
		
	public static GameState GetGameState(this RoomInfo room) {
		if(room.CustomProperties.TryGetValue(gameStateRoomProp, out object state)) {
			return (GameState)(byte)state;
		}
		return GameState.earlyMenus;
	}
	/// <summary>
	/// An absent game mode returns GameMode.count.
	/// </summary>
	public static GameMode GetGameMode(this RoomInfo room) {
		if(room.CustomProperties.TryGetValue(gameModeRoomProp, out object mode)) {
			return (GameMode)(byte)mode;
		}
		return GameMode.count;
	}
	public static void SetGameMode(this Room room, GameMode mode) {
		room.SetCustomProperties(new Hashtable {
			{gameModeRoomProp, (byte)mode},
		});
	}

	public static string GetDisplayName(this RoomInfo room) {
		return (string)room.CustomProperties[displayNameRoomProp];
	}
	public static void SetDisplayName(this Room room, string name) {
		room.SetCustomProperties(new Hashtable {{displayNameRoomProp, name}});
	}

	public static string GetInstance(this RoomInfo room) {
		return room.Name;
	}

	#endregion

	#region Player Custom Property keys
	// Must remain small strings in UTF-8, prefer 1-2 bytes each.

	public const string appearancePlayerProp = "a"; // byte[]
	public const string isAdminPlayerProp = "d"; // presence only
	public const string forceFactorPlayerProp = "f"; // int
	public const string initializedPlayerProp = "i";
	public const string livesPlayerProp = "l"; // byte
	public const string portraitPlayerProp = "p"; // string
	public const string teamPlayerProp = "t"; // byte
	public const string UGIDPlayerProp = "u"; // int
	public const string skillPlayerProp = "x"; // float
	public const string partyPlayerProp = "y"; // long

	/// <summary>
	/// ifAbsent lets a caller tell a missing team from team 0.
	/// </summary>
	public static byte GetTeam(this Player player, byte ifAbsent = 0) {
		if(player.CustomProperties.TryGetValue(teamPlayerProp, out object team)) {
			return (byte)team;
		}
		return ifAbsent;
	}
	public static void SetTeam(this Player player, byte team) {
		// Passing byte.MaxValue means a player with no team still gets the property sent, even
		// when the new team is 0.
		byte old = player.GetTeam(byte.MaxValue);
		if(old == team) return; // Otherwise, an event will continually be raised.
		player.SetCustomProperties(new Hashtable {{teamPlayerProp, team}});
	}
	/// <summary>
	/// Removes the key from the local table directly. Unlike the setters, it does not call
	/// SetCustomProperties.
	/// </summary>
	public static void ClearTeam(this Player player) {
		player.CustomProperties.Remove(teamPlayerProp);
	}

	public static long GetPartyId(this Player player) {
		if(player.CustomProperties.TryGetValue(partyPlayerProp, out object val)) {
			// A boxed int cannot be unboxed straight to long, so the int case is handled first.
			// Any other stored type throws on the long cast.
			if(val is int)
				return (int)val;
			else
				return (long)val;
		}
		return 0L;
	}
	public static bool HasPartyId(this Player player) {
		return player.CustomProperties.ContainsKey(partyPlayerProp);
	}
	public static void SetPartyId(this Player player, long partyId) {
		// GetPartyId returns 0 when the key is absent. Setting party 0 on a player without a party
		// therefore sends nothing.
		if(player.GetPartyId() == partyId) return; // Otherwise, an event will continually be raised.
		player.SetCustomProperties(new Hashtable {{partyPlayerProp, partyId}});
	}

	/// <summary>
	/// A player with no lives property reads as 3.
	/// </summary>
	public static byte GetLives(this Player player) {
		if(player.CustomProperties.TryGetValue(livesPlayerProp, out object lives)) {
			return (byte)lives;
		}
		return 3;
	}
	public static void Setlives(this Player player, byte lives) {
		player.SetCustomProperties(new Hashtable {
			{livesPlayerProp, lives},
		});
	}

	public static byte[] GetAppearance(this Player player) {
		if(player.CustomProperties.TryGetValue(appearancePlayerProp, out object appearance)) {
			return (byte[])appearance;
		}
		return null;
	}
	public static void SetAppearance(this Player player, byte[] appearance) {
		player.SetCustomProperties(new Hashtable {{appearancePlayerProp, appearance}});
	}

	public static string GetPortraitUrl(this Player player) {
		if(player.CustomProperties.TryGetValue(portraitPlayerProp, out object portrait)) {
			return (string)portrait;
		}
		return null;
	}
	public static void SetPortraitUrl(this Player player, string url) {
		player.SetCustomProperties(new Hashtable {{portraitPlayerProp, url}});
	}

	public static PlayerCharacter GetPlayer(this Player player) {
		return (PlayerCharacter)player.TagObject;
	}

	/// <summary>
	/// Writes straight into the local CustomProperties table without calling SetCustomProperties,
	/// unlike the other setters.
	/// </summary>
	public static void SetSkill(this Player player, float skill) {
		player.CustomProperties[skillPlayerProp] = skill;
	}
	public static float GetSkill(this Player player) {
		if(player.CustomProperties.TryGetValue(skillPlayerProp, out object skill)) {
			return (float)skill;
		}
		// An absent skill reads as 1/1024, which is 0.0009765625.
		return 1f / 1024f;
	}

	public static void SetUGID(this Player player, int ugid) {
		player.SetCustomProperties(new Hashtable {{UGIDPlayerProp, ugid}});
	}
	/// <summary>
	/// A missing id is logged as an error with the player's nickname, and the method returns 0.
	/// </summary>
	public static int GetUGID(this Player player) {
		if(player.CustomProperties.TryGetValue(UGIDPlayerProp, out object bellaRenId)) {
			return (int)bellaRenId;
		}
		Debug.LogError("Player Missing bellaRen ID " + player.NickName);
		return 0;
	}

	public static void SetForceFactorLevel(this Player player, int level) {
		player.SetCustomProperties(new Hashtable {{forceFactorPlayerProp, level}});
	}
	public static int GetForceFactorLevel(this Player player) {
		if(player.CustomProperties.TryGetValue(forceFactorPlayerProp, out object level)) {
			return (int)level;
		}
		return 0;
	}

	/// <summary>
	/// Only the key's presence matters: IsInitialized checks ContainsKey and ignores the stored
	/// true.
	/// </summary>
	public static void SetInitialized(this Player player) {
		player.SetCustomProperties(new Hashtable {{initializedPlayerProp, true}});
	}

	/// <summary>
	/// Like ClearTeam, this edits the local table without SetCustomProperties.
	/// </summary>
	public static void ClearInitialized(this Player player) {
		player.CustomProperties.Remove(initializedPlayerProp);
	}
	public static bool IsInitialized(this Player player) {
		return player.CustomProperties.ContainsKey(initializedPlayerProp);
	}

	/// <summary>
	/// Gives the local player's zero-based rank by actor number among NetworkManager.roomPlayers.
	/// For example, with actors 3, 7 and 12 and a local actor of 7, the result is 1.
	/// </summary>
	public static int GetIdInPlayerList() {
		int myId = PhotonNetwork.LocalPlayer.ActorNumber;
		int sortedId = 0;
		foreach(var player in NetworkManager.roomPlayers) {
			if(player.ActorNumber < myId) {
				sortedId++;
			}
		}
		return sortedId;
	}

	public static bool IsAdmin(this Player player) {
		return player.CustomProperties.ContainsKey(isAdminPlayerProp);
	}
	#endregion
}
