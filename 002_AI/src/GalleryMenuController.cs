using UnityEngine;

/// <summary>
/// The gallery window: published levels in a paged grid of PlayIndexElement rows with a shared
/// level info panel.
/// </summary>
public class GalleryMenuController : SingleWindow<GalleryMenuController>
{
    public LevelScrollList gridView;
    [SerializeField] private LevelInfoPanel levelInfoPanel;

    public bool IsStartup => gridView != null && gridView.IsStartup;

    public void InitializeOnStartup()
    {
        if (gridView == null) return;
        gridView.InstantiateAllButtons();
        gridView.SetStartingCategory(CategoryFilter.Published);
    }

    protected void OnEnable()
    {
        if (gridView == null) return;
        gridView.ResetMenuItemIndex();
        gridView.ViewOnlineLevels();
        CloseLevelInfoPanel();
    }

    /// <summary>Hides the info panel and returns it so the caller can fill it for the next level.</summary>
    public LevelInfoPanel CloseLevelInfoPanel()
    {
        if (levelInfoPanel != null) levelInfoPanel.gameObject.SetActive(false);
        return levelInfoPanel;
    }

    public void OpenLevelInfoPanel()
    {
        if (levelInfoPanel != null) levelInfoPanel.gameObject.SetActive(true);
    }

    public void EnableAllPlayIndexElementPlayInfoPanels(bool enabled)
    {
        foreach (var row in GetComponentsInChildren<PlayIndexElement>(true)) row.EnablePlayInfoPanel(enabled);
    }

    public void LogMapEntryAnalytic() => UGen.GALogEvent("GalleryMapEntry");
}
