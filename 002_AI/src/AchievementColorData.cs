/*
 * Holds an editor-created asset that maps each achievement category to a solid and a pale color,
 * which the achievement row, the complete-tier row and the popup look up by category.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "AchievementColorData", menuName = "UGenData/Other/AchievementColorData", order = 1)]
internal sealed class AchievementColorData : ScriptableObject
{
    #region Serialized Fields

    [SerializeField] private ColorData[] _colorData;

    #endregion

    [System.Serializable]
    internal class ColorData
    {
        [SerializeField]
        internal AchievementCategory achievementCategory;
        [SerializeField]
        internal Color solidColor;
        [SerializeField]
        internal Color paleColor;
    }

    internal ColorData GetColorDataByCategory(AchievementCategory achievementCategory)
    {
        // Returns the first entry whose category matches, or null when none does, so every
        // category in use needs an entry here.
        return Array.Find(_colorData, (p) => p.achievementCategory == achievementCategory);
    }
}
