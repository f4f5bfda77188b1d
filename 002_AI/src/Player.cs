/*
 * Defines player-related replies. The extended player reply inherits every field of the base reply
 * and adds tokens, daily login tracks, level records, login streak records and an actions list. It
 * reuses record types nested in the progression replies.
 */
using System;
using Daldatec;
using Daldatec.Catalog;
using UnityEngine;

#region Character

[Serializable]
[ResponseFastParse]
[ResponseGET]
[ResponsePlayer]
public class PlayerResponse
{
    public Character[] characters;
    public ServerPlayer player;

    public InventoryLoadoutRecord[] loadouts;
    public WearablesRecord wearables;

    public int[] dlc_owned;
    
    public string[] emojis;
    public string[] emotes;

    public InventoryLoadoutRecord[] gadget_loadouts;
    public InventoryLoadoutRecord[] gizmo_loadouts;
}

[Serializable]
[ResponseGET]
public class PlayerResponseX : PlayerResponse
{
    public TokenRecord[] tokens;
    public LoginCalendarResponse[] daily_login;
    public PlayerLevelsResponse.PlayerLevelRecord[] levels;
    public RewardCalendarStreakResponse.Streak.Record[] login_streak;
    public string[] actions;
}

#endregion

[ResponsePlayer]
public class UpdateCharacterResponse
{
    public Character character;
}

[ResponseGET]
[ResponseGame]
public class RandomUsernameResponse
{
    public string name;
}

/// <summary>
/// The streak is the same nested type that the streak calendar reply uses.
/// </summary>
public class RegisterDailyLoginResponse
{
    public RewardCalendarStreakResponse.Streak streak;
}

[Serializable]
[ResponseGame]
public class ReportUserReponse
{
    public string reference_id;
}
