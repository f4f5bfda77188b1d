/*
 * Shows one of the player's own levels in the build grid and handles the actions for it: info,
 * build, play, publish, delete and context menu. ConfigureElement stores the LevelGridElement,
 * sets the status marker and game mode, and counts the level's copies. Build and Play use that
 * count to choose between the version picker and a direct load. The info, delete and context
 * overlays are opened through Animator "isOn" flags and recorded as the active overlay. Update
 * closes those overlays on an outside click, and it blocks input to this element while the context
 * menu is open.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using UnityEngine.SceneManagement;

public class BuildIndexElement : IndexElement
{
    /// <summary>
    /// When false, HideIfClickedOutside does nothing, so the overlays stay open until something
    /// else closes them.
    /// </summary>
    public bool useHideBehavior = true;

    /// <summary>
    /// One marker per status, indexed by the integer value of SubStatus.
    /// </summary>
    [SerializeField] private GameObject[] subStatusElements;

    [SerializeField] private LevelVersionSelectModal levelInfo;
    [SerializeField] private ElementNotification elementNotification;

    [SerializeField] private Animator infoLayAnim;
    [SerializeField] private Animator deleteLayAnim;
    [SerializeField] private Animator contextMenuAnim;
    [SerializeField] private Animator notificationAnim;

    private CanvasGroup canvasGroup;

    private GameObject activeOverlay;

    /// <summary>
    /// Counts the activated record, the unactivated record and the offline file, so it ranges from
    /// 0 to 3.
    /// </summary>
    private int versionCount;

    private LevelGridElement menuItem;



    //---------- Public Functions ----------//
    public void PrintLevels()
    {
        if (menuItem.activated != null) { Debug.Log("Has activated: " + menuItem.activated.title); }

        if (menuItem.unactivated != null) { Debug.Log("Has unactivated: " + menuItem.unactivated.title); }

        if (menuItem.existsOffline) { Debug.Log("Has offline version"); }
    }

    public void SetSubmissionStatus(SubStatus subStatus, CategoryFilter catFilter = CategoryFilter.All)
    {
        // Game Mode
        if (subStatus == SubStatus.Published)
        {
            // Published levels take their game mode and rating from the activated record. Rejected
            // and Pending levels use the unactivated record, and InProgress uses the offline game
            // mode.
            SetGameType(menuItem.activated.GetGameMode());

            // Daldatec Rating
            daldatecRating.SetDaldatecRating(menuItem.activated);
        }
        else if (subStatus == SubStatus.Rejected || subStatus == SubStatus.Pending)
        {
            SetGameType(menuItem.unactivated.GetGameMode());
        }
        else if (subStatus == SubStatus.InProgress)
        {
            SetGameType(menuItem.offlineGameMode);
        }

        // Status
        for (int i = 0; i < subStatusElements.Length; i++)
        {
            // Every marker is hidden first, so only one can be visible after reuse.
            subStatusElements[i].SetActive(false);
        }

        // The status value is used as an array index. For example, a status that casts to 2 with
        // four markers shows marker 2, and a value of 4 or more shows none.
        if ((int)subStatus < subStatusElements.Length)
        {
            subStatusElements[(int)subStatus].SetActive(true);
        }
    }

    public void OpenSelectModal()
    {
        SingleMonoBehaviour<MobileBuildIndexWindows>.instance?.OpenSelectMenu(menuItem);
    }

    public override void ConfigureElement(LevelGridElement menuItem, bool isLiveGame = false, CategoryFilter catFilter = CategoryFilter.All, GameMode offlineGameMode = GameMode.count)
    {
        this.menuItem = menuItem;

        // Elements
        ToggleRatingVisibility(menuItem.activated != null);
        SetSubmissionStatus(menuItem.subStatus, catFilter);

        // Keep track of number of versions
        versionCount = 0;
        // Each existing copy adds one. For example, an unactivated record plus an offline file
        // gives 2.
        versionCount += (menuItem.activated != null) ? 1 : 0;
        versionCount += (menuItem.unactivated != null) ? 1 : 0;
        versionCount += (menuItem.existsOffline) ? 1 : 0;
    }

    public void Notification()
    {
        elementNotification.PopulateNotificationInfo("hello");
    }

    public void Info()
    {
        // The info overlay is opened, selected in the EventSystem and recorded so an outside click
        // can close it.
        infoLayAnim.SetBool("isOn", true);

        EventSystem.current.SetSelectedGameObject(infoLayAnim.gameObject);
        activeOverlay = infoLayAnim.gameObject;

        levelInfo.PopulateInfo(menuItem, true);
    }

    public void Build()
    {
        MainMenuManager.PlayGameSelectSound();

        // With two or more copies the shared version-select modal is filled for building.
        // Otherwise the offline file is loaded first, then the unactivated record, then the
        // activated one.
        if (versionCount > 1)
        {
            LevelVersionSelectModal versionSelect = SingleWindow<BuildIndexController>.instance.versionSelect;
            versionSelect.PopulateBuildInfo(menuItem);
            versionSelect.gameObject.SetActive(true);
        }
        else
        {
            SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(
                (menuItem.existsOffline) ?
                    new LevelRef(menuItem.name, 0) :
                    (menuItem.unactivated != null) ?
                        new LevelRef(menuItem.unactivated) :
                        new LevelRef(menuItem.activated),
                true, VoxelType.buildKiosk);
        }
    }

    public void Play()
    {
        MainMenuManager.PlayGameSelectSound();

        if (versionCount > 1)
        {
            LevelVersionSelectModal versionSelect = SingleWindow<BuildIndexController>.instance.versionSelect;
            versionSelect.PopulatePlayInfo(menuItem);
            versionSelect.gameObject.SetActive(true);
        }
        else
        {
            // Play prefers the activated record, then the offline file, then the unactivated
            // record, which is a different order from Build.
            SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(
                (menuItem.activated != null) ?
                    new LevelRef(menuItem.activated, null, false) :
                    (menuItem.existsOffline) ?
                        new LevelRef(menuItem.name, 0, null, false, false) :
                        new LevelRef(menuItem.unactivated, null, false), 
                false, VoxelType.buildKiosk);
        }
    }

    public void Publish()
    {
        // ExecutePublish is passed as a callback to SafeGuard, which decides whether and when it
        // runs.
        SingleWindow<YoungUserProtectionManager>.instance.SafeGuard(() => ExecutePublish());
    }

    private void ExecutePublish()
    {
        DaldatecSubmissionMenuController daldatecUI = SingleMonoBehaviour<UIManager>.instance.daldatecSubmission;
        daldatecUI.daldatecName = menuItem.name;
        daldatecUI.Open();
    }

    public void Delete()
    {
        // Only opens the delete overlay; the files and records are removed in DeleteLevel.
        deleteLayAnim.SetBool("isOn", true);

        EventSystem.current.SetSelectedGameObject(deleteLayAnim.gameObject);
        activeOverlay = deleteLayAnim.gameObject;
    }

    public void DeleteLevel()
    {
        // Setup filname
        string fileName = FileLocations.LevelNameToFilePath(menuItem.name);

        Debug.Log("Delete Level " + fileName);

        MasterAudio.PlaySoundAndForget("deleteLevel");

        if (menuItem.existsOffline)
        {
            // Delete level from custom levels folder
            System.IO.File.Delete(fileName);
        }

        if (menuItem.activated != null)
        {
            // Check if level is submitted before deleting
            if (menuItem.activated.feature == null || menuItem.activated.feature.Length == 0)
            {
                // The activated record is deleted only when it has no feature entries.
                StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(menuItem.activated)));
            }
        }

        if (menuItem.unactivated != null)
        {
            StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(menuItem.unactivated)));
        }

        // reload the offline levels, then refresh grid
        SingleWindow<BuildIndexController>.instance.gridView.ViewOfflineLevels();
        // The refresh comes after the offline list is reloaded, so a deleted local file drops out
        // of the grid.
        SingleWindow<BuildIndexController>.instance.gridView.ForceRefresh();
    }

    public void AdminContextMenu()
    {
        contextMenuAnim.SetBool("isOn", true);

        EventSystem.current.SetSelectedGameObject(contextMenuAnim.gameObject);
        activeOverlay = contextMenuAnim.gameObject;
    }


    //---------- Helper Functions ----------//
    private void HideIfClickedOutside()
    {
        // Returns early when no overlay is open or the hide behavior is switched off.
        if (activeOverlay == null || !useHideBehavior) { return; }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            // The hit test uses CameraManager.camera. An outside click closes all three overlays
            // together, whichever one was open.
            if (activeOverlay.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(activeOverlay.GetComponent<RectTransform>(), Input.mousePosition, CameraManager.camera))
            {
                infoLayAnim.SetBool("isOn", false);
                deleteLayAnim.SetBool("isOn", false);
                contextMenuAnim.SetBool("isOn", false);

                activeOverlay = null;
            }
        }
    }


    //---------- MonoBehaviour Functions----------//
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    // Update is called once per frame
    void Update()
    {
        HideIfClickedOutside();

        // Block navigation while editing element
        if (contextMenuAnim != null)
        {
            // Reading the Animator's "isOn" flag each frame keeps interactability in step with the
            // menu's state.
            canvasGroup.interactable = !contextMenuAnim.GetBool("isOn");
        }
    }
}
