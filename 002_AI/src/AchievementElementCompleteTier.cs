/*
 * Shows one claimed earlier tier of an achievement as a compact row: AchievementElement creates it
 * from a prefab, and Populate sets its text and tints it from the color asset by category.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class AchievementElementCompleteTier : MonoBehaviour
{
    #region Serialized Fields

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;

    #endregion

    #region Internal Methods

    /// <summary>
    /// Receives text the caller has already built, with the goal filled in; the category decides
    /// the tint.
    /// </summary>
    internal void Populate(string text, AchievementCategory achievementCategory)
    {
        _components.nameLabel.text = text;

        Characterize(achievementCategory);
    }

    #endregion
    
    [System.Serializable]
    private class Components
    {
        #region Serialized Fields

        [SerializeField]
        internal TextMeshProUGUI nameLabel;
        [SerializeField]
        internal Image backgroundImage;
        [SerializeField]
        internal Image completeLabelBackgroundImage;

        #endregion
    }

    [System.Serializable]
    private class Data
    {
        #region Serialized Fields

        [SerializeField]
        internal AchievementColorData achievementColorData;

        #endregion
    }

    #region Methods: Auxiliary

    /// <summary>
    /// Uses the solid color for the complete label's background and the pale color for the row,
    /// matching how AchievementElement colors its fill and fill background.
    /// </summary>
    private void Characterize(AchievementCategory achievementCategory)
    {
        AchievementColorData.ColorData colorData = _data.achievementColorData.GetColorDataByCategory(achievementCategory);

        _components.completeLabelBackgroundImage.color = colorData.solidColor;
        _components.backgroundImage.color = colorData.paleColor;
    }

    #endregion
}
