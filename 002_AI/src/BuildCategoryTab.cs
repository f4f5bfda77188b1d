/*
 * Drives one category tab of the build palette through its Toggle. SetupTab stores the palette's
 * icon and title, the category and its index. When the toggle turns on, the palette controller
 * clears the other tabs, switches to this category and resets the scroll. The tab then refreshes
 * its "new" alert, both at once and again after the frame ends.
 */
using UnityEngine;
using UnityEngine.UI;
using EvviNex;
using System.Collections;

[RequireComponent(typeof(Toggle))]
public class BuildCategoryTab : MonoBehaviour
{
    [SerializeField] private Image categoryIcon;
    [SerializeField] private GameObject newAlert;
    string categoryLabel = "";
    BlockPalette blockPalette;
    BuildPaletteCategory blockCategory;
    int categoryIndex = -1;
    bool toggleState = false;

    public Toggle Toggle => GetComponent<Toggle>();

    void Awake()
    {
        // Clearing existing listeners first means SetCategory is registered only once, even if the
        // tab is reused.
        Toggle.onValueChanged.RemoveAllListeners();
        Toggle.onValueChanged.AddListener(SetCategory);
    }

    public void SetupTab(BlockPalette _palette, BuildPaletteCategory _category, int _index)
    {
        blockPalette = _palette;
        blockCategory = _category;
        categoryIcon.sprite = _palette.icon;
        categoryLabel = _palette.title;
        categoryIndex = _index;
    }

    public void SetCategory(bool isOn)
    {
        // Toggle changes on an inactive tab are ignored. Turning a tab off does nothing here.
        if (!this.gameObject.activeInHierarchy) return;

        if (isOn)
        {
            BuildPaletteController.instance.DeSelectAllCategoryTabs();
            // Re-marks this tab as on after the deselect-all call.
            Toggle.SetIsOn(true, false);
            SetCategory();
            BuildPaletteController.instance.SetScrollPosition(1, 1, 0);
            AnalyticsEvents();
            RefreshNewState();
        }
    }

    public void SetCategory()
    {
        BuildPaletteController.instance.SetCategory(categoryIndex, categoryLabel);

        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(RefreshRoutine());
        }
    }

    private IEnumerator RefreshRoutine()
    {
        // Refreshes the alert a second time after the frame ends, provided the tab is still
        // active.
        yield return new WaitForEndOfFrame();
        if (!this.gameObject.activeInHierarchy) yield break;
        RefreshNewState();
    }

    public void SetToggle(bool isOn)
    {
        Toggle.isOn = isOn;
    }

    public void RefreshNewState()
    {
        // Before SetupTab runs there is no category, so the alert is left unchanged.
        if (blockCategory == null) return;
        newAlert.SetActive(blockCategory.HasNewChildren());
    }

    private void AnalyticsEvents()
    {
        _ = NetworkManager.isPersonalDaldatec;
    }

    private void OnEnable()
    {
        RefreshNewState();
    }
}
