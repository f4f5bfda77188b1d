/*
 * Holds an allow list of game modes for the inspector. It keeps a GameModeAllowed entry for each
 * GameMode value except count, built lazily from two fixed tables that pair each mode with a
 * display label and a group by position. ModesAllowed reads back the modes whose IsAllowed flag is
 * set. UpdateModes re-applies the tables' labels and groups to entries that already exist, such as
 * ones loaded by serialization.
 */
using EvviNex;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[System.Serializable]
public class GameModeToggleGroup
{
    /// <summary>
    /// Indexed in step with gameModeGroups and with the GameMode values, so entry i labels the i-th
    /// mode; reordering or inserting here without the same change in the other two misaligns every
    /// later mode.
    /// </summary>
    private readonly string[] gameModeLabels =
    {
        "Targets",
        "Sandbox",
        "Tower Defense",
        "King of the Hill",
        "Capture the Flag",
        "Sportsball",
        "Deathmatch",
        "Dungeon",
        "Bowling",
        "PVE Deathmatch",
        "Timed Deathmatch",
        "Timed PvE Deathmatch",
        "PVE Capture the Flag",
        "Coin Collect",
        "Deathmatch Tutorial",
        "Capture The Flag Tutorial",
        "Intro Tutorial",
        "Rampage",
        "Tag",
        "Keep Away",
        "Infection",
        "Race",
        "AI Test"
    };

    private readonly GameModeGroup[] gameModeGroups =
    {
        GameModeGroup.Miscellaneous,
        GameModeGroup.Miscellaneous,
        GameModeGroup.Miscellaneous,
        GameModeGroup.Miscellaneous,
        GameModeGroup.CTF,
        GameModeGroup.Miscellaneous,
        GameModeGroup.Deathmatch,
        GameModeGroup.Miscellaneous,
        GameModeGroup.Miscellaneous,
        GameModeGroup.Deathmatch,
        GameModeGroup.Deathmatch,
        GameModeGroup.Deathmatch,
        GameModeGroup.CTF,
        GameModeGroup.Miscellaneous,
        GameModeGroup.Deathmatch,
        GameModeGroup.CTF,
        GameModeGroup.Miscellaneous,
        GameModeGroup.Playground,
        GameModeGroup.Playground,
        GameModeGroup.Playground,
        GameModeGroup.Playground,
        GameModeGroup.Playground,
        GameModeGroup.Deathmatch,
    };

    [OdinSerialize] private GameModeAllowed[] gameModesAllowed;
    [OdinSerialize] public string[] GameModeLabels => gameModeLabels;
    [OdinSerialize] public GameModeGroup[] GameModeGroups => gameModeGroups;
    [OdinSerialize]
    public GameModeAllowed[] GameModesAllowed
    {
        get
        {
            if (gameModesAllowed.IsNullOrEmpty())
            {
                // GetValues lists values sorted by their underlying number, and count is dropped,
                // so the position of a mode in modeArr is the index used into both tables.
                GameMode[] modeArr = ((GameMode[])System.Enum.GetValues(typeof(GameMode)))
                    .Cast<GameMode>()
                    .Where(e => e != GameMode.count)
                    .ToArray();

                int modeCount = modeArr.Length;
                gameModesAllowed = new GameModeAllowed[modeCount];

                for (int i = 0; i < modeCount; i++)
                    gameModesAllowed[i] = new GameModeAllowed(modeArr[i], GameModeLabels[i], GameModeGroups[i]);
            }

            return gameModesAllowed;
        }

        // Assignments are discarded; the array only changes through the lazy build above or by
        // editing its elements.
        set { }
    }

    public GameMode[] ModesAllowed => GetGameModesAllowed();

    private GameMode[] GetGameModesAllowed()
    {
        var allowedModeList = GameModesAllowed.Where(gm => gm.IsAllowed).ToArray();

        if (allowedModeList.IsGreaterThanZero())
        {
            List<GameMode> gameModeList = new List<GameMode>();

            int modeCount = allowedModeList.Length;
            for (int g = 0; g < modeCount; g++)
                gameModeList.Add(allowedModeList[g].GameMode);

            return gameModeList.ToArray();
        }

        // Callers get null, not an empty array, when no entry is allowed.
        return null;
    }

    public void UpdateModes()
    {
        if (GameModesAllowed.IsGreaterThanZero())
        {
            int modeCount = GameModesAllowed.Length;
            for (int i = 0; i < modeCount; i++)
            {
                // GameModeAllowed is a struct, but the array element is modified in place, so
                // these writes persist; the IsAllowed choices are left untouched.
                GameModesAllowed[i].NameLabel = GameModeLabels[i];
                GameModesAllowed[i].GameModeGroup = GameModeGroups[i];
            }
        }
    }
}

[System.Serializable]
public struct GameModeAllowed
{
    public bool IsAllowed;
    public GameMode GameMode;
    public GameModeGroup GameModeGroup;
    public string NameLabel;

    public GameModeAllowed(GameMode mode, string name, GameModeGroup group)
    {
        GameMode = mode;
        GameModeGroup = group;
        NameLabel = name;
        // New entries start disallowed, so a freshly built list yields null from ModesAllowed
        // until some are enabled.
        IsAllowed = false;
    }
}
