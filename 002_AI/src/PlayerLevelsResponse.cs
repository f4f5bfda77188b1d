/*
 * Wraps level records and finds a record by its level number.
 */
using System;
using Daldatec;

[Serializable]
public class PlayerLevelsResponse
{
    public RecordArray<PlayerLevelRecord> levels;

    
    /// <summary>
    /// Scans the records from the start and returns the first whose current_level equals level, or
    /// null when none does.
    /// </summary>
    public PlayerLevelsResponse.PlayerLevelRecord GetLevel(int level)
    {
        for (var i = 0; i < levels.records.Length; i++)
        {
            if (levels.records[i].current_level == level)
            {
                return levels.records[i];
            }
        }

        return null;
    }

    [Serializable]
    public class PlayerLevelRecord
    {
        public int current_level;
        public int xp_to_next_level;
    }
}
