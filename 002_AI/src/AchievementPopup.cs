/*
 * Drives a single shared popup that announces an earned achievement tier. Show takes a category
 * and a tier definition, tints the background by category, and fills the title, the description
 * and a type label. It formats the goal the same way AchievementElement does, through that class's
 * [GOAL] token constant. Show only activates the container, and nothing in this class hides it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class AchievementPopup : SingleMonoBehaviour<AchievementPopup>
{
    #region Serialized Fields

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;

    #endregion

    #region Internal Methods

    /// <summary>
    /// The metric definition chooses how the goal is formatted; the color asset must have an entry
    /// for the category, since its color is read at once.
    /// </summary>
    internal void Show(AchievementCategory achievementCategory, GetPlayerAchievementDefinitionsResponse.Definition achievementDefinition)
    {
        GetPlayerMetricsDefinitionsResponse.Definition metricDefinition = ProgressionDataManager.GetMetricDefinitionByAchievementDefinition(achievementDefinition);
        AchievementColorData.ColorData colorData = _data.achievementColorData.GetColorDataByCategory(achievementCategory);

        _components.backgroundGraphic.color = colorData.solidColor;

        string goalString = _data.metricFormattingData.Format(metricDefinition.name, achievementDefinition.goal);
        string descriptionString = achievementDefinition.content.en.desc.Replace(AchievementElement.GOAL_STRING_REPLACEMENT_KEY, goalString);

        _components.container.SetActive(true);
        _components.titleLabel.text = achievementDefinition.content.en.title;
        _components.description.text = descriptionString;
        // Uses the enum member name as written, followed by " ACHIEVEMENT EARNED".
        _components.achievementTypeLabel.text = achievementCategory.ToString() + " ACHIEVEMENT EARNED";
    }

    #endregion

    [System.Serializable]
    private class Components
    {
        #region Serialized Fields

        [SerializeField]
        internal GameObject container;
        [SerializeField]
        internal TextMeshProUGUI titleLabel;
        [SerializeField]
        internal TextMeshProUGUI description;
        [SerializeField]
        internal TextMeshProUGUI achievementTypeLabel;
        [SerializeField]
        internal Graphic backgroundGraphic;

        #endregion
    }
    
    [System.Serializable]
    class Data
    {
        #region Serialized Fields

        [SerializeField] 
        internal AchievementColorData achievementColorData;
        [SerializeField]
        internal MetricFormattingData metricFormattingData;

        #endregion
    }
}
