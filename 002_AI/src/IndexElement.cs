/*
 * Subclasses draw their own parts in ConfigureElement. Populate fills the parts every row shares
 * and then hands the same element on, adding its offlineGameMode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the level browser rows (play, build, admin): title, thumbnail, game type and rating.
/// LevelScrollList calls Populate, which fills the shared parts and then ConfigureElement.
/// </summary>
public class IndexElement : MonoBehaviour
{
    [SerializeField] protected TextMeshProUGUI title;
    [SerializeField] protected TextMeshProUGUI gameTypeLabel;
    [SerializeField] protected Image thumbnail;
    [SerializeField] protected DaldatecRatingController daldatecRating;

    public void Populate(LevelGridElement element, bool isLiveGame, CategoryFilter catFilter)
    {
        if (title != null) title.SetText(element.name);
        var record = element.GetLevelRecord();
        // The thumbnail arrives later through a callback, and only when the record names an image.
        if (thumbnail != null && record != null && !string.IsNullOrEmpty(record.image))
            AvatarPortraitCache.Get(record.image, sprite => { if (thumbnail != null && sprite != null) thumbnail.sprite = sprite; });
        ConfigureElement(element, isLiveGame, catFilter, element.offlineGameMode);
    }

    /// <summary>
    /// This is an empty hook, so plain IndexElement rows show only a title and a thumbnail.
    /// </summary>
    public virtual void ConfigureElement(LevelGridElement element, bool isLiveGame = false, CategoryFilter catFilter = CategoryFilter.All, GameMode offlineGameMode = GameMode.count)
    {
    }

    protected void SetGameType(GameMode mode)
    {
        if (gameTypeLabel == null) return;
        // GameMode.count, which is LevelGridElement's default offlineGameMode, blanks the label,
        // and so does a missing ScoreManager.
        gameTypeLabel.SetText(mode == GameMode.count || SingleMonoBehaviour<ScoreManager>.instance == null
            ? string.Empty
            : SingleMonoBehaviour<ScoreManager>.instance.GetGameModeDescription(mode));
    }

    protected void ToggleRatingVisibility(bool visible)
    {
        if (daldatecRating != null) daldatecRating.gameObject.SetActive(visible);
    }
}
