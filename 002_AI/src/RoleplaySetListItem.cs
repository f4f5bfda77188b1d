/*
 * Drives one entry in the roleplay set list. SetData stores the set's record and data, shows its
 * title and icon, and builds a map from category to progress item. The map shows one progress item
 * per required category, plus the RoleplaySets item when the set has any optional category. Start
 * registers UpdateProgressItems with the salon, and on each set-item event it clears every marker
 * and re-marks the categories the salon reports for this set. Turning the entry on makes it the
 * list view's current set and opens the catalog display.
 */
using System.Collections.Generic;
using Daldatec.Catalog;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoleplaySetListItem : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI roleplaySetLabel;
    [SerializeField] private Image roleplaySetIcon;
    [SerializeField] private RoleplaySetProgressItem[] progressItems;
    [SerializeField] private Color iconBaseColor = Color.black;
    [SerializeField] private Color iconActiveColor = Color.black;

    private TraitGroupRecord traitGroupRecord;
    /// <summary>
    /// Rebuilt by InitProgressItems; the first progress item for a category wins and later
    /// duplicates are skipped.
    /// </summary>
    private Dictionary<AvatarCategory, RoleplaySetProgressItem> progressItemMap = new Dictionary<AvatarCategory, RoleplaySetProgressItem>();
    private RoleplaySetData roleplaySetData;

    public TraitGroupRecord TraitGroupRecord => traitGroupRecord;
    public RoleplaySetData RoleplaySetData => roleplaySetData;
    public Toggle Toggle => GetComponent<Toggle>();

    /// <summary>
    /// Toggle handler: on activation it selects this set in the list view and opens the catalog,
    /// and in either state the icon tint follows the value.
    /// </summary>
    public void UE_ShowRoleplaySetItems(bool isActive) {
        if (isActive) {
            RoleplaySetListView.instance.SetCurrentRoleplaySet(this, traitGroupRecord);
            SalonController.instance.OpenCurrentCatalogDisplay();
        }

        roleplaySetIcon.SetColor(isActive ? iconActiveColor : iconBaseColor);
    }

    public void ShowRoleplaySetItems(bool isActive) {
        if (isActive) {
            RoleplaySetListView.instance.SetCurrentRoleplaySet(this, traitGroupRecord);
            SalonController.instance.OpenCurrentCatalogDisplay();
        }
        roleplaySetIcon.SetColor(isActive ? iconActiveColor : iconBaseColor);
    }

    public void SetData(TraitGroupRecord _groupRecord, RoleplaySetData _roleplaySetData) {
        traitGroupRecord = _groupRecord;
        // The title is taken from the English content.
        roleplaySetLabel.SetText(_groupRecord.content.en.title);

        roleplaySetData = _roleplaySetData;
        roleplaySetIcon.sprite = _roleplaySetData.Icon;

        InitProgressItems();
    }

    public void SetToggleGroup(ToggleGroup _toggleGroup) {
        Toggle.group = _toggleGroup;
    }

    public void UpdateProgressItems() {
        for (int i = 0; i < progressItems.Length; i++) {
            // Resetting first turns off markers for items no longer reported.
            progressItems[i].SetState(false);
        }
        var items = SalonController.instance.GetSetItems(TraitGroupRecord);
        if (items == null || items.Count < 1) return;

        // An item whose group matches this set lights its primary category, and any item the
        // record treats as optional lights the RoleplaySets marker. Missing map keys are logged
        // and skipped.
        for (int i = 0; i < items.Count; i++) {
            AvatarItemLookupData item = items[i];

            if (item.Group.Equals(TraitGroupRecord.id)) {
                if (!progressItemMap.ContainsKey(item.PrimaryCategory)) {
                    Debug.LogError($"No key found for <{item.PrimaryCategory}> -- skipping.");
                    continue;
                }
                progressItemMap[item.PrimaryCategory].SetState(true);
            }
            if (TraitGroupRecord.IsItemOptional(item)) {
                if (!progressItemMap.ContainsKey(AvatarCategory.RoleplaySets)) {
                    Debug.LogError("No key found for <RoleplaySets> -- skipping.");
                    continue;
                }
                progressItemMap[AvatarCategory.RoleplaySets].SetState(true);
            }
        }
    }

    private void InitProgressItems() {
        progressItemMap.Clear();

        for (int i = 0; i < progressItems.Length; i++) {
            // Starts with every progress item hidden; only required categories and the optional
            // marker are shown again.
            progressItems[i].gameObject.SetActive(false);
        }

        var requiredCategories = TraitGroupRecord.RequiredCategories;
        var optionalCategories = TraitGroupRecord.OptionalCategories;
        bool hasOptionalCategory = false;

        for (int i = 0; i < progressItems.Length; i++) {
            RoleplaySetProgressItem item = progressItems[i];
            if (progressItemMap.ContainsKey(item.AvatarCategory)) {
                Debug.LogError($"Duplicate key <{item.AvatarCategory}> -- skipping.");
                continue;
            }
            progressItemMap.Add(item.AvatarCategory, item);

            if (requiredCategories.Contains(item.AvatarCategory)) {
                item.gameObject.SetActive(true);
            }
            if (optionalCategories.Contains(item.AvatarCategory)) {
                hasOptionalCategory = true;
            }
        }

        // All optional categories share the single RoleplaySets marker rather than getting their
        // own.
        if (hasOptionalCategory) {
            progressItemMap[AvatarCategory.RoleplaySets].gameObject.SetActive(true);
        }
    }

    private void Start() {
        // Re-evaluates progress whenever the salon sets an item.
        SalonController.instance.RegisterOnSetItem(UpdateProgressItems);
    }
}
