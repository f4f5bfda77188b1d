/*
 * Builds and drives the slide-out block palette: it picks one of four block collections for the
 * current mode, creates a tab per category and the groups beneath it, and shows the chosen block's
 * name, cost, limits, stats and buy button. InitPalettes must run before the selection and info
 * methods, because they index into the tab list and the category dictionary it fills. Category
 * keys are contiguous counters that match positions in the tab list. A three-part menu sequence
 * (category, group, subgroup) is stored in fields and then applied by SetPaletteSequence.
 * ShowPalette and HidePalette share one tween handle, so the latest slide cancels the one before
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityStandardAssets.CrossPlatformInput;
using EvviNex;
using EvviNex.TRoutines;

public class BuildPaletteController : SingleMonoBehaviour<BuildPaletteController>
{

    /// <summary>
    /// One collection per PaletteType; SelectPaletteCollection copies the one for the current mode
    /// into currentCollection.
    /// </summary>
    [SerializeField] private BlockPaletteCollection paletteCollection;
    [SerializeField] private BlockPaletteCollection homeCollection;
    [SerializeField] private BlockPaletteCollection gizmoCollection;
    [SerializeField] private BlockPaletteCollection buildOutpostCollection;
    [Space (16)]
    [SerializeField] private BuildCategoryTab categoryTabPrefab;
    [SerializeField] private BuildPaletteGroup paletteGroupPrefab;
    [SerializeField] private BuildPaletteSubGroup paletteSubGroupPrefab;
    [SerializeField] private BuildPaletteGroupDescription paletteGroupDescriptionPrefab;
    [SerializeField] private BuildPaletteItem paletteTab;
    [Space (16)]
    [SerializeField] private RectTransform paletteCategoryParent;
    [SerializeField] private RectTransform paletteGroupParent;
    [SerializeField] private RectTransform paletteSubGroupParent;
    [Space (16)]
    [SerializeField] private BuildPaletteGroupPipProgress pipProgress;
    [SerializeField] private TextMeshProUGUI categoryLabel;
    [SerializeField] private TextMeshProUGUI blockNameLabel;
    [SerializeField] private TextMeshProUGUI blockDescriptionLabel;
    [SerializeField] private TextMeshProUGUI blockExtraTextLabel;
    [SerializeField] private TextMeshProUGUI blockCostLabel;
    [SerializeField] private TextMeshProUGUI blockQtyLabel;
    [SerializeField] private Graphic blockQuantityGraphic;
    [SerializeField] private RectTransform blockQuantityContainer;
    [SerializeField] private Color _inventoryColor;
    [SerializeField] private Color _inventoryEmptyColor;
    [Space (16)]
    [SerializeField] private ScrollRect categoryScrollRect;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject fullClose;
    [SerializeField] private Image paletteTabBG;
    [SerializeField] private BuildPaletteItem singleBlock;
    [SerializeField] private BuildPaletteBlockStatsController blockStats;
    [SerializeField] private Button gizmoBuyButton;
    [SerializeField] private TextMeshProUGUI gizmoBuyButtonLabel;
    [SerializeField] private TextMeshProUGUI progressLabel;
    [SerializeField] private GameObject completePartLabel;
    [Space(16)]
    [SerializeField] private GameObject voxelInfo;
    [SerializeField] private GameObject unlockInfo;
    [SerializeField] private TextMeshProUGUI unlockLevel;
    [SerializeField] private Curve showCurve;
    [SerializeField] private Curve hideCurve;
    [Space(16)]
    [SerializeField] private Color availableTabcolor = Color.blue;
    [SerializeField] private Color unavailableTabcolor = Color.red;

    public RectTransform PaletteCategoryParent { get { return paletteCategoryParent; } }
    public RectTransform PaletteGroupParent { get { return paletteGroupParent; } }
    public RectTransform PaletteSubGroupParent { get { return paletteSubGroupParent; } }

    /// <summary>
    /// The cast assumes this component sits on a UI object, whose transform is a RectTransform.
    /// </summary>
    RectTransform rectTransform { get { return (RectTransform)transform; } }

    /// <summary>
    /// These three collections are filled together by InitPalettes and emptied together by Cleanup.
    /// Tab index i and category key i refer to the same category.
    /// </summary>
    List <BuildCategoryTab> categoryTabList = new List<BuildCategoryTab>();
    List <BuildPaletteGroup> paletteGroups = new List<BuildPaletteGroup>();
    /// <summary>
    /// Keys run 0..n-1 in the order categories were accepted, so they can be used as indexes into
    /// categoryTabList.
    /// </summary>
    Dictionary<int, BuildPaletteCategory> paletteCategories = new Dictionary<int, BuildPaletteCategory>();

    /// <summary>
    /// Anchored x position of the panel when hidden. Start also sets the panel width to its
    /// negation, for example 1724.
    /// </summary>
    public float paletteClosedPosition = -1724;

    /// <summary>
    /// All three start at -1, meaning nothing is selected.
    /// </summary>
    int currentGroupIndex = -1;
    int currentSubGroupIndex = -1;
    int currentCategoryIndex = -1;

    bool paletteIsOpen = true;
    /// <summary>
    /// Single tween handle shared by show and hide. Stopping it before each restart keeps two
    /// slides from fighting over the position.
    /// </summary>
    TRoutine paletteAnim = TRoutine.Null;
    /// <summary>
    /// LoadPreviewBlocks yields once spaceCount exceeds this value, so with 1 it builds two
    /// previews per frame.
    /// </summary>
    int spacer = 1;

    GizmoDataCollection gizmoDataCollection { get { return DataCollectionManager.instance.GizmoData; }  }

    /// <summary>
    /// False both when no instance exists and when the palette is closed.
    /// </summary>
    public static bool isActive { get { return instance != null && instance.PaletteIsOpen; } }
    public bool IsInitialized { get { return isInitialized; } }
    public BuildPaletteController.PaletteType BuildPaletteType { get { return paletteType; } }

    /// <summary>
    /// If the stored index is not a dictionary key (for example -1 before any selection), it is
    /// replaced with the key that AnyKey returns and kept for later calls.
    /// </summary>
    int GetCurrentCategory()
    {
        if (!paletteCategories.ContainsKey(currentCategoryIndex))
            currentCategoryIndex = paletteCategories.AnyKey();

        return currentCategoryIndex;
    }

    /// <summary>
    /// Advances to the next key. Past the last category it falls back to the key from AnyKey
    /// instead of staying out of range.
    /// </summary>
    int GetNextCategory()
    {
        currentCategoryIndex++;
        if (!paletteCategories.ContainsKey(currentCategoryIndex))
            currentCategoryIndex = paletteCategories.AnyKey();

        return currentCategoryIndex;
    }

    public bool PaletteIsOpen { get { return paletteIsOpen; } }

    bool isInitialized;
    BuildPaletteController.PaletteType paletteType;
    public float paletteOpenedPosition;
    BlockPaletteCollection currentCollection;
    bool hasSavedPalette;

    /// <summary>
    /// Passes false for every category and does not use the state argument. It indexes the
    /// dictionary by 0..Count-1, which relies on the contiguous keys.
    /// </summary>
    public void SelecteCategoryToggles(bool state, bool triggerEvent)
    {
        for(int i = 0; i < paletteCategories.Count; i++)
        {
            paletteCategories[i].SelectPaletteGroupToggles(false, triggerEvent);
        }
    }

    /// <summary>
    /// Builds a new array on each read, ordered category, group, subgroup. Changing the returned
    /// array does not change the fields.
    /// </summary>
    public int[] MenuSequence
    {
        get
        {
            return new int[] {currentCategoryIndex, currentGroupIndex, currentSubGroupIndex};
        }
    }

    /// <summary>
    /// A shorter array fills the missing levels with -1. For example, {2} gives category 2, group
    /// -1, subgroup -1.
    /// </summary>
    public void SetMenuSequence(int[] sequence)
    {
        currentCategoryIndex = sequence.Length > 0 ? sequence[0] : -1;
        currentGroupIndex = sequence.Length > 1 ? sequence[1] : -1;
        currentSubGroupIndex = sequence.Length > 2 ? sequence[2] : -1;
    }

    /// <summary>
    /// Slides the panel to the closed position over half a second on start, then sizes its width to
    /// match the closed offset.
    /// </summary>
    void Start()
    {
        HidePalette(0.5f);
        this.rectTransform.sizeDelta = new Vector2(-this.paletteClosedPosition, this.rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// Does nothing until InitPalettes has completed once. After that, re-enabling hides the
    /// selection confirm, except during the replace phase.
    /// </summary>
    void OnEnable()
    {
        if (!isInitialized)
            return;

        if (BuildSelectionConfirm.instance && !SelectionStateManager.instance.isPhaseReplace)
            BuildSelectionConfirm.instance.Hide();
    }

    public void RefreshGroups()
    {
        for (int i = 0; i < paletteGroups.Count; i++)
        {
            paletteGroups[i].RefreshGroupInfo();
        }
    }
    public void RefreshAllLockStatus()
    {
        for (int i = 0; i < paletteGroups.Count; i++)
        {
            paletteGroups[i].UpdateLockIcon();
        }
    }
    public void UpdateTabState()
    {
        QuickPalette.instance.RefreshQuantities();
    }


    /// <summary>
    /// When opening, this logs tutorial and analytics events and records in PlayerPrefs that the
    /// palette has been opened, under the ShowPaletteFingerTut key.
    /// </summary>
    public void UE_TogglePalette()
    {
        if (paletteIsOpen)
            HidePalette(0.5f);
        else
        {
            if (!NUXManager.instance.HasCompletedTarget(NUXTarget.BuildSaveAssociation))
				UGen.GALogTutEvent("GizmoTutOpenPalette");

			ShowPalette(true);
			PlayerPrefs.SetInt(ShowPaletteFingerTut, 1);
			UGen.GALogEventWithCondition("GizmoOpenPalette", SaveLoadManager.isLevelGizmo);

			//for the purpose of offline load assessment the additional bool of IsD0 has been passed in
			UGen.GALogEventWithCondition("D0GizmoOpenPalette", SaveLoadManager.isLevelGizmo && LoginManager.IsD0);
        }
    }

    /// <summary>
    /// Hides only the tab whose category label is "Terminals" and re-activates all others. It
    /// checks the key first because tab index and category key are expected to match.
    /// </summary>
    void HideKioskCategory()
    {
        for (int i = 0; i < categoryTabList.Count; i++)
        {
            if (paletteCategories.ContainsKey(i) && paletteCategories[i].PaletteInfo.category.Equals("Terminals"))
                categoryTabList[i].gameObject.SetActive(false);
            else
                categoryTabList[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Opening releases the FlyUp and FlyDown inputs and hides the mobile build controls before the
    /// panel slides in.
    /// </summary>
    public void ShowPalette(bool showTab = true)
    {
        CrossPlatformInputManager.SetButtonUp("FlyUp");
        CrossPlatformInputManager.SetButtonUp("FlyDown");
        HideKioskCategory();
        HideMobileControls();

        paletteIsOpen = true;
        // The full-close overlay is shown only outside the replace phase.
        fullClose.SetActive(!SelectionStateManager.instance.isPhaseReplace);

        var paletteSlideTween = TweenShortcuts.AnchorPosTo(this.rectTransform, new Vector2(paletteOpenedPosition, 0), 0.5f);
        paletteSlideTween.Ease(showCurve);
        paletteAnim.Stop();
        paletteAnim = paletteAnim.Restart(paletteSlideTween);

        RefreshGroups();
        UpdateInfo();

        ShowPaletteTab(showTab);
        BuildTopBar.instance.UpdateTopBarVisibility();
        QuickPalette.instance.SetTabState(true);

        // If the quick palette's current item has metadata, the palette jumps to that block's
        // category, group and subgroup. Otherwise it opens at the first entry of each level.
        VoxelMetadata offeredPaletteItem = QuickPalette.instance.CurrentQuickItem.BuildPaletteItem.VoxelMetaData;

        if (offeredPaletteItem != null)
            SetPaletteSequence(offeredPaletteItem);
        else
            SetDefaultPaletteSequence();
    }
    static public string ShowPaletteFingerTut = "showPaletteFingerTutKey";

    /// <summary>
    /// Does nothing when no group is selected. Otherwise it refreshes that group and copies its
    /// metadata into the name, description, cost and quantity labels.
    /// </summary>
    public void UpdateInfo()
    {
        if (BuildPaletteGroup.CurrentGroup != null)
        {
            BuildPaletteGroup.CurrentGroup.RefreshGroupInfo();
            VoxelMetadata meta = BuildPaletteGroup.CurrentGroup.VoxelMetaData;

            SetBlockName(meta.label);
            SetBlockGroupDescription(meta.description);
            SetBlockCost(meta.cost);
            SetBlockQty(meta);
        }
    }

    /// <summary>
    /// Unlike UpdateInfo, the description label here shows the block's FriendlyId.
    /// </summary>
    public void SetReplaceInfo(VoxelMetadata metaData)
    {
        SetBlockName(metaData.label);
	    SetBlockGroupDescription(metaData.FriendlyId);
        SetBlockCost(metaData.cost);
        SetBlockQty(metaData);
    }

    /// <summary>
    /// With time 0 the panel snaps closed. The mobile controls come back only in the tween's
    /// OnComplete, so they reappear after the slide ends. Every hide also saves the quick palette.
    /// </summary>
    public void HidePalette(float time = 0.5f)
	{
		paletteIsOpen = false;
		fullClose.SetActive(false);

		ConstructionManager.SetJustDismissedPalette(true);

        var paletteSlideTween = TweenShortcuts.AnchorPosTo(this.rectTransform, new Vector2(paletteClosedPosition, 0), time);
        paletteSlideTween.Ease(hideCurve);
        paletteAnim.Stop();
        paletteAnim = paletteAnim.Restart(paletteSlideTween).OnComplete(ShowMobileControls);

        BuildTopBar.instance.UpdateTopBarVisibility();
        QuickPalette.instance.SetTabState(false);
        QuickPalette.instance.SaveQuickPalette();
    }

    void ShowMobileControls()
    {
        MobileConstructionController.instance.ShowBuildControls(true, true);
    }

    void HideMobileControls()
    {
        MobileConstructionController.instance.ShowBuildControls(false, true);
    }

    public void ShowPaletteTab(bool show)
    {
        paletteTab.gameObject.SetActive(show);
    }

	/// <summary>
	/// Converts a pixel amount into a normalized offset. For example, 100 on content 2000 high adds
	/// 0.05.
	/// </summary>
	public void MoveScrollPosition (float _amt)
	{
		var totalHeight =  scrollRect.content.sizeDelta.y;
		var normalizedAmount = _amt / totalHeight;
		scrollRect.verticalNormalizedPosition += normalizedAmount;
	}
	
    /// <summary>
    /// A vertical normalized position of 1 is the top of a ScrollRect. This clears category
    /// toggles, scrolls both lists to the top and closes the panel instantly.
    /// </summary>
    public void ResetPaletteUI()
    {
        scrollRect.verticalNormalizedPosition = 1;
        categoryScrollRect.verticalNormalizedPosition = 1;

        for (int i = 0; i < categoryTabList.Count; i++)
        {
            categoryTabList[i].Toggle.isOn = false;
            categoryTabList[i].RefreshNewState();
        }
        ShowPaletteTab(true);
        paletteAnim.Stop();
        HidePalette(0.0f);
    }
    
    public void RefreshCurrentTabState()
    {
        for (int i = 0; i < categoryTabList.Count; i++)
        {
            // Check for new blocks
            categoryTabList[i].RefreshNewState();
        }
    }

    /// <summary>
    /// A coroutine cannot start on an inactive object, so in that case the raw index * offset is
    /// written directly without the conversion that LerpScrollPosition applies.
    /// </summary>
    public void SetScrollPosition(float index , float offset = 1 , float time = 0.25f , System.Action onFinish = null)
    {
        if (gameObject.activeInHierarchy)
            StartCoroutine(LerpScrollPosition(index * offset, time , onFinish));
        else
            scrollRect.verticalNormalizedPosition = index * offset;
    }
    
    /// <summary>
    /// After a short delay, tweens to 1 minus index divided by the group container's height. For
    /// example, index 200 with height 1000 ends at 0.8.
    /// </summary>
    IEnumerator LerpScrollPosition(float index , float time = 0.25f , System.Action onFinish = null)
    {
        yield return new WaitForSeconds(0.05f);
        LeanTween.value(scrollRect.gameObject, (float x) => { scrollRect.verticalNormalizedPosition = x; }, this.scrollRect.verticalNormalizedPosition, 1f - index / (paletteGroupParent.sizeDelta.y), time).setOnComplete(onFinish);
    }

    /// <summary>
    /// Shows either the voxel details or the unlock panel, never both, and fills in the unlock
    /// level in both cases.
    /// </summary>
    public void ToggleUnlockInfo(bool isUnlocked, int lvl)
    {
        voxelInfo.SetActive(isUnlocked);
        unlockInfo.SetActive(!isUnlocked);
        unlockLevel.SetText(lvl.ToString());
    }

    public void ForceRebuildLayoutImmediate()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.transform as RectTransform);
    }

    /// <summary>
    /// OrderIndex values go into the sequence as category, group, subgroup. A missing level stays
    /// -1 before the sequence is applied.
    /// </summary>
    public void SetPaletteSequence(VoxelMetadata vmd)
    {
        int[] sequence = new int[] { -1, -1, -1 };
        if (vmd != null)
        {
            sequence[2] = vmd.SubGroup != null ? vmd.SubGroup.OrderIndex : -1;
            sequence[1] = vmd.Group != null ? vmd.Group.OrderIndex : -1;
            sequence[0] = vmd.Category != null ? vmd.Category.OrderIndex : -1;
        }

        SetMenuSequence(sequence);
        SetPaletteSequence();
    }

    /// <summary>
    /// A new int[3] is {0,0,0}, so this selects the first category, group and subgroup.
    /// </summary>
    public void SetDefaultPaletteSequence()
    {
        int[] sequence = new int[3];
        SetMenuSequence(sequence);
        instance.SetPaletteSequence();
    }

    /// <summary>
    /// Returns true when the palette is already built for the current mode and only re-shows the
    /// current category's groups. Otherwise it rebuilds everything and returns false. Mode priority
    /// is Gizmo level, then personal home, then build outpost, then Build.
    /// </summary>
    public bool InitPalettes()
    {
        BuildPaletteController.PaletteType type = SaveLoadManager.isLevelGizmo ? PaletteType.Gizmo : NetworkManager.isPersonalDaldatec ? PaletteType.Home : GameStateManager.IsBuildOutpost ? PaletteType.BuildOutpost : PaletteType.Build;
        if (isInitialized && type == paletteType)
        {
            paletteCategories[currentCategoryIndex].ShowGroups();
            return true;
        }

        // Cleared during the rebuild so that OnEnable and other guards treat the palette as not
        // ready.
        isInitialized = false;

        Cleanup();
        QuickPalette.instance.Cleanup();
        SelectPaletteCollection(type);

  
        var categoryCounter = 0;

        for (var i = 0; i < currentCollection.buildPalettes.Length; i++)
        {
            var blockPalette = currentCollection.buildPalettes[i];

            // Skips null entries, admin-only palettes for non-admins, and palettes hidden from
            // production. None of these advance categoryCounter.
            if (blockPalette == null)
                continue;
            if (blockPalette.adminOnly && !LoginManager.isAdmin)
                continue;
            if (blockPalette.hideFromProd)
                continue;

            var category = new BuildPaletteCategory(blockPalette);
            category.InitBlockGroups(paletteGroupParent, paletteSubGroupParent, paletteGroupPrefab, paletteGroupDescriptionPrefab);
            // A category without groups gets no tab and no key. This keeps keys contiguous with
            // the tab list.
            if (category.PaletteGroups.Count < 1)
                continue;

            category.HideGroups();

            GameObject newObj = Instantiate(categoryTabPrefab.gameObject);
            BuildCategoryTab buildCategoryTab = newObj.GetComponent<BuildCategoryTab>();
            newObj.transform.SetParent(paletteCategoryParent, false);
            newObj.name = blockPalette.name + "Tab";

            buildCategoryTab.SetupTab(blockPalette, category, categoryCounter);
            category.SetIndex(categoryCounter);
            this.categoryTabList.Add(buildCategoryTab);
            this.paletteGroups.AddRange(category.PaletteGroups);
            this.paletteCategories.Add(categoryCounter, category);

            categoryCounter++;
        }

        // After Init, groups with items are hidden until their category is shown. Groups with no
        // items are removed from paletteGroups so later loops skip them.
        List<BuildPaletteGroup> emptyGroups = new List<BuildPaletteGroup>();
        for(int i = 0; i < paletteGroups.Count; i++)
        {
            var group = paletteGroups[i];

            if (group == null)
                continue;

            group.Init();

            if (group != null && group.PaletteItems != null && group.PaletteItems.Count > 0)
                group.gameObject.SetActive(false);
            else
                emptyGroups.Add(group);
        }

        for (var i = 0; i < emptyGroups.Count; i++)
        {
            var group = emptyGroups[i];

            if (group == null)
                continue;

            paletteGroups.Remove(group);
            group.gameObject.SetActive(false);
        }

        // Previews are built over several frames by the coroutine, so they may not all exist when
        // this method returns.
        TRoutine.Start(LoadPreviewBlocks());

        isInitialized = true;

        // Assumes at least one category was accepted, since it indexes the first tab.
        categoryTabList[0].SetCategory();
        paletteCategories[currentCategoryIndex].ShowGroups();
        // If the quick palette could not be set from the collection's default, the first group of
        // the current category is selected and toggled on.
        hasSavedPalette = QuickPalette.instance.SetDefaultPalette(currentCollection.defaultQuickPalette);

        if (!hasSavedPalette)
        {
            paletteCategories[currentCategoryIndex].PaletteGroups[0].SetBlock();
            paletteGroups[0].Toggle.isOn = true;
        }

        return false;
    }

    /// <summary>
    /// Creates one preview per group and yields at end of frame after every spacer + 1 groups,
    /// which spreads the work across frames.
    /// </summary>
    IEnumerator LoadPreviewBlocks()
    {
        int spaceCount = 0;

        for(int i = 0; i < paletteGroups.Count; i++)
        {
            var group = paletteGroups[i];

            if (group == null)
                continue;

            group.CreatePreview(group.GroupItem);

            spaceCount++;
            if (spaceCount > spacer)
            {
                spaceCount = 0;
                yield return new WaitForEndOfFrame();
            }
        }
    }

	/// <summary>
	/// Deleting the saved key forces SetDefaultPalette to rebuild from the collection's default
	/// list. It does nothing before a collection has been chosen.
	/// </summary>
	public void ResetDefaultPalette()
    {
        if (currentCollection == null) return;

        PlayerPrefs.DeleteKey(QuickPalette.instance.QuickPaletteKey);
        QuickPalette.instance.SetDefaultPalette(currentCollection.defaultQuickPalette);
    }

    public void SetCurrentGroupIndex(int _index)
    {
        this.currentGroupIndex = _index;
    }

    public void SetCurrentSubGroupIndex(int _index)
    {
        this.currentSubGroupIndex = _index;
    }

    /// <summary>
    /// Clamping each entry to a minimum of 0 turns an unset -1 into 0, so a missing level falls
    /// back to the first tab, group or item. Each level is then clamped to its list's last index.
    /// For example, group 7 in a category with 3 groups selects group 2.
    /// </summary>
    public void SetPaletteSequence()
    {
        int gIndex = Mathf.Clamp(MenuSequence[0], 0, MenuSequence[0]);
        int sIndex = Mathf.Clamp(MenuSequence[1], 0, MenuSequence[1]);
        int iIndex = Mathf.Clamp(MenuSequence[2], 0, MenuSequence[2]);

        if (gIndex >=0 && categoryTabList.Count > 0)
        {
            gIndex = Mathf.Clamp(gIndex, 0, categoryTabList.Count - 1);
            categoryTabList[gIndex].SetToggle(true);

            if ( sIndex >=0 && paletteCategories[gIndex].PaletteGroups.Count > 0 )
            {
                sIndex = Mathf.Clamp(sIndex, 0, paletteCategories[gIndex].PaletteGroups.Count - 1);
                paletteCategories[gIndex].PaletteGroups[sIndex].SetToggle(true);
                paletteCategories[gIndex].PaletteGroups[sIndex].ShowGroup(true);

                if (iIndex >= 0 && paletteCategories[gIndex].PaletteGroups[sIndex].PaletteItems.Count > 0)
                {
                    iIndex = Mathf.Clamp(iIndex, 0, paletteCategories[gIndex].PaletteGroups[sIndex].PaletteItems.Count - 1);
                    paletteCategories[gIndex].PaletteGroups[sIndex].PaletteItems[iIndex].SetToggle(true);
                    paletteCategories[gIndex].PaletteGroups[sIndex].PaletteItems[iIndex].ShowGroup(true);
                }

            }
        }

        // After the tabs are toggled, the quick palette re-highlights its current item so both
        // views agree.
        QuickPalette.instance.ToggleOnCurrentQuickItem();
    }

    public void DeSelectAllCategoryTabs()
    {
        for (int i = 0; i < categoryTabList.Count; i++)
        {
            categoryTabList[i].Toggle.SetIsOn(false);
        }
    }

    /// <summary>
    /// Unknown values fall back to the Build collection.
    /// </summary>
    void SelectPaletteCollection(BuildPaletteController.PaletteType _type)
    {
        paletteType = _type;
        switch(paletteType)
        {
            case BuildPaletteController.PaletteType.Build:
                currentCollection = paletteCollection;
                break;

            case BuildPaletteController.PaletteType.Home:
                currentCollection = homeCollection;
                break;

            case BuildPaletteController.PaletteType.Gizmo:
                currentCollection = gizmoCollection;
                break;


            case BuildPaletteController.PaletteType.BuildOutpost:
                currentCollection = buildOutpostCollection;
                break;

            default:
                currentCollection = paletteCollection;
                break;
        }
    }

    public void ClearItemDescription()
    {
    }

    /// <summary>
    /// Rejects an index that is not a key and logs an error. Otherwise it hides every other
    /// category before showing this one's groups.
    /// </summary>
    public void SetCategory(int _index, string _label)
    {
        if (!paletteCategories.ContainsKey(_index))
        {
            Debug.LogError("Category dict does not contain key " + _index);
            return;
        }

        currentCategoryIndex = _index;
        categoryLabel.SetText(_label);
        HideAll(currentCategoryIndex);
        paletteCategories[currentCategoryIndex].ShowGroups();
        RefreshGroups();
    }

    public void SetBlockName(string _name)
    {
        blockNameLabel.SetText(_name);
    }

    public void SetBlockGroupDescription(string _groupDescription)
    {
        blockDescriptionLabel.SetText(_groupDescription);
    }

    public void SetBlockCost(int _costText)
    {
        blockCostLabel.SetText(_costText.ToString());
    }

    /// <summary>
    /// In a Gizmo level, gizmo blocks use inventory quantity. Everything else uses the metadata
    /// limit minus the blocks already placed. A negative limit hides both quantity widgets.
    /// </summary>
    public void SetBlockQty(VoxelMetadata _meta)
    {
        int maxQty = (paletteType == PaletteType.Gizmo && _meta.IsGizmoBlock) ? InventoryManager.GetGizmoBlockQty(_meta.FriendlyId) : _meta.maxQty;

        if (maxQty < 0)
        {
            this.blockExtraTextLabel.transform.parent.gameObject.SetActive(false);
            this.blockQuantityContainer.gameObject.SetActive(false);
            return;
        }

        blockQuantityContainer.gameObject.SetActive(true);

        // For example, a limit of 10 with 4 placed shows "x6". Zero or less switches to the empty
        // color.
        int remainingCount = (paletteType == PaletteType.Gizmo && _meta.IsGizmoBlock) ? remainingCount = maxQty : maxQty - ConstructionManager.GetVoxelCount(_meta.voxelType, null);

        blockQtyLabel.SetText($"x{remainingCount}");

        Color qtyColor = remainingCount <= 0 ? _inventoryEmptyColor : _inventoryColor;
        this.blockQuantityGraphic.color = qtyColor;
        this.blockQtyLabel.color = qtyColor;

        // The suffix depends on mode. The home check comes first, so it takes priority over the
        // Gizmo level text.
        string extra = NetworkManager.isPersonalDaldatec ? " in your Home Base" : (SaveLoadManager.isLevelGizmo) ? " per Gizmo" : " per Daldatec";

        this.blockExtraTextLabel.transform.parent.gameObject.SetActive(_meta.maxQty > 0);


        if (_meta.maxQty > 0)
        {
            this.blockExtraTextLabel.SetText($"Limit {_meta.maxQty}{extra}");
        }

        // The limit text's color counts blocks by voxel category. This can differ from the
        // per-type count used for the quantity label.
        int usedBlocks = ConstructionManager.GetVoxelCount(_meta.VoxelCategories);
        int remainingBlocks = _meta.maxQty - usedBlocks;

        bool noneLeft = (_meta.maxQty > 0 || _meta.IsGizmoBlock) && remainingBlocks <= 0;
        this.blockExtraTextLabel.color = noneLeft ? _inventoryEmptyColor : _inventoryColor;
    }

    public void SetBlockPreview(BuildToolItemMetadata _meta)
    {
        QuickPalette.instance.SetBlockPreview(_meta);
    }

    /// <summary>
    /// Destroys the previous preview first, so only one exists. It then disables the first child
    /// Animator so the preview stays still.
    /// </summary>
    public void SetBlockPreviewForSingle(BuildToolItemMetadata _meta)
    {
        this.ClearSingleBlockPreview();
        this.singlePreviewBlock = _meta.Create(singleBlock);

        Animator anim = singlePreviewBlock.GetComponentInChildren<Animator>();
        if (anim != null)
            anim.enabled = false;
    }

    void ClearSingleBlockPreview()
    {
        if (this.singlePreviewBlock != null)
            DestroyImmediate(this.singlePreviewBlock);
    }

    GameObject singlePreviewBlock;

    public void ToggleBlockStats(bool state, bool isGizmoBlock = true, bool isEngine = false)
    {
        blockStats.gameObject.SetActive(state);
        blockStats.ToggleStatsGroup(isGizmoBlock, isEngine);
    }

    public void SetBlockStats(GizmoStatsBlockData blockData, float durability, float mass)
    {
        blockStats.SetBlockStats(blockData, durability, mass);
    }

    /// <summary>
    /// When state is false, blockGroup is not read, so callers pass null.
    /// </summary>
    public void SetPipProgress(BlockGroup blockGroup, bool state)
    {
        pipProgress.gameObject.SetActive(state);
        if(state)
        {
            pipProgress.InitPips(blockGroup.Metadata.cards_required);
            pipProgress.UpdatePipProgress(blockGroup.Metadata.cards);
        }
    }

    public void SetCountLabel(bool state)
    {
        blockQuantityContainer.gameObject.SetActive(state);
    }

    /// <summary>
    /// Hiding also hides the buy button and pips. Showing in a Gizmo level removes the 3D preview.
    /// Elsewhere, a preview is built from the block's metadata.
    /// </summary>
    public void SetForSingle(bool show, BlockGroup blockGroup = null)
    {
        singleBlock.gameObject.SetActive(show);
        ToggleBuyButton(show);
        if (!show)
        {
            SetPipProgress(null, false);
            return;
        }
        VoxelMetadata meta = blockGroup.Metadata;
        GizmoStatsBlockData gizmoStatsData = null;
        if (SaveLoadManager.isLevelGizmo)
        {
            ClearSingleBlockPreview();
        }
        else
        {
            SetBlockPreviewForSingle(meta);
        }
        gizmoDataCollection.TryGetStatBlock(meta.voxelType, out gizmoStatsData);

        // For a non-gizmo block, or outside a Gizmo level, a block with no stat data skips the SKU
        // check. The buy button then appears only if the group is purchasable.
        if (!meta.IsGizmoBlock || !SaveLoadManager.isLevelGizmo)
        {
            if (gizmoStatsData == null)
            {
                SetPipProgress(null, false);
                if (blockGroup.IsPurchasable)
                    SetupBuyButton(blockGroup);
                else
                    ToggleBuyButton(false);
                return;
            }
        }

        var friendlyId = meta.FriendlyId;
        // Blocks that reach this point need a SKU entry. Without one, an error is logged and the
        // buy button is left as ToggleBuyButton set it.
        if (!SkuData.BlockIdToSku.ContainsKey(friendlyId))
        {
            Debug.LogError("No Skudata for block with friendly id <" + friendlyId + "> !");
            return;
        }

        SetupBuyButton(blockGroup);
    }

    /// <summary>
    /// Owned blocks get a dollar "Buy More" button and show bonus-part pips only when they have
    /// gizmo stats. Unowned blocks always show completion pips, and the price comes from the SKU
    /// when no cards are required, otherwise from the crystal price.
    /// </summary>
    void SetupBuyButton(BlockGroup blockGroup)
    {
        if(blockGroup.IsOwned)
        {
            var currency = MarketplaceController.Dollars;
            gizmoBuyButton.colors = currency.GetColorBlock();
            gizmoBuyButtonLabel.color = currency.textColor;
            gizmoBuyButtonLabel.SetText("Buy More");
            SetCountLabel(true);
            completePartLabel.SetActive(false);
            progressLabel.SetText("BONUS PART PROGRESS");
            SetPipProgress(blockGroup, blockGroup.Metadata.HasGizmoStats);
        }
        else
        {
            SetCountLabel(false);
            completePartLabel.SetActive(true);
            progressLabel.SetText("COMPLETE PROGRESS");
            SetPipProgress(blockGroup, true);

            var sku = SkuData.BlockIdToSku[blockGroup.Metadata.FriendlyId];
            // An unowned block whose SKU has no currency cannot be bought here, so the button is
            // hidden.
            if(sku.Currency == null)
            {
                ToggleBuyButton(false);
                return;
            }

            if (blockGroup.Metadata.cards_required < 1)
            {
                gizmoBuyButton.colors = sku.Currency.GetColorBlock();
                gizmoBuyButtonLabel.color = sku.Currency.textColor;
                gizmoBuyButtonLabel.text = sku.PriceText;
            }
            else
            {
                var currency = MarketplaceController.Crystals;
                gizmoBuyButton.colors = currency.GetColorBlock();
                gizmoBuyButtonLabel.color = currency.textColor;
                gizmoBuyButtonLabel.text = blockGroup.Metadata.CrystalPriceTextForButtons;
            }
        }
    }

    public void ToggleBuyButton(bool state)
    {
        gizmoBuyButton.gameObject.SetActive(state);
    }

    /// <summary>
    /// The order matters: an unowned, unlocked block with pips left goes to the unlock request,
    /// otherwise a purchasable one opens the purchase confirm. Owned blocks, and those that match
    /// neither case, go to an express purchase of the block's SKU.
    /// </summary>
    public void UE_BuyMoreGizmoBlocks()
    {
        BuildPaletteGroup group = BuildPaletteGroup.CurrentGroup;
        if (group == null || group.VoxelMetaData == null)
            return;

        var friendlyId = group.VoxelMetaData.FriendlyId;
        if (!SkuData.BlockIdToSku.ContainsKey(friendlyId))
        {
            Debug.LogError("No Skudata for block with friendly id <" + friendlyId + "> !");
            return;
        }

		if (!group.IsOwned && group.IsUnlocked && SkuData.BlockIdToSku.ContainsKey(group.GroupInfo.Metadata.FriendlyId))
        {
            if (group.HasPipsLeft)
            {
                MarketplaceController.instance.UnlockGizmoBlockRequest(group.VoxelMetaData, SkuData.BlockIdToSku[friendlyId], () => { UGen.GALogEvent("GizmoBlocksUnlocked"); });
                return;
            }
            if (group.IsPurchasable)
            {
                group.UE_OpenPurchaseConfirm();
                return;
            }
        }

		MarketplaceController.instance.ExpressPurchaseIntentNoCheck(SkuData.BlockIdToSku[friendlyId], 0);
    }


    /// <summary>
    /// A negative index hides every category. Otherwise all categories except that key hide their
    /// groups and palette items.
    /// </summary>
    public void HideAll(int exceptedIndex = -1)
    {
        foreach (KeyValuePair<int, BuildPaletteCategory> entry in paletteCategories)
        {
            if (exceptedIndex < 0 || entry.Key != exceptedIndex)
            {
                entry.Value.HideGroups();
                entry.Value.HideAllPaletteItems();
            }
        }
    }

    /// <summary>
    /// Walks both lists from the end and destroys their objects, calling each group's own Cleanup
    /// first, then empties all three collections so InitPalettes starts from nothing.
    /// </summary>
    void Cleanup()
    {
        for (var i = categoryTabList.Count - 1; i >= 0; i--)
        {
            Destroy(categoryTabList[i].gameObject);
        }
        for (var i = paletteGroups.Count - 1; i >= 0; i--)
        {
            paletteGroups[i].Cleanup();
            Destroy(paletteGroups[i].gameObject);
        }

        categoryTabList.Clear();
        paletteGroups.Clear();
        paletteCategories.Clear();
    }


    public enum PaletteType
    {
        Build,
        Home,
        Gizmo,
        BuildOutpost
    }
}
