/*
 * Drives one catalog tile that shows either a dye colour or an avatar item, keeping the data in
 * two nullable fields of which at most one is set. SetData stores the data and calls Refresh,
 * which rebuilds the thumbnail, toggle colours, promo ribbon, buy button, set banner, lock overlay
 * and new-alert marker from derived properties that read player level, admin status and the SKU
 * table. Selecting the tile's toggle runs ToggleSelected, which refreshes the parent
 * CatalogDisplay and applies the dye, body or item to the salon preview, then marks the item
 * visited. Tiles are built through Create so the parent display and toggle group are assigned
 * before any selection. A static flag shared by all tiles keeps buy buttons hidden while a
 * purchase is pending.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Daldatec.Catalog;
using TMPro;
using EvviNex;

/// <summary>
/// Displays color or cosmetic items available for purchase.
/// </summary>
public class CatalogItemDisplay : MonoBehaviour {

    #region Shared Data
    /// <summary>
    /// Joined with the item id to form the key for the tile's new/visited alert state; for example,
    /// id 42 gives "AvatarCatalogItemKey42".
    /// </summary>
    public static string avatarPrefix = "AvatarCatalogItemKey";
    /// <summary>
    /// Read only by the item overload of SetData, which shows the id label when this is true and
    /// the app runs in the editor.
    /// </summary>
    static internal bool showDebugText = true;
    const bool useMarketInfo = true;
    const string promoText = "new!";
    const string promoAdminText = "admin";

    #region Shared Purchase Data
    /// <summary>
    /// Shared by every tile; while true, UpdateBuyButton hides the buy button.
    /// CompletePurchaseState, the callback passed with a purchase request, clears it.
    /// </summary>
    public static bool PurchaseInProgress = false;
    #endregion
    #endregion

    #region Serialized Data
    [SerializeField] UnityEngine.UI.Image thumbnailImage;
    [SerializeField] UnityEngine.UI.Image rasterThumbnail;
    [SerializeField] CanvasGroup activeIcon;
    [SerializeField] UnityEngine.UI.Toggle toggle;
    [SerializeField] GameObject activeBlocker;
    [SerializeField] GameObject buyButton;
    [SerializeField] UnityEngine.UI.Graphic buyButtonBackground;
    [SerializeField] TextMeshProUGUI buyButtonText;
    [SerializeField] GameObject roleplaySetButton;
    [SerializeField] CanvasGroup promoRibbon;
    [SerializeField] Image promoRibbonBG;

    [SerializeField] GameObject roleplaySetBanner;
    [SerializeField] Image roleplaySetBannerImage;
    [SerializeField] TextMeshProUGUI roleplaySetBannerText;
    [SerializeField] TextMeshProUGUI promoRibbonText;
    [SerializeField] Color promoColor = Color.magenta;
    [SerializeField] Color adminColor = Color.red;
    [SerializeField] TextMeshProUGUI debugText;
    [SerializeField] GameObject unpurchasedBang;

    [SerializeField] CatalogItemLock lockedOverlay;
    [SerializeField] GameObject unlockLevelDisplay;
    [SerializeField] TextMeshProUGUI unlockLevelLabel;
    #endregion

    #region Private Data
    /// <summary>
    /// Assigned only in Create; ToggleSelected and UE_ShowUnlockLevel call into it.
    /// </summary>
    private CatalogDisplay catalogDisplay;
    /// <summary>
    /// After either SetData overload, exactly one of itemData and dyeData holds a value; before the
    /// first call both are null.
    /// </summary>
    private CatalogItemData? itemData;
    private CatalogDyeData? dyeData;
    #endregion

    #region Dynamic Fields
    /// <summary>
    /// An item is unlocked when owned, when the player level reaches its unlockLevel, or for
    /// admins; dyes count as owned, so they are always unlocked. For example, unlockLevel 5 at
    /// player level 4 stays locked unless owned.
    /// </summary>
    private bool IsUnlocked => IsOwned || (isItem && ProgressionDataManager.PlayerLevel >= itemData.Value.unlockLevel) || LoginManager.isAdmin;
    /// <summary>
    /// Looked up with GetComponent on each access and may be null, which UpdateNewIcon and
    /// SetVisited check for.
    /// </summary>
    private NewAlertElement newAlert => GetComponent<NewAlertElement>();
    private TraitGroupRecord TraitGroupRecord => (isItem && itemData.Value.TraitGroupRecord != null) ? itemData.Value.TraitGroupRecord : null;
    private bool isDye => dyeData != null && dyeData.HasValue;
    private bool isItem => itemData != null && itemData.HasValue;
    /// <summary>
    /// Only an unowned item with an entry in the SKU table keyed by its id can be bought.
    /// </summary>
    private bool IsPurchasable => isItem && !itemData.Value.IsOwned && SkuData.AvatarFriendlyIdToSku.ContainsKey(itemData.Value.id);
    private bool IsOwned => isDye || (isItem && itemData.Value.IsOwned);
    private bool IsPartOfSet => isItem && itemData.Value.TraitGroupRecord != null && !itemData.Value.TraitGroupRecord.RoleplaySetData.Hide;
    private bool IsRoleplaySetListViewOpen => SingleMonoBehaviour<RoleplaySetListView>.instance != null && SingleMonoBehaviour<RoleplaySetListView>.instance.gameObject.activeInHierarchy;
    /// <summary>
    /// An unowned item whose SKU has no digital price; Show hides such tiles for non-admins.
    /// </summary>
    private bool IsPackLimited => !IsOwned && isItem && SkuData.AvatarFriendlyIdToSku.ContainsKey(itemData.Value.id) && !SkuData.AvatarFriendlyIdToSku[itemData.Value.id].HasDigitalPrice;
    /// <summary>
    /// An unowned item counts as stolen when the salon's current nav toggle is previewing it and
    /// does not allow stolen items. Bodies match by body value and other items by default-variant
    /// friendlyId. Admins and dyes never count.
    /// </summary>
    private bool IsStolen {
        get {
            if (LoginManager.isAdmin) return false;
            if (!isItem) return false;
            var salon = SingleMonoBehaviourAuto<SalonController>.instance;
            var navToggle = salon.CurrentNavToggle;
            if (navToggle.AllowStolenItems) return false;
            var unpurchased = !itemData.Value.IsOwned;
            if (itemData.Value.IsBody) {
                return unpurchased && navToggle.CurrentBody && (navToggle.CurrentBody.body == itemData.Value.BodyData.body);
            } else {
                return unpurchased && navToggle.CurrentItem && (navToggle.CurrentItem.LookupData.DefaultVariant.friendlyId == itemData.Value.DefaultVariant.friendlyId);
            }
        }
    }
    /// <summary>
    /// False for dyes; for items, true once the stored alert state is Visited.
    /// </summary>
    public bool HasBeenVisited {
        get {
            if (!isItem) return false;
            var itemLabel = avatarPrefix + itemData.Value.id;
            var state = newAlert.GetState(itemLabel);
            return (state == NewAlertState.Visited);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Shown or hidden, the lock overlay is active only on locked tiles; the refresh runs first so
    /// the overlay state is set last.
    /// </summary>
    public void UE_ShowUnlockLevel(bool show) {
        catalogDisplay.Refresh(this);
        if (unlockLevelDisplay == null) return;
        if (show) {
            unlockLevelDisplay.SetActive(true);
            lockedOverlay.gameObject.SetActive(!IsUnlocked);
        } else {
            unlockLevelDisplay.SetActive(false);
            lockedOverlay.gameObject.SetActive(!IsUnlocked);
        }
    }
    /// <summary>
    /// Instantiates the salon's tile prefab under parent. It unregisters the toggle from any group
    /// the prefab carried before assigning the given group, so the old group no longer tracks it.
    /// </summary>
    public static CatalogItemDisplay Create(Transform parent, CatalogDisplay display, ToggleGroup toggleGroup) {
        var prefab = SingleMonoBehaviourAuto<SalonController>.instance.catalogItemPrefab;
        var go = Instantiate(prefab, parent, false);
        var catItem = go.GetComponent<CatalogItemDisplay>();
        if (catItem.toggle.group != null) {
            catItem.toggle.group.UnregisterToggle(catItem.toggle);
            catItem.toggle.group = null;
        }
        catItem.toggle.group = toggleGroup;
        catItem.catalogDisplay = display;
        return catItem;
    }

    public void SetGroup(ToggleGroup toggleGroup) {
        toggle.SetGroup(toggleGroup);
    }

    public void SetData(CatalogItemData _data) {
        // The id label is visible only in the editor with showDebugText on, but its text is always
        // set.
        if (debugText != null) { debugText.gameObject.SetActive(Application.isEditor && showDebugText); debugText.SetText(_data.id.ToString()); }
        itemData = _data;
        // Clearing the other field keeps the tile from being treated as both item and dye.
        dyeData = null;
        Refresh();
    }

    public void SetData(CatalogDyeData _data) {
        if (debugText != null) { debugText.gameObject.SetActive(false); }
        dyeData = _data;
        itemData = null;
        Refresh();
    }

    /// <summary>
    /// Rebuilds every visual from the current data. The unpurchased marker appears only when the
    /// caller passes showBang and the item is stolen.
    /// </summary>
    public void Refresh(bool showBang = false) {
        SetUnlockLevel();
        UpdateThumbnail();
        UpdateToggleColors();
        UpdateActiveIcon();
        UpdatePromoRibbon();
        UpdateBuyButton();
        UpdateRoleplaySetBanner();
        // When lockedOverlay is assigned, this also hides unlockLevelDisplay.
        UpdateLockStatus();
        UpdateNewIcon();
        if (unpurchasedBang != null) {
            unpurchasedBang.SetActive(showBang && IsStolen);
        }
    }

    /// <summary>
    /// When another item tile is toggled, this tile turns itself off if it shares that item's
    /// category. Dyes and the toggled tile itself are skipped.
    /// </summary>
    public void CheckForExistingCategory(CatalogItemDisplay toggledItem) {
        if (!isItem || toggledItem == null || !toggledItem.isItem) return;
        if (toggledItem.itemData.Value.id == itemData.Value.id) return; // ignore self
        var category = itemData.Value.category;
        if (category.Equals(toggledItem.itemData.Value.category) && toggle.isOn) {
            toggle.isOn = false;
        }
    }

    public void UpdateBuyButton() {
        // Shown only for unlocked, unowned items with a SKU while no purchase is pending. A SKU
        // with no currency also hides it, and the button's colours and price text come from the
        // SKU's currency.
        if (IsUnlocked && IsPurchasable && !PurchaseInProgress) {
            var skuData = SkuData.AvatarFriendlyIdToSku[itemData.Value.id];
            if (skuData.Currency == null) {
                buyButton.SetActive(false);
                return;
            }
            buyButtonBackground.color = skuData.Currency.color;
            buyButtonText.color = skuData.Currency.textColor;
            buyButtonText.text = skuData.PriceText;
            buyButton.SetActive(true);
        } else {
            buyButton.SetActive(false);
        }
    }

    /// <summary>
    /// Starts with the vector thumbnail and switches to the raster image when the item's first
    /// variant has a raster icon. Dyes reuse the salon's colour-icon sprite tinted with the dye
    /// colour.
    /// </summary>
    public void UpdateThumbnail() {
        rasterThumbnail.gameObject.SetActive(false);
        thumbnailImage.gameObject.SetActive(true);
        if (isDye) {
            thumbnailImage.overrideSprite = SingleMonoBehaviourAuto<SalonController>.instance.colorIconSprite;
            thumbnailImage.color = dyeData.Value.color;
        } else if (isItem) {
            var data = itemData.Value;
           
            if (data.variants == null || data.variants.Length < 1) {
                Debug.LogWarning($"No color-icon pair assigned for item #{data.id} (label: {data.label} )!");
            } else if (data.variants[0].rasterIcon != null) {
                rasterThumbnail.gameObject.SetActive(true);
                thumbnailImage.gameObject.SetActive(false);
                rasterThumbnail.sprite = data.variants[0].rasterIcon;
            }
            // Items tint the vector thumbnail black even when the raster image is the one shown.
            thumbnailImage.color = ColorManager.colorMap["black"];
        } else { Debug.LogWarning($"No valid data found for Catalog Item Display (name: {this.name} )"); }
    }

    public void SetUnlockLevel() {
        // Dyes have no unlock level and pass through silently; only a tile holding neither kind of
        // data logs an error.
        if (isItem) { unlockLevelLabel?.SetText(itemData.Value.unlockLevel.ToString()); }
        else if (!isDye) Debug.LogError("No data!");
    }

    public void UpdatePromoRibbon() {
        if (IsUnlocked && isItem) {
            var data = itemData.Value;
            // The admin ribbon needs both an admin login and an item whose userRoles equals Admin;
            // otherwise the promo text and colour are used.
            var isAdmin = LoginManager.isAdmin && data.userRoles == UserRole.Admin;
            promoRibbonBG.color = isAdmin ? adminColor : promoColor;
            promoRibbonText.SetText(isAdmin ? promoAdminText : promoText);
            // Visible only when the item asks for a promo ribbon or the admin case holds; locked
            // items and dyes always hide it.
            promoRibbon.SetAlpha(data.ShowPromoRibbon || isAdmin);
        } else {
            promoRibbon.SetAlpha0();
        }
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Dyes centre the active icon over the middle 60% of the tile (anchors 0.2 to 0.8) and show
    /// it. Items pin it 5 units in from the bottom-left corner and hide it.
    /// </summary>
    private void UpdateActiveIcon() {
        var rect = activeIcon.transform as RectTransform;
        if (isDye) {
            rect.anchorMin = new Vector2(0.2f, 0.2f); // set anchor ^
            rect.anchorMax = new Vector2(0.8f, 0.8f); // set anchor v
            rect.sizeDelta = new Vector2(0.0f, 0.0f); // set boundaries
            rect.pivot = new Vector2(0.5f, 0.5f); // set pivot to anchor
            rect.localPosition = Vector3.zero;
            activeIcon.SetAlpha1();
        } else {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = Vector2.zero;
            rect.anchoredPosition = new Vector3(5f, 5f, 0f);
            activeIcon.SetAlpha0();
        }
    }

    private void UpdateToggleColors() {
        var white = ColorManager.colorMap["white"];
        var lighterGray = ColorManager.colorMap["lighterGray"];
        var darkPurple = ColorManager.colorMap["darkPurple"];

        // The highlight is always dark purple with no fade; the normal, pressed and disabled
        // colours are white for dyes and light gray for items.
        var colorBlock = new ColorBlock {
            colorMultiplier = 1.0f,
            fadeDuration = 0.0f,
            highlightedColor = darkPurple,
        };
        if (isDye) {
            colorBlock.disabledColor = white;
            colorBlock.normalColor = white;
            colorBlock.pressedColor = white;
        } else {
            colorBlock.disabledColor = lighterGray;
            colorBlock.normalColor = lighterGray;
            colorBlock.pressedColor = lighterGray;
        }
        toggle.colors = colorBlock;
    }

    private void UpdateLockStatus() {
        if (lockedOverlay == null) return;
        if (isItem) lockedOverlay.gameObject.SetActive(!IsUnlocked);
        else lockedOverlay.gameObject.SetActive(false);
        unlockLevelDisplay.SetActive(false);
    }

    private void UpdateRoleplaySetBanner() {
        // The banner needs a visible roleplay set on the item and matching set data in the data
        // collection. The group record is looked up again by the item's group for that query.
        if (isItem && TraitGroupRecord != null && !itemData.Value.TraitGroupRecord.RoleplaySetData.Hide) {
            var itemData = this.itemData.Value;
            var roleplaySetRecord = AvatarItemManager.GetTraitGroupRecord(itemData.group);
            if (roleplaySetRecord != null && SingleMonoBehaviour<DataCollectionManager>.instance?.RoleplaySetData?.GetRoleplaySetDataItem(roleplaySetRecord.id) != null) {
                var roleplaySetData = SingleMonoBehaviour<DataCollectionManager>.instance?.RoleplaySetData?.GetRoleplaySetDataItem(roleplaySetRecord.id);
                // The activeSelf checks skip redundant SetActive calls; a missing record or
                // missing set data hides the banner.
                if (!roleplaySetBanner.activeSelf) roleplaySetBanner.SetActive(true);
                roleplaySetBannerImage.sprite = roleplaySetData.Banner;
                roleplaySetBannerText.SetText(roleplaySetData.Label);

            } else if (roleplaySetBanner.activeSelf) roleplaySetBanner.SetActive(false);

        } else if (roleplaySetBanner.activeSelf) roleplaySetBanner.SetActive(false);
    }

    private void EnableRoleplaysetButton(bool state) {
        roleplaySetButton.SetActive(state);
    }

    /// <summary>
    /// An unvisited item is flagged New once the player is above level 1 and has reached an
    /// unlockLevel above 1. For example, unlockLevel 3 at player level 3 is flagged, while
    /// unlockLevel 1 never is. ShowIfNew then shows the marker from the stored state.
    /// </summary>
    public void UpdateNewIcon() {
        if (newAlert == null) return;
        if (!isItem) {
            // Dyes never show the new marker.
            newAlert.EnableObjectsToToggleOn(false);
            return;
        }
        var itemLabel = avatarPrefix + itemData.Value.id;
        var playerLevel = ProgressionDataManager.PlayerLevel;
        if (newAlert.GetState(itemLabel) != NewAlertState.Visited && playerLevel > 1) {
            // New state set by the item's level requirement
            if (itemData.Value.unlockLevel > 1)
                if (playerLevel >= itemData.Value.unlockLevel)
                    newAlert.SetState(itemLabel, NewAlertState.New);
        }
        newAlert.ShowIfNew(itemLabel);
    }

    public bool HasNew() {
        if (!isItem) return false;
        var itemLabel = avatarPrefix + itemData.Value.id;
        return newAlert.GetState(itemLabel) == NewAlertState.New;
    }
    #endregion

    #region Activation Methods
    public void Show() {
        // A tile is hidden when the user is not activated and does not own the item, or when the
        // item is pack-limited; admins see every tile.
        var isLocked = (!LoginManager.user.isActivated && (!IsOwned)) || IsPackLimited;
        gameObject.SetActive(!isLocked || LoginManager.isAdmin);
    }

    public void Clear() {
        gameObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Reads itemData.Value, so it expects an item tile. It looks up the set by the item's group
    /// and asks the salon to open it.
    /// </summary>
    public void UE_OpenRoleplaySetDisplay() {
        var itemData = this.itemData.Value;
        var roleplaySetRecord = AvatarItemManager.GetTraitGroupRecord(itemData.group);
        SalonController.instance.OpenRoleplaySetDisplay(roleplaySetRecord);
    }

    /// <summary>
    /// Setting isOn fires onValueChanged, which runs ToggleSelected through the listener added in
    /// Start.
    /// </summary>
    public void SetToggle(bool is_on = true) {
        if (toggle.isOn != is_on) {
            toggle.isOn = is_on;
        }
    }

    /// <summary>
    /// Listener for the tile's toggle. Deselecting hides the unlock level and the set button, then
    /// refreshes the parent. Selecting hides the unpurchased markers and refreshes around this
    /// tile, then applies the selection to the preview: a dye goes to hair or skin by the current
    /// page tag, an item to the body or its part. Finally it records the item as visited.
    /// </summary>
    public void ToggleSelected(bool isSelected) {
        activeBlocker.SetActive(isSelected);

        // deselected
        if (!isSelected) {
            UE_ShowUnlockLevel(false);
            EnableRoleplaysetButton(false);
            catalogDisplay.Refresh();
            return;
        }

        // selected
        catalogDisplay.ToggleUnpurchasedBangs(false);
        catalogDisplay.Refresh(this);

        SingleMonoBehaviourAuto<SalonController>.instance?.ToggleCurrentNavToggleBang(false);



        if (isDye) {
            var dyeData = this.dyeData.Value;

            if (catalogDisplay.currentPage.tag == Dye.Tag.hair) {

                SalonController.instance.SetHairDye(DyeItemManager.GetItem(dyeData.id), false);
            } else if (catalogDisplay.currentPage.tag == Dye.Tag.skin) {
                SalonController.instance.SetSkinColor(DyeItemManager.GetItem(dyeData.id), false);
            }
        } else if (isItem) {
            var itemData = this.itemData.Value;

            if (itemData.IsBody) {
                SalonController.instance.SetBody(AvatarItemManager.GetBodyType(itemData.id), false);
            } else {
                var dollAccessory = Daldatec.Catalog.Avatar.CategoryToPart(itemData.category);
                SalonController.instance.SetItem(dollAccessory, AvatarItemManager.GetItemWithMeshData(itemData.id), false);
                // The set button appears only for owned items in a visible roleplay set while the
                // set list view is not open.
                EnableRoleplaysetButton(IsOwned && IsPartOfSet && !IsRoleplaySetListViewOpen);
            }
        } else
            Debug.LogError($"No valid data found for Catalog Item Display (name: {this.name} )");


        SetVisited();
    }

    /// <summary>
    /// Stores Visited under the item's alert key and asks the salon to refresh the nav toggle's
    /// alert.
    /// </summary>
    private void SetVisited() {
        if (!isItem || newAlert == null) return;
        newAlert.SetState(avatarPrefix + itemData.Value.id, NewAlertState.Visited);
        SingleMonoBehaviourAuto<SalonController>.instance.RefreshCurrentNavToggleNewAlert();
    }

    /// <summary>
    /// On an unselected tile the first press only selects it. On a selected tile it passes the
    /// item's SKU to the marketplace with CompletePurchaseState as the callback and hides the buy
    /// button.
    /// </summary>
    public void OpenPurchaseConfirm() {
        if (toggle.isOn) {
            SingleMonoBehaviour<MarketplaceController>.instance.ExpressPurchaseIntentWithCallback(SkuData.AvatarFriendlyIdToSku[itemData.Value.id], 0, CompletePurchaseState);
            buyButton.SetActive(false);
            SetVisited();
        } else
            SetToggle(true);
    }

    /// <summary>
    /// Clears the shared purchase flag, then refreshes the salon's catalog display.
    /// </summary>
    public static void CompletePurchaseState() {
        PurchaseInProgress = false;
        SalonController.instance.RefreshCatalogDisplay();
    }

    /// <summary>
    /// Sets the shared flag that UpdateBuyButton reads.
    /// </summary>
    public static void SetPurchaseState(bool state) {
        PurchaseInProgress = state;
    }

    void Start() {
        // Removing all listeners first drops any set on the prefab, leaving ToggleSelected as the
        // only handler.
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(ToggleSelected);
    }
}
