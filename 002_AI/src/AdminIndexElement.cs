/*
 * Shows one level in the admin level grid and runs the admin actions for it: opening, deleting,
 * approving, rejecting and tagging it. ConfigureElement must run first, because it stores the
 * LevelGridElement that every other method reads and fills in the status text, date, icons and
 * version count. Tag changes and approve, reject and delete requests copy the target record's tags
 * and show a loading spinner. They then call SaveLoadManager and, in its callback, stop the
 * spinner and ask AdminIndexController to refresh. The context menu is tracked as the active
 * overlay, and Update closes it when a mouse click lands outside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using UnityEngine.SceneManagement;

public class AdminIndexElement : IndexElement
{
    [SerializeField] private TextMeshProUGUI subStatus;
    [SerializeField] private TextMeshProUGUI subDate;

    [SerializeField] private AdminContextMenuController contextMenu;
    [SerializeField] private Toggle checkbox;
    /// <summary>
    /// Icon objects that ConfigureElement switches on or off from the record flags and platform
    /// checks; isFeatured is always switched off here.
    /// </summary>
    [SerializeField] private GameObject isFeatured, isQuickmatch, isPlayground, isRampage, isRace, isPC, isMobile;


    private CanvasGroup canvasGroup;

    private GameObject activeOverlay;

    /// <summary>
    /// Number of copies of the level that exist, from 0 to 3: the activated record, the unactivated
    /// record and the offline file. Build uses it to decide whether to show the version picker.
    /// </summary>
    private int versionCount;

    /// <summary>
    /// Set only by ConfigureElement and read by every action below, so any action called before
    /// configuration dereferences null.
    /// </summary>
    private LevelGridElement menuItem;

    public LevelRecord LevelRecord
    {
        get
        {
            // Returns null while this GameObject is inactive or before ConfigureElement has run,
            // so callers must handle a null record.
            if (!gameObject.activeSelf || menuItem == null) { return null; };

            return menuItem.GetLevelRecord();
        }
    }

    public Toggle Checkbox { get { return checkbox; } }


    //---------- Public Functions ----------//

    public void SetSubmissionStatus(LevelGridElement menuItem)
    {
        string subPrefix = "";
        string dateString = "";

        // Published reads its date, rating and game mode from the activated record, and every
        // other handled status reads from the unactivated record. A status missing from this
        // switch, such as InProgress, leaves subStatus with the text it had before and sets
        // subDate to an empty string.
        switch (menuItem.subStatus)
        {
            case SubStatus.Pending:
                {
                    if (menuItem.pendingStatus == PendingStatus.PendingNew)
                    {
                        subStatus.SetText("Pending New");
                        subPrefix = "Submitted on ";
                        // The date is written as two-digit month, day and year separated by dots.
                        dateString = menuItem.unactivated.updatedAt.ToString("MM.dd.yy");
                    }
                    else
                    {
                        subStatus.SetText("Pending Changes");
                        subPrefix = "Submitted on ";
                        dateString = menuItem.unactivated.updatedAt.ToString("MM.dd.yy");
                    }

                    SetGameType(menuItem.unactivated.GetGameMode());
                }
                break;

            case SubStatus.Published:
                {
                    if (menuItem.pendingStatus == PendingStatus.PendingUpdate)
                    {
                        subStatus.SetText("Pending Update");
                        subPrefix = "Update Submitted on ";
                        dateString = menuItem.activated.updatedAt.ToString("MM.dd.yy");
                    }
                    else
                    {
                        subStatus.SetText("Published");
                        subPrefix = "Published on ";
                        dateString = menuItem.activated.updatedAt.ToString("MM.dd.yy");
                    }

                    // Only the Published branch sets the rating, because only an activated record
                    // is passed to it.
                    daldatecRating.SetDaldatecRating(menuItem.activated);
                    SetGameType(menuItem.activated.GetGameMode());
                }
                break;

            case SubStatus.Rejected:
                {
                    subStatus.SetText("Rejected");
                    subPrefix = "Submitted on ";
                    dateString = menuItem.unactivated.updatedAt.ToString("MM.dd.yy");

                    SetGameType(menuItem.unactivated.GetGameMode());
                }
                break;

            case SubStatus.Deactivated:
                {
                    subStatus.SetText("Deactivated");
                    subPrefix = "Submitted on ";
                    dateString = menuItem.unactivated.updatedAt.ToString("MM.dd.yy");

                    SetGameType(menuItem.unactivated.GetGameMode());
                }
                break;
        }

        // The prefix and date are joined into one string, for example "Published on " followed by
        // the formatted date.
        subDate.SetText(subPrefix + dateString);
    }

    public override void ConfigureElement(LevelGridElement menuItem, bool isLiveGame = false, CategoryFilter catFilter = CategoryFilter.All, GameMode offlineGameMode = GameMode.count)
    {
        // The item is stored before the calls below, although SetSubmissionStatus is passed it
        // directly.
        this.menuItem = menuItem;

        // Elements
        ToggleRatingVisibility(menuItem.activated != null);
        SetSubmissionStatus(menuItem);
        isFeatured.SetActive(false);
        // The quickmatch icon is shown when the activated record is flagged either quickmatch or
        // ranked. Every record-based icon stays hidden when no activated record exists.
        isQuickmatch.SetActive(menuItem.activated != null && (menuItem.activated.isQuickmatch || menuItem.activated.isRanked));
        isPlayground.SetActive(menuItem.activated != null && menuItem.activated.isPlayground);
        isRampage.SetActive(menuItem.activated != null && menuItem.activated.isRampage);
        isRace.SetActive(menuItem.activated != null && menuItem.activated.isRace);
        isPC.SetActive(menuItem.IsOnPC());
        isMobile.SetActive(menuItem.IsOnMobile());

        // Keep track of number of versions
        versionCount = 0;
        // Each existing copy adds one. For example, an activated record plus an offline file gives
        // 2, so Build opens the version picker.
        versionCount += (menuItem.activated != null) ? 1 : 0;
        versionCount += (menuItem.unactivated != null) ? 1 : 0;
        versionCount += (menuItem.existsOffline) ? 1 : 0;
    }

    public void Info()
    {

    }

    public void Build()
    {
        MainMenuManager.PlayGameSelectSound();

        // With two or more copies the admin picks one in the shared version-select modal instead
        // of loading directly.
        if (versionCount > 1)
        {
            LevelVersionSelectModal versionSelect = SingleWindow<BuildIndexController>.instance.versionSelect;
            versionSelect.PopulateBuildInfo(menuItem);
            versionSelect.gameObject.SetActive(true);
        }
        else
        {
            // With at most one copy, the offline file is preferred, then the unactivated record,
            // then the activated one. The file is loaded by name with 0 as the second argument.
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

        // The preview flag is set before the load starts, and nothing in this class resets it.
        UGen.IsAdminPreview = true;

        // The unactivated record is preferred over the activated one, and versionCount is not
        // consulted, unlike Build.
        SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons((menuItem.unactivated != null) ? new LevelRef(menuItem.unactivated, null, false) : new LevelRef(menuItem.activated, null, false), false, VoxelType.playKiosk);
    }

    public void Publish()
    {
        DaldatecSubmissionMenuController daldatecUI = SingleMonoBehaviour<UIManager>.instance.daldatecSubmission;
        // The level name is assigned to the submission controller first, and then its window is
        // opened.
        daldatecUI.daldatecName = menuItem.name;
        daldatecUI.Open();
    }

    public void Delete()
    {
        
    }

    public void DeleteLevel()
    {
        // Setup filname
        string fileName = FileLocations.LevelNameToFilePath(menuItem.name);

        Debug.Log("Delete Level " + fileName);

        MasterAudio.PlaySoundAndForget("deleteLevel");

        // The local file is removed only when the grid reports an offline copy. The path comes
        // from the level name through FileLocations.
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
                // The activated record is sent for deletion only when it has no feature entries,
                // so a level with features keeps its online copy.
                StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(menuItem.activated)));
            }
        }

        if (menuItem.unactivated != null)
        {
            // The requests run as coroutines on this component, so the grid refresh just below
            // starts right away without waiting for them to finish.
            StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(menuItem.unactivated)));
        }

        // refresh grid
        SingleWindow<BuildIndexController>.instance.gridView.ForceRefresh();
    }

    public void EditLevel()
    {
        MainMenuManager.PlayGameSelectSound();

        SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(
                (menuItem.existsOffline) ?
                    new LevelRef(menuItem.name, 0) :
                    (menuItem.unactivated != null) ?
                        new LevelRef(menuItem.unactivated) :
                        new LevelRef(menuItem.activated),
                true, VoxelType.buildKiosk);
    }

    public void AdminContextMenu()
    {
        // The menu is filled for this item before it is shown, so its options match the current
        // record.
        contextMenu.UpdateContextMenu(menuItem);
        contextMenu.Show();

        EventSystem.current.SetSelectedGameObject(contextMenu.gameObject);
        // The menu is recorded as the active overlay, so HideIfClickedOutside can close it on a
        // later click.
        activeOverlay = contextMenu.gameObject;
    }

    /// <summary>
    /// This method and each Open…Dialog method below pass the stored item to the matching dialog on
    /// the AdminIndexController singleton.
    /// </summary>
    public void OpenApproveGeneralDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenApproveGeneralDialog(menuItem);
    }

    public void OpenApproveQuickmatchDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenApproveQuickmatchDialog(menuItem);
    }

    public void OpenAddToFeaturedDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenAddToFeaturedDialog(menuItem);
    }

    public void OpenRemoveFromFeaturedDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenRemoveFromFeaturedDialog(menuItem);
    }

    public void OpenAddToRankedDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenAddToRankedDialog(menuItem);
    }

    public void OpenRemoveFromRankedDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenRemoveFromRankedDialog(menuItem);
    }

    public void OpenAddToQuickmatchDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenAddToQuickmatchDialog(menuItem);
    }

    public void OpenRemoveFromQuickmatchDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenRemoveFromQuickmatchDialog(menuItem);
    }

    public void OpenRequestChangesDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenRequestChangesDialog(menuItem);
    }

    public void OpenRejectDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenRejectDialog(menuItem);
    }

    public void OpenDeleteDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenDeleteDialog(menuItem);
    }

    public void OpenDeactivateDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenDeactivateDialog(menuItem);
    }

    public void OpenArchiveDialog()
    {
        SingleWindow<AdminIndexController>.instance.OpenArchiveDialog(menuItem);
    }

    /// <summary>
    /// These add and remove methods are thin wrappers that pass true or false to the matching
    /// SetFor… helper.
    /// </summary>
    public void AddToRanked()
    {
        SetForRanked(true);
    }

    public void RemoveFromRanked()
    {
        SetForRanked(false);
    }

    public void AddToPlayground()
    {
        SetForPlayground(true);
    }

    public void RemoveFromPlayground()
    {
        SetForPlayground(false);
    }

    public void UE_AddToRampage()
    {
        SetForRampage(true);
    }

    public void UE_RemoveFromRampage()
    {
        SetForRampage(false);
    }

    public void UE_AddToRace()
    {
        SetForRace(true);
    }

    public void UE_RemoveFromRace()
    {
        SetForRace(false);
    }

    public void AddToPC()
    {
        SetForPC(true);
    }

    public void RemoveFromPC()
    {
        SetForPC(false);
    }

    public void AddToMobile()
    {
        SetForMobile(true);
    }

    public void RemoveFromMobile()
    {
        SetForMobile(false);
    }

    /// <summary>
    /// The general approval calls ApproveLevel, and the quickmatch approval only rewrites tags. See
    /// SubmitApproveLevel.
    /// </summary>
    public void UE_ApproveLevelForGeneral()
    {
        SubmitApproveLevel(false);
    }

    public void UE_ApproveLevelForQuickmatch()
    {
        SubmitApproveLevel(true);
    }

    public void UE_RejectSelectedLevel()
    {
        SubmitRejectLevel();
    }

    public void UE_DeleteLevel()
    {
        SubmitDeleteLevel();
    }

    private void SubmitApproveLevel(bool addToQuickmatch)
    {
        // Approval works only on the unactivated record; without one, the method logs and returns
        // before touching the UI.
        LevelRecord approveLevel = menuItem.unactivated;

        if (approveLevel == null)
        {
            Debug.LogError("Can't approve! -> No level (unactivated) found!");

            return;
        }

        // Update tags
        List<string> tagList = (approveLevel.tags != null) ? new List<string>(approveLevel.tags) : new List<string>();

        // The Contains checks keep the tags unique. For example, the tags ["race"] become ["race",
        // "quickmatch", "quickmatchai"], and running it again adds nothing.
        if (addToQuickmatch)
        {
            if (!tagList.Contains("quickmatch"))
            {
                tagList.Add("quickmatch");
            }

            if (!tagList.Contains("quickmatchai"))
            {
                tagList.Add("quickmatchai");
            }
        }

        // The menu is hidden before the spinner starts, and the spinner is stopped only in the
        // request callback.
        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        // Execute
        if (addToQuickmatch)
        {
            // The quickmatch path sends the new tag array with the record's existing features and
            // then returns, so ApproveLevel is not called on this path.
            SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(approveLevel, tagList.ToArray(), approveLevel.feature, delegate
            {
                // Stop spinner
                SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
                // Jump to current filter
                SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
            });  

            return;
        }

        // The `?.` calls in the callback skip the spinner or refresh when that singleton instance
        // is missing.
        SingleMonoBehaviour<SaveLoadManager>.instance.ApproveLevel(new LevelId(approveLevel), delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    private void SubmitRejectLevel()
    {
        // Like approval, rejection only targets the unactivated record.
        LevelRecord rejectLevel = menuItem.unactivated;

        if (rejectLevel == null)
        {
            Debug.LogError("Can't reject! -> No level (unactivated) found!");
            
            return;
        }
        
        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        // Execute request
        SingleMonoBehaviour<SaveLoadManager>.instance.RejectLevel(new LevelId(rejectLevel), delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    private void SubmitDeleteLevel()
    {
        // The activated record is preferred for deletion, and the unactivated one is used only
        // when no activated record exists.
        LevelRecord deleteLevel = (menuItem.activated != null) ? menuItem.activated : (menuItem.unactivated != null) ? menuItem.unactivated : null;

        if (deleteLevel == null)
        {
            Debug.LogError("Can't reject! -> No level (unactivated) found!");

            return;
        }

        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        // Execute request
        SingleMonoBehaviour<SaveLoadManager>.instance.DeleteLevel(new LevelId(deleteLevel), delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    /// <summary>
    /// The tag helpers below all follow the same pattern. Each picks the activated record, or the
    /// unactivated one when there is no activated record, copies its tags, and adds or removes one
    /// tag. It then sends the tags with the unchanged features and refreshes the list in the
    /// callback.
    /// </summary>
    private void SetForRanked(bool add)
    {
        // Target record
        LevelRecord targetLevelRecord = (menuItem.activated != null) ? menuItem.activated : (menuItem.unactivated != null) ? menuItem.unactivated : null;

        // Offline-only levels have no record to tag, so the helper logs and stops here.
        if (targetLevelRecord == null)
        {
            Debug.LogError("Can't set tag 'ranked' -> No online level (activated/unactivated) found!");

            return;
        }

        // Update tags
        List<string> tagList = (targetLevelRecord.tags != null) ? new List<string>(targetLevelRecord.tags) : new List<string>();

        // Adding happens only when the tag is missing, which keeps the array free of duplicates.
        if (add)
        {
            if (!tagList.Contains("ranked")) { tagList.Add("ranked"); }
        }
        else
        {
            // Removal drops every "ranked" entry, however many times it appears.
            tagList.RemoveAll(s => s == "ranked");
            tagList.RemoveAll(s => s == "ranked");
        }

        // The spinner covers the request and is stopped in its callback.
        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        // A new array is passed, and the record's tag array is not modified in place by this
        // method.
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(targetLevelRecord, tagList.ToArray(), targetLevelRecord.feature, delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    private void SetForPlayground(bool add)
    {
        // Target record
        LevelRecord targetLevelRecord = (menuItem.activated != null) ? menuItem.activated : (menuItem.unactivated != null) ? menuItem.unactivated : null;

        if (targetLevelRecord == null)
        {
            Debug.LogError("Can't set tag 'playground' -> No online level (activated/unactivated) found!");

            return;
        }

        // Update tags
        List<string> tagList = (targetLevelRecord.tags != null) ? new List<string>(targetLevelRecord.tags) : new List<string>();

        if (add)
        {
            if (!tagList.Contains("playground")) { tagList.Add("playground"); }
        }
        else
        {
            // Both the lowercase and the capitalized spelling are removed, so for example
            // ["Playground", "race"] becomes ["race"].
            tagList.RemoveAll(s => s == "playground");
            tagList.RemoveAll(s => s == "Playground");
        }

        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(targetLevelRecord, tagList.ToArray(), targetLevelRecord.feature, delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    /// <summary>
    /// Same pattern as SetForRanked, but for the "rampage" tag; removal also drops "Rampage".
    /// </summary>
    private void SetForRampage(bool add)
    {
        // Target record
        LevelRecord targetLevelRecord = (menuItem.activated != null) ? menuItem.activated : (menuItem.unactivated != null) ? menuItem.unactivated : null;

        if (targetLevelRecord == null)
        {
            Debug.LogError("Can't set tag 'rampage' -> No online level (activated/unactivated) found!");
            return;
        }

        // Update tags
        List<string> tagList = (targetLevelRecord.tags != null) ? new List<string>(targetLevelRecord.tags) : new List<string>();

        if (add)
        {
            if (!tagList.Contains("rampage")) { tagList.Add("rampage"); }
        }
        else
        {
            tagList.RemoveAll(s => s == "rampage");
            tagList.RemoveAll(s => s == "Rampage");
        }

        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(targetLevelRecord, tagList.ToArray(), targetLevelRecord.feature, delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    /// <summary>
    /// Same pattern for the "race" tag; removal also drops "Race".
    /// </summary>
    private void SetForRace(bool add)
    {
        // Target record
        LevelRecord targetLevelRecord = (menuItem.activated != null) ? menuItem.activated : (menuItem.unactivated != null) ? menuItem.unactivated : null;

        if (targetLevelRecord == null)
        {
            Debug.LogError("Can't set tag 'race' -> No online level (activated/unactivated) found!");

            return;
        }

        // Update tags
        List<string> tagList = (targetLevelRecord.tags != null) ? new List<string>(targetLevelRecord.tags) : new List<string>();

        if (add)
        {
            if (!tagList.Contains("race")) { tagList.Add("race"); }
        }
        else
        {
            tagList.RemoveAll(s => s == "race");
            tagList.RemoveAll(s => s == "Race");
        }

        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(targetLevelRecord, tagList.ToArray(), targetLevelRecord.feature, delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    /// <summary>
    /// Same pattern for the "pc" tag; removal also drops "PC".
    /// </summary>
    private void SetForPC(bool add)
    {
        // Target record
        LevelRecord targetLevelRecord = (menuItem.activated != null) ? menuItem.activated : (menuItem.unactivated != null) ? menuItem.unactivated : null;

        if (targetLevelRecord == null)
        {
            Debug.LogError("Can't set tag 'pc' -> No online level (activated/unactivated) found!");

            return;
        }

        // Update tags
        List<string> tagList = (targetLevelRecord.tags != null) ? new List<string>(targetLevelRecord.tags) : new List<string>();

        if (add)
        {
            if (!tagList.Contains("pc")) { tagList.Add("pc"); }
        }
        else
        {
            tagList.RemoveAll(s => s == "pc");
            tagList.RemoveAll(s => s == "PC");
        }

        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(targetLevelRecord, tagList.ToArray(), targetLevelRecord.feature, delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }

    /// <summary>
    /// Same pattern for the "mobile" tag; removal also drops "Mobile".
    /// </summary>
    private void SetForMobile(bool add)
    {
        // Target record
        LevelRecord targetLevelRecord = (menuItem.activated != null) ? menuItem.activated : (menuItem.unactivated != null) ? menuItem.unactivated : null;

        if (targetLevelRecord == null)
        {
            Debug.LogError("Can't set tag 'mobile' -> No online level (activated/unactivated) found!");

            return;
        }

        // Update tags
        List<string> tagList = (targetLevelRecord.tags != null) ? new List<string>(targetLevelRecord.tags) : new List<string>();

        if (add)
        {
            if (!tagList.Contains("mobile")) { tagList.Add("mobile"); }
        }
        else
        {
            tagList.RemoveAll(s => s == "mobile");
            tagList.RemoveAll(s => s == "Mobile");
        }

        contextMenu.Hide();
        // Show spinner in scene (level can have many features / ratings etc.)
        SingleMonoBehaviour<LoadingSpinner>.instance?.StartSpinner();
        SingleMonoBehaviour<SaveLoadManager>.instance.SetTagsAndFeaturesAndCallback(targetLevelRecord, tagList.ToArray(), targetLevelRecord.feature, delegate
        {
            // Stop spinner
            SingleMonoBehaviour<LoadingSpinner>.instance?.StopSpinner(false);
            // Jump to current filter
            SingleWindow<AdminIndexController>.instance?.ViewAndRefresh();
        });
    }


    //---------- Helper Functions ----------//

    private SubStatus CatToStatus(CategoryFilter catFilter)
    {
        // Maps a grid filter to the matching submission status, and any filter not listed here,
        // such as All, gives SubStatus.Invalid.
        switch (catFilter)
        {
            case CategoryFilter.Published: return SubStatus.Published;
            case CategoryFilter.InProgress: return SubStatus.InProgress;
            case CategoryFilter.Pending: return SubStatus.Pending;
            case CategoryFilter.Rejected: return SubStatus.Rejected;
            case CategoryFilter.Deactivated: return SubStatus.Deactivated;
            default: return SubStatus.Invalid;
        }
    }

    private void HideIfClickedOutside()
    {
        // Nothing is checked until AdminContextMenu has set an overlay.
        if (activeOverlay == null) { return; }

        // Only the frame in which the left or right button goes down counts, so holding a button
        // does not close the menu again.
        bool mouseClicked = Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1);

        if (!mouseClicked) { return; }

        // The hit test uses the UI camera. A click inside the menu's rectangle keeps it open, and
        // an inactive overlay is ignored while staying recorded.
        if (mouseClicked && activeOverlay.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(activeOverlay.GetComponent<RectTransform>(), Input.mousePosition, CameraManager.uiCamera))
        {
            contextMenu.Hide();

            activeOverlay = null;
        }
    }


    //---------- MonoBehaviour Functions----------//
    void Start()
    {
        // The CanvasGroup is fetched once here; this class does not read it again.
        canvasGroup = GetComponent<CanvasGroup>();
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame so an outside click closes the context menu on the frame it happens.
        HideIfClickedOutside();
    }
}
