/*
 * Keeps the full, sorted list of rows in elements, which ViewOfflineLevels or the ViewOnlineLevels
 * callback replaces. RepopulateGrid is the single drawing path. It filters elements by search text
 * and category, clamps the page, fills a fixed pool of reused row objects through
 * IndexElement.Populate, and rebuilds the page buttons. SetCategory, SetStartingCategory,
 * SetSortNoRefresh, ResetMenuItemIndex and ViewOfflineLevels only change state, so a redraw must
 * follow them. SetSort, SetPage and SetOfflineSearchFilter redraw by themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Paged grid of level rows. Offline view: the player's local files merged with their server
/// records; online view: an arena search. Rows are filtered by category and search text, sorted,
/// and shown itemsPerPage at a time with numbered page buttons.
/// </summary>
public class LevelScrollList : MonoBehaviour
{
    [SerializeField] private GameObject elementPrefab;
    [SerializeField] private Transform content;
    [SerializeField] private Transform paginationContainer;
    [SerializeField] private GameObject paginationPrefab;
    [SerializeField] private int itemsPerPage = 12;
    [SerializeField] private bool isLiveGame;

    /// <summary>
    /// This pool never grows past itemsPerPage, and its objects are reused for every page instead
    /// of being made per row.
    /// </summary>
    private readonly List<GameObject> menuItems = new List<GameObject>();
    private readonly List<GameObject> pageButtons = new List<GameObject>();
    /// <summary>
    /// This list is kept unfiltered; filtering runs again on every draw and page count.
    /// </summary>
    private List<LevelGridElement> elements = new List<LevelGridElement>();
    private CategoryFilter category = CategoryFilter.All;
    private SortMethod sort = SortMethod.MostRecent;
    private string searchFilter = string.Empty;
    /// <summary>
    /// The page is zero-based, while the buttons are numbered from 1.
    /// </summary>
    private int page;
    private bool isStartup = true;

    public bool IsStartup => isStartup;
    public List<GameObject> MenuItems => menuItems;
    /// <summary>
    /// This is ceiling division: 25 matching rows at 12 per page gives (25 + 11) / 12 = 3, and an
    /// empty list gives 1, so page clamps never get a negative upper bound.
    /// </summary>
    public int PageCount => Mathf.Max(1, (Filtered().Count + itemsPerPage - 1) / itemsPerPage);

    /// <summary>
    /// This goes back to the first page because the old page may not exist under the new filter.
    /// </summary>
    public void SetCategory(CategoryFilter filter) { category = filter; page = 0; }
    /// <summary>
    /// Unlike SetCategory, this leaves the page as it is.
    /// </summary>
    public void SetStartingCategory(CategoryFilter filter) => category = filter;
    /// <summary>
    /// This reorders the current elements in place; new lists from either view are sorted again
    /// when they arrive.
    /// </summary>
    public void SetSortNoRefresh(SortMethod method) { sort = method; SortElements(); }
    public void SetSort(SortMethod method) { SetSortNoRefresh(method); ForceRefresh(); }
    public void ResetMenuItemIndex() => page = 0;

    public void SetOfflineSearchFilter(string text)
    {
        // A null is stored as empty, which turns the text filter off.
        searchFilter = text ?? string.Empty;
        page = 0;
        RepopulateGrid();
    }

    public void SetPage(int p)
    {
        // For example, SetPage(5) with 3 pages shows index 2, the last page.
        page = Mathf.Clamp(p, 0, PageCount - 1);
        RepopulateGrid();
    }

    /// <summary>Creates the row objects once, hidden, so opening the browser later is quick.</summary>
    public void InstantiateAllButtons()
    {
        // This only tops the pool up, so once it holds itemsPerPage objects further calls create
        // nothing, and a missing prefab creates none at all.
        while (elementPrefab != null && menuItems.Count < itemsPerPage)
        {
            var go = Instantiate(elementPrefab, content != null ? content : transform);
            go.SetActive(false);
            menuItems.Add(go);
        }
        isStartup = false;
    }

    /// <summary>The player's levels: local .uga files merged by name with their server records.</summary>
    public void ViewOfflineLevels()
    {
        var byName = new Dictionary<string, LevelGridElement>();
        // This returns the element already stored under a name or creates and stores one, so a
        // local file and a server record with the same title merge into one row.
        LevelGridElement Get(string name) => byName.TryGetValue(name, out var e) ? e : byName[name] = new LevelGridElement { name = name };
        try
        {
            foreach (var file in FileLocations.GetOfflineLevels())
            {
                // The file name without its extension is decoded so it can match server record
                // titles.
                var e = Get(FileLocations.Decode(Path.GetFileNameWithoutExtension(file.Name)));
                e.existsOffline = true;
                e.offlineCreationDate = file.CreationTime;
            }
        }
        catch (DirectoryNotFoundException) { }
        foreach (var record in SaveLoadManager.levelRecordCache ?? new LevelRecord[0]) // the player's own arenas (homes are not levels)
        {
            // Records without a title, or owned by another player, are skipped.
            if (record == null || string.IsNullOrEmpty(record.title) || record.owner != LoginManager.ugid) continue;
            var e = Get(record.title);
            // A record fills the activated or unactivated slot, and a later record of the same
            // kind and title replaces an earlier one.
            if (record.isActivated) e.activated = record;
            else e.unactivated = record;
        }
        // Dictionary order carries no meaning, hence the sort.
        elements = byName.Values.ToList();
        SortElements();
    }

    /// <summary>Asks the server for the arenas of the current category and shows them when they arrive.</summary>
    public void ViewOnlineLevels()
    {
        // The request always asks for the first page; paging happens locally on the returned list.
        var data = new SearchArenasData
        {
            Page = 1,
            Status = StatusFor(category),
            Tags = TagFor(category) is string tag ? new[] { tag } : null,
            SortOrder = SortOrderFor(sort),
            SearchString = searchFilter,
        };
        u.Server.PostSearchArena(data, response =>
        {
            // The cache is replaced even when the response has no arenas.
            SaveLoadManager.levelRecordCache = response.arenas ?? new LevelRecord[0];   // the records approve and the level lookups find
            // Each record becomes its own row with no merging by title, and existsOffline stays
            // false.
            elements = (response.arenas ?? new LevelRecord[0]).Select(r => new LevelGridElement
            {
                name = r.title,
                activated = r.isActivated ? r : null,
                unactivated = r.isActivated ? null : r,
            }).ToList();
            SortElements();
            ForceRefresh();
        });
    }

    public void ForceRefresh() => RepopulateGrid();

    public void RepopulateGrid()
    {
        // This makes sure the row pool exists before the first draw.
        InstantiateAllButtons();
        var shown = Filtered();
        // The page is clamped again because a changed filter may have shrunk the list.
        page = Mathf.Clamp(page, 0, PageCount - 1);
        for (int i = 0; i < menuItems.Count; i++)
        {
            // With 12 per page, page 1 and pool slot 3 show shown[15]; slots past the end of shown
            // are hidden.
            int index = page * itemsPerPage + i;
            var go = menuItems[i];
            bool visible = index < shown.Count;
            go.SetActive(visible);
            if (!visible) continue;
            var row = go.GetComponent<IndexElement>();
            if (row != null) row.Populate(shown[index], isLiveGame, category);
        }
        RebuildPagination();
    }

    private void RebuildPagination()
    {
        // The old buttons are destroyed on every redraw, and a fresh set is built.
        foreach (var b in pageButtons) if (b != null) Destroy(b);
        pageButtons.Clear();
        // A single page gets no buttons at all.
        if (paginationPrefab == null || paginationContainer == null || PageCount < 2) return;
        for (int p = 1; p <= PageCount; p++)
        {
            var button = PaginationButton.create(this, paginationPrefab, p);
            button.transform.SetParent(paginationContainer, false);
            // Only the button for the current page is marked active.
            button.GetComponent<PaginationButton>().SetActive(p - 1 == page);
            pageButtons.Add(button);
        }
    }

    /// <summary>
    /// The search is a case-insensitive substring match, and null names are treated as empty.
    /// </summary>
    private List<LevelGridElement> Filtered() => elements.Where(e =>
        (string.IsNullOrEmpty(searchFilter) || (e.name ?? "").IndexOf(searchFilter, StringComparison.OrdinalIgnoreCase) >= 0)
        && MatchesCategory(e)).ToList();

    private bool MatchesCategory(LevelGridElement e)
    {
        var r = e.GetLevelRecord();
        switch (category)
        {
            case CategoryFilter.Published: return e.subStatus == SubStatus.Published;
            case CategoryFilter.Pending: return e.subStatus == SubStatus.Pending;
            // This checks only the local file, so a published level that also exists locally shows
            // here too.
            case CategoryFilter.InProgress: return e.existsOffline;
            case CategoryFilter.Rejected: return e.subStatus == SubStatus.Rejected;
            case CategoryFilter.Deactivated: return e.subStatus == SubStatus.Deactivated;
            case CategoryFilter.Featured: return r != null && r.feature != null && r.feature.Length > 0;
            case CategoryFilter.Quickmatch: return r != null && r.isQuickmatch;
            case CategoryFilter.Ranked: return r != null && r.isRanked;
            case CategoryFilter.Playground: return r != null && r.isPlayground;
            case CategoryFilter.Race: return r != null && r.isRace;
            case CategoryFilter.RampageQueue: return r != null && r.isRampage;
            // All, and any category not listed, lets every row through.
            default: return true;
        }
    }

    private void SortElements()
    {
        Comparison<LevelGridElement> cmp;
        switch (sort)
        {
            case SortMethod.Oldest: cmp = (a, b) => a.lastUpdated.CompareTo(b.lastUpdated); break;
            case SortMethod.AlphaAZ: cmp = (a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase); break;
            case SortMethod.AlphaZA: cmp = (a, b) => string.Compare(b.name, a.name, StringComparison.OrdinalIgnoreCase); break;
            // Comparing b to a puts the highest rating first.
            case SortMethod.Popularity: cmp = (a, b) => Rating(b).CompareTo(Rating(a)); break;
            case SortMethod.ByBuilder: cmp = (a, b) => a.userID.CompareTo(b.userID); break;
            // MostRecent, Priority and any other unlisted method sort newest first.
            default: cmp = (a, b) => b.lastUpdated.CompareTo(a.lastUpdated); break;
        }
        elements.Sort(cmp);
    }

    private static float Rating(LevelGridElement e)
    {
        var r = e.GetLevelRecord();
        // For example, a rating of 8 with a total of 10 gives 0.8, and a total of 0 divides by 1.
        return r == null ? 0f : (float)r.rating.rating / Mathf.Max(1, r.rating.total);
    }

    /// <summary>
    /// Categories with no status of their own ask the server for published arenas.
    /// </summary>
    private static string StatusFor(CategoryFilter c)
    {
        switch (c)
        {
            case CategoryFilter.Pending: return "pending";
            case CategoryFilter.Rejected: return "rejected";
            case CategoryFilter.Deactivated: return "deactivated";
            case CategoryFilter.All: return "all";
            default: return "published";
        }
    }

    private static string TagFor(CategoryFilter c)
    {
        switch (c)
        {
            case CategoryFilter.Featured: return "featured";
            case CategoryFilter.Quickmatch: return "quickmatch";
            case CategoryFilter.Ranked: return "ranked";
            case CategoryFilter.Playground: return "playground";
            case CategoryFilter.Race: return "race";
            case CategoryFilter.RampageQueue: return "rampage";
            default: return null;
        }
    }

    private static string SortOrderFor(SortMethod s)
    {
        switch (s)
        {
            case SortMethod.Oldest: return "oldest";
            case SortMethod.AlphaAZ: return "alphanumeric";
            case SortMethod.AlphaZA: return "alphanumeric_desc";
            case SortMethod.Popularity: return "popular";
            case SortMethod.ByBuilder: return "builder";
            // Priority has a server sort order but no local comparison in SortElements.
            case SortMethod.Priority: return "priority";
            default: return "recent";
        }
    }
}
