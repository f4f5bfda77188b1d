/*
 * Holds a level as returned by the server: timestamps as strings, owner id, metadata, teams, tags
 * and a rating total. Helper members parse the dates, map kind to a GameMode, test tags, and turn
 * the rating into a score and a weight.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

[Serializable]
[ResponseFastParse]
public class LevelRecord
{
    [Serializable]
    public struct Team { public string name; public int max; }

    [Serializable]
    public struct Rating { public int rating; public int total; public int user; }

    public int id;
    public string created_at;
    public string updated_at;
    public string deleted_at;
    public string activated_at;
    public string disabled_at;
    public string rejected_at;
    public int owner;

    public string title;
    public string description;
    public string kind;
    public Team[] teams;
    public string key;
    public string image;
    public string voxels;
    public bool coop;
    public bool @private;
    public string[] feature;
    public string[] tags;
    public Rating rating;

    /// <summary>
    /// Parses on every read; DateTime.Parse throws if the string is null or not a recognised date.
    /// </summary>
    public DateTime createdAt { get { return DateTime.Parse(created_at); } }
    public DateTime updatedAt { get { return DateTime.Parse(updated_at); } }
    public bool isActivated { get { return !UGen.IsNullOrEmpty(activated_at); } }
    public bool isRejected { get { return !UGen.IsNullOrEmpty(rejected_at); } }
	public virtual bool IsGizmoRecord { get { return false; } }
    public GameMode GetGameMode()
    {
        // kind must match a GameMode member name exactly, including case; anything else, including
        // null, falls back to destruction.
        if (!Enum.GetNames(typeof(GameMode)).Contains(kind)) return GameMode.destruction;
        GameMode gameMode = (GameMode)Enum.Parse(typeof(GameMode), kind);
        // capture_the_flag levels are played as death_match.
        if (gameMode == GameMode.capture_the_flag) gameMode = GameMode.death_match;
        return gameMode;
    }
    public bool HasValidGameMode() { return Enum.GetNames(typeof(GameMode)).Contains(kind); }
    public bool isPrivate { get { return @private; } }
    public bool isQuickmatch { get { return HasTag("quickmatch") || HasTag("quickmatchai"); } }
	/// <summary>
	/// HasTag compares exactly, so both the lower-case and capitalised spellings are checked.
	/// </summary>
	public bool isRanked { get { return HasTag("ranked") || HasTag("Ranked"); } }
	public bool isPlayground { get { return HasTag("playground") || HasTag("Playground"); } }
	public bool isRampage { get { return HasTag("rampage") || HasTag("Rampage"); } }
	public bool isRace { get { return HasTag("race") || HasTag("Race"); } }
	public bool isFeatured { get { return feature != null && feature.Length > 0; } }
    public bool isAvailableOnPC { get { return HasTag("pc") || HasTag("PC"); } }
    public bool isAvailableOnMobile { get { return HasTag("mobile") || HasTag("Mobile"); } }

	public bool HasTag(string tag) { if (tags == null) return false; foreach (var t in tags) if (t == tag) return true; return false; }
    /// <summary>
    /// Levels without ratings get 2.0. Otherwise the result is rating divided by total.
    /// </summary>
    internal float GetRating()
    {
        
        if(rating.total <= 0)
        {
            // default for no rating.
            return 2.0f;
        }
        // For example, a rating of 45 over a total of 10 gives 4.5.
        return (float)rating.rating / (float)rating.total;
    }
    internal float GetRatingWeight()
    {
        // Shifts the score up by 2, so an unrated level weighs 4.0 and the 4.5 example weighs 6.5.
        return GetRating() + 2.0f;
    }
    public string GetOwnerName()
    {
        // Resolves the owner id to a name through the save/load manager.
        return SingleMonoBehaviour<SaveLoadManager>.instance.GetUserName(owner);
    }
}
