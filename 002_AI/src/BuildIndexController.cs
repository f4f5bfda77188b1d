/*
 * Drives a level list from button handlers. Each filter or sort handler sets a category or sort on
 * gridView, then reloads offline levels and forces a refresh. Enabling the window shows or hides
 * restricted game mode objects and the admin button by login role. It also resets the list
 * position, closes the delete and version modals, and closes any open mobile build index windows.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildIndexController : SingleWindow<BuildIndexController>
{
  public ConfirmDeleteModal confirmDelete;
  public LevelVersionSelectModal versionSelect;
  public LevelInfoModal levelInfo;

  public LevelScrollList gridView;

  public Toggle filterToggle;

  [SerializeField] GameObject adminModeButton;
  public GameObject[] hiddenGameModes;

  bool isBuilderBuild;

  public bool IsStartup { get { return gridView.IsStartup; } }
  public void OpenAdminMenu()
  {
    // Pushes the Window component found on MainMenuManager's admin index panel.
    WindowManager.WindowPush(MainMenuManager.adminIndexPanel.GetComponent<Window>());
  }
  public void FilterAllQuirks ()
  {
    gridView.SetCategory (CategoryFilter.All);
    ViewAndRefresh ();
  }

  public void FilterPublished ()
  {
    gridView.SetCategory (CategoryFilter.Published);
    ViewAndRefresh ();
  }

  public void FilterPending ()
  {
    gridView.SetCategory (CategoryFilter.Pending);
    ViewAndRefresh ();
  }
  public void FilterInProgress ()
  {
    gridView.SetCategory (CategoryFilter.InProgress);
    ViewAndRefresh ();
  }

  public void FilterRejected ()
  {
    gridView.SetCategory (CategoryFilter.Rejected);
    ViewAndRefresh ();
  }

  public void SortByRecent ()
  {
    // A sort change resets the item index before sorting; a filter change keeps the current index.
    gridView.ResetMenuItemIndex ();
    gridView.SetSort (SortMethod.MostRecent);
    ViewAndRefresh ();
  }

  public void SortByPopularity ()
  {
    gridView.ResetMenuItemIndex ();
    gridView.SetSort (SortMethod.Popularity);
    ViewAndRefresh ();
  }

  public void SortByAlphAZ ()
  {
    gridView.ResetMenuItemIndex ();
    gridView.SetSort (SortMethod.AlphaAZ);
    ViewAndRefresh ();
  }

  public void SortByAlphZA ()
  {
    gridView.ResetMenuItemIndex ();
    gridView.SetSort (SortMethod.AlphaZA);
    ViewAndRefresh ();
  }

  /// <summary>
  /// Offline levels are loaded first, and only then is the list refresh forced.
  /// </summary>
  void ViewAndRefresh ()
  {
    gridView.ViewOfflineLevels ();
    gridView.ForceRefresh ();
  }

  void HideHiddenGameModes ()
  {
    for ( int i = 0, l = hiddenGameModes.Length; i < l; i++ )
    {
      // The objects show only for admins or builders; for any other login, every entry is
      // deactivated on each enable.
      hiddenGameModes[i].SetActive ( LoginManager.isAdmin || LoginManager.isBuilder );
    }
  }

  public void InitializeOnStartup ()
  {
    // When gridView is null, the null-conditional operator skips this call.
    gridView?.InstantiateAllButtons ();
  }

  protected void OnEnable()
  {
    HideHiddenGameModes ();
    gridView.ResetMenuItemIndex ();
    if( confirmDelete != null )
      confirmDelete.gameObject.SetActive (false);

    if( versionSelect != null )
      versionSelect.gameObject.SetActive (false);

    // Active the admin mode buttton
    if( adminModeButton != null )
      adminModeButton.SetActive(LoginManager.isAdmin);

    ViewAndRefresh ();

    // Any mobile build index windows still open are closed each time this window is enabled.
    if( SingleMonoBehaviour<MobileBuildIndexWindows>.instance != null )
    {
      SingleMonoBehaviour<MobileBuildIndexWindows>.instance.CloseAll();
    }
  }
}
