using System;

/// <summary>
/// Home base returned from a get request
/// </summary>
[Serializable, ResponseGET, ResponseInventory]
public struct HomeResponse
{
	public LevelRecord home;
	public string owner_name;
}

/// <summary>
/// Home base returned from a post request
/// </summary>
[Serializable, ResponseInventory, ResponseFastParse]
public struct HomeResponsePost
{
	public LevelRecord home;
	public string owner_name;
}

/// <summary>
/// Home bases returned from a get request
/// </summary>
[Serializable, ResponseGET, ResponseInventory, ResponseFastParse]
public struct HomesResponse
{
	public LevelRecord[] homes;
	public string owner_name;
}

/// <summary>
/// Arenas and their owners returned from a post request
/// </summary>
[Serializable, ResponseFastParse, ResponseInventory]
public struct LevelPostResponse
{
	public LevelRecord[] arenas;
	public ArenaOwnerRecord[] owners;
}

/// <summary>
/// Arenas of a player
/// </summary>
[Serializable, ResponseGET, ResponseFastParse]
public struct PlayerArenasResponse
{
	public LevelRecord[] arenas;
}
