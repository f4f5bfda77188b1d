/*
 * Runs an admin panel over a LevelScrollList of levels. Filter buttons set a category and then
 * refetch through ViewAndRefresh, while sort buttons change the order and only repopulate through
 * ViewAndNoRefresh. Bulk actions work on selectedLeveList, which CollectSelectedLevels must fill
 * from the ticked checkboxes first. The approve, reject and tag coroutines submit one request per
 * level at half-second spacing and end with ViewAndRefresh, which unticks every box and empties
 * the list. Single-level actions go through actionModal. OnEnable resets the category, sort and
 * selection each time the panel is shown.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static BaseLevelIndexController;
public class AdminIndexController : SingleWindow<AdminIndexController>
{
    private enum AdminActions
    {
        Approve,
        Reject
    }

    /// <summary>
    /// Only CollectSelectedLevels adds to this list. UnselectSelectedLevels empties it, and every
    /// ViewAndRefresh calls that method.
    /// </summary>
    private List<LevelRecord> selectedLeveList = new List<LevelRecord>();

    /// <summary>
    /// This exposes the same list instance rather than a copy.
    /// </summary>
    public List<LevelRecord> SelectedLevelList => selectedLeveList;

    public LevelScrollList gridView;

    public Toggle filterToggle;

    public AdminActionModal actionModal;

    public LevelAdminActions multiActionModal;

    [SerializeField] private InputField searchField = default;

    public GameObject[] hiddenGameModes;

    /// <summary>
    /// Because this is the constant false, the builder clause in HideHiddenGameModes is always
    /// false, and visibility there depends on LoginManager.isAdmin alone.
    /// </summary>
    private const bool isBuilderBuild = false;

    public void UnselectSelectedLevels()
    {
        selectedLeveList.Clear();
        List<GameObject> menuItems = gridView.MenuItems;
        int index = 0;
        while (index < menuItems.Count)
        {
            AdminIndexElement element = menuItems[index].GetComponent<AdminIndexElement>();
            // Unity's overloaded == treats destroyed components as null, so those items are
            // skipped too.
            if (!(element == null))
            {
                element.Checkbox.isOn = false;
            }
            index++;
        }
    }

    /// <summary>
    /// Rebuilds the selection in grid order from ticked elements that hold a level record. Items
    /// without an AdminIndexElement are ignored.
    /// </summary>
    public void CollectSelectedLevels()
    {
        selectedLeveList.Clear();
        List<GameObject> menuItems = gridView.MenuItems;
        int index = 0;
        while (index < menuItems.Count)
        {
            AdminIndexElement element = menuItems[index].GetComponent<AdminIndexElement>();
            if (!(element == null))
            {
                LevelRecord levelRecord = element.LevelRecord;
                if (levelRecord != null && element.Checkbox.isOn)
                {
                    if (levelRecord == null)
                    {
                        Debug.LogError("Missing Level Record!");
                        index++;
                        continue;
                    }
                    selectedLeveList.Add(levelRecord);
                }
            }
            index++;
        }
    }

    public void ApproveSelectedLevels()
    {
        StartCoroutine(ApproveLevelsRoutine());
    }

    /// <summary>
    /// Requests are spaced 0.5 s apart and their completion is not awaited. There is then a fixed 2
    /// s wait before refreshing, so four levels reach ViewAndRefresh after about 4 s.
    /// </summary>
    private IEnumerator ApproveLevelsRoutine()
    {
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        int i = 0;
        while (i < selectedLeveList.Count)
        {
            SubmitApproveLevel(selectedLeveList[i]);
            yield return new WaitForSeconds(0.5f);
            i++;
        }
        yield return new WaitForSeconds(2f);
        ViewAndRefresh();
    }

    private void SubmitApproveLevel(LevelRecord lr)
    {
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        SingleMonoBehaviour<SaveLoadManager>.instance.ApproveLevel(new LevelId(lr), null);
    }

    public void RejectSelectedLevels()
    {
        StartCoroutine(RejectLevelsRoutine());
    }

    private IEnumerator RejectLevelsRoutine()
    {
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        int i = 0;
        while (i < selectedLeveList.Count)
        { 
            SubmitRejectLevel(selectedLeveList[i]);
            yield return new WaitForSeconds(0.5f);
            i++;
        }
        yield return new WaitForSeconds(2f);
        ViewAndRefresh();
    }

    private void SubmitRejectLevel(LevelRecord lr)
    {
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        // Unlike approval, rejection passes UIManager.Refresh as the completion callback.
        SingleMonoBehaviour<SaveLoadManager>.instance.RejectLevel(new LevelId(lr), UIManager.Refresh);
    }

    public void SetTagsForSelectedLevels(bool ranked, bool playground, bool rampage, bool PC, bool mobile, bool race)
    {
        StartCoroutine(SetTagsRoutine(ranked, playground, rampage, PC, mobile, race));
    }

    /// <summary>
    /// Starts from an empty list, and each true flag adds its lowercase name once. For example,
    /// ranked and PC true give ["ranked","pc"]. featuresToRemove stays empty. The coroutine waits
    /// on whatever SetMultipleTagsAndFeatures returns before refreshing.
    /// </summary>
    private IEnumerator SetMultipleTagsRoutine(bool ranked, bool playground, bool rampage, bool PC, bool mobile, bool race)
    {
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        List<string> featuresToRemove = new List<string>();

        List<string> featuresToAdd = new List<string>();
        if(ranked && !featuresToAdd.Contains("ranked"))
        {
            featuresToAdd.Add("ranked");
        } else
        {
            featuresToAdd.RemoveAll(s => s == "ranked");
            featuresToAdd.RemoveAll(s => s == "Ranked");
        }
        if(playground && !featuresToAdd.Contains("playground"))
        {
            featuresToAdd.Add("playground");
        }
        else
        {
            featuresToAdd.RemoveAll(s => s == "playground");
            featuresToAdd.RemoveAll(s => s == "Playground");
        }
        if(rampage && !featuresToAdd.Contains("rampage"))
        {
            featuresToAdd.Add("rampage");
        }
        else
        {
            featuresToAdd.RemoveAll(s => s == "rampage");
            featuresToAdd.RemoveAll(s => s == "Rampage");
        }
        if (PC && !featuresToAdd.Contains("pc"))
        {
            featuresToAdd.Add("pc");
        }
        else
        {
            featuresToAdd.RemoveAll(s => s == "pc");
            featuresToAdd.RemoveAll(s => s == "PC");
        }
        if (mobile && !featuresToAdd.Contains("mobile"))
        {
            featuresToAdd.Add("mobile");
        }
        else
        {
            featuresToAdd.RemoveAll(s => s == "mobile");
            featuresToAdd.RemoveAll(s => s == "Mobile");
        }
        if(race && !featuresToAdd.Contains("race"))
        {
            featuresToAdd.Add("race");
        }
        else
        {
            featuresToAdd.RemoveAll(s => s == "race");
            featuresToAdd.RemoveAll(s => s == "Race");
        }
        yield return SingleMonoBehaviour<SaveLoadManager>.instance.SetMultipleTagsAndFeatures(selectedLeveList.ToArray(), featuresToAdd.ToArray(), featuresToRemove.ToArray());
        ViewAndRefresh();
    }

    private IEnumerator SetTagsRoutine(bool ranked, bool playground, bool rampage, bool PC, bool mobile, bool race)
    {
        // With nothing selected the routine ends at once, with no spinner and no refresh.
        if (selectedLeveList.Count < 1) yield break;
        int tagCount = 0;
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        int i = 0;
        while (i < selectedLeveList.Count)
        {
            // Each completion callback increments the captured tagCount, which the wait loop below
            // polls.
            SetTags(selectedLeveList[i], ranked, playground, rampage, PC, mobile, race, onFinish: () => { tagCount++; });
            yield return new WaitForSeconds(0.5f);
            i++;
        }
        // The deadline is the current time plus one second per level plus 10. With 3 levels it
        // waits at most 13 s after the last submission, polling every 0.25 s. The spinner stops
        // and the grid refreshes whether or not every callback arrived.
        float timestamp = Time.time + selectedLeveList.Count + 10;
        while (tagCount < selectedLeveList.Count && Time.time < timestamp) yield return new WaitForSeconds(0.25f);
        SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner();
        ViewAndRefresh();
    }

    private void SetTags(LevelRecord lr, bool ranked, bool playground, bool rampage, bool PC, bool mobile, bool race, System.Action onFinish = null)
    {
        // Works on a copy so that lr.tags itself is not edited here.
        List<string> tags = lr.tags != null ? new List<string>(lr.tags) : new List<string>();
        // Each managed tag is removed in both its lowercase and capitalised form, then added back
        // in lowercase if its flag is true. Unmanaged tags are kept and come first. Example:
        // ["Ranked","custom"] with ranked and PC true becomes ["custom","ranked","pc"].
        tags.RemoveAll(s => s == "ranked");
        tags.RemoveAll(s => s == "Ranked");

        if (ranked) { tags.Add("ranked"); }
        tags.RemoveAll(s => s == "playground");

        tags.RemoveAll(s => s == "Playground");
        if (playground) { tags.Add("playground"); }

        tags.RemoveAll(s => s == "rampage");
        tags.RemoveAll(s => s == "Rampage");
        if (rampage) { tags.Add("rampage"); }

        tags.RemoveAll(s => s == "pc");
        tags.RemoveAll(s => s == "PC");
        if (PC) { tags.Add("pc"); }

        tags.RemoveAll(s => s == "mobile");
        tags.RemoveAll(s => s == "Mobile");
        if (mobile) { tags.Add("mobile"); }

        tags.RemoveAll(s => s == "race");
        tags.RemoveAll(s => s == "Race");
        if (race) { tags.Add("race"); }

        // Features pass through unchanged. The callback variant is used only when onFinish is
        // given, and SetTagsRoutine always gives one.
        if (onFinish == null) SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeatures(lr, tags.ToArray(), lr.feature);
        else SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(lr, tags.ToArray(), lr.feature, onFinish);
    }

    public void OpenBuildMenu()
    {
        WindowManager.WindowPush(SingleWindow<BuildIndexController>.instance);
    }

    public void FilterAllQuirks()
    {
        // Each filter button sets a category and then refetches online levels, which also clears
        // the selection.
        gridView.SetCategory(CategoryFilter.All);
        ViewAndRefresh();
    }

    public void FilterPublished()
    {
        gridView.SetCategory(CategoryFilter.Published);
        ViewAndRefresh();
    }

    public void FilterPending()
    {
        gridView.SetCategory(CategoryFilter.Pending);
        ViewAndRefresh();
    }

    public void FilterFeatured()
    {
        gridView.SetCategory(CategoryFilter.Featured);
        ViewAndRefresh();
    }

    public void FilterRejected()
    {
        gridView.SetCategory(CategoryFilter.Rejected);
        ViewAndRefresh();
    }

    public void FilterDeactivated()
    {
        gridView.SetCategory(CategoryFilter.Deactivated);
        ViewAndRefresh();
    }

    public void FilterQuickmatch()
    {
        gridView.SetCategory(CategoryFilter.Quickmatch);
        ViewAndRefresh();
    }

    public void FilterPlayground()
    {
        gridView.SetCategory(CategoryFilter.Playground);
        ViewAndRefresh();
    }

    public void FilterRace()
    {
        gridView.SetCategory(CategoryFilter.Race);
        ViewAndRefresh();
    }

    public void FilterRampageQueue()
    {
        gridView.SetCategory(CategoryFilter.RampageQueue);
        ViewAndRefresh();
    }

    public void UE_FilterBySearch()
    {
        // Applies the search text as an offline filter, then refetches like the category filters.
        gridView.SetOfflineSearchFilter(searchField.text);
        ViewAndRefresh();
    }

    public void OpenMultiActionModal()
    {
        multiActionModal.Open();
    }

    public void CloseMultiActionModal()
    {
        multiActionModal.Close();
    }

    public void SortByNewest()
    {
        Debug.LogError("Sort by Newest");
        // Sort changes reorder the grid without refetching and keep selectedLeveList as it is.
        gridView.SetSortNoRefresh(SortMethod.MostRecent);
        ViewAndNoRefresh();
    }

    public void SortByOldest()
    {
        gridView.SetSortNoRefresh(SortMethod.Oldest);
        ViewAndNoRefresh();
    }

    public void SortByPriority()
    {
        gridView.SetSortNoRefresh(SortMethod.Priority);
        ViewAndNoRefresh();
    }

    public void SortByBuilder()
    {
        gridView.SetSortNoRefresh(SortMethod.ByBuilder);
        ViewAndNoRefresh();
    }

    public void SortByAlphAZ()
    {
        gridView.SetSortNoRefresh(SortMethod.AlphaAZ);
        ViewAndNoRefresh();
    }

    public void SortByAlphZA()
    {
        gridView.SetSortNoRefresh(SortMethod.AlphaZA);
        ViewAndNoRefresh();
    }

    public void ViewAndRefresh()
    {
        // Closes the modal, switches to online levels and forces a refresh, then unticks every
        // item and empties the selection.
        CloseMultiActionModal();
        gridView.ViewOnlineLevels();
        gridView.ForceRefresh();
        UnselectSelectedLevels();
    }

    public void ViewAndNoRefresh()
    {
        CloseMultiActionModal();
        gridView.RepopulateGrid();
    }

    public void OpenApproveGeneralDialog(LevelGridElement menuItem)
    {
        actionModal.OpenApproveDialog(menuItem, false);
    }

    public void OpenApproveQuickmatchDialog(LevelGridElement menuItem)
    {
        // The named argument sets the same isQuickmatch flag that the general dialog passes as
        // false.
        actionModal.OpenApproveDialog(menuItem, isQuickmatch: true);
    }

    public void OpenAddToFeaturedDialog(LevelGridElement menuItem)
    {
        actionModal.OpenFeaturedDialog(menuItem, true);
    }

    public void OpenRemoveFromFeaturedDialog(LevelGridElement menuItem)
    {
        actionModal.OpenFeaturedDialog(menuItem, false);
    }

    public void OpenAddToRankedDialog(LevelGridElement menuItem)
    {
        actionModal.OpenRankedDialog(menuItem, true);
    }

    public void OpenRemoveFromRankedDialog(LevelGridElement menuItem)
    {
        actionModal.OpenRankedDialog(menuItem, false);
    }

    public void OpenAddToQuickmatchDialog(LevelGridElement menuItem)
    {
        actionModal.OpenQuickmatchDialog(menuItem, true);
    }

    public void OpenRemoveFromQuickmatchDialog(LevelGridElement menuItem)
    {
        actionModal.OpenQuickmatchDialog(menuItem, false);
    }

    public void OpenRequestChangesDialog(LevelGridElement menuItem)
    {
        actionModal.OpenRequestChangesDialog(menuItem);
    }

    public void OpenRejectDialog(LevelGridElement menuItem)
    {
        actionModal.OpenRejectDialog(menuItem);
    }

    public void OpenDeleteDialog(LevelGridElement menuItem)
    {
        actionModal.OpenDeleteDialog(menuItem);
    }

    public void OpenDeactivateDialog(LevelGridElement menuItem)
    {
        actionModal.OpenDeactivateDialog(menuItem);
    }

    public void OpenArchiveDialog(LevelGridElement menuItem)
    {
        actionModal.OpenArchiveDialog(menuItem);
    }

    private void AddToFeatured(LevelRecord levelRecord)
    {
        // Copies the feature list and adds "staff" only if it is missing, then saves with the tags
        // unchanged and refetches.
        List<string> features = levelRecord != null && levelRecord.feature != null ? new List<string>(levelRecord?.feature) : new List<string>();
        if (!features.Contains("staff"))
        {
            features.Add("staff");
        }
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeatures(levelRecord, levelRecord.tags, features.ToArray());
        ViewAndRefresh();
    }

    private void RemoveFromFeatured(LevelRecord levelRecord)
    {
        List<string> features = levelRecord != null && levelRecord.feature != null ? new List<string>(levelRecord?.feature) : new List<string>();
        // List.Remove drops only the first "staff" entry.
        features.Remove("staff");
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeatures(levelRecord, levelRecord.tags, features.ToArray());
        ViewAndRefresh();
    }

    public string GetSearchText()
    {
        return searchField.text;
    }

    private void HideHiddenGameModes()
    {
        for (int i = 0; i < hiddenGameModes.Length; i++)
        {
            // Each object is shown for admins and hidden for everyone else.
            hiddenGameModes[i].SetActive(LoginManager.isAdmin || (!LoginManager.isBuilder && isBuilderBuild));
        }
    }

    public void InitializeOnStartup()
    {
        gridView?.InstantiateAllButtons();
    }

    public void Toggle()
    {
        if (IsOpen)
        {
            Pop();
        }
        else
        {
            Push(false);
        }
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        // The overmap is hidden after the base push opens this window.
        PersistantSingletonMonobehaviour<OvermapManager>.instance.Hide();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Every time the panel is shown it returns to category All and newest-first sorting. The
        // ViewAndRefresh that follows unticks any selection left from earlier.
        gridView.ResetMenuItemIndex();
        gridView.SetStartingCategory(CategoryFilter.All);
        gridView.SetSort(SortMethod.MostRecent);
        HideHiddenGameModes();
        ViewAndRefresh();
    }
}
