/*
 * Holds the avatar being edited in the salon: item lookups, alt ids, primary and team dyes for
 * each part, plus skin color, hair dye and body type. The per-part data lives in arrays sized by
 * AvatarOutfitData.partCount and indexed by DollParts. Most setters mirror each change to
 * PaperdollController and raise the modified flag unless the call is an initialization. OnExit
 * uses that flag to accept at once, warn about unowned items, or prompt to save. Accepting copies
 * this state into AvatarCustomizationController.outfitData through SaveConfiguration and fades
 * out. RentOutfit and RestoreCachedOutfit swap in a temporary outfit and push it to the local
 * Photon player's properties. The remaining members forward catalog and navbar requests.
 */
using Photon.Pun;
using Daldatec.Catalog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using u;
using UnityEngine;
using UnityEngine.UI;

public class SalonController : SingleMonoBehaviourAuto<SalonController>
{
    [HideInInspector] public string lastActiveColorTag = Dye.Tag.skin;

    [Header("Prefabs")]
    public GameObject catalogItemPrefab;
    [SerializeField] private GameObject avatarMenuButton = null;
    [SerializeField] private GameObject avatarCloseButton = null;

    [Header("Icons")]
    public Sprite lockedIconSprite = null;
    public Sprite currentSelectionIconSprite = null;
    public Sprite colorIconSprite = null;

    [Header("References")]
    [SerializeField] private SalonWindow window = null;
    [SerializeField] private SalonNavbar navbar = null;
    [SerializeField] private CatalogDisplay catalogDisplay = null;

    private SalonNavToggle currentNavToggle = null;

    public SalonNavToggle CurrentNavToggle => currentNavToggle;

    // metadata

    [NonSerialized] public bool modified = false; // is set to true if a part of the model is modified
    [NonSerialized] public bool presetApplied = false; // is set to true if a preset has been applied

    public bool modifiedOrAppliedPreset => modified || presetApplied;

    /// <summary>
    /// Invoked at the end of every SetItem call, even when the part did not change.
    /// </summary>
    Action onSetItem;

    // catalog data

    BodyTypeData bodyType = null;

    /// <summary>
    /// Allocated on first access with partCount entries; the dye arrays below follow the same lazy
    /// pattern.
    /// </summary>
    AvatarItemLookupData[] avatarItems => m_avatarItems ?? (m_avatarItems = new AvatarItemLookupData[AvatarOutfitData.partCount]);
    AvatarItemLookupData[] m_avatarItems = null;

    /// <summary>
    /// The setter replaces the whole array with the caller's array, so it can end up with a length
    /// other than partCount.
    /// </summary>
    int[] altIds { get => m_altIds ?? (m_altIds = new int[AvatarOutfitData.partCount]); set => m_altIds = value; }
    int[] m_altIds = null;

    DyeItemData skinColor;
    DyeItemData hairDye;

    DyeItemData[] primaryDyes => m_primaryDyes ?? (m_primaryDyes = new DyeItemData[AvatarOutfitData.partCount]);
    DyeItemData[] m_primaryDyes = null;   // replaces hard-coded direct primary dye access across many areas

    DyeItemData[] teamDyes => m_teamDyes ?? (m_teamDyes = new DyeItemData[AvatarOutfitData.partCount]);
    DyeItemData[] m_teamDyes = null;   // replaces hard-coded direct team dye access across many areas

    /// <summary>
    /// Holds the player's own outfit while a rented one is worn; null means nothing is cached.
    /// </summary>
    AvatarItemData[] cachedOutfit = null;

    public SalonNavbar SalonNavbar => navbar;
    public SalonWindow SalonWindow => window;
    public CatalogPageData currentCatalogData => catalogDisplay != null ? catalogDisplay.currentPage : null;

    // get body type - defaults to Curvy body if none selected 
    public BodyType BodyType => bodyType == null ? BodyType.Curvy : bodyType.body;
    public BodyTypeData BodyTypeData => bodyType;

    private void OnEnable()
    {
        modified = false;
        presetApplied = false;
        
        avatarMenuButton.SetActive(!LoginManager.user.isActivated);
        avatarCloseButton.SetActive(LoginManager.user.isActivated);
    }

    /// <summary>
    /// A player who is not activated always goes straight to OnAccept, so the first-time flow saves
    /// without a prompt. An activated player with no changes or preset also accepts at once.
    /// Otherwise unowned items lead to the "Go Back"/"Don't Save" dialog, and anything else to the
    /// save prompt.
    /// </summary>
    public void OnExit()
    {
        //Need to handle first time login exit, 
        if(!LoginManager.user.isActivated)
        {
            //Handle new player exit
            OnAccept();
            return;
        }
        else //Handle login exit
        {
            UGen.GALogEvent("AvatarExit", AnalyticsEventFlags.None);
        }
        
        if (!modifiedOrAppliedPreset)
        {
            OnAccept();
            return;
        }

        if (IsWearingStolenClothing())
        {
            var message = "OH NO! You're still wearing items \nthat you haven't purchased yet.";
            AvatarDialogBox.instance.Open(
                message,
                onAccept: SalonController.instance.CurrentNavToggle.UpdateCatalogAndBangs,
                acceptText: "Go Back",
                onReject: OnReject,
                rejectText: "Don't Save"
            );
        }
        else
        {
            // Marked true before the prompt is answered; OnReject sets it back to false.
            AvatarCustomizationController.instance.savedChanges = true;
            var dialog = DialogBox.instance;
            dialog.Open("Save changes to your Avatar before exiting?", OnAccept, "Save", OnReject, "Don't Save", true, OnCloseDialogBox);
            dialog.SetMessageTextColor(Color.white);
        }
    }

    // Added for UnityEvent (inspector) support
    public void SelectDyeToggles(bool state, bool triggerEvent)
    {
        catalogDisplay.SelectDyeToggles(state, triggerEvent);
    }
    
    private void OnCloseDialogBox()
    {

    }

    /// <summary>
    /// Fills outfitData through SaveConfiguration before the fade coroutine starts, so
    /// FadeToExit(true) hands SaveToServer the edited state.
    /// </summary>
    private void OnAccept()
    {
        OnCloseDialogBox();

        if (SalonController.instance.modifiedOrAppliedPreset)
        {
            UGen.GALogEvent("AvatarMakeoversDone", AnalyticsEventFlags.None);
            
            if (LoginManager.IsD0) UGen.GALogTimedEvent("D0AvatarMakeoversDone", "D0screenAvatarInitial", false);
        }

        if (UGen.GetEventTime("MiscEnterCommons", true) > 0) UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons", false);
        
        SaveConfiguration();
        StartCoroutine(FadeToExit(true));
    }

    private void OnReject()
    {
        OnCloseDialogBox();
        AvatarCustomizationController.instance.savedChanges = false;
        StartCoroutine(FadeToExit(false));
    }

    public void ResetLighting()
    {
        LightManager.instance.RestoreColor();
    }
    
    /// <summary>
    /// The steps run in order: fade the splash in, zoom out and take the thumbnail pose, wait 0.1
    /// seconds, save only when asked, restore the drag threshold and lighting, pop the screen, then
    /// fade the splash out.
    /// </summary>
    IEnumerator FadeToExit(bool saveToServer)
    {
        SplashScreen.instance.FadeIn();

        PaperdollView.instance?.SetDizzy(false);

        yield return PaperdollController.instance.ZoomOutRoutine(0f);

        // make sure thumbnail pose is initialized before taking screenshot
        PaperdollView.instance.currentPaperdoll.ThumbnailPose();

        yield return new WaitForSeconds(0.1f);

        // save data and close out
        if (saveToServer)
            yield return AvatarCustomizationController.instance.SaveToServer();

        UIManager.instance.UseDefaultDragThreshold();
        ResetLighting();
        
        // Fix mobile avatar screen to go back to login 
        if (!LoginManager.user.isActivated)
        {
            AvatarCustomizationController.instance.Pop();
            LoginManager.instance.TurnOnMobileCreationPanel();
        }
        else
            AvatarCustomizationController.instance.Pop();

        SplashScreen.instance.FadeOut();
    }

    // body
    public BodyTypeData GetBody()
    {
        return bodyType;
    }

    /// <summary>
    /// Assigning the same body does nothing; a real change always reaches the paperdoll, but only a
    /// change that is not an initialization marks the avatar as modified.
    /// </summary>
    public void SetBody(BodyTypeData body, bool isInitialization)
    {
        if (bodyType != body)
        {
            bodyType = body;

            PaperdollController.instance?.SetBody(bodyType.body);

            if (!isInitialization)
            {
                modified = true;
                BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.TapsInTypes);
            }
        }
    }

    /// <summary>
    /// Falls back to the part's default item when the part index is past the array or the stored
    /// lookup has no DefaultVariant, which is the state of an entry that was never set.
    /// </summary>
    public AvatarItemLookupData GetItem(DollParts part)
    {
        var item = (int)part < avatarItems.Length ? avatarItems[(int)part] : default(AvatarItemLookupData);
        if (item.DefaultVariant == null)
        {
            item = AvatarItemManager.GetItem(AvatarItemLookupData.GetDefaultID(part));
        }
        return item;
    }

    /// <summary>
    /// Resolves the stored friendly id to full mesh data, and uses the part's default item when the
    /// index is out of range or the lookup yields null.
    /// </summary>
    public AvatarItemData GetItemWithMeshData(DollParts part)
    {
        var item = (int)part < avatarItems.Length ? AvatarItemManager.GetItemWithMeshData(avatarItems[(int)part].FriendlyId) : null;
        if (item == null)
        {
            item = AvatarItemManager.GetItemWithMeshData(AvatarItemLookupData.GetDefaultID(part));
        }
        return item;
    }

    public void SetAltIDs(int[] _altIds)
    {
        altIds = _altIds;
    }

    /// <summary>
    /// Caches the current outfit only if none is cached, so repeated rentals keep the first outfit
    /// for RestoreCachedOutfit. Every setter here passes isInitialization false, so renting marks
    /// the avatar modified.
    /// </summary>
    public void RentOutfit(AvatarItemData[] itemList)
    {
        // cache saved outfit if it's not already cached.
        if (!HasCachedOutfit)
            CacheOutfit();

        // set item list 
        SetItemList(itemList);

        // hair dye
        DyeItemData dye = DyeItemManager.GetItem(LoginManager.character.appearance.hairDyeId);
        SetHairDye(dye, false);

        // skin color
        dye = DyeItemManager.GetItem(LoginManager.character.appearance.skinColorId);
        SetSkinColor(dye, false);

        // set body type to what the rented character has from their saved data
        var body = AvatarItemManager.GetBodyType(Mathf.Clamp(LoginManager.character.appearance.bodyType + 1, 1, 2));
        SetBody(body, false);
        
        // save to player props 
        SaveConfiguration(true);
        LoginManager.appearance = AvatarCustomizationController.outfitData.PackData();
        PhotonProps.SetAppearance(PhotonNetwork.LocalPlayer, LoginManager.appearance);
        PlayerCharacter.localInstance?.UpdateAvatar();
    }

    public bool HasCachedOutfit => cachedOutfit != null;

    /// <summary>
    /// Captures the mesh-data item for every part, defaults included, and resets outfitData to the
    /// character's saved appearance.
    /// </summary>
    public void CacheOutfit()
    {
        List<AvatarItemData> items = new List<AvatarItemData>();

        for (int i = 0; i < avatarItems.Length; i++)
        {
            var item = GetItemWithMeshData((DollParts)i);
            items.Add(item);
        }
        
        AvatarCustomizationController.outfitData = LoginManager.character.appearance;
        cachedOutfit = items.ToArray();
    }

    public void RestoreCachedOutfit()
    {
        Debug.LogError($"SalonController::RestoreCachedOutfit -- {cachedOutfit}");
        
        if (cachedOutfit == null)
            return;

        Debug.LogError($"SalonController::RestoreCachedOutfit -- SetItemList");
        // Applied as user edits, not as an initialization, so restoring also marks the avatar
        // modified.
        SetItemList(cachedOutfit);

        // clear it
        cachedOutfit = null;
        
        // Unlike RentOutfit, this save sanitizes, replacing hidden or unowned items with defaults.
        SaveConfiguration();
        LoginManager.appearance = AvatarCustomizationController.outfitData.PackData();
        PhotonProps.SetAppearance(PhotonNetwork.LocalPlayer, LoginManager.appearance);
        PlayerCharacter.localInstance?.UpdateAvatar();
    }

    /// <summary>
    /// Each item lands in the slot named by its own PartCategory, so the array's order does not
    /// matter; an item can overwrite an earlier one for the same part.
    /// </summary>
    public void SetItemList(AvatarItemData[] itemList)
    {
        for (int i = 0; i < itemList.Length; i++)
        {
            var item = itemList[i];
            var __ = item.LookupData;
            SetItem(item.LookupData.PartCategory, item, false);
        }
    }

    /// <summary>
    /// A null item becomes the part's default. The update runs only when the stored item differs
    /// from the new one: it sets the lookup and the paperdoll item, then the team dye. The primary
    /// dye is taken from the item only for parts other than hair, face and facial hair, whose
    /// primary dye follows SetHairDye.
    /// </summary>
    public void SetItem(DollParts part, AvatarItemData item, bool isInitialization)
    {
        if (item == null)
        {
            Debug.LogWarning("Setting avatar item to null.");
            item = AvatarItemManager.GetItemWithMeshData(AvatarItemLookupData.GetDefaultID(part));
        }

        if (AvatarItemManager.GetItemWithMeshData(avatarItems[(int)part].FriendlyId) != item)
        {
            avatarItems[(int)part] = item.LookupData;
            
            PaperdollController.instance?.SetItem(part, AvatarItemManager.GetItemWithMeshData(item.LookupData.FriendlyId));
            
            if (part != DollParts.Hair && part != DollParts.Face && part != DollParts.FacialHair)
            {
                SetPrimaryDye(part, item.LookupData.DefaultVariant.primaryDye);
            }
            
            SetTeamDye(part, item.LookupData.DefaultVariant.teamDye);

            // match paperdoll state with customization data
            PaperdollController.instance?.SetSkinColor(part, skinColor);
            PaperdollController.instance?.SetHairDye(part, hairDye);

            if (!isInitialization)
            {
                modified = true;
                UGen.GALogEvent("TapsIn" + part.ToString(), AnalyticsEventFlags.None);
            }
        }

        onSetItem?.Invoke();
    }

    /// <summary>
    /// Removing first keeps at most one copy of the action subscribed; removing an action that is
    /// absent has no effect.
    /// </summary>
    public void RegisterOnSetItem(Action _onSetItemAction)
    {
        onSetItem -= _onSetItemAction;
        onSetItem += _onSetItemAction;
    }

    public int GetAlt(DollParts part)
    {
        return altIds[(int)part];
    }

    public void SetAlt(DollParts part, int id)
    {
        if (altIds.Length > (int)part)
            altIds[(int)part] = id;
        else
            Debug.LogError("Alt Part out of range " + part);
    }

    // skin
    public DyeItemData GetSkinColor()
    {
        return skinColor;
    }

    public void SetSkinColor(DyeItemData dye, bool isInitialization)
    {
        if (skinColor != dye)
        {
            skinColor = dye;

            PaperdollController.instance?.SetSkinColor(skinColor);

            if (!isInitialization)
            {
                modified = true;
                UGen.GALogEvent("TapsInSkinColor", AnalyticsEventFlags.None);
            }
        }
    }

    // hair

    public DyeItemData GetHairDye()
    {
        return hairDye;
    }

    /// <summary>
    /// Hair dye is stored as the primary dye of face, facial hair and hair, so one call recolors
    /// all three parts.
    /// </summary>
    public void SetHairDye(DyeItemData dye, bool isInitialization)
    {
        if (hairDye != dye)
        {
            hairDye = dye;

            SetPrimaryDye(DollParts.Face, dye);
            SetPrimaryDye(DollParts.FacialHair, dye);
            SetPrimaryDye(DollParts.Hair, dye);

            if (!isInitialization)
            {
                modified = true;
                UGen.GALogEvent("TapsInHairColor", AnalyticsEventFlags.None);
            }
        }
    }

    public DyeItemData GetPrimaryDye(DollParts part)
    {
        return primaryDyes[(int)part];
    }

    public void SetPrimaryDye(DollParts part, DyeItemData dye)
    {
        primaryDyes[(int)part] = dye;
        PaperdollController.instance?.SetPrimaryDye(part, dye);
    }

    public DyeItemData GetTeamDye(DollParts part)
    {
        return teamDyes[(int)part];
    }

    public void SetTeamDye(DollParts part, DyeItemData dye)
    {
        teamDyes[(int)part] = dye;
        PaperdollController.instance?.SetTeamDye(part, dye);
    }

    /// <summary>
    /// Collects the worn items whose Group equals the record's id; items with a null Group are
    /// skipped.
    /// </summary>
    public List<AvatarItemLookupData> GetSetItems(TraitGroupRecord groupRecord)
    {
        var items = new List<AvatarItemLookupData>();
        for (int i = 0; i < avatarItems.Length; i++)
        {
            if (avatarItems[i].Group != null && avatarItems[i].Group.Equals(groupRecord.id))
            {
                items.Add(avatarItems[i]);
            }
        }

        return items;
    }

    // Save

    public void SaveConfiguration(bool skipSanitize = false)
    {
        if (!skipSanitize)
            SanitizeItems();

        int[] ids = new List<AvatarItemLookupData>(avatarItems).ConvertAll(item => item.DefaultVariant != null ? item.FriendlyId : 0).ToArray();
        int[] primary = new List<DyeItemData>(primaryDyes).ConvertAll(item => item ? item.friendlyId : 0).ToArray();
        int[] team = new List<DyeItemData>(teamDyes).ConvertAll(item => item ? item.friendlyId : 0).ToArray();

        AvatarCustomizationController.outfitData.itemIDs = ids;
        AvatarCustomizationController.outfitData.altIDs = altIds;
        AvatarCustomizationController.outfitData.primaryDyeIDs = primary;
        AvatarCustomizationController.outfitData.teamDyeIDs = team;
        AvatarCustomizationController.outfitData.skinColorId = skinColor.friendlyId;
        AvatarCustomizationController.outfitData.hairDyeId = hairDye.friendlyId;
        AvatarCustomizationController.outfitData.bodyType = (int)bodyType.body;
    }

    /// <summary>
    /// Does nothing when the admin own-all flag is on. Otherwise every hidden or unowned part is
    /// replaced with its default: lookup and, except for hair, both dyes are written directly, then
    /// SetItem runs as an initialization, so modified is not raised.
    /// </summary>
    void SanitizeItems()
    {
        if (AdminUtils.ownAllItems)
        {
            return;
        }

        for (int i = 0; i < avatarItems.Length; i++)
        {
            var item = GetItemWithMeshData((DollParts)i);

            if (item.LookupData.HideInGame || !item.LookupData.IsOwned)
            {
                var category = (DollParts)i;
                var defaultItem = AvatarItemManager.GetItemWithMeshData(AvatarItemLookupData.GetDefaultID(category));

                avatarItems[i] = defaultItem.LookupData;

                if (category != DollParts.Hair)
                {
                    primaryDyes[i] = defaultItem.LookupData.DefaultVariant.primaryDye;
                    teamDyes[i] = defaultItem.LookupData.DefaultVariant.teamDye;
                }

                SetItem(category, defaultItem, true);
            }
        }
    }

    /// <summary>
    /// Returns true at the first part whose item is not owned; the admin own-all flag makes it
    /// always false.
    /// </summary>
    public bool IsWearingStolenClothing()
    {
        if (AdminUtils.ownAllItems)
        {
            return false;
        }

        for (int i = 0; i < avatarItems.Length; i++)
        {
            var item = GetItemWithMeshData((DollParts)i);

            if (!item.LookupData.IsOwned)
            {
                return true;
            }
        }

        return false;
    }

    public void OpenCatalogDisplay(CatalogPageData pageData)
    {
        if (NetworkManager.isAvatarCustomization)
        {
            SetOpenLighting();
        }

        catalogDisplay?.Open(pageData);
    }

    public void OpenCurrentCatalogDisplay()
    {
        if (NetworkManager.isAvatarCustomization)
        {
            SetOpenLighting();
        }

        catalogDisplay?.OpenCurrent();
    }

    public void ResetScrollPosition()
    {
        catalogDisplay?.ResetScrollPosition();
    }

    public void RefreshCatalogDisplay()
    {
        catalogDisplay?.Refresh();
    }

    public void SetCurrentNavToggle(SalonNavToggle navToggle)
    {
        currentNavToggle = navToggle;
    }

    public void SetCurrentTabAsVisited()
    {
        // set category data to visited so new catalog items don't show up
        if (currentNavToggle == null)
        {
            return;
        }
        currentNavToggle.PageData.SetNewToVisited();
    }

    /// <summary>
    /// A toggle shows its bang only when the item worn for its part is unowned and that item's
    /// primary category equals the toggle page's category.
    /// </summary>
    public void RefreshUnpurchasedBangs()
    {
        if (navbar == null)
        {
            return;
        }

        for (int i = 0; i < navbar.NavToggles.Length; i++)
        {
            var navToggle = navbar.NavToggles[i];
            // check for the new alert on category toggles
            var data = GetItemWithMeshData(navToggle.PartCategory);
            var isSameCategory = navToggle.PageData.category.Equals(data.LookupData.PrimaryCategory);
            var isPurchased = data.LookupData.IsOwned;
            navToggle.ToggleNavbarBang(!isPurchased && isSameCategory);
        }
    }

    public void RefreshAvailableTabs()
    {
        if (navbar == null)
        {
            return;
        }

        navbar.RefreshToggles();
    }

    public void ToggleCurrentNavToggleBang(bool isOn)
    {
        currentNavToggle.ToggleNavbarBang(isOn);
    }

    public void RefreshCurrentNavToggleNewAlert()
    {
        currentNavToggle.RefreshNewAlert();
    }

    #region Metadata

    /// <summary>
    /// White main light at 0.7 intensity with mid-gray ambient; ResetLighting restores the stored
    /// color when the salon exits.
    /// </summary>
    private void SetOpenLighting()
    {
        LightManager.instance?.SetLightColor(Color.white);
        LightManager.instance?.SetAmbientLightColor(new Color(.5f, .5f, .5f, 1));
        LightManager.instance?.SetLightIntensity(.7f);
    }

    #endregion // Metadata

    #region Options

    // Added for UnityEvent (inspector) support
    public void OpenOptionsMenu() 
    {
        OptionsManager.instance.Push(false);
    }

    #endregion // Options

    // Added for UnityEvent (inspector) support
    public void OpenRoleplaySetDisplay(TraitGroupRecord traitGroup = null)
    {
        // if  (not "open to top level") pass the needed data
        if (traitGroup != null)
            RoleplaySetListView.SetStartingTraitGroup(traitGroup);
        
        navbar.SetRoleplaySetToggle(true);
    }

    // Added for UnityEvent (inspector) support
    public void OpenDyeDisplay()
    {
        navbar.SetDyeToggle(true);
    }

    /// <summary>
    /// Applies a preset and clears modified while setting presetApplied, so OnExit still treats the
    /// avatar as changed.
    /// </summary>
    public void TogglePresetI()
    {
        modified = false;
        presetApplied = true;
        AvatarCustomizationController.instance.TogglePreset();
    }

    /// <summary>
    /// An unmodified avatar gets the preset at once; otherwise the player must confirm discarding
    /// changes, and declining does nothing.
    /// </summary>
    public void TogglePreset()
    {
        if (!modified)
        {
            TogglePresetI();
            return;
        }
        DialogBox.instance.Open("Discard changes and randomize your avatar?", TogglePresetI, "Yes", null, "");
    }
    
    void OnLevelChanged(int _) => RefreshCatalogDisplay();

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ProgressionDataManager.onLevelChanged -= OnLevelChanged;
    }

    void Start()
    {
        // Removing first keeps a single subscription; OnDestroy removes it.
        ProgressionDataManager.onLevelChanged -= OnLevelChanged;
        ProgressionDataManager.onLevelChanged += OnLevelChanged;

        // if we're not logged in, select a random avatar preset so we don't start with stolen clothes
        if(!LoginManager.user.isActivated)
            TogglePreset();

        // initialize UI context to avatar screen
        UIManager.RefreshForContextChange();
    }
}
